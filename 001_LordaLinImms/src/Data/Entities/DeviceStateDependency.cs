/*
 * Maps a row that links a parent device state machine and one of its states to a child state
 * machine and one of its states, tagged with a dependency type. Configure maps the four
 * relationships, and each foreign key cascades on delete, so removing any referenced machine or
 * state also removes the dependency. Type is stored as a string column. A unique index over all
 * five key columns stops the same dependency from being stored twice.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Entities;

public class DeviceStateDependency : EntityWithId, IEntityTypeConfiguration<DeviceStateDependency>
{
    public long? ChildLifeCycleId { get; set; }
    private DeviceStateMachine? childLifeCycle = null;
    public DeviceStateMachine? ChildLifeCycle { get => childLifeCycle; set => SetProperty(ref childLifeCycle, value); }
    public long? ChildStateId { get; set; }
    private DeviceState? childState = null;
    public DeviceState? ChildState { get => childState; set => SetProperty(ref childState, value); }
    public long? ParentLifeCycleId { get; set; }
    private DeviceStateMachine? parentLifeCycle = null;
    public DeviceStateMachine? ParentLifeCycle { get => parentLifeCycle; set => SetProperty(ref parentLifeCycle, value); }
    public long? StateId { get; set; }
    private DeviceState? state = null;
    public DeviceState? State { get => state; set => SetProperty(ref state, value); }
    private DeviceStateDependencyType? type = null;
    public DeviceStateDependencyType? Type { get => type; set => SetProperty(ref type, value); }

    public void Configure(EntityTypeBuilder<DeviceStateDependency> entity)
    {
        // Applies the common configuration for this entity type before the specific mappings
        // below.
        this.Configure<DeviceStateDependency>(entity);
        entity.Property(p => p.Type).HasConversion<string>();
        entity.HasOne(p => p.ChildLifeCycle)
            .WithMany(p => p.ChildDeviceStateDependencies)
            .HasForeignKey(p => p.ChildLifeCycleId)
            .OnDelete(DeleteBehavior.Cascade);
        // ChildState and State use WithMany() with no inverse, so DeviceState exposes no
        // collection of the dependencies that reference it.
        entity.HasOne(p => p.ChildState)
            .WithMany()
            .HasForeignKey(p => p.ChildStateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.ParentLifeCycle)
            .WithMany(p => p.ParentDeviceStateDependencies)
            .HasForeignKey(p => p.ParentLifeCycleId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        entity.HasIndex(p => new { p.ParentLifeCycleId, p.Type, p.StateId, p.ChildLifeCycleId, p.ChildStateId })
            .IsUnique();
    }
}
