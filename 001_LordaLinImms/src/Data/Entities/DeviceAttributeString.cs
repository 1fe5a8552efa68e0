/*
 * Stores one string attribute value for a device. Configure applies the base mapping, a cascading
 * link into StringFields and a unique Uuid index.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeString : EavString, IEntityTypeConfiguration<DeviceAttributeString>, IDeviceAttribute
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public void Configure(EntityTypeBuilder<DeviceAttributeString> entity)
    {
        Configure<DeviceAttributeString>(entity);

        entity.HasOne(p => p.Device)
            .WithMany(p => p.StringFields)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        
        // Only Uuid is indexed here. Attribute/value searches on strings have no composite index
        // of their own.
        entity.HasIndex(p => p.Uuid).IsUnique();
    }

    private Device device;
}
