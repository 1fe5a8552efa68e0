/*
 * Holds a file attribute value owned by a device. Configure applies the base mapping, then a link
 * into the device's FileFields collection.
 */
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceAttributeFile : EavFile, IEntityTypeConfiguration<DeviceAttributeFile>
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public void Configure(EntityTypeBuilder<DeviceAttributeFile> entity)
    {
        Configure<DeviceAttributeFile>(entity);

        // Cascade means deleting a device also deletes its file attribute rows.
        entity.HasOne(p => p.Device)
            .WithMany(p => p.FileFields)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    private Device device;
}
