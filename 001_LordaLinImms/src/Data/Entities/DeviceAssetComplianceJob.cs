namespace LordaLin.Imms.Data.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

/// <summary>
/// Represents a job that performs asset compliance checks on a device.
/// </summary>
public class DeviceAssetComplianceJob : JobState, IEntityTypeConfiguration<DeviceAssetComplianceJob>
{
	/// <summary>
	/// Gets or sets the ID of the device that is associated with this job.
	/// </summary>
	public long? DeviceId { get; set; }

	/// <summary>
	/// DeviceId is nullable, so a job may exist without a device.
	/// </summary>
	private Device? device;

	/// <summary>
	/// Gets or sets the device associated with this job.
	/// </summary>
	public Device? Device
	{
		get => this.device;
		set => this.SetProperty(ref this.device, value);
	}

	public void Configure(EntityTypeBuilder<DeviceAssetComplianceJob> entity)
	{
		this.Configure<DeviceAssetComplianceJob>(entity);

		// Deleting the device deletes its compliance jobs. No navigation points back from Device.
		entity
			.HasOne(p => p.Device)
			.WithMany()
			.HasForeignKey(p => p.DeviceId)
			.OnDelete(DeleteBehavior.Cascade);
	}
}
