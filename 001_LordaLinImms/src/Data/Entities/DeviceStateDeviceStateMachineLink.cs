/*
 * Links a device state to a device state machine, with one row per pair and a flag about including
 * the state in work progress reports. Both foreign keys cascade on delete, so removing either the
 * machine or the state removes the link.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

public class DeviceStateDeviceStateMachineLink : EntityWithId, IEntityTypeConfiguration<DeviceStateDeviceStateMachineLink>
{
    /// <summary>
    /// Defaults to false until it is explicitly set.
    /// </summary>
    private bool includeWorkProgressReport = false;
    public bool IncludeWorkProgressReport { get => includeWorkProgressReport; set => SetProperty(ref includeWorkProgressReport, value); }
    public long? LifeCycleId { get; set; }
    private DeviceStateMachine? lifeCycle = null;
    public DeviceStateMachine? LifeCycle { get => lifeCycle; set => SetProperty(ref lifeCycle, value); }
    public long? StateId { get; set; }
    private DeviceState? state = null;
    public DeviceState? State { get => state; set => SetProperty(ref state, value); }

    public void Configure(EntityTypeBuilder<DeviceStateDeviceStateMachineLink> entity)
    {
        this.Configure<DeviceStateDeviceStateMachineLink>(entity);
        entity.HasOne(p => p.LifeCycle)
            .WithMany(p => p.Links)
            .HasForeignKey(p => p.LifeCycleId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        // The unique index allows a given state to be linked to a given machine at most once.
        entity.HasIndex(p => new { p.LifeCycleId, p.StateId })
            .IsUnique();
    }
}
