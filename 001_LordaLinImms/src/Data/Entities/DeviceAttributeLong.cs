/*
 * Stores one long integer attribute value for a device. It uses the same mapping pattern as the
 * other typed attribute rows: base mapping first, then the device link and indexes.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeLong : EavLong, IEntityTypeConfiguration<DeviceAttributeLong>, IDeviceAttribute
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public void Configure(EntityTypeBuilder<DeviceAttributeLong> entity)
    {
        Configure<DeviceAttributeLong>(entity);

        // Rows hang off the device's LongFields collection and are deleted along with the device.
        entity.HasOne(p => p.Device)
            .WithMany(p => p.LongFields)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Supports lookups such as AttributeId = 7 and Value = 42 without scanning every device's
        // long values.
        entity.HasIndex(p => new { p.AttributeId, p.Value });
    }

    private Device device;
}
