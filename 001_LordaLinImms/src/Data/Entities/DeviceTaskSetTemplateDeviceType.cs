/*
 * Join row between a device task set template and a device type, mapped as its own entity with an
 * Id. Deleting either side deletes the join row. The unique index stops the same device type from
 * being attached to one template twice.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceTaskSetTemplateDeviceType : EntityWithId, IEntityTypeConfiguration<DeviceTaskSetTemplateDeviceType>
{
    public long? DeviceTaskSetTemplateId { get; set; }
    private DeviceTaskSetTemplate? deviceTaskSetTemplate = null;
    public DeviceTaskSetTemplate? DeviceTaskSetTemplate { get => deviceTaskSetTemplate; set => SetProperty(ref deviceTaskSetTemplate, value); }
    public long? DeviceTypeId { get; set; }
    private DeviceType? deviceType = null;
    public DeviceType? DeviceType { get => deviceType; set => SetProperty(ref deviceType, value); }

    public void Configure(EntityTypeBuilder<DeviceTaskSetTemplateDeviceType> entity)
    {
        this.Configure<DeviceTaskSetTemplateDeviceType>(entity);
        entity.HasOne(p => p.DeviceTaskSetTemplate)
            .WithMany(p => p.DeviceTypes)
            .HasForeignKey(p => p.DeviceTaskSetTemplateId)
            .OnDelete(DeleteBehavior.Cascade);
        // WithMany() has no inverse, so DeviceType holds no collection of these rows and the
        // relation is navigated only from the template side.
        entity.HasOne(p => p.DeviceType)
            .WithMany()
            .HasForeignKey(p => p.DeviceTypeId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.DeviceTaskSetTemplateId, p.DeviceTypeId })
            .IsUnique();
    }
}
