/*
 * Stores one date-time attribute value for a device. Configure applies the base mapping first,
 * then adds a cascading link into the device's TimeFields, a unique Uuid index and a lookup index.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeDatetime : EavDatetime, IEntityTypeConfiguration<DeviceAttributeDatetime>, IDeviceAttribute
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public void Configure(EntityTypeBuilder<DeviceAttributeDatetime> entity)
    {
        Configure<DeviceAttributeDatetime>(entity);

        entity.HasOne(p => p.Device)
            .WithMany(p => p.TimeFields)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        
        entity.HasIndex(p => p.Uuid).IsUnique();
        // Attribute comes first in this composite index, so queries that filter on AttributeId
        // alone, or on AttributeId and Value together, can use it.
        entity.HasIndex(p => new { p.AttributeId, p.Value });
    }

    private Device device;
}
