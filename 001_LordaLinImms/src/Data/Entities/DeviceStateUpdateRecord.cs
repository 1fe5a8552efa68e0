/*
 * Records a state update for a device by tying the generic update record to one device. Deleting
 * the device cascades to its records.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceStateUpdateRecord : StateUpdateRecord<DeviceStateUpdateRecord, DeviceUpdate, DeviceState, DeviceStateReason, DeviceMachineTransition>, IEntityTypeConfiguration<DeviceStateUpdateRecord>
{
    public long? DeviceId { get; set; }
    private Device? device = null;
    public Device? Device { get => device; set => SetProperty(ref device, value); }

    public void Configure(EntityTypeBuilder<DeviceStateUpdateRecord> entity)
    {
        entity.HasOne(p => p.Device)
            .WithMany(p => p.StateUpdateRecords)
            .HasForeignKey(p => p.DeviceId)
            .OnDelete(DeleteBehavior.Cascade);
        // The index on device and state is not unique, so one device may have many records for the
        // same state.
        entity.HasIndex(p => new { p.DeviceId, p.StateId });
    }
}
