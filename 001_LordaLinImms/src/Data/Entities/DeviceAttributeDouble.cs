/*
 * Holds one double attribute value for a device. Configure layers a cascading device link, a
 * unique Uuid index and an attribute/value index on top of the base mapping.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeDouble : EavDouble, IEntityTypeConfiguration<DeviceAttributeDouble>, IDeviceAttribute
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public void Configure(EntityTypeBuilder<DeviceAttributeDouble> entity)
    {
        Configure<DeviceAttributeDouble>(entity);

        // Deleting the device removes its DoubleFields rows in the database.
        entity.HasOne(p => p.Device)
            .WithMany(p => p.DoubleFields)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Lets range or equality searches on a given attribute's numeric value use the index. For
        // example, AttributeId = 3 and Value > 1.5.
        entity.HasIndex(p => new { p.AttributeId, p.Value });
    }

    private Device device;
}
