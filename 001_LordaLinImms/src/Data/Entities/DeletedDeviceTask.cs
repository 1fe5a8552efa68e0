/*
 * Maps a deleted device task, adding a nullable SRTaskRule link to the inherited contract, device,
 * form and template links.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeletedDeviceTask : DeletedImmsTask, IEntityTypeConfiguration<DeletedDeviceTask>
{
	private SRTaskRule srTaskRule;

	public long? SrTaskRuleId { get; set; }

	public SRTaskRule SrTaskRule
	{
		get => srTaskRule;
		set => SetProperty(ref srTaskRule, value);
	}

	public void Configure(EntityTypeBuilder<DeletedDeviceTask> entity)
	{
		Configure<DeletedDeviceTask>(entity);

		// SetNull keeps this record when the SRTaskRule is deleted, unlike the cascade
		// DeletedPMTask uses for its rule.
		entity.HasOne(p => p.SrTaskRule)
			.WithMany()
			.HasForeignKey(p => p.SrTaskRuleId)
			.OnDelete(DeleteBehavior.SetNull);
	}
}
