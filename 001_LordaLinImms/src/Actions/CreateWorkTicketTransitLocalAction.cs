/*
 * Applies a state transition to a work ticket in the local database and packages it as a queued
 * transit action for the server. Execute loads the user, ticket and transition, then fills the
 * ticket and a new update through the base class helpers. It adds a new state record linked to the
 * previous one, and marks that one undone for undo transitions. It then saves the tracked records
 * and returns a snapshot with the action, the tracked update records and an optional update
 * template. Every lookup that can fail throws before the ticket is changed.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;

namespace LordaLin.Imms.Actions;

public sealed class CreateWorkTicketTransitLocalAction(
    IHasUserSession hasUserSession,
    IFileManager fileManager) : WorkTicketUpdateLocalAction<WTTransit, CreateWorkTicketTransitSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateWorkTicketTransitLocalAction);

    private readonly ILogger logger = Logging.GetLogger<CreateWorkTicketTransitLocalAction>();

    /// <summary>
    /// Supplies the field values, state reason and expected release date; Execute dereferences it
    /// with the null-forgiving operator, so it must be set before Execute runs.
    /// </summary>
    public WorkTicketUpdateModel? Model { get; set; }

    /// <summary>
    /// Local primary key of the transition; LoadTransitionAsync tries it first and falls back to
    /// Model.Transition.SyncId.
    /// </summary>
    public long TransitionId { get; set; }

    /// <summary>
    /// Copied unchanged into the snapshot's UpdateTemplate and may stay null.
    /// </summary>
    public WTUpdate? UpdateTemplateAction { get; set; }

    public override async Task<CreateWorkTicketTransitSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // All three loads must succeed, and the transition must carry a SyncId, before anything is
        // modified; that SyncId later becomes the server-side transition id in the action.
        var user = await LoadUserAsync(dc, ct) ??
            throw new InvalidOperationException("user");
        var workTicket = await LoadWorkTicketAsync(dc, ct) ??
            throw new InvalidOperationException("workTicket");
        var transition = await LoadTransitionAsync(dc, ct) ??
            throw new InvalidOperationException("transition");
        var _ = transition.SyncId ??
            throw new InvalidOperationException(nameof(transition.SyncId));

        var mapper = new DataMapper();
        // One timestamp and one mapper are passed to both base helpers, so the entity and its
        // update receive the same values.
        var date = DateTime.Now;
        var workTicketUpdate = new LordaLin.Imms.Data.Entities.WTUpdate();

        var entity = await UpdateLocalEntityAsync(dc, workTicket, workTicketUpdate, Model,
            user, mapper, date, ct);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(dc, workTicket, workTicketUpdate, Model,
            user, mapper, date, ct);

        // update the work ticket and its update
        workTicket.State = transition.Target;
        // LastStateUpdate must be read here, before it is replaced further down, because that
        // previous record becomes TransitionedFrom.
        var transitionedFrom = await ResolveExistingStateUpdateRecordAsync(dc, workTicket.LastStateUpdate, ct);
        workTicketUpdate.StateUpdate = TrackChanges<WTStateUpdateRecord>(EntityUpdateType.Add, new WTStateUpdateRecord
        {
            Wt = workTicket,
            Update = workTicketUpdate,
            State = transition.Target!,
            Transition = transition,
            TransitionedFrom = transitionedFrom,
            Reason = Model!.StateReason is null ?
                null : await dc.FindAsync<WTStateReason>([Model.StateReason.Id], ct),
            ExpectedRelease = Model.ExpectedReleaseDate
        });
        // Undo applies only when a previous record exists: with previous record A and an undo
        // transition, A.Undone becomes true and the new record's UndoneRecord points at A.
        if (transitionedFrom != null && transition.Undo)
        {
            TrackChanges(EntityUpdateType.Update, transitionedFrom);
            transitionedFrom.Undone = true;
            workTicketUpdate.StateUpdate.UndoneRecord = transitionedFrom;
        }
        // The new record becomes the ticket's latest, so the next transition resolves it as its
        // TransitionedFrom.
        workTicket.LastStateUpdate = workTicketUpdate.StateUpdate;

        // copy work ticket update to action
        mapper.Reset();
        // Maps the fresh state record into the server DTO after the mapper has been reset from its
        // earlier use by the helpers.
        entityUpdate!.StateUpdate = mapper.Map<StateUpdateRecord_DTO>(workTicketUpdate.StateUpdate);
        // ReSharper disable once RedundantAssignment
        entityUpdate.StateUpdate!.Update = null;  // break the reference cycle

        // Each execution gets a new GUID ActionId; the server identifies the transition by its
        // SyncId, not the local Id.
        var workTicketTransit = new WTTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity!,
            EntityUpdate = entityUpdate!,
            EntityTransition = new WTMachineTransition_DTO { Id = transition.SyncId!.Value, Name = transition.Name }
        };

        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return new CreateWorkTicketTransitSnapshot
        {
            Action = workTicketTransit,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
            UpdateTemplate = UpdateTemplateAction
        };
    }

    /// <summary>
    /// Target is included because Execute assigns transition.Target to the ticket; null is returned
    /// when neither the local id nor the model's SyncId matches.
    /// </summary>
    private async Task<WTMachineTransition?> LoadTransitionAsync(DataContext dc, CancellationToken ct)
    {
        var transition = await dc.Set<WTMachineTransition>()
            .Include(it => it.Target)
            .FirstOrDefaultAsync(it => it.Id == TransitionId, ct);
        if (transition != null) return transition;
        if (Model?.Transition?.SyncId is { } syncId)
            return await dc.Set<WTMachineTransition>()
                .Include(it => it.Target)
                .FirstOrDefaultAsync(it => it.SyncId == syncId, ct);
        return null;
    }
}
