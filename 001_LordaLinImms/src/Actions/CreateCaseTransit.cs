/*
 * Records a case state transition locally and builds the SRTransit action for the server. Execute
 * loads the user, case and transition, then maps the case and a new SRUpdate into DTOs. It moves
 * the case to the transition's target state and adds an SRStateUpdateRecord that points back to
 * the previous state record. For an undo transition, the previous record is marked undone and
 * linked from the new one. The new record is mapped into the update DTO, custom fields are
 * processed, and the tracked records are saved and returned with the action and the optional
 * update template.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateCaseTransitSnapshot : CaseUpdateSnapshot<SRTransit>
{
    public override string Description => $"Case Update: {Action?.Entity?.Name}, Transition: {Action?.EntityTransition?.Name}";
}

public sealed class CreateCaseTransitLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : CaseUpdateLocalAction<SRTransit, CreateCaseTransitSnapshot>(
        hasUserSession, fileManager)
{
    private const string TypeName = nameof(CreateCaseTransitLocalAction);
    private readonly ILogger logger = Logging.GetLogger<CreateCaseTransitLocalAction>();

    public CaseUpdateModel? Model { get; set; }
    public long TransitionId { get; set; }
    public Client.SRUpdate? UpdateTemplateAction { get; set; }

    public override async Task<CreateCaseTransitSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user =
            await LoadUserAsync(dc, ct)
            ?? throw new InvalidOperationException();

        var @case =
            await LoadCaseAsync(dc, ct)
            ?? throw new InvalidOperationException();

        // Runs before LastStateUpdate is read further down to find the record this transition
        // comes from.
        await ClearOrphanedLastUpdateReferencesAsync(dc, ct);

        var transition =
            await dc.Set<SRMachineTransition>()
                .Include(it => it.Target)
                .FirstOrDefaultAsync(it => it.Id == TransitionId, ct)
                ?? throw new InvalidOperationException("transition == null");

        // The server receives the transition only by its SyncId, so a transition without one is
        // rejected before anything is tracked.
        if (transition.SyncId == null)
        {
            throw new InvalidOperationException("transition.SyncId == null");
        }

        var date = DateTime.Now;

        // Captured before UpdateLocalEntityAsync and UpdateLocalEntityUpdateAsync run, and passed
        // to the update mapping as the notified list.
        var notifiedPersons = @case.GetNotified().ToList();

        var caseUpdate = new SRUpdate();
        var mapper = new DataMapper();
        var entity = await UpdateLocalEntityAsync(dc, @case, caseUpdate, Model, user, mapper, date, ct);
        var entityUpdate = await UpdateLocalEntityUpdateAsync(dc, @case, caseUpdate, Model, user, mapper, date, notifiedPersons!, ct);

        @case.State = transition.Target;

        // Resolved from the case's current last state record, before the new record replaces it as
        // LastStateUpdate.
        var transitionedFrom = await ResolveExistingStateUpdateRecordAsync(dc, @case.LastStateUpdate, ct);

        caseUpdate.StateUpdate = TrackChanges(EntityUpdateType.Add, new SRStateUpdateRecord
        {
            Sr = @case,
            Update = caseUpdate,
            State = transition.Target,
            Transition = transition,
            TransitionedFrom = transitionedFrom,
            Reason = Model.StateReason != null
                ? await dc.FindAsync<SRStateReason>([Model.StateReason.Id], ct)
                : null,
            ExpectedRelease = Model.ExpectedReleaseDate
        });

        // An undo is applied only when a previous record exists. That record is tracked as an
        // update, flagged as undone and referenced from the new record as UndoneRecord.
        if (transitionedFrom != null && transition.Undo)
        {
            TrackChanges(EntityUpdateType.Update, transitionedFrom);

            transitionedFrom.Undone = true;
            caseUpdate.StateUpdate.UndoneRecord = transitionedFrom;
        }

        // The new record becomes the case's latest state record, so the next transition resolves
        // it as its TransitionedFrom.
        @case.LastStateUpdate = caseUpdate.StateUpdate;

        mapper.Reset();

        entityUpdate.StateUpdate = mapper.Map<StateUpdateRecord_DTO>(caseUpdate.StateUpdate);
        // The mapped record's Update is cleared because the record is already nested inside
        // entityUpdate.
        entityUpdate.StateUpdate.Update = null;

        var caseTransit = new SRTransit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            EntityUpdate = entityUpdate,
            EntityTransition = new SRMachineTransition_DTO
            {
                Id = transition.SyncId!.Value,
                Name = transition.Name
            }
        };

        await ProcessCustomFieldsAsync(dc, @case, caseTransit, ct);

        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        
        return new CreateCaseTransitSnapshot
        {
            Action = caseTransit,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
            UpdateTemplate = UpdateTemplateAction
        };
    }
}
