using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// A record of a change in the state of an asset, a ticket (service record), or anything else that has state, along with
/// information about the state it changed from and why.
/// </summary>
public class StateUpdateRecord : EntityWithId, IEntityTypeConfiguration<StateUpdateRecord>
{
    private DateTime? effectiveEnd;
    private int elapsedWorkTime;
    private DateTime? expectedRelease;
    private StateReason? reason;
    private EntityState? state;
    private MachineTransition? transition;
    private StateUpdateRecord? transitionedFrom;
    private bool undone;
    private StateUpdateRecord? undoneRecord;
    private EntityUpdateWithState? update;

    /// <summary>
    /// The date and time that the state was considered to end, which may be earlier than when the state was modified or when this
    /// record is saved.
    /// </summary>
    public DateTime? EffectiveEnd
    {
        get => effectiveEnd;
        set => SetProperty(ref this.effectiveEnd, value);
    }

    /// <summary>
    /// The number of minutes that this device has been in an active state.
    /// </summary>
    public int ElapsedWorkTime
    {
        get => elapsedWorkTime;
        set => SetProperty(ref this.elapsedWorkTime, value);
    }

    /// <summary>
    /// The date and time that the device is expected to be released.
    /// </summary>
    public DateTime? ExpectedRelease
    {
        get => expectedRelease;
        set => SetProperty(ref this.expectedRelease, value);
    }

    /// <summary>
    /// Foreign key for Reason; it may be set directly without loading the reason entity.
    /// </summary>
    public long? ReasonId { get; set; }

    /// <summary>
    /// The reason for the state change. May be null if this record was just for completing a step or adding information.
    /// </summary>
    public StateReason? Reason
    {
        get => reason;
        set => SetProperty(ref this.reason, value);
    }

    public long? StateId { get; set; }

    /// <summary>
    /// The state that entity entered or (while in the state of what entered this state) is in (unless undone).
    /// </summary>
    public EntityState? State
    {
        get => state;
        set => SetProperty(ref this.state, value);
    }

    public long? TransitionId { get; set; }

    /// <summary>
    /// The transition from the prior state to this one, or null if there is no prior state.
    /// </summary>
    public MachineTransition? Transition
    {
        get => transition;
        set => SetProperty(ref this.transition, value);
    }

    public long? TransitionedFromId { get; set; }

    /// <summary>
    /// The <see cref="StateUpdateRecord"/> that just completed <see cref="Transition"/>, or null if
    /// <see cref="Transition"/> is null.
    /// </summary>
    public StateUpdateRecord? TransitionedFrom
    {
        get => transitionedFrom; set => SetProperty(ref transitionedFrom, value);
    }

    /// <summary>
    /// Set on a record once a later record undoes it; that later record points back here through
    /// UndoneRecord.
    /// </summary>
    public bool Undone
    {
        get => undone;
        set => SetProperty(ref undone, value);
    }

    public long? UndoneRecordId { get; set; }

    /// <summary>
    /// If another step was undone by this one, the operation that was undone.
    /// </summary>
    public StateUpdateRecord? UndoneRecord
    {
        get => undoneRecord;
        set => SetProperty(ref undoneRecord, value);
    }

    public long? UpdateId { get; set; }

    /// <summary>
    /// The record that created this state record with <see cref="EntityUpdateWithState.UpdateType"/> being
    /// <see cref="EntityUpdateWithState.StateChange"/>.
    /// </summary>
    public EntityUpdateWithState? Update
    {
        get => update;
        set => SetProperty(ref update, value);
    }

