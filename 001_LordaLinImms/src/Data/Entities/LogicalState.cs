using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A LogicalState here is a trait that can be used to dynamically check groups of EntityStates.
/// </summary>
/// <remarks>
/// It makes sense for the server, or any number of edges, to act on a set of EntityState values
/// as a group. That group can be styled a logical state, since it exists entirely in the logic
/// of the server and the immutable history.
/// This is similar to something like a GPS geofence, where the server is computing the
/// relationship between a device and a set of spatial polygons.
/// </remarks>
public class LogicalState: EntityWithId, IEntityTypeConfiguration<LogicalState>
{
    private string? kind;
    private EntityState state = null!;

    /// <summary>
    /// The kind of grouping, such as is-it-available or should-it-be-alerted.
    /// </summary>
    public string? Kind { get => kind; set => SetProperty(ref this.kind, value); }

    public long? StateId { get; set; }

    public EntityState State { get => state; set => SetProperty(ref this.state, value); }

    public void Configure(EntityTypeBuilder<LogicalState> entity)
    {
        base.Configure(entity);
        // Subclasses of LogicalState share one table, told apart by the discriminator column,
        // which is indexed for filtering by subclass.
        entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);
        entity.HasIndex(DataEntity.DiscriminatorColumn);
        entity.HasOne(p => p.State).WithMany(p => p.Logicals).HasForeignKey(p => p.StateId).OnDelete(DeleteBehavior.Cascade);
        
        // Logicals are 1-to-1 with a logical state, though multiple LogicalStates could be
        // set up for a single state.
        entity.HasIndex(p => new { p.StateId, p.Kind }).IsUnique();
    }
}

/// <summary>
/// Typed view over State; the getter casts and throws if the stored state is not a TEntityState.
/// </summary>
public class LogicalState<TEntityState>: LogicalState where TEntityState: EntityState
{
    public new TEntityState State
    {
        get => (TEntityState)base.State;
        set => base.State = value;
    }
}
