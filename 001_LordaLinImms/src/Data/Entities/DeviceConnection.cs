/*
 * Links two devices and stores two double values named altitude and azimuth. The mapping is a
 * cascading link to the connected device plus a unique index over the device pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceConnection : DataEntity, IEntityTypeConfiguration<DeviceConnection>
{
    public double Altitude
    {
        get => altitude;
        set => SetProperty(ref altitude, value);
    }

    public double Azimuth
    {
        get => azimuth;
        set => SetProperty(ref azimuth, value);
    }

    /// <summary>
    /// Both keys are non-nullable longs, so every connection row must name two devices.
    /// </summary>
    public long DeviceId { get; set; }
    public Device Device
    {
        get => device;
        set => SetProperty(ref device, value);
    }

    public long ConnectionId { get; set; }
    public Device Connection
    {
        get => connection;
        set => SetProperty(ref connection, value);
    }

    public void Configure(EntityTypeBuilder<DeviceConnection> entity)
    {
        Configure<DeviceConnection>(entity);

        // Only the Connection side is configured: rows sit in the connected device's Connections
        // collection and disappear when that device is deleted.
        entity.HasOne(p => p.Connection)
            .WithMany(p => p.Connections)
            .HasForeignKey(p => p.ConnectionId)
            .OnDelete(DeleteBehavior.Cascade);

        // Order matters: (5, 9) and (9, 5) are distinct keys, but a second (5, 9) row is rejected.
        entity.HasIndex(p => new { p.DeviceId, p.ConnectionId }).IsUnique();
    }

    private double altitude;
    private double azimuth;
    private Device device;
    private Device connection;
}
