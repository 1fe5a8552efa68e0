/*
 * Job record tied to one device. Configure applies the JobState base mapping, then a cascading
 * device link with no inverse collection, so deleting the device deletes its jobs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceComplianceJob : JobState, IEntityTypeConfiguration<DeviceComplianceJob>
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }
    
    public void Configure(EntityTypeBuilder<DeviceComplianceJob> entity)
    {
        Configure<DeviceComplianceJob>(entity);

        entity.HasOne(p => p.Device)
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    private Device device;
}
