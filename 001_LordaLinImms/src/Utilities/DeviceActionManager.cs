/*
 * Runs device updates, device transitions and device asset changes. Each public entry point posts
 * a LogMemoryEvent, does its work inside DataActionExecutor.Run, and turns known failures into a
 * user message or a null result. A transition passes through a series of gates, any of which can
 * end the flow quietly by returning null or false: asset routing, precondition warnings, a
 * transition details form, a custom fields screen and a PM task form. The private Do* methods
 * build a local action and hand it to ServerUpdateSnapshotProcessor.ExecuteAndEnqueue. When a
 * result comes back they create thumbnails for the snapshot's update records and post
 * UpdatesCreatedEvent so listeners can refresh. Transition and PM task lookups are cached per
 * session.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;


namespace LordaLin.Imms.Utilities
{
    public sealed class DeviceActionManager(
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IEventBus eventBus,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IServerUpdateSnapshotProcessor serverUpdateSnapshotProcessor,
        IPmTaskWorkflowManager pmTaskWorkflowManager,
        IUserLocationService userLocationService,
        ISnapOnTorqueCaptureSession torqueCaptureSession,
        IBteTorqueCustomFieldWriter bteTorqueCustomFieldWriter)
        : EntityActionManager(dataActionExecutor, fileManager, hasUserSession, serverUpdateSnapshotProcessor, eventBus), IDeviceActionManager
    {
        /// <summary>
        /// These five dependencies are null-checked into fields here. The other constructor
        /// arguments go straight to EntityActionManager, whose DataActionExecutor, EventBus,
        /// HasUserSession, ServerUpdateSnapshotProcessor, FileManager and Logger members are used
        /// throughout this class.
        /// </summary>
        private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        private readonly IPmTaskWorkflowManager pmTaskWorkflowManager = pmTaskWorkflowManager ?? throw new ArgumentNullException(nameof(pmTaskWorkflowManager));
        private readonly IUserLocationService userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
        private readonly ISnapOnTorqueCaptureSession torqueCaptureSession = torqueCaptureSession ?? throw new ArgumentNullException(nameof(torqueCaptureSession));
        private readonly IBteTorqueCustomFieldWriter bteTorqueCustomFieldWriter = bteTorqueCustomFieldWriter ?? throw new ArgumentNullException(nameof(bteTorqueCustomFieldWriter));

        /// <summary>
        /// Entry point for a plain device update or a transition. Returns null whenever the user
        /// cancels, a gate stops the flow, or a handled failure occurs. A non-null result depends
        /// on the inner path, which only returns the action data when the caller supplies a
        /// progress context.
        /// </summary>
        public async Task<UpdateActionData?> CreateDeviceUpdate(DeviceUpdateModel model, ProgressContext? pc = null, IViewPresenterOptions? options = null, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            ct.ThrowIfCancellationRequested();

            // Posted before any data work in every public operation, so memory use is logged at
            // the start of each user-triggered update.
            await EventBus.Post(new LogMemoryEvent());

            try
            {
                // The executor supplies the data context and a cancellation token to the lambda.
                // All queries, the UI gates and the enqueue step of this flow share that one
                // context.
                return await DataActionExecutor.Run(async (dc, ct) =>
                {
                    return await DoCreateDeviceUpdateAsync(dc, model, pc, options, ct);
                }, ct);
            }
            catch (ServerUpdateSnapshotRejectedException)
            {
                return null;
            }
            catch (DeviceTransitionStatusDependencyException exception)
            {
                // This exception carries its own text for the user, so that text is shown rather
                // than the generic error string.
                await navigator.NavigateMessage(exception.UserMessage, ct: ct);
                return null;
            }
            catch (Exception exception) when (exception.IsHandledLocalUpdateFailure() || exception is NullReferenceException)
            {
                Logger.LogError(exception, "Failed to create device update");
                CrashHelper.TrackError(exception);
                await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
                return null;
            }
        }

        /// <summary>
        /// Creates a transition from a model already filled in by the asset transition screen. It
        /// has no return value, so the caller sees failures only as the messages shown here.
        /// </summary>
        public async Task CreateDeviceAssetUpdate(DeviceAssetTransitionModel model, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            ct.ThrowIfCancellationRequested();

            await EventBus.Post(new LogMemoryEvent());

            try
            {
                await DataActionExecutor.Run(async (dc, ct) =>
                {
                    await DoCreateDeviceAssetUpdateAsync(dc, model, ct);
                }, ct);
            }
            catch (ServerUpdateSnapshotRejectedException)
            {
            }
            catch (DeviceTransitionStatusDependencyException exception)
            {
                await navigator.NavigateMessage(exception.UserMessage, ct: ct);
            }
            catch (Exception exception) when (exception.IsLocalUpdateConflict())
            {
                Logger.LogError(exception, "Failed to create device asset update");
                CrashHelper.TrackError(exception);
                await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileTryingToCreateAnUpdate, ct: ct);
            }
        }

        /// <summary>
        /// Removes the device's asset through a queued local and server action pair. A rejected
        /// snapshot is ignored silently, and local update conflicts produce a removal-specific
        /// message.
        /// </summary>
        public async Task RemoveAsset(long deviceId, DeviceAssetRemoveModel model, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            ct.ThrowIfCancellationRequested();

            await EventBus.Post(new LogMemoryEvent());

            try
            {
                await DataActionExecutor.Run(async (dc, ct) =>
                {
                    await DoRemoveDeviceAssetAsync(dc, deviceId, model, ct);
                }, ct);
            }
            catch (ServerUpdateSnapshotRejectedException)
            {
            }
            catch (Exception exception) when (exception.IsLocalUpdateConflict())
            {
                Logger.LogError(exception, "Failed to remove asset from the device");
                CrashHelper.TrackError(exception);
                await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileRemovingAssetFromDevice, ct: ct);
            }
        }

        /// <summary>
        /// Mirrors RemoveAsset for choosing an asset. The inner method does nothing when the device
        /// does not support assets.
        /// </summary>
        public async Task SelectAsset(long deviceId, DeviceAssetSelectModel model, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(model);
            ct.ThrowIfCancellationRequested();

            await EventBus.Post(new LogMemoryEvent());

            try
            {
                await DataActionExecutor.Run(async (dc, ct) =>
                {
                    await DoSelectDeviceAssetAsync(dc, deviceId, model, ct);
                }, ct);
            }
            catch (ServerUpdateSnapshotRejectedException)
            {
            }
            catch (Exception exception) when (exception.IsLocalUpdateConflict())
            {
                Logger.LogError(exception, "Failed to select asset for the device");
                CrashHelper.TrackError(exception);
                await navigator.NavigateMessage(AppConstants.Strings.ErrorOccurredWhileSelectingAssetForDevice, ct: ct);
            }
        }

        /// <summary>
        /// Decides between a plain transition and the asset transition screen, based on whether the
        /// device supports assets.
        /// </summary>
        public async Task CreateDeviceAssetTransition(long deviceId, long transitionId, IViewPresenterOptions? options = null, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            await EventBus.Post(new LogMemoryEvent());

            // Runs as its own executor call before any navigation. A missing context counts as no
            // asset support, because null == true is false.
            var supportsAssets = await DataActionExecutor.Run(async (dc, ct) =>
            {
                var context = await DeviceQueries.GetDeviceAssetTransitionContextAsync(dc, deviceId, ct);
                return context?.SupportsAssets == true;
            }, ct);

            if (!supportsAssets)
            {
                // Devices without asset support fall back to the normal update flow. Backdating
                // state and the last used effective time come from the user session.
                await CreateDeviceUpdate(new DeviceUpdateModel
                {
                    DeviceId = deviceId,
                    TransitionId = transitionId,
                    IsBackdatingEnabled = HasUserSession.IsBackdatingEnabled(),
                    EffectiveTime = HasUserSession.GetLastUsedEffectiveTime()
                }, options: options, ct: ct);

                return;
            }

            // SkipDataCreation is set because the returned model is persisted below through
            // CreateDeviceAssetUpdate rather than by the screen.
            var result = await navigator.Navigate<DeviceAssetTransitionViewModel, DeviceAssetTransitionViewModel.Parameter>(new DeviceAssetTransitionViewModel.Parameter
            {
                DeviceId = deviceId,
                TransitionId = transitionId,
                SkipDataCreation = true
            }, options, ct);
            // A null view model or a null result both mean the user backed out, so nothing is
            // created.
            if (result == null)
            {
                return;
            }

            var model = await result.Result;
            if (model == null)
            {
                return;
            }

            await CreateDeviceAssetUpdate(model, ct);
        }

        /// <summary>
        /// Orchestrates the transition gates for one update. A missing TransitionId skips all gates
        /// and saves a plain device update.
        /// </summary>
        private async Task<UpdateActionData?> DoCreateDeviceUpdateAsync(DataContext dc, DeviceUpdateModel model, ProgressContext? pc, IViewPresenterOptions? options, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            if (!model.TransitionId.HasValue)
            {
                return await DoCreateDeviceUpdateAsync(dc, model, transitionDetailsModel: null, pc, options, ct);
            }

            // The cached query skips disabled transitions, so a disabled or unknown id throws
            // here.
            var transition = await GetTransitionAsync(dc, model.TransitionId.Value, ct)
                ?? throw new InvalidOperationException("transition");

            // Disposed when this method returns. Any model returned by the details form is used in
            // its place further down.
            using var transitionDetailsModel = new TransitionDetailsModel();
            transitionDetailsModel.Transition = transition;
            // The release date field is shown or required only when the target state says so. A
            // null target leaves both flags false.
            transitionDetailsModel.IsExpectedReleaseDateVisible = transition.Target?.AllowsReleaseDate == true;
            transitionDetailsModel.IsExpectedReleaseDateRequired = transition.Target?.RequiresReleaseDate == true;

            transitionDetailsModel.Description = model.TransitionDescription;

            // Undo transitions skip asset routing, warnings, the details form, the custom fields
            // screen and the PM task check, and save at once.
            if (transition.Undo)
            {
                return await DoCreateDeviceUpdateAsync(dc, model, transitionDetailsModel, pc, options, ct);
            }

            var device = await DeviceQueries.GetDeviceAssetTransitionContextAsync(dc, model.DeviceId, ct)
                ?? throw new InvalidOperationException("device");

            // Sends the flow to the asset transition screen when the device supports assets and
            // the asset state does not fit the target. Example: a target that requires an asset
            // with AssetId null reroutes, as does any replacement transition. A device holding
            // AssetId 5 with a target that does not require an asset also reroutes. A device
            // holding an asset and moving to a target that requires one continues here.
            if (device.SupportsAssets &&
                ((transition.TargetRequiresAsset && (!device.AssetId.HasValue || transition.IsReplacementTransition)) ||
                (!transition.TargetRequiresAsset && device.AssetId.HasValue)))
            {
                // This starts a separate asset transition flow from inside the current executor
                // call, and this path then returns null.
                await CreateDeviceAssetTransition(model.DeviceId, transition.Id, options, ct);

                return null;
            }

            // False means the user cancelled the warnings, or a completed precondition task
            // already produced a device update, so no transition is saved.
            if (!await ShowDeviceTransitionWarningsIfNeededAsync(dc, model, transitionDetailsModel, options, ct))
            {
                return null;
            }

            var updatedTransitionDetailsModel = transitionDetailsModel;

            // The details form runs only when the model asks for it. A null result means the user
            // cancelled.
            if (transitionDetailsModel.ShowTransitionDetailsForm)
            {
                updatedTransitionDetailsModel = await ShowTransitionDetailsAsync(transitionDetailsModel, options, ct);

                if (updatedTransitionDetailsModel == null)
                {
                    return null;
                }
            }

            // A caller that already supplies custom fields skips this lookup and the screen
            // entirely.
            if (model.CustomFieldsModel == null)
            {
                var getCustomFieldsAction = new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
                {
                    Entity = new DeviceCustomFieldsEntity(HasUserSession, model.DeviceId),
                    UserSyncId = HasUserSession.UserSession.UserId,
                    Transition = transition,
                    FileManager = FileManager
                };

                var getCustomFieldsResult = await getCustomFieldsAction.Execute(dc, ct);
                // The custom fields screen opens when the transition has any custom field groups
                // or when backdating is enabled. The latter allows an effective time to be chosen
                // even with no fields.
                if (getCustomFieldsResult.GroupTypeMap.Any() || HasUserSession.IsBackdatingEnabled())
                {
                    var result = await navigator.Navigate<DeviceCustomFieldsViewModel, DeviceCustomFieldsViewModel.Parameter>(new DeviceCustomFieldsViewModel.Parameter
                    {
                        DeviceId = model.DeviceId,
                        TransitionId = model.TransitionId,
                        BackStack = navigator.GetBackStack()
                    }, options, ct);
                    if (result == null)
                    {
                        return null;
                    }

                    var m = await result.Result;
                    if (m == null)
                    {
                        return null;
                    }

                    // Only the custom fields are taken from the screen's model. The rest of the
                    // update model stays as the caller built it.
                    model.CustomFieldsModel = m.CustomFieldsModel;
                }
            }

            // Picks the earliest-created incomplete PM task on the device that IsReal does not
            // match against this transition's name. Null entries are skipped. The list comes from
            // the per-session cache.
            var pmTask = (await GetPmTasksAsync(dc, model.DeviceId, ct))
                .Where(it => it != null && it.IsIncomplete && !it.IsReal(transition.Name))
                .MinBy(it => it.Created);

            if (pmTask != null)
            {
                // The form title is the case label plus the service request number, or the
                // not-available text when there is no request.
                var status = await pmTaskWorkflowManager.ShowForm(pmTask.Id, AppResources.Case + " " + (pmTask.Sr?.Number ?? AppResources.NotAvailable), null, FormDisplayType.Editable, ct);
                // The transition proceeds only when the PM task form reports Completed. Any other
                // status cancels it.
                if (status != TaskStatus.Completed)
                {
                    return null;
                }
            }

            // Reaches the progress overload with the details model, which may be the one returned
            // from the form.
            return await DoCreateDeviceUpdateAsync(dc, model, updatedTransitionDetailsModel, pc, options, ct);
        }

        private async Task DoRemoveDeviceAssetAsync(DataContext dc, long deviceId, DeviceAssetRemoveModel model, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            // The progress display stays open until the method ends and is disposed by await
            // using, including when an exception is thrown.
            await using var pc = await navigator.DisplayProgressAsync(ct: ct);

            pc.Report("Removing Asset from the Device");

            var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<DeviceAssetRemoveServerAction, DeviceAssetRemoveSnapshot>(dc, new DeviceAssetRemoveLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = deviceId,
                Model = model
            }, ct: ct);

            // A null result means nothing was enqueued, so no UpdatesCreatedEvent is posted.
            if (result != null)
            {
                await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(deviceId, UpdateActionType.Edit, UpdateActionObject.Device)));
            }
        }

        private async Task DoSelectDeviceAssetAsync(DataContext dc, long deviceId, DeviceAssetSelectModel model, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var context = await DeviceQueries.GetDeviceAssetTransitionContextAsync(dc, deviceId, ct);
            // Exits before showing progress when the context is missing or the device does not
            // support assets.
            if (context?.SupportsAssets != true)
            {
                return;
            }

            await using var pc = await navigator.DisplayProgressAsync(ct: ct);

            pc.Report("Selecting Asset for the Device");

            var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<DeviceAssetSelectServerAction, DeviceAssetSelectSnapshot>(dc, new DeviceAssetSelectLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = deviceId,
                Model = model
            }, ct: ct);

            if (result != null)
            {
                await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(deviceId, UpdateActionType.Edit, UpdateActionObject.Device)));
            }
        }

        private async Task DoCreateDeviceAssetUpdateAsync(DataContext dc, DeviceAssetTransitionModel model, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var context = await DeviceQueries.GetDeviceAssetTransitionContextAsync(dc, model.Device.Id, ct);
            // The asset model goes into the local action only for devices that support assets.
            // Otherwise the transition is created without asset data.
            var supportsAssets = context?.SupportsAssets == true;

            await using var pc = await navigator.DisplayProgressAsync(ct: ct);

            pc.Report(AppResources.CreatingDeviceAssetTransition + " " + model.Transition.Name);

            var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTransitServerAction, CreateDeviceTransitSnapshot>(dc, new CreateDeviceTransitLocalAction(HasUserSession, FileManager)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = model.Device.Id,
                TransitionId = model.Transition.Id,
                StateReasonId = model.TargetStateReason?.Id,
                ExpectedReleaseDate = model.ExpectedReleaseDate,
                DeviceAssetTransitionModel = supportsAssets ? model : null,
                CustomFields = model.CustomFieldsModel
            }, ct: ct);

            if (result != null)
            {
                // Assumes a successful snapshot always carries a non-null Updates set.
                var updates = result.Snapshot.Updates!;

                await CreateThumbnails(dc, updates, ct);

                await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(model.Device.Id, UpdateActionType.Edit, UpdateActionObject.Device)));
            }
        }

        /// <summary>
        /// Picks the progress message and the way progress is shown. A transition message appends
        /// the transition name to the saving-transition text.
        /// </summary>
        private async Task<UpdateActionData?> DoCreateDeviceUpdateAsync(DataContext dc, DeviceUpdateModel model, TransitionDetailsModel? transitionDetailsModel, ProgressContext? pc, IViewPresenterOptions? options, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var progressMessage = transitionDetailsModel is null ?
                AppResources.SavingDeviceUpdate :
                AppResources.SavingDeviceTransition + " " + transitionDetailsModel.Transition.Name;

            // With a caller-supplied progress context, progress is reported there and the action
            // data is returned. In this path no UpdatesCreatedEvent is posted here.
            if (pc != null)
            {
                pc.Report(progressMessage);

                return await DoCreateDeviceUpdateAsync(dc, model, transitionDetailsModel, ct);
            }

            // Without a supplied context, a progress display of its own is opened and disposed
            // when this method ends.
            await using var progressContext = await navigator.DisplayProgressAsync(options, ct);

            progressContext.Report(progressMessage);

            var action = await DoCreateDeviceUpdateAsync(dc, model, transitionDetailsModel, ct);

            // In this path the result goes out through UpdatesCreatedEvent, and the method returns
            // null to its caller.
            await EventBus.Post(new UpdatesCreatedEvent(action));

            return null;
        }

        /// <summary>
        /// Enqueues the actual update. A null details model means a plain device update. Otherwise
        /// a transit action is built using the transition id, state reason and release date.
        /// </summary>
        private async Task<UpdateActionData?> DoCreateDeviceUpdateAsync(DataContext dc, DeviceUpdateModel model, TransitionDetailsModel? transitionDetailsModel, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            ISet<EntityUpdateRecord> updates;
            if (transitionDetailsModel is null)
            {
                var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceUpdateServerAction, CreateDeviceUpdateSnapshot>(dc, new CreateDeviceUpdateLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = model.DeviceId,
                    DeviceUpdateModel = model,
                    CustomFields = model.CustomFieldsModel
                }, ct: ct);

                // Null from the snapshot processor means nothing was enqueued, so no thumbnails
                // are made and null is returned.
                if (result == null)
                {
                    return null;
                }

                updates = result.Snapshot.Updates!;
            }
            else
            {
                var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTransitServerAction, CreateDeviceTransitSnapshot>(dc, new CreateDeviceTransitLocalAction(HasUserSession, FileManager)
                {
                    UserId = HasUserSession.UserSession.UserId,
                    EntityId = model.DeviceId,
                    TransitionId = transitionDetailsModel.Transition.Id,
                    CustomFields = model.CustomFieldsModel,
                    DeviceUpdateModel = model,
                    Description = model.Comment ?? transitionDetailsModel.Description,
                    StateReasonId = transitionDetailsModel.StateReason?.Id,
                    ExpectedReleaseDate = transitionDetailsModel.ExpectedReleaseDate
                }, ct: ct);

                if (result == null)
                {
                    return null;
                }

                updates = result.Snapshot.Updates!;
            }

            await CreateThumbnails(dc, updates, ct);

            // Always reports an edit on the device, whether a plain update or a transition was
            // saved.
            return new UpdateActionData(model.DeviceId, UpdateActionType.Edit, UpdateActionObject.Device);
        }

        /// <summary>
        /// Shows device transition precondition warnings and optionally completes tasks linked to those warnings.
        /// Returns false when the transition should be cancelled; returns true when the flow can continue.
        /// </summary>
        private async Task<bool> ShowDeviceTransitionWarningsIfNeededAsync(DataContext dc, DeviceUpdateModel model, TransitionDetailsModel transitionDetailsModel, IViewPresenterOptions? options, CancellationToken ct)
        {
            // Disposed when the method returns, after the precondition screen has used it.
            using var preconditionsModel = await new GetDeviceTransitionPreconditionWarnings(HasUserSession, FileManager)
            {
                DeviceId = model.DeviceId,
                TransitionId = transitionDetailsModel.Transition.Id
            }.Execute(dc, ct);

            // No warnings, or no model at all, lets the transition continue without showing
            // anything.
            if (preconditionsModel == null || !preconditionsModel.HasPreconditions)
            {
                return true;
            }

            // Backing out of the precondition screen, or closing it without a result, cancels the
            // transition.
            var preconditionsViewModel = await navigator.Navigate<DeviceTaskPreconditionsViewModel, DeviceTaskPreconditionsViewModel.Parameter>(new DeviceTaskPreconditionsViewModel.Parameter
            {
                Model = preconditionsModel,
                BackStack = navigator.GetBackStack()
            }, options, ct);

            if (preconditionsViewModel == null)
            {
                return false;
            }

            var result = await preconditionsViewModel.Result;
            if (result == null)
            {
                return false;
            }

            // The description entered on the precondition screen replaces the transition
            // description for the rest of the flow.
            transitionDetailsModel.Description = result.Description;

            var tasks = result.TasksToComplete().ToList();
            var statusUpdatedTaskIdByUpdate = new HashSet<long>();
            // Queries the ids in chunks to find tasks already marked Completed in the database, so
            // they are not updated again.
            foreach (var chunk in SqliteParameterChunker.Chunk(tasks.Select(it => it.Id), 0))
            {
                // This name refers to the same set as statusUpdatedTaskIdByUpdate. Completed ids
                // found in the database are added to the set that the loop below checks and
                // extends.
                var excludedDeviceTaskIds = statusUpdatedTaskIdByUpdate;
                var completedDeviceTaskIds = await dc.Set<DeviceTask>()
                    .Where(it => chunk.Contains(it.Id) && it.Status == TaskStatus.Completed)
                    .Select(it => it.Id)
                    .ToListAsync(ct);

                excludedDeviceTaskIds.UnionWith(completedDeviceTaskIds);
            }

            // Each remaining task is marked Completed through its own queued task update, in the
            // order TasksToComplete returned them.
            foreach (var task in tasks)
            {
                if (statusUpdatedTaskIdByUpdate.Contains(task.Id))
                {
                    continue;
                }

                // Every task update comment is the precondition description followed by the
                // successor-completion text.
                var taskDescription = result.Description + " " + AppResources.StatusedBasedOnSuccessorWorkCompletion;

                var (status, shouldRequestSecondaryCustomFields) = await DoCreateTaskUpdateAsync(
                    dc,
                    task.Id,
                    task.Name,
                    taskDescription,
                    TaskStatus.Completed,
                    options: options,
                    ct: ct);

                // Recording successful ids guards against a task id listed twice being updated
                // twice.
                if (status)
                {
                    statusUpdatedTaskIdByUpdate.Add(task.Id);
                }

                // Captured torque data is written only after a successful completion, and only
                // when the session has the torque feature active.
                if (status && HasUserSession.IsBteTorqueFunctionalityActive() && torqueCaptureSession.HasCapturedData(task.Id))
                {
                    try
                    {
                        await using var pc = await navigator.DisplayProgressAsync(ct: ct);
                        pc.Report(AppResources.SavingDeviceUpdate);
                        await bteTorqueCustomFieldWriter.WriteAsync(task.Id, model.DeviceId, pc, ct);
                    }
                    catch (Exception exception)
                    {
                        Logger.LogWarning(exception, "BTE torque custom-field write failed after precondition task completion for TaskId {TaskId}", task.Id);
                    }
                }

                // A task update that also produced a device update record stops the loop and
                // cancels the transition. Tasks later in the list are not processed.
                if (shouldRequestSecondaryCustomFields)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the details form and returns its result. Null means the screen was not shown or
        /// was cancelled.
        /// </summary>
        private async Task<TransitionDetailsModel?> ShowTransitionDetailsAsync(TransitionDetailsModel transitionDetailsModel, IViewPresenterOptions? options, CancellationToken ct)
        {
            var viewModel = await navigator.Navigate<TransitionDetailsViewModel, TransitionDetailsViewModel.Parameter>(new TransitionDetailsViewModel.Parameter
            {
                TransitionDetailsModel = transitionDetailsModel,
                BackStack = navigator.GetBackStack()
            }, options, ct);

            if (viewModel == null)
            {
                return null;
            }

            return await viewModel.Result;
        }

        /// <summary>
        /// Returns a pair: whether the task update was enqueued, and whether the resulting snapshot
        /// contains any DeviceUpdate record.
        /// </summary>
        private async Task<(bool, bool)> DoCreateTaskUpdateAsync(
            DataContext dc,
            long taskId,
            string taskName,
            string description,
            TaskStatus taskStatus,
            EntityCustomFieldsModel? customFieldsModel = null,
            IViewPresenterOptions? options = null,
            CancellationToken ct = default)
        {
            await using var pc = await navigator.DisplayProgressAsync(options, ct);

            pc.Report(AppResources.SavingDeviceTaskUpdate + " " + taskName);

            var result = await ServerUpdateSnapshotProcessor.ExecuteAndEnqueue<CreateDeviceTaskUpdateServerAction, CreateDeviceTaskUpdateSnapshot>(dc, new CreateDeviceTaskUpdateLocalAction(HasUserSession, FileManager, userLocationService)
            {
                UserId = HasUserSession.UserSession.UserId,
                EntityId = taskId,
                CustomFields = customFieldsModel,
                Status = taskStatus,
                TaskUpdateModel = new TaskUpdateModel
                {
                    Comments = description
                }
            }, ct: ct);


            if (result == null)
            {
                // Nothing was enqueued, so neither thumbnails nor events are produced. The caller
                // treats this as no status change.
                return (false, false);
            }

            var updates = result.Snapshot.Updates!;

            await CreateThumbnails(dc, updates, ct);

            await EventBus.Post(new UpdatesCreatedEvent(new UpdateActionData(taskId, UpdateActionType.Edit, UpdateActionObject.DeviceTask)));

            // A DeviceUpdate among the snapshot records is what makes the precondition loop end
            // the transition flow.
            return (true, result.Snapshot.Updates!.Any(it => it.EntityType == typeof(DeviceUpdate)));
        }

        /// <summary>
        /// Cached per transition id in the session cache with prolonged expiration, so later calls
        /// return the first loaded entity graph without querying again.
        /// </summary>
        private static Task<DeviceMachineTransition?> GetTransitionAsync(DbContext dc, long transitionId, CancellationToken ct) =>
            SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceActionManager), nameof(GetTransitionAsync), transitionId), entry =>
            {
                entry.WithProlongedExpiration();

                // Loads the source logicals and the target reasons and logicals untracked. The
                // caller reads these, for example the target release date flags.
                return dc.Set<DeviceMachineTransition>()
                    .Include(it => it.Source.Logicals)
                    .Include(it => it.Target.Reasons)
                    .Include(it => it.Target.Logicals)
                    .Where(it => it.Id == transitionId && !it.Disabled)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(ct);
            });

        /// <summary>
        /// Cached per device id like the transitions, so repeat calls return the same list until
        /// the entry expires, even if PM tasks change in the meantime.
        /// </summary>
        private static Task<List<PMTask>> GetPmTasksAsync(DbContext dc, long deviceId, CancellationToken ct) =>
            SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For(typeof(DeviceActionManager), nameof(GetPmTasksAsync), deviceId), entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<PMTask>()
                    .Include(it => it.Sr)
                    .Include(it => it.Form.Categories).ThenInclude(it => it.Category)
                    .Where(it => it.DeviceId == deviceId)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            });
    }
}