    public void Configure(EntityTypeBuilder<StateUpdateRecord> entity)
    {
        // The shared base configuration runs first so the relationships and indexes below extend
        // it rather than being overwritten by it.
        Configure<StateUpdateRecord>(entity);
        // All generic subclasses share one table, and this string column records which concrete
        // type each row belongs to; the index keeps per-type queries from scanning the whole
        // table.
        _ = entity.HasDiscriminator<string>(DiscriminatorColumn);
        _ = entity.HasIndex(DiscriminatorColumn);
        // Deleting a reason, state, transition or update deletes every record that refers to it,
        // so removing one of those rows can erase state history.
        _ = entity.HasOne(p => p.Reason)
            .WithMany()
            .HasForeignKey(p => p.ReasonId)
            .OnDelete(DeleteBehavior.Cascade);
        _ = entity.HasOne(p => p.State)
            .WithMany()
            .HasForeignKey(p => p.StateId)
            .OnDelete(DeleteBehavior.Cascade);
        _ = entity.HasOne(p => p.Transition)
            .WithMany()
            .HasForeignKey(p => p.TransitionId)
            .OnDelete(DeleteBehavior.Cascade);
        // Undo and predecessor links are only cleared when the target record is deleted, so
        // deleting one record in a chain leaves the others in place with a null link.
        _ = entity.HasOne(p => p.UndoneRecord)
            .WithMany()
            .HasForeignKey(p => p.UndoneRecordId)
            .OnDelete(DeleteBehavior.SetNull);
        _ = entity.HasOne(p => p.TransitionedFrom)
            .WithMany()
            .HasForeignKey(p => p.TransitionedFromId)
            .OnDelete(DeleteBehavior.SetNull);
        _ = entity.HasOne(p => p.Update)
            .WithMany()
            .HasForeignKey(p => p.UpdateId)
            .OnDelete(DeleteBehavior.Cascade);
        // The unique index allows at most one state record per update; a second record pointing at
        // the same update fails on save. Rows with a null UpdateId are not limited by it in common
        // databases.
        _ = entity.HasIndex(p => p.UpdateId).IsUnique();
    }
}

/// <summary>
/// A record of a change in the state of an asset, a ticket (service record), or anything else that has state, along with
/// information about the state it changed from and why.
/// </summary>
public class StateUpdateRecord<TStateUpdateRecord, TEntityUpdateWithState,
        TEntityState, TStateReason, TMachineTransition>
    : StateUpdateRecord
    where TStateUpdateRecord : StateUpdateRecord
    where TEntityUpdateWithState : EntityUpdateWithState
    where TEntityState : EntityState
    where TStateReason : StateReason
    where TMachineTransition : MachineTransition
{
    /// <summary>
    /// The reason for the state change. May be null if this record was just for completing a step or adding information.
    /// </summary>
    public new TStateReason? Reason
    {
        // The cast throws InvalidCastException if the base property holds a different subclass
        // than TStateReason, for example one assigned through the non-generic base.
        get => (TStateReason?)base.Reason; set => base.Reason = value;
    }

    /// <summary>
    /// The state that entity entered or (while in the state of what entered this state) is in (unless undone).
    /// </summary>
    public new TEntityState? State
    {
        get => (TEntityState?)base.State; set => base.State = value;
    }

    /// <summary>
    /// The transition from the prior state to this one, or null if there is no prior state.
    /// </summary>
    public new TMachineTransition? Transition
    {
        get => (TMachineTransition?)base.Transition; set => base.Transition = value;
    }

    /// <summary>
    /// The <see cref="StateUpdateRecord"/> that just completed <see cref="Transition"/>, or null if
    /// <see cref="Transition"/> is null.
    /// </summary>
    public new TStateUpdateRecord? TransitionedFrom
    {
        // Assigning through the base type can store any StateUpdateRecord, so this cast can fail
        // on read even though the setter here only accepts TStateUpdateRecord.
        get => (TStateUpdateRecord?)base.TransitionedFrom; set => base.TransitionedFrom = value;
    }

    /// <summary>
    /// If another step was undone by this one, the operation that was undone.
    /// </summary>
    public new TStateUpdateRecord? UndoneRecord
    {
        get => (TStateUpdateRecord?)base.UndoneRecord; set => base.UndoneRecord = value;
    }

    /// <summary>
    /// The record that created this state record with <see cref="EntityUpdateWithState.UpdateType"/> being
    /// <see cref="EntityUpdateWithState.StateChange"/>.
    /// </summary>
    [CircularDependency]
    public new TEntityUpdateWithState? Update
    {
        // The update refers back to this record through its own state link, so the two entities
        // reference each other.
        get => (TEntityUpdateWithState?)base.Update; set => base.Update = value;
    }
}
