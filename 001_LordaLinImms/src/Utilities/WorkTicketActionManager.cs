/*
 * Creates work tickets, updates to existing tickets (with or without a state transition) and form
 * tasks. Each is saved locally and queued for the server through
 * ServerUpdateSnapshotProcessor.ExecuteAndEnqueue. All four public entry points run their work
 * through ExecuteWithLocalUpdateConflictHandlingAsync and DataActionExecutor.Run, which supplies
 * the DataContext that the private Do* methods use. Those methods show progress, run the local
 * action and attach a dependency resolver that adds a transitive case dependency to the snapshot's
 * own dependencies. Most paths then post UpdatesCreatedEvent. A separate path runs after a form
 * task is completed: it may ask the user whether to move the ticket to the state the task set
 * targets, then opens the update view for that transition.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using WTUpdate = LordaLin.Imms.Client.WTUpdate;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Most constructor arguments go to the base class, which exposes them as DataActionExecutor,
/// EventBus, Navigator, HasUserSession, FileManager and ServerUpdateSnapshotProcessor. Only the
/// message presenter and the location service are kept here.
/// </summary>
public class WorkTicketActionManager(
    IDataActionExecutor dataActionExecutor,
    IEventBus eventBus,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IFileManager fileManager,
    IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
    IMessagePresenter messagePresenter,
    IUserLocationService userLocationService)
    : BaseUpdateActionManager<WorkTicketUpdateModel>(dataActionExecutor,
        fileManager,
        hasUserSession,
        serverUpdateSnapshotProcessor,
        eventBus,
        navigator), IWorkTicketActionManager
{
    /// <summary>
    /// Null-checked at construction so a missing dependency fails here, not later. These two
    /// services are only used in the update and transition-prompt paths.
    /// </summary>
    private readonly IMessagePresenter messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    private readonly IUserLocationService userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

    /// <summary>
    /// Accepts only models with IsCreate set. Once the ticket is saved, onCreate receives the new
    /// ticket's Id, before any form navigation.
    /// </summary>
    public override Task CreateEntity(
        WorkTicketUpdateModel model,
        Func<long?, Task>? onCreate = null,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        // CreateEntityUpdate uses the opposite check, so any model is accepted by exactly one of
        // the two entry points.
        if (!model.IsCreate) throw new InvalidOperationException("model.EntityDetails.Id.HasValue false");

        return ExecuteWithLocalUpdateConflictHandlingAsync(ct => DataActionExecutor.Run(
            (dc, ct) => DoCreateWorkTicketAsync(dc, model, onCreate, options, ct), ct), "Failed to create work ticket", ct);
    }

    /// <summary>
    /// Name and Id are passed as the values for the placeholders in the failure message.
    /// </summary>
    public override Task<UpdateActionData?> CreateEntityUpdate(
        WorkTicketUpdateModel model,
        ProgressContext? pc = null,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        if (model.IsCreate) throw new InvalidOperationException("model.EntityDetails.Id.HasValue == true");

        return ExecuteWithLocalUpdateConflictHandlingAsync(ct => DataActionExecutor.Run(
            (dc, ct) => DoCreateUpdateAsync(dc, model, pc, options, ct), ct), "Failed to update work ticket -- Name: {Name}, Id: {Id}", ct, model.EntityDetails.Name, model.EntityDetails.Id);
    }

    /// <summary>
    /// Adds a form task, built from the given task template and task set template, to ticket
    /// entityId.
    /// </summary>
    public Task CreateFormTask(
        long entityId,
        long taskTemplateId,
        long taskSetTemplateId,
        CancellationToken ct = default)
    {
        return ExecuteWithLocalUpdateConflictHandlingAsync(ct => DataActionExecutor.Run(
            (dc, ct) => DoCreateFormTaskAsync(dc, entityId, taskTemplateId, taskSetTemplateId, ct), ct), "Failed to create form task -- Entity Id: {Id}, Task Template Id: {TaskTemplateId}, Task Set Template Id: {TaskSetTemplateId}", ct, entityId, taskTemplateId, taskSetTemplateId);
    }

    /// <summary>
    /// Decides whether completing task taskId should lead to offering the user a transition for
    /// ticket entityId.
    /// </summary>
    public Task CreateTransitionAfterFormTaskCompletion(
        long entityId,
        long taskId,
        CancellationToken ct = default)
    {
        return ExecuteWithLocalUpdateConflictHandlingAsync(ct => DataActionExecutor.Run(
            (dc, ct) => DoCreateTransitionAfterFormTaskCompletionAsync(dc, entityId, taskId, ct), ct), "Failed to create transition after form task completion -- Entity Id: {Id}, Task Id: {TaskId}", ct, entityId, taskId);
    }

    /// <summary>
    /// The progress context is disposed when the using block ends. That happens before onCreate,
    /// the forms navigation and the event, so none of them runs while saving progress is shown.
    /// </summary>
    private async Task DoCreateWorkTicketAsync(
        DataContext dc,
        WorkTicketUpdateModel model,
        Func<long?, Task>? onCreate,
        IViewPresenterOptions? options,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        WT? workTicket;
        await using (var pc = await Navigator.DisplayProgressAsync(options, ct))
        {
            pc?.Report(AppResources.SavingWorkTicket);
            workTicket = await ExecuteCreateWorkTicketAsync(dc, model, ct);
        }

        // If enqueue returned null, there is no ticket to report or show.
        if (workTicket is null)
            return;

        if (onCreate is not null)
            await onCreate(workTicket.Id);

        // Pending forms are shown before UpdatesCreatedEvent is posted.
        await ShowWorkTicketFormsIfNeededAsync(dc, workTicket, ct);

        var updateData = new UpdateActionData(workTicket.Id, UpdateActionType.Create, UpdateActionObject.WorkTicket, UpdateActionKind.Local);
        await EventBus.Post(new UpdatesCreatedEvent(updateData));
    }

    /// <summary>
    /// A fresh Uuid is generated on each call. After enqueueing, the new row is reloaded by the
    /// Uuid of the snapshot's entity so the caller gets its database Id.
    /// </summary>
    private async Task<WT?> ExecuteCreateWorkTicketAsync(
        DataContext dc,
        WorkTicketUpdateModel model,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The fourth argument is null, so no snapshot configuration is applied here. The update
        // paths below use it to set DiscardFailedDependencies.
        var updateResult = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateWorkTicketServerAction, CreateWorkTicketSnapshot>(
            dc,
            new CreateWorkTicketLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                Model = model,
                WorkTicketUuid = Guid.NewGuid().ToString()
            },
            async (snapshot, dc, ct) =>
            {
                // The resolver runs against the snapshot and adds the case dependency from
                // GetTransitiveDependenciesAsync.
                var dependencies = snapshot.GetDependencies();
                var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                return dependencies.Concat(transitiveDependencies);
            },
            null,
            ct);

        if (updateResult is null)
            return null;

        var updateUuid = updateResult.Snapshot.Action.Entity.Uuid;
        // If enqueue succeeded but the row cannot be found by Uuid, an exception is thrown instead
        // of returning null.
        return await GetWorkTicketAsync(dc, updateUuid, ct) ?? throw new InvalidOperationException("workTicket");
    }

    /// <summary>
    /// When the caller supplies a progress context, the message goes to it and the result is
    /// returned without posting UpdatesCreatedEvent. The event is posted only when this method
    /// opens its own progress. Example: TransitionName "Close" gives the message
    /// SavingWorkTicketTransition followed by " Close".
    /// </summary>
    private async Task<UpdateActionData?> DoCreateUpdateAsync(
        DataContext dc,
        WorkTicketUpdateModel model,
        ProgressContext? pc,
        IViewPresenterOptions? options,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var progressMessage = model.TransitionName != null ? $"{AppResources.SavingWorkTicketTransition} {model.TransitionName}" : AppResources.SavingWorkTicketUpdate;
        if (pc is not null)
        {
            pc.Report(progressMessage);
            return await DoCreateUpdateAsync(dc, model, ct);
        }

        await using var progressContext = await Navigator.DisplayProgressAsync(options, ct);
        progressContext?.Report(progressMessage);

        var updateData = await DoCreateUpdateAsync(dc, model, ct);
        if (updateData is null)
            return null;

        await EventBus.Post(new UpdatesCreatedEvent(updateData));
        return updateData;
    }

    /// <summary>
    /// The location is written onto the model before the local action runs, so it becomes part of
    /// the update. Thumbnails are then created from the returned update records.
    /// </summary>
    private async Task<UpdateActionData?> DoCreateUpdateAsync(
        DataContext dc,
        WorkTicketUpdateModel model,
        CancellationToken ct)
    {
        if (!model.EntityDetails.Id.HasValue)
            throw new InvalidOperationException("model.EntityDetails.Id.HasValue == false");

        ct.ThrowIfCancellationRequested();

        model.Geolocation = await userLocationService.GetLocation(ct: ct);
        var updateRecords = await CreateWorkTicketUpdateLocalAction(dc, model, ct);
        await CreateThumbnails(dc, updateRecords, ct);

        // The returned data always describes an Edit of the existing ticket Id.
        return new UpdateActionData(model.EntityDetails.Id.Value, UpdateActionType.Edit, UpdateActionObject.WorkTicket, UpdateActionKind.Local);
    }

    /// <summary>
    /// Without a Transition, a plain update action is enqueued. With one, a transit action is
    /// enqueued that carries an update template. Both set DiscardFailedDependencies and return the
    /// snapshot's update records, or null when nothing was enqueued.
    /// </summary>
    private async Task<ISet<EntityUpdateRecord>?> CreateWorkTicketUpdateLocalAction(
        DataContext dc,
        WorkTicketUpdateModel model,
        CancellationToken ct)
    {
        if (!model.EntityDetails.Id.HasValue)
            throw new InvalidOperationException("model.EntityDetails.Id.HasValue == false");

        if (model.Transition is null)
        {
            var updateResult = await ServerUpdateSnapshotProcessor
                .ExecuteAndEnqueue<CreateWorkTicketUpdateServerAction, CreateWorkTicketUpdateSnapshot>(
                    dc,
                    new CreateWorkTicketUpdateLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = model.EntityDetails.Id.Value,
                        Model = model
                    },
                    async (snapshot, dc, ct) =>
                    {
                        var dependencies = snapshot.GetDependencies();
                        var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                        return dependencies.Concat(transitiveDependencies);
                    },
                    s => s.Strategy = ServerUpdateStrategy.DiscardFailedDependencies,
                    ct);

            if (updateResult is null)
                return null;

            return updateResult.Snapshot.Updates;
        }

        // This overload takes an execution delegate instead of a ready-made action, so the
        // template is built on the same DataContext passed to the delegate.
        var transitionUpdateResult = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateWorkTicketTransitServerAction, CreateWorkTicketTransitSnapshot>(
            dc,
            async (dc, ct) =>
            {
                // The template comes from a freshly loaded ticket with transition set to null. It
                // may be null if the ticket, user or model is missing.
                var updateTemplate = await BuildWorkTicketUpdateTemplateAsync(dc, model.EntityDetails.Id.Value, ct);
                var action = new CreateWorkTicketTransitLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = model.EntityDetails.Id.Value,
                    Model = model,
                    TransitionId = model.Transition.Id,
                    UpdateTemplateAction = updateTemplate
                };

                return await action.Execute(dc, ct);
            },
            async (snapshot, dc, ct) =>
            {
                var dependencies = snapshot.GetDependencies();
                var transitiveDependencies = await GetTransitiveDependenciesAsync(dc, model, ct);
                return dependencies.Concat(transitiveDependencies);
            },
            s => s.Strategy = ServerUpdateStrategy.DiscardFailedDependencies,
            ct);

        if (transitionUpdateResult is null)
            return null;

        return transitionUpdateResult.Snapshot.Updates;
    }

    /// <summary>
    /// The template name is looked up before progress is shown. A missing or blank name throws
    /// before anything is enqueued.
    /// </summary>
    private async Task DoCreateFormTaskAsync(
        DataContext dc,
        long entityId,
        long taskTemplateId,
        long taskSetTemplateId,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var taskTemplateName = await (from it in dc.Set<TaskTemplate>()
                                      where it.Id == taskTemplateId
                                      select it.Name).FirstOrDefaultAsync(ct);
        if (string.IsNullOrWhiteSpace(taskTemplateName))
            throw new InvalidOperationException("taskTemplateName");

        // Passing null options shows progress with default presentation.
        await using var pc = await Navigator.DisplayProgressAsync(null, ct);
        pc?.Report($"{AppResources.CreatingWorkTicketFormTask} {taskTemplateName}");

        var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateWorkTicketFormTaskServerAction, CreateWorkTicketFormTaskSnapshot>(
            dc,
            new CreateWorkTicketFormTaskLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                TaskTemplateId = taskTemplateId,
                TaskSetTemplateId = taskSetTemplateId,
                WorkTicketId = entityId
            },
            null,
            ct);

        if (result is null)
            return;

        // FirstOrDefaultAsync on a long column returns 0 when no row matches, so 0 means the task
        // row is absent.
        var taskId = await GetWorkTicketFormTaskIdAsync(dc, result.Snapshot.Action.Entity.Uuid, ct);
        if (taskId == 0)
        {
            Logging.GetLogger<WorkTicketActionManager>().LogWarning(
                "Skipping WT form task create event because local task [UUID: {TaskUuid}] is no longer present after enqueue",
                result.Snapshot.Action.Entity.Uuid);
            return;
        }

        var updateData = new UpdateActionData(taskId, UpdateActionType.Create, UpdateActionObject.WorkTicketFormTask, UpdateActionKind.Local);
        await EventBus.Post(new UpdatesCreatedEvent(updateData));
    }

    /// <summary>
    /// Each check below returns silently when it fails. A prompt is shown only if the ticket, the
    /// task, its task set link, a target state and an allowed transition all exist.
    /// </summary>
    private async Task DoCreateTransitionAfterFormTaskCompletionAsync(
        DbContext dc,
        long entityId,
        long taskId,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, entityId, ct);
        if (workTicket is null)
            return;

        var machine = await GetWorkTicketMachineAsync(dc, workTicket, ct);
        var task = workTicket.FormTasks.FirstOrDefault(it => it.Id == taskId);
        if (task is null)
            return;

        var taskSetTemplateTaskLinks = await WorkTicketAction.GetFormTaskSetTaskTemplateLinksAsync(dc, workTicket, machine, ct);
        var taskSetTaskTemplateLink = taskSetTemplateTaskLinks
            .FirstOrDefault(it => it.TaskTemplate.Id == task.TaskTemplate.Id);
        if (taskSetTaskTemplateLink is null)
            return;

        // For a repeating template, the prompt appears only while at most one completed task uses
        // that template. Example: a second completion gives a count of 2, and the method returns.
        if (taskSetTaskTemplateLink.Repeating && workTicket.FormTasks.Count(it => it.TaskTemplate.Id == taskSetTaskTemplateLink.TaskTemplate.Id && it.Status == Client.TaskStatus.Completed) > 1)
            return;

        var state = taskSetTaskTemplateLink.TaskSetEntityState.ScopeState;
        if (state is null)
            return;

        if (!await WorkTicketTransitionUtils.IsTransitionAllowedAsync(dc, entityId, state.Id, ct))
            return;

        var shouldTransit = await messagePresenter.Present(
            messageTitle: null,
            $"{AppResources.AllFormsForTargetStatus} {state.Name} {AppResources.HaveBeenCompleteLowercase}",
            hasConfirmButton: true,
            state.Name,
            options: null,
            ct: ct);

        // A null presenter result, or an answer of false, leaves the ticket unchanged.
        if (shouldTransit is null || !await shouldTransit.Result)
            return;

        // A ticket with no machine passes 0 as the machine id. The first transition from the
        // current state to the target state is used.
        var transition = await dc.Set<WTMachineTransition>()
            .GetTransitions(workTicket.State.Id, machine?.Id ?? 0, false)
            .Where(it => it.Target.Id == state.Id)
            .FirstOrDefaultAsync(ct);
        if (transition is null)
            return;

        // The transition is not saved here. The update view receives EntityId and TransitionId and
        // keeps the current back stack.
        await Navigator.Navigate<WorkTicketUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter
        {
            EntityId = entityId,
            TransitionId = transition.Id,
            BackStack = Navigator.GetBackStack()
        }, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Navigation happens only if some task set has at least one required or optional pending task.
    /// </summary>
    private async Task ShowWorkTicketFormsIfNeededAsync(DataContext dc, WT workTicket, CancellationToken ct)
    {
        var userId = HasUserSession.UserSession.UserId;
        var action = new GetWorkTicketPendingFormTasksAction
        {
            WorkTicketId = workTicket.Id,
            UserId = userId
        };

        var formsByTaskSet = await action.Execute(dc, ct);
        var hasForms = formsByTaskSet.Any(model => model.Tasks.Count > 0 || model.OptionalTasks.Count > 0);
        if (!hasForms)
            return;

        await Navigator.Navigate<WorkTicketPendingFormTasksViewModel, BasePendingFormTasksViewModel.Parameter>(new BasePendingFormTasksViewModel.Parameter
        {
            EntityId = workTicket.Id,
            BackStack = Navigator.GetBackStack()
        }, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Looks up the ticket by Uuid without GetDetailsForUpdate, unlike the Id overload further
    /// down.
    /// </summary>
    private static Task<WT?> GetWorkTicketAsync(DbContext dc, string uuid, CancellationToken ct)
    {
        return dc.Set<WT>().FirstOrDefaultAsync(it => it.Uuid == uuid, ct);
    }

    private static Task<WTStateMachine?> GetWorkTicketMachineAsync(DbContext dc, WT workTicket, CancellationToken ct)
    {
        return WorkTicketAction.GetWorkTicketMachineAsync(dc, workTicket, ct);
    }

    /// <summary>
    /// Caches the ticket's SrId per ticket Id, under a key built from this type, the method name
    /// and wtId. Repeated dependency resolution for the same ticket reuses that entry.
    /// </summary>
    private Task<long?> GetWorkTicketCaseIdAsync(DbContext dc, long wtId, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(WorkTicketActionManager), nameof(GetWorkTicketCaseIdAsync), wtId),
            entry =>
            {
                // The cache entry's lifetime is extended through WithProlongedExpiration.
                entry.WithProlongedExpiration();
                return dc.Set<WT>()
                    .Where(it => it.Id == wtId)
                    .Select(it => it.SrId)
                    .FirstOrDefaultAsync(ct);
            });
    }

    /// <summary>
    /// Returns 0 when no form task has the given Uuid.
    /// </summary>
    private static Task<long> GetWorkTicketFormTaskIdAsync(DbContext dc, string taskUuid, CancellationToken ct)
    {
        return dc.Set<WTFormTask>()
            .Where(it => it.Uuid == taskUuid)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Any missing piece (ticket, user for the ticket's contract, or update model) yields null.
    /// Otherwise a plain update action is executed and its Action is returned to serve as the
    /// transition's template.
    /// </summary>
    private async Task<WTUpdate?> BuildWorkTicketUpdateTemplateAsync(DataContext dc, long workTicketId, CancellationToken ct)
    {
        var workTicket = await GetWorkTicketAsync(dc, workTicketId, ct);
        if (workTicket is null)
            return null;

        var user = await UserQueries.GetUserForContractAsync(dc, HasUserSession, workTicket.Contract.Id, ct);
        if (user is null)
            return null;

        var workTicketUpdateModel = await WorkTicketUpdateViewModel.GetWorkTicketUpdateModel(
            dc,
            workTicket,
            transition: null,
            user,
            HasUserSession,
            userLocationService,
            ct: ct);

        if (workTicketUpdateModel is null)
            return null;

        var action = new CreateWorkTicketUpdateLocalAction(HasUserSession, FileManager)
        {
            UserId = HasUserSession.UserSession.UserId,
            EntityId = workTicketId,
            Model = workTicketUpdateModel
        };
        return (await action.Execute(dc, ct))?.Action;
    }

    /// <summary>
    /// This overload loads the ticket with GetDetailsForUpdate, because the update model is built
    /// from it.
    /// </summary>
    private static Task<WT?> GetWorkTicketAsync(DataContext dc, long id, CancellationToken ct)
    {
        return dc.Set<WT>().GetDetailsForUpdate().FirstOrDefaultAsync(it => it.Id == id, ct);
    }

    /// <summary>
    /// Produces at most one dependency. The case id comes from model.Case; otherwise it is looked
    /// up from the cached SrId of an existing ticket. The list is empty when neither gives a case.
    /// </summary>
    private async Task<ICollection<IServerUpdateDependency>> GetTransitiveDependenciesAsync(DbContext dc, WorkTicketUpdateModel model, CancellationToken ct)
    {
        var dependencies = new List<IServerUpdateDependency>();

        {
            var caseId = model.Case?.Id;
            if (caseId is null && model.EntityDetails?.Id is not null)
                caseId = await GetWorkTicketCaseIdAsync(dc, model.EntityDetails.Id.Value, ct);
            if (caseId is not null)
            {
                // The Reference is formatted with the invariant culture, so case id 4521 always
                // becomes "4521" whatever the user's locale.
                dependencies.Add(new ServerUpdateDependency
                {
                    Type = ServerUpdateDependencyType.Transitive,
                    Name = typeof(SR).GetFullName(true),
                    Reference = caseId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                });
            }
        }

        return dependencies;
    }
}
