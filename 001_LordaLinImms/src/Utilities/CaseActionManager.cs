/*
 * Turns case input from the UI into local case actions that are executed and queued for the
 * server. It covers single and multi-device case creation, edits, plain updates, state transitions
 * and form tasks. Each public entry point wraps its work in
 * ExecuteWithLocalUpdateConflictHandlingAsync and DataActionExecutor.Run, so the private Do*
 * methods receive a DataContext and run inside that wrapper. Work goes through
 * ServerUpdateSnapshotProcessor.ExecuteAndEnqueue; the created entity is then reloaded by UUID and
 * an UpdatesCreatedEvent is posted. Before a user initiated transition, the case and the user's
 * contract-scoped permissions are read from the database, and a missing case is classified into
 * tracking properties carried by a private exception.
 */
using System.Collections.Immutable;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Services;
using LordaLin.Imms.Views;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Primary constructor: the shared services go to the base class and are used below through its
/// members (DataActionExecutor, EventBus, Navigator, HasUserSession, FileManager,
/// ServerUpdateSnapshotProcessor); only the message presenter and location service are kept as
/// fields here.
/// </summary>
public sealed class CaseActionManager(
    IDataActionExecutor dataActionExecutor,
    IEventBus eventBus,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
    IMessagePresenter messagePresenter,
    IUserLocationService userLocationService
    ) : BaseUpdateActionManager<CaseUpdateModel>(dataActionExecutor, fileManager, hasUserSession,
        serverUpdateSnapshotProcessor, eventBus, navigator), ICaseActionManager
{
    /// <summary>
    /// Null arguments fail at construction rather than at first use; messagePresenter is needed
    /// only by the prompt after form task completion, userLocationService by updates and template
    /// building.
    /// </summary>
    private readonly IMessagePresenter messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    private readonly IUserLocationService userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

    /// <summary>
    /// Thrown when a transition is requested for a case id with no local row; it carries a user
    /// message and a tracking decision through IHandledLocalUpdateFailure, and the classification
    /// from GetMissingLocalCaseTransitionTrackingPropertiesAsync through
    /// IHasCrashTrackingProperties.
    /// </summary>
    private sealed class MissingLocalCaseTransitionException(IDictionary<string, string> trackingProperties)
        : InvalidOperationException("Local case is missing before creating a user initiated case transition."),
            IHasCrashTrackingProperties,
            IHandledLocalUpdateFailure
    {
        /// <summary>
        /// Copies the given dictionary so later changes by the caller do not alter what the
        /// exception reports; GetCrashTrackingProperties hands out a further copy for the same
        /// reason.
        /// </summary>
        private readonly Dictionary<string, string> trackingProperties = new(trackingProperties ?? throw new ArgumentNullException(nameof(trackingProperties)));

        public IDictionary<string, string> GetCrashTrackingProperties()
        {
            return new Dictionary<string, string>(trackingProperties);
        }

        public bool ShouldTrackError
        {
            get
            {
                // A deletion counts as expected only when both keys agree: the source must be
                // DeletedByRefreshOrDeletedCasesSync and the marker one of the three named values.
                // Example: that source with marker CaseRefresh404 gives false here; the same
                // source with the UnknownInternal fallback marker gives true, so the error is
                // tracked.
                var isLocalDeletedCaseState = trackingProperties.GetValueOrDefault(MissingLocalCaseTrackingKeys.MissingLocalCaseSource)
                    == MissingLocalCaseDeletionSource.DeletedByRefreshOrDeletedCasesSync
                    && trackingProperties.GetValueOrDefault(MissingLocalCaseTrackingKeys.DeletedLocalCaseMarkerSource)
                        is "DeletedCasesSync" or "CaseRefresh404" or "CaseDetailsRefresh404";

                return !isLocalDeletedCaseState;
            }
        }

        /// <summary>
        /// Shown to the user whether or not the error is tracked.
        /// </summary>
        public string UserMessage => AppResources.CaseNoLongerExistsOnTheDevice;
    }

    /// <summary>
    /// Raised when CanCreateUserInitiatedCaseTransition refuses; it is never tracked as an error,
    /// and its message asks the user to refresh and try again.
    /// </summary>
    private sealed class UserInitiatedCaseTransitionPermissionDeniedException()
        : UnauthorizedAccessException("User is not authorized to create this case transition."),
            IHandledLocalUpdateFailure
    {
        public bool ShouldTrackError => false;

        public string UserMessage => AppResources.CaseTransitionNoLongerAvailableRefreshAndTryAgain;
    }

    /// <summary>
    /// Values stored under MissingLocalCaseSource; the order of checks in
    /// GetMissingLocalCaseTransitionTrackingPropertiesAsync decides which one applies, and
    /// ShouldTrackError compares against DeletedByRefreshOrDeletedCasesSync.
    /// </summary>
    private static class MissingLocalCaseDeletionSource
    {
        public const string PendingQueueRollbackOrDependency = "PendingQueueRollbackOrDependency";
        public const string DeletedByRefreshOrDeletedCasesSync = "DeletedByRefreshOrDeletedCasesSync";
        public const string UnknownMissingLocalCase = "UnknownMissingLocalCase";
    }

    /// <summary>
    /// Keys of the tracking dictionary. The warning in CheckUserInitiatedTransitionPermissionAsync
    /// reads nine of them by indexer, so each must be set in the dictionary built for a missing
    /// case.
    /// </summary>
    private static class MissingLocalCaseTrackingKeys
    {
        public const string CaseTransitionMissingLocalCase = "CaseTransitionMissingLocalCase";
        public const string IsTransitionSave = "IsTransitionSave";
        public const string CaseLocalId = "CaseLocalId";
        public const string CaseNumber = "CaseNumber";
        public const string TransitionId = "TransitionId";
        public const string UserSyncId = "UserSyncId";
        public const string MissingLocalCaseSource = "MissingLocalCaseSource";
        public const string HasPendingQueueDependency = "HasPendingQueueDependency";
        public const string DeletedSrNumberMatch = "DeletedSrNumberMatch";
        public const string DeletedLocalCaseMarkerSource = "DeletedLocalCaseMarkerSource";
    }

    /// <summary>
    /// Creation only: a model not marked IsCreate is rejected before anything runs. Inside the
    /// wrapper, the integrity check runs first, then either one case per device or a single case is
    /// created.
    /// </summary>
    public override Task CreateEntity(CaseUpdateModel model, Func<long?, Task>? onCreate = null,
        IViewPresenterOptions? options = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        return !model.IsCreate
            ? throw new InvalidOperationException("model.IsCreate == false")
            : ExecuteWithLocalUpdateConflictHandlingAsync(
                ct =>
                    DataActionExecutor.Run(async (dc, ct) =>
                    {
                        await CheckCaseCreateDataIntegrityAsync(dc, model, ct);

                        // No single id exists in the multi-case path, so onCreate gets null and is
                        // called once after all cases are saved; no pending forms screen is shown
                        // for the individual cases.
                        if (model.IsMultipleCases)
                        {
                            await DoCreateCasesAsync(dc, model, options, ct);

                            if (onCreate is not null)
                            {
                                await onCreate(null);
                            }
                        }
                        else
                        {
                            await DoCreateCaseAsync(dc, model, onCreate, options, ct);
                        }
                    }, ct),
                "Failed to create case", ct);
    }

    /// <summary>
    /// Covers edits, updates and transitions of an existing case; the reverse of CreateEntity's
    /// guard rejects models marked IsCreate. Name and id fill the failure message template.
    /// </summary>
    public override Task<UpdateActionData?> CreateEntityUpdate(CaseUpdateModel model,
        ProgressContext? pc = null, IViewPresenterOptions? options = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        return model.IsCreate
            ? throw new InvalidOperationException("model.IsCreate == true")
            : ExecuteWithLocalUpdateConflictHandlingAsync(
                ct =>
                    DataActionExecutor.Run((dc, ct) => DoCreateUpdateAsync(dc, model, pc, options, ct), ct),
                "Failed to update case -- Name: {Name}, Id: {Id}", ct, model.EntityDetails.Name,
                model.EntityDetails.Id);
    }

    /// <summary>
    /// Creates a form task on case entityId from the given task and task set templates, inside the
    /// same conflict-handling wrapper.
    /// </summary>
    public Task CreateFormTask(long entityId, long taskTemplateId, long taskSetTemplateId,
        CancellationToken ct = default) =>
        ExecuteWithLocalUpdateConflictHandlingAsync(
            ct =>
                DataActionExecutor.Run((dc, ct) =>
                    DoCreateFormTaskAsync(dc, entityId, taskTemplateId, taskSetTemplateId, ct), ct),
            "Failed to create form task -- Entity Id: {Id}, Task Template Id: {TaskTemplateId}, Task Set Template Id: {TaskSetTemplateId}",
            ct, entityId, taskTemplateId, taskSetTemplateId);

    /// <summary>
    /// After a form task is completed, offers to move the case to the state its task set points to;
    /// DoCreateTransitionAfterFormTaskCompletionAsync decides when the offer is skipped.
    /// </summary>
    public Task CreateTransitionAfterFormTaskCompletion(long entityId, long taskId, CancellationToken ct = default)
        => ExecuteWithLocalUpdateConflictHandlingAsync(
                ct =>
                    DataActionExecutor.Run((dc, ct) => DoCreateTransitionAfterFormTaskCompletionAsync(dc, entityId, taskId, ct), ct),
                "Failed to create transition after form task completion -- Entity Id: {Id}, Task Id: {TaskId}",
                ct, entityId, taskId);

    /// <summary>
    /// Saves one case behind a progress indicator, which is disposed in finally even when saving
    /// throws. Only after it closes does the method call onCreate with the new id, show pending
    /// forms and post the create event.
    /// </summary>
    private async Task DoCreateCaseAsync(DataContext dc, CaseUpdateModel model, Func<long?, Task>? onCreate,
        IViewPresenterOptions? options, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var pc = await Navigator.DisplayProgressAsync(options, ct);

        SR? @case;

        try
        {
            pc.Report(AppResources.SavingCase);

            @case = await ExecuteCreateCaseAsync(dc, model, ct);
        }
        finally
        {
            if (pc is not null)
            {
                await pc.DisposeAsync();
            }
        }

        if (@case is null) return;

        if (onCreate is not null)
        {
            await onCreate(@case.Id);
        }

        // The pending forms navigation is awaited before the event is posted.
        await ShowCaseFormsIfNeededAsync(dc, @case, ct);

        var eventItem = new UpdateActionData(@case.Id, UpdateActionType.Create, UpdateActionObject.Case, UpdateActionKind.Local);

        // The event still fires, but SkipDetailsDisplay tells consumers not to open the case
        // details.
        if (!model.ShouldNavigateToObject)
        {
            eventItem.ActionInstructions = [UpdateActionInstruction.SkipDetailsDisplay];
        }

        await EventBus.Post(new UpdatesCreatedEvent(eventItem));
    }

    /// <summary>
    /// Creates one case per device item by reusing the same model and narrowing it to a single
    /// device on each pass, so afterwards the model holds only the last device.
    /// </summary>
    private async Task DoCreateCasesAsync(DataContext dc, CaseUpdateModel model, IViewPresenterOptions? options,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var pc = await Navigator.DisplayProgressAsync(options, ct);

        try
        {
            pc.Report(AppResources.SavingCases);

            List<UpdateActionData> updateEvents = [];
            var resetCustomFieldValueUuids = false;
            foreach (var it in model.DeviceModels.Items)
            {
                // Example: with devices A, B and C the model is set to [A] and saved, then [B],
                // then [C], giving three cases.
                model.UpdateDeviceModels([it]);

                // From the second pass on, every custom field value gets a new UUID so cases built
                // from the shared model do not share value UUIDs; the first case keeps the UUIDs
                // the model came with.
                if (resetCustomFieldValueUuids)
                {
                    model.CustomFieldsModel.GroupTypeMap.SelectMany(it => it.Value)
                        .SelectMany(it => it.Values).ForAll(it => it.Uuid = Guid.NewGuid().ToString());
                }

                resetCustomFieldValueUuids = true;

                var @case = await ExecuteCreateCaseAsync(dc, model, ct);
                if (@case is null) continue;

                updateEvents.Add(new UpdateActionData(@case.Id, UpdateActionType.Create, UpdateActionObject.Case,
                    UpdateActionKind.Local));
            }

            // One event lists all created cases; with no device items it is posted with an empty
            // list.
            await EventBus.Post(new UpdatesCreatedEvent(updateEvents));
        }
        finally
        {
            if (pc is not null)
            {
                await pc.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Each call generates a fresh case UUID. A null result from the processor, or no case found
    /// afterwards by the snapshot's entity UUID, throws InvalidOperationException, so callers get a
    /// case or an exception.
    /// </summary>
    private async Task<SR?> ExecuteCreateCaseAsync(DataContext dc, CaseUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var createResult = await ServerUpdateSnapshotProcessor
            .ExecuteAndEnqueue<CreateCaseServerAction, CreateCaseSnapshot>(dc, new CreateCaseLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                Model = model,
                CaseUuid = Guid.NewGuid().ToString(),
                CustomFields = model.CustomFieldsModel
            }, ct: ct);

        if (createResult is null)
        {
            throw new InvalidOperationException("case");
        }

        // The new row is found by the UUID recorded in the snapshot, which gives the database id
        // used for events and navigation.
        var @case = await GetCaseAsync(dc, createResult.Snapshot.Action.Entity.Uuid, ct);
        if (@case is null)
        {
            throw new InvalidOperationException(nameof(@case));
        }

        return @case;
    }

    /// <summary>
    /// Picks the progress text and decides who owns the indicator. With a caller-supplied
    /// ProgressContext it only reports into it and returns the result without posting an event;
    /// otherwise it opens its own indicator, posts UpdatesCreatedEvent on a non-null result and
    /// disposes the indicator in finally.
    /// </summary>
    private async Task<UpdateActionData?> DoCreateUpdateAsync(DataContext dc, CaseUpdateModel model,
        ProgressContext? pc, IViewPresenterOptions? options, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Example: TransitionName "Close" gives SavingCaseTransition + " Close"; without a
        // transition name, an edit gives SavingCase + " " + Edit and anything else SavingCase + "
        // " + Update.
        var progressMessage = !string.IsNullOrWhiteSpace(model.TransitionName)
            ? AppResources.SavingCaseTransition + " " + model.TransitionName
            : AppResources.SavingCase + " " + (model.IsEdit ? AppResources.Edit : AppResources.Update);

        if (pc is not null)
        {
            pc.Report(progressMessage);

            return await DoCreateUpdateAsync(dc, model, ct);
        }

        var progressContext = await Navigator.DisplayProgressAsync(options, ct);

        try
        {
            progressContext.Report(progressMessage);

            var updateModificationData = await DoCreateUpdateAsync(dc, model, ct);
            if (updateModificationData is null) return null;

            await EventBus.Post(new UpdatesCreatedEvent(updateModificationData));

            return updateModificationData;
        }
        finally
        {
            if (progressContext is not null)
            {
                await progressContext.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Core of edits, updates and transitions. The returned data always uses UpdateActionType.Edit
    /// on the case id, whatever kind of change was made.
    /// </summary>
    private async Task<UpdateActionData?> DoCreateUpdateAsync(DataContext dc, CaseUpdateModel model, CancellationToken ct)
    {
        if (model.EntityDetails.Id == null)
        {
            throw new InvalidOperationException("model.EntityDetails.Id.HasValue == false");
        }

        ct.ThrowIfCancellationRequested();

        // The current location is written onto the model before any action reads it, so the queued
        // action carries it.
        model.Geolocation = await userLocationService.GetLocation(ct: ct);

        ICollection<ActivityUpdateModel> activityUpdateModelsForTargetState = new List<ActivityUpdateModel>();

        // Activities meant for the target state are taken off the model so the main update or
        // transition is built without them; they are sent afterwards in a second update built from
        // the reloaded case.
        if (model.HasActivitiesForTargetState)
        {
            activityUpdateModelsForTargetState = model.ActivityUpdateModels;
            model.ActivityUpdateModels = null;
        }

        try
        {
            var updateEvents = await CreateCaseUpdateLocalActionAsync(dc, model, ct);
            if (updateEvents is null) return null;

            // Thumbnails are made for the records the first action produced, before any second
            // update.
            await CreateThumbnails(dc, updateEvents, ct);

            if (activityUpdateModelsForTargetState.Count > 0)
            {
                var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct) ??
                    throw new InvalidOperationException("user");
                // The case is reloaded with custom fields after the first action, so the second
                // update starts from the state the first one left.
                var @case = await dc.GetCaseWithCustomFieldsAsync(model.EntityDetails.Id.Value, ct)
                    ?? throw new InvalidOperationException("case");

                var activitiesHostModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc, FileManager,
                    @case, null, user, HasUserSession, userLocationService, ct: ct);
                // Runs SafeHtmlHelper.CleanUnsafeHtmlValues over the reloaded custom field values
                // before they are submitted again.
                SafeHtmlHelper.CleanUnsafeHtmlValues(activitiesHostModel.CustomFieldsModel?.GroupTypeMap);
                activitiesHostModel.ActivityUpdateModels = activityUpdateModelsForTargetState;

                var activityResult = await ServerUpdateSnapshotProcessor
                    .ExecuteAndEnqueue<CreateCaseUpdateServerAction, CreateCaseUpdateSnapshot>(dc, new CreateCaseUpdateLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = @case.Id,
                        Model = activitiesHostModel,
                    },
                    ct: ct);
                // A null second result makes the method return null even though the first action
                // already ran, so the caller gets no update data.
                if (activityResult is null) return null;
            }

            return new UpdateActionData(model.EntityDetails.Id.Value, UpdateActionType.Edit,
                UpdateActionObject.Case, UpdateActionKind.Local);
        }
        finally
        {
            // Puts the activities back on the model on every exit path, exceptions included, so
            // the caller's model has them again; an empty list is not put back.
            if (activityUpdateModelsForTargetState.Count > 0)
            {
                model.ActivityUpdateModels = activityUpdateModelsForTargetState;
            }
        }
    }

    /// <summary>
    /// Chooses one of three queued actions and returns the record set from its snapshot, or null
    /// when the processor returns null: an edit when there is no transition and IsEdit is set, a
    /// plain update when there is no transition, otherwise a transition. All three use
    /// DiscardFailedDependencies.
    /// </summary>
    private async Task<ISet<EntityUpdateRecord>?> CreateCaseUpdateLocalActionAsync(DataContext dc, CaseUpdateModel model,
        CancellationToken ct)
    {
        if (!model.EntityDetails.Id.HasValue)
        {
            throw new InvalidOperationException("model.EntityDetails.Id.HasValue == false");
        }

        if (model.Transition is null)
        {
            if (model.IsEdit)
            {
                var editResult = await ServerUpdateSnapshotProcessor
                    .ExecuteAndEnqueue<CreateCaseEditServerAction, EditCaseSnapshot>(dc, new CreateCaseEditLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.EntityDetails.Id.Value,
                        Model = model,
                        CustomFields = model.CustomFieldsModel
                    },
                        it => it.Strategy = ServerUpdateStrategy.DiscardFailedDependencies, ct);
                // A null result ends the method with null, which DoCreateUpdateAsync passes on
                // without thumbnails or event.
                if (editResult is null) return null;
                return editResult.Snapshot.Updates;
            }

            var updateResult = await ServerUpdateSnapshotProcessor
                .ExecuteAndEnqueue<CreateCaseUpdateServerAction, CreateCaseUpdateSnapshot>(dc, new CreateCaseUpdateLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = model.EntityDetails.Id.Value,
                    Model = model,
                    CustomFields = model.CustomFieldsModel
                },
                    it => it.Strategy = ServerUpdateStrategy.DiscardFailedDependencies, ct);
            if (updateResult is null) return null;
            return updateResult.Snapshot.Updates;
        }

        // The permission check runs before anything is enqueued, so a missing case or a denied
        // transition throws before a transition action is queued.
        await CheckUserInitiatedTransitionPermissionAsync(dc, model, ct);

        var transitResult = await ServerUpdateSnapshotProcessor
            .ExecuteAndEnqueue<CreateCaseTransitServerAction, CreateCaseTransitSnapshot>(dc, async (dc, ct) =>
            {
                var template =
                    await BuildCaseUpdateTemplateAsync(dc, model.EntityDetails.Id.Value, ct);

                return await new CreateCaseTransitLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = model.EntityDetails.Id.Value,
                    Model = model,
                    TransitionId = model.Transition.Id,
                    CustomFields = model.CustomFieldsModel,
                    UpdateTemplateAction = template
                }.Execute(dc, ct);
            }, null, it => it.Strategy = ServerUpdateStrategy.DiscardFailedDependencies, ct);

        return transitResult?.Snapshot.Updates;
    }

    /// <summary>
    /// Reads the case and transition without tracking, loads the user's permissions for the case's
    /// contract directly from the database, then asks CanCreateUserInitiatedCaseTransition. A
    /// missing case is logged and thrown as MissingLocalCaseTransitionException; a case without a
    /// contract, or a missing user or transition, throws InvalidOperationException.
    /// </summary>
    private async Task CheckUserInitiatedTransitionPermissionAsync(DataContext dc, CaseUpdateModel model, CancellationToken ct)
    {
        var @case = await dc.Set<SR>()
                       .Include(it => it.Assigned)
                       .AsNoTrackingWithIdentityResolution()
                       .FirstOrDefaultAsync(it => it.Id == model.EntityDetails.Id!.Value, ct);

        if (@case is null)
        {
            var trackingProperties = await GetMissingLocalCaseTransitionTrackingPropertiesAsync(dc, model, ct);
            // Each indexer relies on the key being set by
            // GetMissingLocalCaseTransitionTrackingPropertiesAsync; a missing key would throw
            // KeyNotFoundException here instead of the intended exception.
            Logger.LogWarning(
                "Local case missing before creating user initiated case transition. IsTransitionSave={IsTransitionSave}, CaseLocalId={CaseLocalId}, CaseNumber={CaseNumber}, TransitionId={TransitionId}, UserSyncId={UserSyncId}, MissingLocalCaseSource={MissingLocalCaseSource}, HasPendingQueueDependency={HasPendingQueueDependency}, DeletedSrNumberMatch={DeletedSrNumberMatch}, DeletedLocalCaseMarkerSource={DeletedLocalCaseMarkerSource}",
                trackingProperties[MissingLocalCaseTrackingKeys.IsTransitionSave],
                trackingProperties[MissingLocalCaseTrackingKeys.CaseLocalId],
                trackingProperties[MissingLocalCaseTrackingKeys.CaseNumber],
                trackingProperties[MissingLocalCaseTrackingKeys.TransitionId],
                trackingProperties[MissingLocalCaseTrackingKeys.UserSyncId],
                trackingProperties[MissingLocalCaseTrackingKeys.MissingLocalCaseSource],
                trackingProperties[MissingLocalCaseTrackingKeys.HasPendingQueueDependency],
                trackingProperties[MissingLocalCaseTrackingKeys.DeletedSrNumberMatch],
                trackingProperties[MissingLocalCaseTrackingKeys.DeletedLocalCaseMarkerSource]);

            throw new MissingLocalCaseTransitionException(trackingProperties);
        }

        if (!@case.ContractId.HasValue)
        {
            throw new InvalidOperationException(nameof(@case.ContractId));
        }

        var user = await GetUserForSyncIdContractNoCacheAsync(dc, HasUserSession.UserSession.UserId, @case.ContractId.Value, ct)
                   ?? throw new InvalidOperationException("user");

        var transition = await dc.Set<SRMachineTransition>()
                             .Include(it => it.Permission)
                             .AsNoTrackingWithIdentityResolution()
                             .FirstOrDefaultAsync(it => it.Id == model.Transition!.Id, ct)
                         ?? throw new InvalidOperationException("transition");

        // The decision uses the case with Assigned, the transition with its Permission and the
        // user's rebuilt permission set.
        if (!user.CanCreateUserInitiatedCaseTransition(@case, transition))
        {
            throw new UserInitiatedCaseTransitionPermissionDeniedException();
        }
    }

    /// <summary>
    /// Builds the crash tracking properties for a missing local case. A missing id, blank name or
    /// missing transition falls back to AppResources.UnknownInternal, and the booleans are written
    /// with bool.ToString, so as "True" or "False".
    /// </summary>
    private async Task<Dictionary<string, string>> GetMissingLocalCaseTransitionTrackingPropertiesAsync(
        DataContext dc,
        CaseUpdateModel model,
        CancellationToken ct)
    {
        var caseId = model.EntityDetails.Id?.ToString(CultureInfo.InvariantCulture) ?? AppResources.UnknownInternal;
        var caseNumber = string.IsNullOrWhiteSpace(model.EntityDetails.Name)
            ? AppResources.UnknownInternal
            : model.EntityDetails.Name;
        var transitionId = model.Transition?.Id.ToString(CultureInfo.InvariantCulture) ?? AppResources.UnknownInternal;
        var userSyncId = HasUserSession.UserSession.UserId.ToString(CultureInfo.InvariantCulture);

        // This is only evaluated when an id exists. It counts as true when any local or recorded
        // dependency on this case belongs to a job that still needs a run (queued, failed,
        // conflicted, or being rolled back or discarded). Finished jobs are excluded.
        var hasPendingQueueDependency = model.EntityDetails.Id is { } id
            && await dc.Set<ServerUpdateDependency>().AnyAsync(it =>
                (it.Type == ServerUpdateDependencyType.Entity || it.Type == ServerUpdateDependencyType.Transitive)
                && it.Name == typeof(SR).GetFullName()
                && it.Reference == id.ToString(CultureInfo.InvariantCulture)
                && (it.Job!.Status == ServerUpdateStatus.Queued
                    || it.Job.Status == ServerUpdateStatus.Error
                    || it.Job.Status == ServerUpdateStatus.Conflict
                    || it.Job.Status == ServerUpdateStatus.Rollback
                    || it.Job.Status == ServerUpdateStatus.Discard
                    || it.Job.Status == ServerUpdateStatus.DiscardRollback),
                ct);
        // Deleted-case records are matched by case number, newest Deleted first with the higher Id
        // breaking ties; a blank number skips the query and yields an empty list.
        var deletedCases = string.IsNullOrWhiteSpace(model.EntityDetails.Name)
            ? []
            : await dc.Set<DeletedSR>()
                .AsNoTracking()
                .Where(it => it.Number == model.EntityDetails.Name)
                .OrderByDescending(it => it.Deleted)
                .ThenByDescending(it => it.Id)
                .Select(it => new { it.Uuid })
                .ToListAsync(ct);
        // Takes the marker source of the newest deleted record whose UUID yields a non-blank
        // source, so an older marker is used only when newer records have none.
        var deletedLocalCaseMarkerSource = deletedCases
            .Select(it => LocalDeletedCaseMarker.GetSourceFromUuid(it.Uuid))
            .FirstOrDefault(it => !string.IsNullOrWhiteSpace(it));
        var deletedSrNumberMatch = deletedCases.Count > 0;
        // A pending queue dependency wins over a deleted-number match. Example: no pending
        // dependency and one DeletedSR row with marker CaseRefresh404 gives
        // DeletedByRefreshOrDeletedCasesSync, which with that marker makes ShouldTrackError false;
        // with a pending dependency the same row still gives PendingQueueRollbackOrDependency.
        var missingLocalCaseSource = hasPendingQueueDependency
            ? MissingLocalCaseDeletionSource.PendingQueueRollbackOrDependency
            : deletedSrNumberMatch
                ? MissingLocalCaseDeletionSource.DeletedByRefreshOrDeletedCasesSync
                : MissingLocalCaseDeletionSource.UnknownMissingLocalCase;

        return new Dictionary<string, string>
        {
            [MissingLocalCaseTrackingKeys.CaseTransitionMissingLocalCase] = bool.TrueString,
            [MissingLocalCaseTrackingKeys.IsTransitionSave] = bool.TrueString,
            [MissingLocalCaseTrackingKeys.CaseLocalId] = caseId,
            [MissingLocalCaseTrackingKeys.CaseNumber] = caseNumber,
            [MissingLocalCaseTrackingKeys.TransitionId] = transitionId,
            [MissingLocalCaseTrackingKeys.UserSyncId] = userSyncId,
            [MissingLocalCaseTrackingKeys.MissingLocalCaseSource] = missingLocalCaseSource,
            [MissingLocalCaseTrackingKeys.HasPendingQueueDependency] = hasPendingQueueDependency.ToString(),
            [MissingLocalCaseTrackingKeys.DeletedSrNumberMatch] = deletedSrNumberMatch.ToString(),
            [MissingLocalCaseTrackingKeys.DeletedLocalCaseMarkerSource] = deletedLocalCaseMarkerSource ?? AppResources.UnknownInternal
        };
    }

    /// <summary>
    /// Loads the user by sync id and replaces Permissions with the global permissions plus those
    /// linked to the given contract, each contract permission carrying only its links for that
    /// contract. Returns null when no user has that sync id. All reads go to the database without
    /// tracking and without the session cache.
    /// </summary>
    private static async Task<User?> GetUserForSyncIdContractNoCacheAsync(
        DataContext dc,
        long syncId,
        long contractId,
        CancellationToken ct)
    {
        var user = await dc.Set<User>()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.SyncId == syncId, ct);

        if (user is null) return null;

        var globalPermissions = await dc.Set<UserPermission>()
            .AsNoTracking()
            .Where(it => it.Global && it.UserId == user.Id)
            .ToListAsync(ct);

        var contractPermissions = await dc.Set<UserPermissionContract>()
            .AsNoTracking()
            .Where(it => it.UserPermission!.UserId == user.Id && it.ContractId == contractId)
            .ToListAsync(ct);

        // Example: links with UserPermissionId 5, 5 and 8 give ids {5, 8}; permission 5 then gets
        // both of its links as Contracts and permission 8 gets one.
        var userPermissionIds = contractPermissions
            .Select(it => it.UserPermissionId)
            .ToHashSet();

        var userPermissionDict = await dc.Set<UserPermission>()
                .AsNoTracking()
                .Where(it => userPermissionIds.Contains(it.Id))
                .ToDictionaryAsync(it => it.Id, ct);

        user.Permissions = [.. globalPermissions
            .Union(contractPermissions
                .GroupBy(it => it.UserPermissionId)
                .Select(it =>
                {
                    // A link whose permission row is absent yields null and is dropped by the
                    // filter below rather than failing.
                    if (!userPermissionDict.TryGetValue(it.Key, out var userPermission)) return null;

                    userPermission.Contracts = [.. it];

                    return userPermission;
                })
                .Where(it => it is not null))];

        return user;
    }

    /// <summary>
    /// The template name is needed for the progress text; a blank or missing name throws before the
    /// indicator opens. After enqueue the task is reloaded by UUID to get its id for the event.
    /// </summary>
    private async Task DoCreateFormTaskAsync(DataContext dc, long entityId, long taskTemplateId,
        long taskSetTemplateId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var taskTemplateName = await dc.Set<TaskTemplate>().Where(it => it.Id == taskTemplateId).Select(it => it.Name)
            .FirstOrDefaultAsync(ct);
        if (string.IsNullOrWhiteSpace(taskTemplateName))
        {
            throw new InvalidOperationException(nameof(taskTemplateName));
        }

        var pc = await Navigator.DisplayProgressAsync(null, ct);

        try
        {
            pc.Report(AppResources.CreatingCaseFormTask + " " + taskTemplateName);

            var result =
                await ServerUpdateSnapshotProcessor
                    .ExecuteAndEnqueue<CreateCaseFormTaskServerAction, CreateCaseFormTaskSnapshot>(dc, new CreateCaseFormTaskLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        TaskTemplateId = taskTemplateId,
                        TaskSetTemplateId = taskSetTemplateId,
                        CaseId = entityId
                    }, ct: ct);

            if (result is null) return;

            var formTask = await GetCaseFormTaskAsync(dc, result.Snapshot.Action.Entity.Uuid, ct);
            // If the task is gone after enqueue, only a warning is logged and no create event is
            // posted; the indicator is still disposed in finally.
            if (formTask is null)
            {
                Logging.GetLogger<CaseActionManager>().LogWarning(
                    "Skipping case form task create event because local task [UUID: {TaskUuid}] is no longer present after enqueue",
                    result.Snapshot.Action.Entity.Uuid);
                return;
            }

            await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(formTask.Id, UpdateActionType.Create,
                UpdateActionObject.CaseFormTask, UpdateActionKind.Local)));
        }
        finally
        {
            if (pc is not null)
            {
                await pc.DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Runs a chain of checks, each of which returns silently when it fails (a missing case throws
    /// instead): the task belongs to the case, its template has a task set link for the case
    /// machine, the target state is allowed, the user confirms, and a transition from the current
    /// state to the target exists. Only then does it open the case update screen with that
    /// transition.
    /// </summary>
    private async Task DoCreateTransitionAfterFormTaskCompletionAsync(
        DbContext dc,
        long entityId,
        long taskId,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Loads the case with its form tasks and their templates, which the checks below read.
        var @case = await GetCaseAsync(dc, entityId, ct) ?? throw new InvalidOperationException("case");

        var machine = await GetCaseMachineAsync(dc, @case, ct);

        var task = @case.FormTasks.FirstOrDefault(it => it.Id == taskId);
        if (task is null) return;

        var taskSetTaskTemplateLinksForCaseMachine = await CaseAction.GetFormTaskSetTaskTemplateLinksAsync(dc,
            @case, machine, ct);

        var taskSetTaskTemplateLink = taskSetTaskTemplateLinksForCaseMachine
            .FirstOrDefault(it => it.TaskTemplate.Id == task.TaskTemplate.Id);
        if (taskSetTaskTemplateLink is null) return;

        // For a repeating template only the first completion prompts. Example: one completed task
        // of that template gives a count of 1 and the flow continues; after a second completion
        // the count is 2 and it stops.
        if (taskSetTaskTemplateLink.Repeating && @case.FormTasks.Count(it =>
            it.TaskTemplate.Id == taskSetTaskTemplateLink.TaskTemplate.Id &&
            it.Status.GetValueOrDefault() == TaskStatus.Completed) > 1) return;

        // The link's ScopeState is the target state; a link without one ends the flow.
        var state = taskSetTaskTemplateLink.TaskSetEntityState.ScopeState;

        if (state is null) return;

        if (!await CaseTransitionUtils.IsTransitionAllowedAsync(dc, entityId, state.Id, ct)) return;

        var transitionMessageViewModel = await messagePresenter.Present(null,
            $"{AppResources.AllFormsForTargetStatus} {state.Name} {AppResources.HaveBeenCompleteLowercase}",
            true, state.Name, null, false, true, null, ct);
        // Dismissing the message or answering no leaves the case unchanged.
        if (transitionMessageViewModel is null || !await transitionMessageViewModel.Result) return;

        // A missing machine is queried with machine id 0. FirstOrDefaultAsync on a long yields 0
        // when nothing matches, which the next check treats as no transition.
        var transitionId = await dc.Set<SRMachineTransition>().GetTransitions(@case.State.Id, machine?.Id ?? 0, false)
            .Where(it => it.Target.Id == state.Id)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);

        if (transitionId == 0) return;

        // Opens a case update screen with the found transition, allowing a duplicate of one
        // already open; the transition itself is saved from that screen, not here.
        await Navigator
            .Navigate<CaseUpdateViewModel, CaseUpdateViewModel.Parameter>(
                new CaseUpdateViewModel.Parameter
                {
                    EntityId = entityId,
                    TransitionId = transitionId,
                    BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
                },
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Skipped for cases created from a task. Otherwise the pending form task screen opens only
    /// when at least one work model has required or optional tasks.
    /// </summary>
    private async Task ShowCaseFormsIfNeededAsync(DataContext dc, SR @case, CancellationToken ct)
    {
        if (@case.CreatedFromTaskId is not null) return;

        var taskWorkModels = await new GetCasePendingFormTasksAction(FileManager)
        {
            CaseId = @case.Id,
            UserId = HasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        if (!taskWorkModels.Any(model => model.Tasks.Count > 0 || model.OptionalTasks.Count > 0)) return;

        await Navigator
            .Navigate<CasePendingFormTasksViewModel, CasePendingFormTasksViewModel.Parameter>(
                new CasePendingFormTasksViewModel.Parameter
                {
                    EntityId = @case.Id,
                    BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
                },
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Tracked lookup by UUID with no related data, used right after enqueue to get the id of a
    /// newly created case.
    /// </summary>
    private static Task<SR?> GetCaseAsync(DbContext dc, string uuid, CancellationToken ct) =>
        dc.Set<SR>().FirstOrDefaultAsync(it => it.Uuid == uuid, ct);

    /// <summary>
    /// Loads the case with the related data that the transition and template code reads, through
    /// SessionMemoryCache.Default keyed by this type, method name and id, with prolonged
    /// expiration. No-tracking with identity resolution gives one instance per entity within the
    /// loaded graph.
    /// </summary>
    private Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(GetType(), nameof(GetCaseAsync), id), async entry =>
        {
            entry.WithProlongedExpiration();

            var @case = await dc.Set<SR>()
                .Include(it => it.Contract)
                .Include(it => it.Category)
                .Include(it => it.State).ThenInclude(it => it.Logicals)
                .Include(it => it.WorkTickets).ThenInclude(it => it.State)
                .Include(it => it.Tasks)
                .Include(it => it.FormTasks).ThenInclude(it => it.TaskTemplate)
                .Include(it => it.FormTasks).ThenInclude(it => it.TaskSet!.TaskSetTemplate)
                .Include(it => it.EstimatedCost)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == id, ct);

            if (@case is null)
            {
                return null;
            }

            var category = @case!.Category;

            // Sets the category's machine links to only those matching both this category and this
            // case's contract, each with its machine's default initial state.
            category.SrMachines = await dc.Set<SRStateMachineLink>()
                .AsNoTrackingWithIdentityResolution()
                .Where(it => it.CategoryId == @case.Category.Id && it.ContractId == @case.Contract.Id)
                .Include(it => it.Machine.DefaultInitialState)
                .ToObservableHashSetAsync(ct);
            return @case;
        });

    /// <summary>
    /// Builds the template passed to a transition: a plain update action created from the case as
    /// currently stored, executed, and returned as its Action. A missing case, user, update model
    /// or result gives null rather than an exception.
    /// </summary>
    private async Task<SRUpdate?> BuildCaseUpdateTemplateAsync(DataContext dc,
        long caseId, CancellationToken ct)
    {
        var @case = await GetCaseAsync(dc, caseId, ct);
        if (@case is null)
        {
            return null;
        }

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

        if (user is null)
        {
            return null;
        }

        var updateModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc, FileManager,
            @case, null, user, HasUserSession, userLocationService, ct: ct);
        if (updateModel is null)
        {
            return null;
        }

        return (await new CreateCaseUpdateLocalAction(HasUserSession, FileManager)
        {
            UserId = HasUserSession.UserSession.UserId,
            EntityId = caseId,
            Model = updateModel,
            CustomFields = updateModel.CustomFieldsModel
        }.Execute(dc, ct))?.Action;
    }

    private static Task<SRStateMachine?> GetCaseMachineAsync(DbContext dc, SR @case, CancellationToken ct) =>
        CaseAction.GetCaseMachineAsync(dc, @case, ct);

    /// <summary>
    /// Includes the parent case so the reloaded task carries its Sr.
    /// </summary>
    private static Task<SRFormTask?> GetCaseFormTaskAsync(DbContext dc, string taskUuid, CancellationToken ct) =>
        dc.Set<SRFormTask>().Include(it => it.Sr)
            .FirstOrDefaultAsync(it => it.Uuid == taskUuid, ct);

    /// <summary>
    /// Only records a problem and never throws for it: for a Problem category case with no visible
    /// devices and no symptoms, it logs and tracks an error when the first InstanceSetting by Id
    /// has UseNewSrCreate false. Nothing is tracked when no setting row exists.
    /// </summary>
    private async Task CheckCaseCreateDataIntegrityAsync(DataContext dc,
        CaseUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        if (model.Category?.Type is MaintenanceCategoryType.Problem && model.VisibleDevices.Count < 1 && model.Symptoms.Count == 0)
        {
            if ((await dc.Set<InstanceSetting>().AsNoTracking().OrderBy(it => it.Id).FirstOrDefaultAsync(ct)) is { UseNewSrCreate: false } _)
            {
                Logger.LogInformation("Symptoms are missing for Problem type case with no devices associated.");
                CrashHelper.TrackError(new InvalidOperationException("Symptoms are missing for Problem type case with no devices associated."));
            }
        }
    }

}
