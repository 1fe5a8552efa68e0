using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A base class for models of directed edges in an `Ruleset`.
/// </summary>
public class MachineTransition: EntityWithId, INamed, ICanBeDisabled, IEntityTypeConfiguration<MachineTransition>
{
    private bool disabled;
    private EntityStateMachine? machine;
    private string? name;
    private Permission? permission;
    private bool rebuild;
    private EntityState? source;
    private EntityState? target;
    private bool undo;
    private MachineTransition? undoTransition;
    private string? uuid;

    /// <summary>
    /// Disables a transition.
    /// </summary>
    public bool Disabled { get => disabled; set => SetProperty(ref this.disabled, value); }

    public long? MachineId { get; set; }
    public EntityStateMachine? Machine { get => machine; set => SetProperty(ref this.machine, value); }

    public string? Name { get => name; set => SetProperty(ref this.name, value); }

    public long? PermissionId { get; set; }

    public Permission? Permission { get => permission; set => SetProperty(ref this.permission, value); }


    /// <summary>
    /// Transitions allow things to occur, but once an Entity is processed in a certain state, it should not be processed in it again.
    /// This is one of several mechanisms built into the system to remove a need for the developer to do "watchdogging," which
    /// is the idea of regularly checking objects for concerns: the computer can take the place of this watchdogging.
    ///
    /// This flag specifically forces an update to be accepted, even if the server believes the state has not changed.
    ///
    /// An Example: A transition allows ``Device[LostStolen] -> Device[LostStolen]``.
    /// Once we process a `DeviceUserAssignment[Offsite] -> DeviceUserAssignment[Offsite]` event,
    /// the User that received the device event may try to reassign the device to themselves.
    /// Unless this rule was created, the state did not change and the server would not process the update.
    ///
    /// This concern is particularly important when ```!Undo``` events are fired back and forth.
    /// </summary>
    public bool Rebuild { get => rebuild; set => SetProperty(ref this.rebuild, value); }

    public long? SourceId { get; set; }

    /// <summary>
    /// Can be null, in which case it indicates any state.
    /// </summary>
    public EntityState? Source { get => source; set => SetProperty(ref this.source, value); }

    /// <summary>
    /// Can be null, in which case it indicates any state.
    /// </summary>
    public long? TargetId { get; set; }

    public EntityState? Target { get => target; set => SetProperty(ref this.target, value); }

    /// <summary>
    /// In addition to a "transition" from one node to another in an `Ruleset`, a rule can apply its own undo.
    /// </summary>
    public bool Undo { get => undo; set => SetProperty(ref this.undo, value); }

    public long? UndoTransitionId { get; set; }

    /// <summary>
    /// The undo to apply to all consequences of this update, if the update does not pass consequence validations.
    /// </summary>
    public MachineTransition? UndoTransition { get => undoTransition; set => SetProperty(ref this.undoTransition, value); }

    /// <summary>
    /// Sized for the 36-character text form of a GUID.
    /// </summary>
    [MaxLength(36)]
    public string? Uuid { get => uuid; set => SetProperty(ref this.uuid, value); }


    public void Configure(EntityTypeBuilder<MachineTransition> entity)
    {
        base.Configure(entity);
        // All transition subclasses share one table keyed by the discriminator.
        entity.HasDiscriminator<string>(DataEntity.DiscriminatorColumn);
        entity.HasIndex(DataEntity.DiscriminatorColumn);
        entity.HasOne(p => p.Machine).WithMany(p => p.Transitions).HasForeignKey(p => p.MachineId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a permission, or either end state, deletes every transition that refers to it.
        entity.HasOne(p => p.Permission).WithMany().HasForeignKey(p => p.PermissionId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Source).WithMany().HasForeignKey(p => p.SourceId).OnDelete(DeleteBehavior.Cascade);
        entity.HasOne(p => p.Target).WithMany().HasForeignKey(p => p.TargetId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a transition cascades to transitions that use it as their undo; a chain of undo
        // links can remove several rows at once.
        entity.HasOne(p => p.UndoTransition).WithMany().HasForeignKey(p => p.UndoTransitionId).OnDelete(DeleteBehavior.Cascade);
        // Within one machine, a name can be reused only for a different source and target pair.
        // Null source or target counts as any state, and how nulls behave in this unique index
        // depends on the provider.
        entity.HasIndex(p => new { p.MachineId, p.SourceId, p.TargetId, p.Name }).IsUnique();
    }
}

/// <summary>
/// Typed view over a transition; the getters cast with !, so a null Source or Target (meaning any
/// state) comes back as null despite the non-null type.
/// </summary>
public class MachineTransition<TEntityState, TEntityStateMachine>: MachineTransition
    where TEntityState: EntityState
    where TEntityStateMachine: EntityStateMachine
{
    public new TEntityStateMachine Machine
    {
        get => (TEntityStateMachine)base.Machine!;
        set => base.Machine = value;
    }

    public new TEntityState Source
    {
        get => (TEntityState)base.Source!;
        set => base.Source = value;
    }

    public new TEntityState Target
    {
        get => (TEntityState)base.Target!;
        set => base.Target = value;
    }
}
