/*
 * Stores an integer colour linked to a device. Configure adds a cascading device link on top of
 * the base mapping.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceBorderColor : DataEntity, IEntityTypeConfiguration<DeviceBorderColor>
{
    public long? DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public int Color
    {
        get => color;
        set => SetProperty(ref color, value);
    }

    public void Configure(EntityTypeBuilder<DeviceBorderColor> entity)
    {
        Configure<DeviceBorderColor>(entity);

        // WithMany() has no lambda, so the device has no collection back to its colours, yet
        // deleting the device still deletes them.
        entity.HasOne(p => p.Device)
            .WithMany()
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    private Device device;
    private int color;
}
