/*
 * Links a deployment update through EF Core to up to two deployment history records, one for an
 * install and one for an uninstall. Configure applies the shared base setup first and then adds
 * both links.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeploymentUpdate : ImmsEntityUpdate, IEntityTypeConfiguration<DeploymentUpdate>
{
	private DeploymentHistory? _installDeploymentHistory;
	private DeploymentHistory? _uninstallDeploymentHistory;

	public long? InstallDeploymentHistoryId
	{
		get;
		set;
	}

	public DeploymentHistory? InstallDeploymentHistory
	{
		get { return this._installDeploymentHistory; }
		set { this.SetProperty(ref this._installDeploymentHistory, value); }
	}

	public long? UninstallDeploymentHistoryId
	{
		get;
		set;
	}

	public DeploymentHistory? UninstallDeploymentHistory
	{
		get { return this._uninstallDeploymentHistory; }
		set { this.SetProperty(ref this._uninstallDeploymentHistory, value); }
	}

	public void Configure(EntityTypeBuilder<DeploymentUpdate> entity)
	{
		Configure<DeploymentUpdate>(entity);

		// WithMany() takes no argument, so DeploymentHistory has no collection pointing back here.
		// Deleting a history row sets the matching Id column on this update to null instead of
		// deleting the update.
		entity.HasOne(p => p.InstallDeploymentHistory)
			.WithMany()
			  .HasForeignKey(p => p.InstallDeploymentHistoryId)
				.OnDelete(DeleteBehavior.SetNull);

		entity.HasOne(p => p.UninstallDeploymentHistory)
			.WithMany()
				.HasForeignKey(p => p.UninstallDeploymentHistoryId)
					.OnDelete(DeleteBehavior.SetNull);
	}
}
