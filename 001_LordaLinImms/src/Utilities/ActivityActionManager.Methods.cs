/*
 * Creates and edits activity records on the device inside a data action, running NTE validation on
 * billable labor before anything is written. A plain create splits a multi-assignee model into one
 * activity per assignee, and each is executed and enqueued through the server update snapshot
 * processor. A create tied to a service request or work ticket instead wraps per-assignee activity
 * models into a case or work ticket update. Each write shows a progress indicator that a finally
 * block disposes, and a successful write posts an UpdatesCreatedEvent with the local activity ids.
 * Rejected snapshots and local update conflicts end in false rather than an exception.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Relies on inherited members such as DataActionExecutor, EventBus, HasUserSession, FileManager
/// and ServerUpdateSnapshotProcessor, and adds navigation, location and message services for the UI
/// side of each action.
/// </summary>
public class ActivityActionManager : EntityActionManager, IActivityActionManager
{
    private readonly IViewModelNavigator navigator;
    private readonly IUserLocationService userLocationService;
    private readonly IMessagePresenter messagePresenter;

    public ActivityActionManager(IDataActionExecutor dataActionExecutor, IFileManager fileManager, IEventBus eventBus,
        IViewModelNavigator navigator, IHasUserSession hasUserSession, IUserLocationService userLocationService,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor, IMessagePresenter messagePresenter)
        : base(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus)
    {
        // The checks fail at construction, so later calls can dereference these fields without
        // guarding them.
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
    }

    /// <summary>
    /// Accepts only create models and throws InvalidOperationException otherwise. It returns false
    /// when NTE validation fails, the snapshot is rejected or a local update conflict is caught.
    /// Any other exception goes to the caller.
    /// </summary>
    public async Task<bool> CreateActivity(ActivityUpdateModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);
        if (!model.IsCreate)
            throw new InvalidOperationException(nameof(model.IsCreate));

        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        try
        {
            // Validation and creation share one data context from the executor, and validation
            // runs first, so a failed check returns false before any record or progress indicator
            // exists.
            return await DataActionExecutor.Run(async (dc, ct) =>
            {
                if (!await ValidateNteAsync(dc, model, ct)) return false;
                await DoCreateActivityAsync(dc, model, ct);
                return true;
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            return false;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            Logger.LogError(e, "Failed to create activity update");
            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            return false;
        }
    }

    /// <summary>
    /// Unlike CreateActivity, this does not check IsCreate. It relies instead on the activity id
    /// already being present in the local store.
    /// </summary>
    public async Task<bool> UpdateActivity(ActivityUpdateModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model);

        ct.ThrowIfCancellationRequested();

        await EventBus.Post(new LogMemoryEvent());

        try
        {
            return await DataActionExecutor.Run(async (dc, ct) =>
            {
                // If no local Activity row has the model's id, the user gets a message and the
                // method returns false before validation or any edit is attempted.
                if (!await dc.Set<Activity>().AnyAsync(it => it.Id == model.Id, ct))
                {
                    await messagePresenter.Present(AppResources.ActivityNoLongerExistsOnTheDevice, false, ct: ct);
                    return false;
                }

                if (!await ValidateNteAsync(dc, model, ct)) return false;
                return await DoEditActivityAsync(dc, model, ct);
            }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            return false;
        }
        catch (Exception e) when (e.IsLocalUpdateConflict())
        {
            Logger.LogError(e, "Failed to update activity");
            CrashHelper.TrackError(e);

            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            return false;
        }
    }

    /// <summary>
    /// Only an ActivityUpdateModel provides labor, taking the first enabled entry from its labor
    /// snapshot. Any other model type yields null labor and passes automatically.
    /// </summary>
    private async Task<bool> ValidateNteAsync(DbContext dc, BaseActivityActionModel model, CancellationToken ct)
    {
        var assigneeLabor = model switch
        {
            ActivityUpdateModel activityUpdateModel => activityUpdateModel.LaborModelsSnapshot().FirstOrDefault(v => v is { Disabled: false }),
            _ => null
        };

        // Short-circuit order matters here. A non-billable model, or one with no enabled labor,
        // returns true without looking up the related case or calling the validator. Labor with a
        // positive id is passed as an exclusion, while labor with id 0 or less sends null.
        var valid = !model.IsBillable || assigneeLabor is null ||
                    await NteValidator.ValidateNteAsync(dc, HasUserSession, messagePresenter,
                        model.GetAmount(), false, await model.GetRelatedCaseIdAsync(dc, ct),
                        assigneeLabor.Id > 0 ? new NteValidationExclusion { BillableLaborId = assigneeLabor.Id } : null, ct);

        return valid;
    }

    /// <summary>
    /// Splits a multi assignee activity model into a collection of individual activity models, one for each assignee.
    /// Each returned model represents the activity record that should exist for a single technician.
    /// The shared activity data is preserved while the assigned user and user-specific billable labor are populated per assignee.
    /// 
    /// The returned list is used during offline activity creation so that each technician receives their own
    /// activity record while keeping the rest of the activity information consistent.
    /// </summary>
    /// <param name="model">
    /// The original activity model containing one or more assignees along with shared activity details.
    /// This model is treated as a template for creating individual activity records.
    /// </param>
    /// <returns>
    /// A list of <see cref="ActivityUpdateModel"/> instances where each model is prepared
    /// for a single assignee.
    /// </returns>
    public static List<ActivityUpdateModel> SplitActivityUpdateModel(ActivityUpdateModel model)
    {
        // An empty or missing assignee list is rejected, because the result would hold no models
        // and nothing would be created.
        if (model.Assignees is null || !model.Assignees.Items.Any())
            throw new InvalidOperationException("activityUpdateModel.Assignees");

        // Each assignee gets a model with a fresh Uuid, so three assignees yield three models with
        // three distinct Uuids and the same shared details.
        return model.Assignees!.Items.Select(assignee =>
        {
            var assigneeLabor = model.GetLaborForUser(assignee);

            var newPendingActivity = new ActivityUpdateModel(null, assignee)
            {
                Uuid = Guid.NewGuid().ToString(),
                Disabled = model.Disabled,
                Description = model.Description,
                Category = model.Category,
                Contract = model.Contract,
                Duration = model.Duration,
                EndDate = model.EndDate,
                StartDate = model.StartDate,
                Mileage = model.Mileage,
                RelatedObjectType = model.RelatedObjectType,
                IsActivityInLocalTimeZone = model.IsActivityInLocalTimeZone,
                IsBillable = assigneeLabor is { Disabled: false },
                CanBeDeleted = model.CanBeDeleted,
                CaseListModel = model.CaseListModel,
                WorkTicketListModel = model.WorkTicketListModel,
                TaskModel = model.TaskModel,
            };

            // The assignee's labor is cloned, so the returned models do not share a labor instance
            // with the template.
            newPendingActivity.SetBillableLaborForUser(assignee, assigneeLabor.Clone());
            return newPendingActivity;
        }).ToList();
    }

    /// <summary>
    /// The user and the case are resolved before the progress indicator opens. A missing user or
    /// case therefore throws without leaving an indicator to dispose.
    /// </summary>
    private async Task DoCreateCaseActivityAsync(DataContext dc, BaseActivityActionModel model, long id,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct) ??
                   throw new InvalidOperationException("user");
        var @case = await GetCaseAsync(dc, id, ct) ?? throw new InvalidOperationException("case");
        var pc = await navigator!.DisplayProgressAsync(ct: ct);

        try
        {
            pc.Report(model.IsBillable
                ? AppResources.CreatingCaseBillableActivityRecord
                : AppResources.CreatingCaseActivityRecord);

            // The case update model is built first and its activity list is then replaced with
            // per-assignee models linked to a freshly built CaseListModel.
            var caseUpdateModel =
                await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc, FileManager, @case, null, user, HasUserSession,
                    userLocationService, ct: ct);
            var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
            // A case with no state is treated as not open.
            var caseListModel = new CaseListModel(@case, @case.State?.IsOpen ?? false, null, instanceSetting)
            {
                FieldBehaviorModel = new SRFieldBehaviorListModel(@case.Category,
                    SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, @case))
            };

            // Only the case list model is passed, so these activities carry no work ticket list
            // model.
            caseUpdateModel.ActivityUpdateModels = GetActivityUpdateModels(model, caseListModel);

            // The event is posted only when ExecuteAndEnqueue returns a result. The dependency
            // callback adds the snapshot's own dependencies to any transitive ones, which are
            // empty for a service request activity.
            if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateCaseUpdateServerAction,
                    CreateCaseUpdateSnapshot>(dc,
                    new CreateCaseUpdateLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = id,
                        Model = caseUpdateModel
                    }, async (snapshot, dc, ct) =>
                    {
                        return snapshot.GetDependencies()
                            .Concat(await GetTransitiveDependenciesAsync(dc, model, ct));
                    }, ct: ct) is not null)
            {
                // Models whose Id is still 0 are left out, so the event lists only activities that
                // hold a local id.
                var updateActionData = caseUpdateModel.ActivityUpdateModels.Where(it => it.Id != 0)
                    .Select(activityUpdateModel => new UpdateActionData(
                        activityUpdateModel.Id,
                        UpdateActionType.Create,
                        UpdateActionObject.Activity,
                        UpdateActionKind.Local
                    )).ToList();

                await EventBus.Post(new UpdatesCreatedEvent(updateActionData));
            }
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Mirrors the case path, but the work ticket list model is built without instance settings or
    /// field behaviors.
    /// </summary>
    private async Task DoCreateWorkTicketActivityAsync(DataContext dc, BaseActivityActionModel model, long id,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct) ??
                   throw new InvalidOperationException("user");
        var workTicket = await GetWorkTicketAsync(dc, id, ct) ??
                         throw new InvalidOperationException("workTicket");
        var pc = await navigator!.DisplayProgressAsync(ct: ct);

        try
        {
            pc.Report(model.IsBillable
                ? AppResources.CreatingWorkTicketBillableActivityRecord
                : AppResources.CreatingWorkTicketActivityRecord);

            var workTicketUpdateModel =
                await WorkTicketUpdateViewModel.GetWorkTicketUpdateModel(dc, workTicket, null, user, HasUserSession,
                    userLocationService, ct: ct);
            var workTicketListModel = new WorkTicketListModel(workTicket, null);
            // The case list model is passed as null, so these activities link only to the work
            // ticket.
            workTicketUpdateModel.ActivityUpdateModels = GetActivityUpdateModels(model, null, workTicketListModel);

            if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateWorkTicketUpdateServerAction,
                    CreateWorkTicketUpdateSnapshot>(dc,
                    new CreateWorkTicketUpdateLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        EntityId = id,
                        Model = workTicketUpdateModel
                    }, async (snapshot, dc, ct) =>
                    {
                        return snapshot.GetDependencies()
                            .Concat(await GetTransitiveDependenciesAsync(dc, model, ct));
                    }, ct: ct) is not null)
            {
                var updateActionData = workTicketUpdateModel.ActivityUpdateModels.Where(it => it.Id != 0)
                    .Select(activityUpdateModel => new UpdateActionData(
                        activityUpdateModel.Id,
                        UpdateActionType.Create,
                        UpdateActionObject.Activity,
                        UpdateActionKind.Local
                    )).ToList();

                await EventBus.Post(new UpdatesCreatedEvent(updateActionData));
            }
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// The related object type picks the route. Unknown gives standalone activities, one per
    /// assignee; any other type goes through a case or work ticket update.
    /// </summary>
    private async Task DoCreateActivityAsync(DataContext dc, ActivityUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var pc = await navigator!.DisplayProgressAsync(ct: ct);

        try
        {
            // Two or more assignees switch the progress text to the plural form.
            pc.Report(model.Assignees.Count > 1 ? AppResources.SavingActivities : AppResources.SavingActivity);

            if (model.RelatedObjectType != ActivityRelatedObjectType.Unknown)
            {
                await CreateRelativeObjectUpdateAsync(dc, model, ct);
            }
            else
            {
                // A set collects the returned ids, so one id returned twice is reported only once.
                var activityIds = new HashSet<long>();

                foreach (var assignee in SplitActivityUpdateModel(model))
                {
                    activityIds.Add(await ExecuteCreateActivityAsync(dc, assignee, ct));
                }

                // All created ids go into a single event posted after every assignee's activity
                // has been created.
                var updateActionData = activityIds.Select(activityId => new UpdateActionData(
                    activityId,
                    UpdateActionType.Create,
                    UpdateActionObject.Activity,
                    UpdateActionKind.Local
                ));

                await EventBus.Post(new UpdatesCreatedEvent(updateActionData));
            }
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Returns the local id of the created activity. It throws when the processor returns no result
    /// or when no row matches the snapshot entity's Uuid.
    /// </summary>
    private async Task<long> ExecuteCreateActivityAsync(DataContext dc, ActivityUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var result =
            await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateActivityServerAction, CreateActivitySnapshot>(
                dc,
                new CreateActivityLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    Model = model,
                }, async (snapshot, dc, ct) =>
                {
                    return snapshot.GetDependencies()
                        .Concat(await GetTransitiveDependenciesAsync(dc, model, ct));
                }, ct: ct);

        if (result is null)
            throw new InvalidOperationException("activity");

        // The id is found by the Uuid that SplitActivityUpdateModel assigned, read back from the
        // snapshot's entity after execution.
        var activityId = await GetActivityIdAsync(dc, result.Snapshot.Action.Entity.Uuid, ct);
        // Zero is what GetActivityIdAsync yields when no row matches, so it counts here as not
        // found.
        if (activityId == 0)
            throw new InvalidOperationException("activity");

        return activityId;
    }

    private static Task<long> GetActivityIdAsync(DbContext dc, string uuid, CancellationToken ct)
    {
        // FirstOrDefaultAsync on a long projection yields 0 when no row matches, not null.
        return dc.Set<Activity>()
            .Where(it => it.Uuid == uuid)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// A service request needs a CaseListModel and a work ticket needs a WorkTicketListModel. For
    /// example, a WorkTicket type with a null list model breaks out of the switch and reaches the
    /// throw, as does any other type.
    /// </summary>
    private async Task CreateRelativeObjectUpdateAsync(DataContext dc, ActivityUpdateModel model, CancellationToken ct)
    {
        switch (model.RelatedObjectType)
        {
            case ActivityRelatedObjectType.ServiceRequest:
                if (model.CaseListModel != null)
                {
                    await DoCreateCaseActivityAsync(dc, model, model.CaseListModel.Id, ct);
                    return;
                }

                break;
            case ActivityRelatedObjectType.WorkTicket:
                if (model.WorkTicketListModel != null)
                {
                    await DoCreateWorkTicketActivityAsync(dc, model, model.WorkTicketListModel.Id, ct);
                    return;
                }

                break;
        }

        throw new ArgumentOutOfRangeException(nameof(model.RelatedObjectType));
    }

    /// <summary>
    /// Returns false when ExecuteAndEnqueue returns null. Otherwise it posts one Edit entry for the
    /// model's existing id and returns true.
    /// </summary>
    private async Task<bool> DoEditActivityAsync(DataContext dc, ActivityUpdateModel model, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var pc = await navigator!.DisplayProgressAsync(ct: ct);

        try
        {
            pc.Report(AppResources.EditingActivity);

            // Unlike creation, no id lookup follows, because the edited entity keeps the id given
            // in EntityId.
            if (await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<EditActivityServerAction, EditActivitySnapshot>(
                    dc, new EditActivityLocalAction(HasUserSession, FileManager)
                    {
                        UserId = HasUserSession.UserSession.UserId,
                        Model = model,
                        EntityId = model.Id
                    }, async (snapshot, dc, ct) =>
                    {
                        return snapshot.GetDependencies()
                            .Concat(await GetTransitiveDependenciesAsync(dc, model, ct));
                    }, ct: ct) is null)
            {
                return false;
            }

            var updateActionData = new UpdateActionData(
                model.Id,
                UpdateActionType.Edit,
                UpdateActionObject.Activity,
                UpdateActionKind.Local
            );

            await EventBus.Post(new UpdatesCreatedEvent([updateActionData]));

            return true;
        }
        finally
        {
            await pc.DisposeAsync();
        }
    }

    /// <summary>
    /// Builds the same per-assignee models as SplitActivityUpdateModel, with two differences. The
    /// list models come from the parameters rather than the template, and CanBeDeleted and
    /// TaskModel are not copied.
    /// </summary>
    private static ICollection<ActivityUpdateModel> GetActivityUpdateModels(
        BaseActivityActionModel model,
        CaseListModel? caseListModel = null,
        WorkTicketListModel? workTicketListModel = null)
    {
        // Same rule as the split: with no assignees the wrapping update would carry no activities.
        if (model.Assignees is null || !model.Assignees.Items.Any())
            throw new InvalidOperationException("model.Assignees");

        var list = new List<ActivityUpdateModel>();

        foreach (var assignee in model.Assignees.Items)
        {
            var assigneeLabor = model.GetLaborForUser(assignee);

            var newPendingActivity = new ActivityUpdateModel(null, assignee)
            {
                Uuid = Guid.NewGuid().ToString(),
                Disabled = model.Disabled,
                Description = model.Description,
                Category = model.Category,
                Contract = model.Contract,
                Duration = model.Duration,
                EndDate = model.EndDate,
                StartDate = model.StartDate,
                Mileage = model.Mileage,
                RelatedObjectType = model.RelatedObjectType,
                IsActivityInLocalTimeZone = model.IsActivityInLocalTimeZone,
                IsBillable = assigneeLabor is { Disabled: false },
                CaseListModel = caseListModel,
                WorkTicketListModel = workTicketListModel
            };

            newPendingActivity.SetBillableLaborForUser(assignee, assigneeLabor.Clone());
            list.Add(newPendingActivity);
        }

        return list;
    }

    private static Task<SR?> GetCaseAsync(DbContext dc, long id, CancellationToken ct)
    {
        return CaseQueries.GetCaseWithCustomFieldsAsync(dc, id, ct);
    }

    private static Task<WT?> GetWorkTicketAsync(DbContext dc, long id, CancellationToken ct)
    {
        return WorkTicketQueries.GetWorkTicketAsync(dc, id, ct);
    }

    /// <summary>
    /// Only work ticket activities with a related case id add a dependency: one Transitive entry
    /// named after SR's full type name and referencing that case id. Every other case returns an
    /// empty list.
    /// </summary>
    private async Task<ICollection<IServerUpdateDependency>> GetTransitiveDependenciesAsync(
        DbContext dc,
        BaseActivityActionModel model, CancellationToken ct)
    {
        var dependencies = new List<IServerUpdateDependency>();

        if (model.RelatedObjectType is ActivityRelatedObjectType.WorkTicket)
        {
            // The pattern match skips the dependency when GetRelatedCaseIdAsync yields null.
            if (await model.GetRelatedCaseIdAsync(dc, ct) is { } caseId)
            {
                dependencies.Add(new ServerUpdateDependency
                {
                    Type = ServerUpdateDependencyType.Transitive,
                    Name = typeof(SR).GetFullName(true),
                    Reference = caseId.ToString(System.Globalization.CultureInfo.InvariantCulture)
                });
            }
        }

        return dependencies;
    }
}
