/*
 * Handles the user-facing operations on device tasks: creating one, changing its status, resetting
 * it, and opening the right screen for it. Each public entry point posts a LogMemoryEvent and runs
 * a private worker inside DataActionExecutor.Run with a data context. Failures accepted by
 * IsHandledLocalUpdateFailure are logged, tracked and shown as a message, while a rejected server
 * snapshot is silently dropped. The workers load the task, may show update or precondition screens
 * through the navigator, and record changes with ServerUpdateSnapshotProcessor.ExecuteAndEnqueue.
 * They then post an UpdatesCreatedEvent, and completion or reset also refreshes the device border
 * colour cache and writes or clears BTE torque fields.
 */
using System.Collections.Immutable;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// The base class receives the executor, file manager, session, snapshot processor and event bus.
/// The remaining dependencies are stored in the fields below.
/// </summary>
public sealed class DeviceTaskActionManager(
    IDataActionExecutor dataActionExecutor,
    IFileManager fileManager,
    IEventBus eventBus,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
    IUserLocationService userLocationService,
    IActivityActionDataProvider activityActionDataProvider,
    IDeviceActionManager deviceActionManager,
    IFormManager formManager,
    IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
    IBteTorqueCustomFieldWriter bteTorqueCustomFieldWriter
) : EntityActionManager(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus), IDeviceTaskActionManager
{
    /// <summary>
    /// Each field rejects null at construction, so a missing dependency throws as soon as the
    /// manager is built rather than partway through an operation.
    /// </summary>
    private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    private readonly IUserLocationService userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
    private readonly IActivityActionDataProvider activityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));
    private readonly IDeviceActionManager deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
    private readonly IFormManager formManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
    private readonly IDeviceBorderColorCacheManager deviceBorderColorCacheManager = deviceBorderColorCacheManager ?? throw new ArgumentNullException(nameof(deviceBorderColorCacheManager));
    private readonly IBteTorqueCustomFieldWriter bteTorqueCustomFieldWriter = bteTorqueCustomFieldWriter ?? throw new ArgumentNullException(nameof(bteTorqueCustomFieldWriter));

    /// <summary>
    /// Creates a task from a template for a device. It returns without an error message when the
    /// server snapshot is rejected, and shows a generic error message for handled local failures.
    /// </summary>
    public async Task CreateTask(long taskTemplateId, long taskSetTemplateId, long deviceId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        
        await EventBus.Post(new LogMemoryEvent());
        
        try
        {
            await DataActionExecutor.Run(
                async (dc, ct) => await DoCreateTaskAsync(dc, taskTemplateId, taskSetTemplateId, deviceId, ct), ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
        }
        catch (Exception ex) when (ex.IsHandledLocalUpdateFailure())
        {
            // Only exceptions that pass the IsHandledLocalUpdateFailure filter reach this handler,
            // and any other exception propagates to the caller. A
            // ServerUpdateSnapshotRejectedException is caught by the clause above and ignored, so
            // it never shows this message.
            Logger.LogError(ex, "Failed to create task -- Task Template Id: {TaskTemplateId}, Task Set Template Id: {TaskSetTemplateId}, Device Id: {DeviceId}",
                                taskTemplateId, taskSetTemplateId, deviceId);
            
            CrashHelper.TrackError(ex);
            
            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
        }
    }

    /// <summary>
    /// Returns true when an update was recorded or none was needed. Returns false when the task is
    /// missing or already completed, the user backs out of a screen, the snapshot is rejected, or a
    /// handled failure occurs.
    /// </summary>
    public async Task<bool> UpdateTask(
        long taskId,
        TaskStatus taskStatus,
        EntityCustomFieldsModel customFieldsModel = null,
        string additionalCompletionComment = null,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        
        await EventBus.Post(new LogMemoryEvent());
        
        try
        {
            return await DataActionExecutor.Run(
                async (dc, ct) =>
                {
                    return await DoUpdateTaskAsync(dc, taskId, taskStatus, customFieldsModel, additionalCompletionComment, ct);
                }, ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
            // A rejected snapshot is reported only through the false result, with no log entry or
            // message.
            return false;
        }
        catch (Exception ex) when (ex.IsHandledLocalUpdateFailure())
        {
            Logger.LogError(ex, "Failed to update task -- Task Id: {TaskId}, Task Status: {TaskStatus}", taskId, taskStatus);

            CrashHelper.TrackError(ex);
            
            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            
            return false;
        }
    }
    
    /// <summary>
    /// Resets a started task. resetToOpen decides whether a completed task goes back to Open
    /// instead of Paused; see DoResetTaskAsync.
    /// </summary>
    public async Task ResetTask(long taskId, bool resetToOpen = false, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        
        await EventBus.Post(new LogMemoryEvent());
        
        try
        {
            await DataActionExecutor.Run(
                async (dc, ct) => await DoResetTaskAsync(dc, taskId, resetToOpen, ct), ct);
        }
        catch (ServerUpdateSnapshotRejectedException)
        {
        }
        catch (Exception ex) when (ex.IsHandledLocalUpdateFailure())
        {
            Logger.LogError(ex, "Failed to reset task -- Task Id: {TaskId}", taskId);
            
            CrashHelper.TrackError(ex);
            
            await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
        }
    }
    
    /// <summary>
    /// Unlike the other entry points, this has no catch clauses and posts no LogMemoryEvent, so
    /// every exception from DoShowTaskAsync reaches the caller.
    /// </summary>
    public async Task ShowTask(long taskId, IImmutableStack<ViewModelBackStackEntry> backStack = null, Point formButtonLocation = default, CancellationToken ct = default) =>
        await DataActionExecutor.Run(async (dc, ct) => await DoShowTaskAsync(dc, taskId, backStack, formButtonLocation, ct), ct);

    /// <summary>
    /// Runs inside DataActionExecutor.Run. The template name serves both as an existence check and
    /// as the progress text.
    /// </summary>
    private async Task DoCreateTaskAsync(DataContext dc, long taskTemplateId, long taskSetTemplateId, long deviceId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var taskTemplateName = await dc.Set<TaskTemplate>()
            .Where(it => it.Id == taskTemplateId)
            .Select(it => it.Name)
            .FirstOrDefaultAsync(ct);

        // A missing template and a blank name are treated the same way. Whether CreateTask then
        // shows its error message depends on whether IsHandledLocalUpdateFailure accepts
        // InvalidOperationException.
        if (string.IsNullOrWhiteSpace(taskTemplateName))
        {
            throw new InvalidOperationException(nameof(taskTemplateName));
        }
        
        // Because of await using, the progress display stays up until the method returns, covering
        // both the snapshot execution and the event post.
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        
        pc.Report($"{AppResources.CreatingDeviceTask} {taskTemplateName}");
        
        // Requires an active user session, because UserId is read from HasUserSession.UserSession
        // without a null check.
        var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTaskServerAction, CreateDeviceTaskSnapshot>(dc, new CreateDeviceTaskLocalAction(HasUserSession, FileManager, userLocationService)
        {
            UserId = HasUserSession.UserSession.UserId,
            TaskTemplateId = taskTemplateId,
            TaskSetTemplateId = taskSetTemplateId,
            DeviceId = deviceId
        }, ct: ct);

        // A null result means nothing was recorded, so no UpdatesCreatedEvent is posted.
        if (result != null)
        {
            // The new task is found through the snapshot entity's Uuid, using the overload that
            // includes Device, to get the local Id the event needs.
            var task = await GetDeviceTaskAsync(dc, result.Snapshot.Action.Entity.Uuid, ct);

            if (task != null)
            {
                await EventBus.Post(new UpdatesCreatedEvent(
                new UpdateActionData(task.Id, UpdateActionType.Create, UpdateActionObject.DeviceTask, UpdateActionKind.Local)));
            }
        }
    }
    
    /// <summary>
    /// Works in stages: it rejects unusable tasks, skips work when nothing would change, lets the
    /// user edit the update, completes actionable prerequisite tasks, and finally records the
    /// update. Torque fields are written afterwards for qualifying completions.
    /// </summary>
    private async Task<bool> DoUpdateTaskAsync(
        DataContext dc,
        long taskId,
        TaskStatus taskStatus,
        EntityCustomFieldsModel customFieldsModel = null,
        string additionalCompletionComment = null,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        
        var task = await GetDeviceTaskAsync(dc, taskId, ct);
        
        // Completed tasks cannot be updated again, and that is signalled with false rather than an
        // exception.
        if (task is null || task.IsCompleted)
        {
            return false;
        }

        // Returns true before any screen is shown when the status is unchanged, no progress entry
        // is needed, and custom fields are absent or unchanged. Example: a Paused task whose
        // template disallows percent complete, updated to Paused with no custom fields, returns
        // true here.
        if (task.Status == taskStatus && !IsProgressRequired(task, taskStatus) && customFieldsModel?.HasChanges is not true)
        {
            return true;
        }
        
        // A null model, which can come from the update screen's result, aborts the update with
        // false.
        var taskUpdateModel = await ShowTaskUpdateIfNeededAsync(dc, task, taskStatus, ct);

        if (taskUpdateModel is null)
        {
            return false;
        }

        // Applies the same no-change test again, now also requiring that the user left the update
        // model unmodified.
        if (task.Status == taskStatus && !IsProgressRequired(task, taskStatus) && customFieldsModel?.HasChanges is not true && !taskUpdateModel.IsModified)
        {
            return true;
        }
        {
            // Asks for precondition warnings on this task and device. The block below runs only
            // when actionable preceding tasks exist; otherwise control goes straight to the check
            // after it.
            var preconditions = await new GetDeviceTaskPreconditionWarnings(HasUserSession, FileManager)
            {
                DeviceTaskId = taskId,
                DeviceId = task.Device.Id,
                UserId = HasUserSession.UserSession.UserId
            }.Execute(dc, ct);

        if (preconditions?.HasActionablePrecedingTasks == true)
        {            
            Logger.LogInformation("Displayed device task preconditions");
            
            // Shows the preconditions screen. A null view model or a null result ends the update
            // with false, and no prerequisite is touched.
            var viewModel = await navigator.Navigate<DeviceTaskPreconditionsViewModel, DeviceTaskPreconditionsViewModel.Parameter>(new DeviceTaskPreconditionsViewModel.Parameter
            {
                Model = preconditions,
                BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
            }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            
            if (viewModel is null)
            {
                return false;
            }

            preconditions = await viewModel.Result;

            if (preconditions is null)
            {
                return false;
            }

            // The description the user confirms becomes the main update's comment and the prefix
            // of every prerequisite's comment.
            taskUpdateModel.Comments = preconditions.Description;

            // Holds one entry per prerequisite attempted. An entry is null when
            // DoCreateUpdateAsync recorded nothing, and the list is posted in one event at the end
            // or in the catch below.
            var preconditionUpdateData = new List<UpdateActionData>();

            try
            {
                // Prerequisites are processed in batches of AppConstants.SqliteInChunkSize, so the
                // Contains query in the finally block receives a bounded id list.
                foreach (var tasks in preconditions.TasksToComplete().Chunk(AppConstants.SqliteInChunkSize))
                {
                    var taskIds = new List<long>();

                    try
                    {
                        // Each prerequisite is completed with its own fresh TaskUpdateModel, whose
                        // comment is the confirmed description followed by a fixed resource text,
                        // separated by a space.
                        foreach (var dependentTask in tasks)
                        {
                            var model = new TaskUpdateModel
                            {
                                Comments = $"{taskUpdateModel.Comments} {AppResources.StatusedBasedOnSuccessorWorkCompletion}",
                            };
                            
                            Logger.LogInformation("Create precondition task update");
                                
                            var updateData = await DoCreateUpdateAsync(dc, dependentTask.Id, dependentTask.Name, model, TaskStatus.Completed, ct: ct);

                            preconditionUpdateData.Add(updateData);

                            // Only prerequisites whose update was actually recorded become
                            // candidates for the torque write below.
                            if (updateData != null)
                            {
                                taskIds.Add(dependentTask.Id);
                            }
                        }
                    }
                    finally
                    {
                        // Because this is a finally block, torque writes are still attempted for
                        // the prerequisites already completed in this batch when a later
                        // completion throws. The exception then continues to the outer catch.
                        foreach (var chunkTaskIds in SqliteParameterChunker.Chunk(taskIds, 0))
                        {
                            Dictionary<long, long> taskIdToDeviceId = new();

                            try
                            {
                                // A single query per id chunk fetches each task's device id and
                                // template description. Torque eligibility is then decided in
                                // memory.
                                var rows = await dc.Set<DeviceTask>()
                                    .Where(it => chunkTaskIds.Contains(it.Id))
                                    .Select(it => new { it.Id, it.DeviceId, Description = it.TaskTemplate.Description })
                                    .ToListAsync(ct);

                                foreach (var row in rows)
                                {
                                    // Keeps a task only if BTE torque is enabled for its template
                                    // description and it has a device id. Ineligible tasks stay
                                    // out of the map and get no write.
                                    if (HasUserSession.IsBteTorqueEnabled(row.Description) && row.DeviceId is long deviceId)
                                    {
                                        taskIdToDeviceId[row.Id] = deviceId;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed lookup is only logged. Tasks not yet added to the map
                                // get no torque write, and the loop below still runs.
                                Logger.LogWarning(ex, "BTE torque eligibility lookup failed for prerequisite task batch");
                            }

                            // Visits the recorded ids in their completion order, limited to this
                            // chunk.
                            foreach (var dependentTaskId in taskIds.Where(chunkTaskIds.Contains))
                            {
                                try
                                {
                                    if (taskIdToDeviceId.TryGetValue(dependentTaskId, out var deviceId))
                                    {
                                        // The checkpoint is recorded before the progress display
                                        // opens. Each write gets its own progress display,
                                        // disposed at the end of the iteration.
                                        BteTorqueCustomFieldWriter.RecordCompletionCheckpoint(
                                            "DeviceTaskActionManager.PrerequisiteTorqueWrite.BeforeProgress",
                                            dependentTaskId);
                                        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
                                        pc.Report(AppResources.SavingDeviceUpdate);
                                        await bteTorqueCustomFieldWriter.WriteAsync(dependentTaskId, deviceId, pc, ct);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed write for one prerequisite is logged, and the loop
                                    // goes on to the next task.
                                    Logger.LogWarning(ex, "BTE torque write after precondition task completion failed for task {TaskId}", dependentTaskId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // When a batch fails, the prerequisite updates already created are still announced
                // before the original exception is rethrown. A failure of that post is only
                // logged, so it cannot replace the original exception.
                if (preconditionUpdateData.Count > 0)
                {
                    try
                    {
                        await EventBus.Post(new UpdatesCreatedEvent(preconditionUpdateData));
                    }
                    catch (Exception postEx)
                    {
                        Logger.LogWarning(postEx, "Failed to publish prerequisite updates event after precondition completion failure");
                    }
                }

                throw;
            }

            // On success, every prerequisite update is announced in a single event, including null
            // entries.
            await EventBus.Post(new UpdatesCreatedEvent(preconditionUpdateData));
        }
        }

        // A third no-change test that also requires empty comments. A confirmed precondition
        // description sets comments and therefore forces the update through.
        if (task.Status == taskStatus && !IsProgressRequired(task, taskStatus) && customFieldsModel?.HasChanges is not true && string.IsNullOrEmpty(taskUpdateModel.Comments))
        {
            return true;
        }

        // The extra completion comment applies only to Completed and is appended after a space.
        // Example: comments "Done" plus "Checked" gives "Done Checked", while empty comments give
        // just "Checked".
        if (taskStatus == TaskStatus.Completed && !string.IsNullOrEmpty(additionalCompletionComment))
        {
            taskUpdateModel.Comments = string.IsNullOrEmpty(taskUpdateModel.Comments)
                ? additionalCompletionComment
                : $"{taskUpdateModel.Comments} {additionalCompletionComment}";
        }

        // The main task update is recorded only after every prerequisite step has finished.
        await DoCreateUpdateWithAutoTransitionAsync(dc, task, taskUpdateModel, taskStatus, customFieldsModel, ct);

        // BTE torque written after device task update commits.
        if (taskStatus == TaskStatus.Completed && HasUserSession.IsBteTorqueEnabled(task.TaskTemplate?.Description) && task.DeviceId is long uploadDeviceId)
        {
            // Torque write failures here are logged only, so the method still returns true for an
            // update that was already recorded.
            try
            {
                BteTorqueCustomFieldWriter.RecordCompletionCheckpoint(
                    "DeviceTaskActionManager.TorqueWrite.BeforeProgress",
                    task.Id);
                await using var pc = await navigator.DisplayProgressAsync(ct: ct);
                pc.Report(AppResources.SavingDeviceUpdate);
                await bteTorqueCustomFieldWriter.WriteAsync(task.Id, uploadDeviceId, pc, ct);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "BTE torque write after task completion failed for task {TaskId}", task.Id);
            }
        }

        return true;
    }
    
    /// <summary>
    /// A dialog is needed only for UnableToPerform, which shows status reasons, or when progress
    /// entry is required. In every other case an empty TaskUpdateModel is returned without any UI.
    /// </summary>
    private async Task<TaskUpdateModel> ShowTaskUpdateIfNeededAsync(DataContext dc, DeviceTask task, TaskStatus taskStatus, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        
        // Read before the early return, although only the dialog path uses it. A missing setting
        // counts as not requiring a status reason.
        var instanceSetting = await dc.GetInstanceSettingAsync(ct);

        var isStatusReasonVisible = taskStatus == TaskStatus.UnableToPerform;

        var isProgressRequired = IsProgressRequired(task, taskStatus);

        if (!isStatusReasonVisible && !isProgressRequired)
        {
            return new TaskUpdateModel();
        }

        // Status reasons are loaded only when they will be shown; otherwise an empty list is
        // passed.
        var statusReasons = isStatusReasonVisible
            ? await GetUtpTaskStatusReasonsAsync(dc, ct)
            : [];
        
        return await ShowTaskUpdateAsync(dc, task, statusReasons, isStatusReasonVisible, instanceSetting?.RequireTaskStatusReason ?? false, isProgressRequired, ct);
    }

    /// <summary>
    /// Returns every reason for UnableToPerform, sorted by name for display.
    /// </summary>
    private static Task<List<TaskStatusReason>> GetUtpTaskStatusReasonsAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<TaskStatusReason>()
            .Where(it => it.Status == TaskStatus.UnableToPerform)
            .OrderBy(it => it.Name)
            .ToListAsync(ct);
    }
    
    /// <summary>
    /// Builds the update model from the task, session and permissions, then waits for the
    /// TaskUpdateViewModel result.
    /// </summary>
    private async Task<TaskUpdateModel> ShowTaskUpdateAsync(
        DataContext dc,
        DeviceTask task,
        IList<TaskStatusReason> statusReasons,
        bool isStatusReasonVisible,
        bool isStatusReasonRequired,
        bool isProgressRequired,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        
        // Time-and-material permissions are loaded only for tasks linked to an Sr. Without one,
        // both activity flags below become false.
        var timeAndMaterialPermissions = task.SrId is long caseId && activityActionDataProvider is not null
            ? await new GetTimeAndMaterialPermissionsAction(activityActionDataProvider)
            {
                UserId = HasUserSession.UserSession.UserId,
                CaseId = caseId
            }.Execute(dc, ct)
            : null;
        
        // Comments become mandatory only when reasons are visible but none exist. Any available
        // reason makes selecting one mandatory. Example: UnableToPerform with zero reasons gives
        // comments required and reason not required, unless the instance setting requires it; with
        // three reasons, the reason is required and comments are not.
        var isCommentsRequired = isStatusReasonVisible && !statusReasons.Any();
        isStatusReasonRequired = isStatusReasonRequired || statusReasons.Any();
        var isBackdatingEnabled = HasUserSession.IsBackdatingEnabled();
        var canCreateBillableLabor = timeAndMaterialPermissions?.CanCreateBillableActivity ?? false;

        // The using declaration disposes this model when the method returns, which is after the
        // view model's result has been awaited.
        using var updateModel = new TaskUpdateModel
        {
            IsCommentsRequired = isCommentsRequired,
            StatusReasons = statusReasons,
            IsStatusReasonVisible = isStatusReasonVisible,
            IsStatusReasonRequired = isStatusReasonRequired,
            IsProgressRequired = isProgressRequired,
            Progress = task.Progress,
            IsBackdatingEnabled = isBackdatingEnabled,
            CanCreateBillableLabor = canCreateBillableLabor,
            ContractId = task.Sr?.ContractId,
        };
        var taskModel = new EntityTaskListModel.Model(task, task.Device);
        updateModel.TaskModel = taskModel;
        updateModel.Title = AppResources.TaskUpdate;
        updateModel.EffectiveTime = HasUserSession.GetLastUsedEffectiveTime();
        updateModel.CanCreateActivity = timeAndMaterialPermissions?.CanCreateActivity ?? false;

        var viewModel = await navigator.Navigate<TaskUpdateViewModel, TaskUpdateViewModel.Parameter>(new TaskUpdateViewModel.Parameter
        {
            TaskUpdateModel = updateModel,
            BackStack = navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
        // When navigation yields no view model, an empty model is returned instead of null, so the
        // caller continues as if nothing was edited.
        if (viewModel is null)
        {
            return new TaskUpdateModel();
        }
        
        return await viewModel.Result;
    }

    /// <summary>
    /// Returns null when the snapshot processor recorded nothing. Otherwise it creates thumbnails
    /// for the snapshot's updates and returns Edit data for the event.
    /// </summary>
    private async Task<UpdateActionData> DoCreateUpdateAsync(
        DataContext dc,
        long taskId,
        string taskName,
        TaskUpdateModel taskUpdateModel,
        TaskStatus taskStatus,
        EntityCustomFieldsModel customFieldsModel = null,
        CancellationToken ct = default)
    {
        await using var pc = await navigator.DisplayProgressAsync(ct: ct);

        pc.Report($"{AppResources.SavingDeviceTaskUpdate} {taskName}");

        var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTaskUpdateServerAction, CreateDeviceTaskUpdateSnapshot>(dc, new CreateDeviceTaskUpdateLocalAction(HasUserSession, FileManager, userLocationService)
        {
            UserId = HasUserSession.UserSession.UserId,
            EntityId = taskId,
            CustomFields = customFieldsModel,
            Status = taskStatus,
            TaskUpdateModel = taskUpdateModel
        }, ct: ct);

        if (result == null)
        {
            return null;
        }

        var updates = result.Snapshot.Updates;

        await CreateThumbnails(dc, updates, ct);
        
        return new UpdateActionData(taskId, UpdateActionType.Edit, UpdateActionObject.DeviceTask, UpdateActionKind.Local);
    }

    private async Task DoCreateUpdateWithAutoTransitionAsync(
        DataContext dc,
        DeviceTask task,
        TaskUpdateModel taskUpdateModel,
        TaskStatus taskStatus,
        EntityCustomFieldsModel customFieldsModel = null,
        CancellationToken ct = default)
    {
        Logger.LogInformation("Create update with auto transition");

        // The device state is captured before the update so the change made by the update can be
        // detected afterwards.
        var initialDeviceStateId = task.Device.StateId;
        var updateActionData = await DoCreateUpdateAsync(dc, task.Id, task.GetName(), taskUpdateModel, taskStatus, customFieldsModel, ct);

        // Only completions refresh the border colour cache.
        if (taskStatus == TaskStatus.Completed)
        {
            await deviceBorderColorCacheManager.UpdateCacheAsync(task.DeviceId, ct);
        }

        // The event carries whatever DoCreateUpdateAsync returned, including null.
        await EventBus.Post(new UpdatesCreatedEvent(updateActionData));

        // Skips the asset transition when recording the update already changed the tracked
        // device's state. Example: a state going from 3 to 5 is logged and the method returns.
        if (task.Device.StateId != initialDeviceStateId)
        {
            Logger.LogInformation(
                "Skipping asset auto-transition lookup for device {DeviceId} because task completion changed its state from {InitialStateId} to {CurrentStateId}",
                task.Device.Id,
                initialDeviceStateId,
                task.Device.StateId);

            return;
        }

        // Looks for an automatic transition that requires an asset. A null result means no
        // transition is offered.
        var assetTransition = await new GetDeviceAutomaticTransitionAction(FileManager, HasUserSession)
        {
            DeviceId = task.Device.Id,
            DeviceTaskId = task.Id,
            RequiresAsset = true,
            DeviceTask = task,
            UserId = HasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        if (assetTransition == null)
        {
            return;
        }

        // The transition itself, including any UI, is left to the device action manager.
        await deviceActionManager.CreateDeviceAssetTransition(task.Device.Id, assetTransition.Id, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }
    
    /// <summary>
    /// Does nothing when the task is missing or not started, so no progress display or event
    /// appears.
    /// </summary>
    private async Task DoResetTaskAsync(DataContext dc, long taskId, bool resetToOpen, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        
        var task = await GetDeviceTaskAsync(dc, taskId, ct);

        if (task is null)
        {
            return;
        }

        if (!task.IsStarted)
        {
            return;
        }

        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
        
        pc.Report(AppResources.SavingDeviceTaskReset + " " + task.Name);
        
        // A completed task goes back to Paused unless resetToOpen is set. Every other case resets
        // to Open: for example, an InProgress task goes to Open, and a Completed task with
        // resetToOpen set also goes to Open.
        var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<ResetDeviceTaskServerAction, ResetDeviceTaskSnapshot>(dc, new ResetDeviceTaskLocalAction(HasUserSession, FileManager, userLocationService)
        {
            UserId = HasUserSession.UserSession.UserId,
            EntityId = task.Id,
            Status = task.Status == TaskStatus.Completed && !resetToOpen
                ? TaskStatus.Paused
                : TaskStatus.Open
        }, ct: ct);
        
        // Cache refresh, torque clearing and the event happen only when the reset was recorded.
        // Torque clearing reuses the progress display opened above.
        if (result != null)
        {
            await deviceBorderColorCacheManager.UpdateCacheAsync(task.DeviceId, ct);

            if (TorqueManagementConfiguration.IsBteTorqueEnabled(task.TaskTemplate?.Description) && task.DeviceId is long taskDeviceId)
            {
                try
                {
                    await bteTorqueCustomFieldWriter.ClearTorqueFieldsAsync(task.Id, taskDeviceId, pc, ct);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "BTE torque clear after task reset failed for task {TaskId}", task.Id);
                }
            }
            
            await EventBus.Post(new UpdatesCreatedEvent(
            new UpdateActionData(taskId, UpdateActionType.Edit, UpdateActionObject.DeviceTask, UpdateActionKind.Local)));
        }
    }
    
    /// <summary>
    /// Picks the screen for a task in a fixed order: the torque or termination details list on
    /// Apple, the details list for completed or PowerDb tasks, the form for tasks that have a form
    /// but no editable custom fields, and the actions screen otherwise.
    /// </summary>
    private async Task DoShowTaskAsync(DataContext dc, long taskId, IImmutableStack<ViewModelBackStackEntry> backStack = null, Point formButtonLocation = default, CancellationToken ct = default)
    {
        var task = await DeviceTaskExtensions.GetDeviceTaskListDetails(dc.Set<DeviceTask>())
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);

        if (task == null)
        {
            return;
        }

        // Termination UI is decided from the description of the device's type. A task without a
        // device passes null.
        var usesTerminationUi = TorqueManagementConfiguration.UsesTerminationUi(
            await dc.Set<Device>()
                .Where(it => it.Id == task.DeviceId)
                .Select(it => it.Type.Description)
                .FirstOrDefaultAsync(ct));

        if (usesTerminationUi
            || HasUserSession.IsBteTorqueEnabled(task.TaskTemplate?.Description))
        {
            // On other platforms this branch falls through to the checks below.
            if (AppDeviceIdiom.IsApple)
            {
                await navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(new BaseTaskDetailsListViewModel.Parameter
                {
                    EntityId = taskId,
                    BackStack = backStack,
                    FormButtonLocation = formButtonLocation
                }, ViewPresenterOptionsProvider.GetOptions(), ct);
                return;
            }
        }

        if (task.Status.IsCompleted()
            || task.GetFormType() == WorkFormType.PowerDb)
        {
            await navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(new BaseTaskDetailsListViewModel.Parameter
            {
                EntityId = taskId,
                BackStack = backStack,
                FormButtonLocation = formButtonLocation
            }, ViewPresenterOptionsProvider.GetOptions(), ct);
            return;
        }

        if (task.HasForm && !task.HasEditableCustomFields())
        {
            // A missing local user for the session throws instead of defaulting to read-only.
            var user = await dc.GetUserForSyncIdAsync(HasUserSession.UserSession.UserId, ct)
                       ?? throw new InvalidOperationException("user");

            var displayType = task.CanBeUpdated(user)
                ? FormDisplayType.Editable
                : FormDisplayType.ReadOnly;

            await formManager.ShowDeviceTaskForm(dc, taskId, formDisplayType: displayType, ct: ct);
            return;
        }

        await navigator.Navigate<DeviceTaskActionsViewModel, DeviceTaskActionsViewModel.Parameter>(new DeviceTaskActionsViewModel.Parameter
        {
            TaskId = taskId,
            BackStack = backStack
        }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Progress entry is needed only for InProgress or Paused, and only when the template allows
    /// percent complete. A template that was not loaded counts as disallowing it.
    /// </summary>
    private static bool IsProgressRequired(DeviceTask task, TaskStatus status) =>
        status is TaskStatus.InProgress or TaskStatus.Paused && (task.TaskTemplate?.AllowPercentComplete ?? false);
    
    /// <summary>
    /// Includes only Device, and is used to find a newly created task by its Uuid.
    /// </summary>
    private static Task<DeviceTask> GetDeviceTaskAsync(DbContext dc, string taskUuid, CancellationToken ct)
    {
        return dc.Set<DeviceTask>()
            .Include(it => it.Device)
            .FirstOrDefaultAsync(it => it.Uuid == taskUuid, ct);
    }
    
    /// <summary>
    /// Includes TaskTemplate, Device and Sr.Assigned. IsProgressRequired and the torque checks read
    /// the template from this loaded task.
    /// </summary>
    private static Task<DeviceTask> GetDeviceTaskAsync(DbContext dc, long taskId, CancellationToken ct)
    {
        return dc.Set<DeviceTask>()
            .Include(it => it.TaskTemplate)
            .Include(it => it.Device)
            .Include(it => it.Sr.Assigned)
            .FirstOrDefaultAsync(it => it.Id == taskId, ct);
    }
}
