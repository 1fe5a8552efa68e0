/*
 * Drives the action screen for a single device task. After SetParameter supplies the task id and
 * back stack, Initialize loads the task, the current user, the task's custom fields and
 * precondition warnings, and builds a DeviceTaskActionsModel whose flags switch each command on or
 * off. Every status-changing command follows one path through DoUpdateTaskAsync: validate the
 * custom fields, run the missing-torque guard when completing, close this view, then hand the
 * update to the device task action manager. The loaded task snapshot in the task field is shared
 * by all command handlers. Thumbnail events arrive through the event bus subscription made in the
 * constructor.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceTaskActionsViewModel : FormViewModelWithLockableSaveButton<DeviceTaskActionsViewModel.Parameter>,
    ICloseIfDirtyViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IFormManager formManager;
    private readonly IDeviceTaskActionManager deviceTaskActionManager;
    private readonly IFileManager fileManager;
    private readonly Client.INetworkStatusMonitor networkStatusMonitor;
    private readonly IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard;
    private readonly ILogger logger = Logging.GetLogger<DeviceTaskActionsViewModel>();

    /// <summary>
    /// Passed on when navigating to the case details or 3D model views, so those views can return
    /// here.
    /// </summary>
    private IImmutableStack<ViewModelBackStackEntry>? backStack;
    /// <summary>
    /// Set by SetParameter and used as the key for the task query, the custom fields, the form
    /// manager and every action manager call.
    /// </summary>
    private long taskId;
    /// <summary>
    /// Snapshot loaded once by GetDeviceTaskDetailsAsync and not reloaded after an update, so
    /// forcePreload in DoOpenFormAsync reads the status as it was at load time.
    /// </summary>
    private DeviceTask? task;

    [Reactive]
    private DeviceTaskActionsModel? model;

    [Reactive]
    private EntityCustomFieldsModel? customFieldsModel;

    /// <summary>
    /// One shared gate handed to every lockable command, so all of them depend on the same flag in
    /// addition to any per-command condition.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    /// <summary>
    /// Receives the validation errors found by FormHasErrorsAsync for display.
    /// </summary>
    public SourceList<string> ErrorMessages { get; } = new();

    public DeviceTaskActionsViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IFormManager formManager,
        IDeviceTaskActionManager deviceTaskActionManager,
        IFileManager fileManager,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter,
        IEventBus eventBus,
        Client.INetworkStatusMonitor networkStatusMonitor,
        IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard) : base(navigator, analyticsManager, messagePresenter, eventBus)
    {
        // Every dependency is required; a missing one fails construction straight away instead of
        // on first use.
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.formManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
        this.deviceTaskActionManager = deviceTaskActionManager ?? throw new ArgumentNullException(nameof(deviceTaskActionManager));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.bteMissingTorqueCompletionGuard = bteMissingTorqueCompletionGuard ?? throw new ArgumentNullException(nameof(bteMissingTorqueCompletionGuard));

        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));

        // Each command is gated twice: by the shared canExecuteCommands subject and by the model
        // flag that matches it, observed on the UI scheduler. WhenAnyValue goes through Model, so
        // the commands follow the new flags when Initialize assigns a model.
        OpenFormCommand = LockableReactiveCommand.CreateFromLockableTask(DoOpenFormAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsOpenFormButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        CompleteCommand = LockableReactiveCommand.CreateFromLockableTask(DoCompleteTaskAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsCompleteButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        ResumeCommand = LockableReactiveCommand.CreateFromLockableTask(DoResumeTaskAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsResumeButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        SaveCommand = LockableReactiveCommand.CreateFromLockableTask(DoSaveTaskAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsSaveButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        PauseCommand = LockableReactiveCommand.CreateFromLockableTask(DoPauseTaskAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsPauseButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        UnableToPerformCommand = LockableReactiveCommand.CreateFromLockableTask(DoUnableToPerformTaskAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsUnableToPerformButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        ResetCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsResetButtonVisible).ObserveOn(RxApp.MainThreadScheduler));

        // ShowCase and Close have no model flag; DoShowCaseAsync instead returns early itself when
        // the task has no SR.
        ShowCaseCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCaseAsync, canExecuteCommands);

        ShowFormCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowFormAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.HasForm).ObserveOn(RxApp.MainThreadScheduler));

        ShowAccModelCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowAccModelAsync, canExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.HasAccModel).ObserveOn(RxApp.MainThreadScheduler));

        CloseCommand = LockableReactiveCommand.CreateFromLockableTask(DoCloseWindow, canExecuteCommands);

        CollapseExpandDescriptionCommand = ReactiveCommand.Create(DoCollapseExpandDescription);

        // Registers the [Subscribe] handlers such as OnThumbnailCreatedComplete; Dispose removes
        // the registration.
        EventBus.Subscribe(this);
        EventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    public ICustomFieldFileManager CustomFieldFileManager { get; }

    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

    public IAutoCompleteProvider AutoCompleteProvider { get; }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Conditional-field tracking lasts for this activation only. If activation happens before
        // Initialize has loaded the custom fields, the null-conditional call sets up no tracking.
        CustomFieldsModel?.TrackConditionalFields().DisposeWith(disposables);
    }

    public override void SetParameter(Parameter parameter)
    {
        // Must run before Initialize, because GetTaskAsync filters on the taskId stored here.
        base.SetParameter(parameter);
        taskId = parameter.TaskId;
        backStack = parameter.BackStack;
    }

    public override void Dispose()
    {
        EventBus.Unsubscribe(this);
        base.Dispose();
    }

    /// <summary>
    /// The executor supplies the DataContext that the whole load runs on.
    /// </summary>
    public override async Task Initialize(CancellationToken ct = default) =>
        await dataActionExecutor.Run(GetDeviceTaskDetailsAsync, ct);

    public void DoCollapseExpandDescription() =>
        Model.CollapseExpandDescription();

    /// <summary>
    /// Only custom field edits count as unsaved changes; before the fields load, the form is never
    /// dirty.
    /// </summary>
    protected override bool IsFormDirty() =>
        CustomFieldsModel?.HasChanges ?? false;

    /// <summary>
    /// If the task is not found or has no device, the method returns with Model and
    /// CustomFieldsModel still null. A missing user throws instead.
    /// </summary>
    private async Task GetDeviceTaskDetailsAsync(DataContext dc, CancellationToken ct)
    {
        task = await GetTaskAsync(dc, ct);
        if (task?.Device == null)
            return;

        User user = await GetUserAsync(dc, ct) ?? throw new InvalidOperationException(nameof(user));

        // The custom fields are keyed by both the task id and the task's device id.
        CustomFieldsModel = await new GetEntityCustomFieldsAction<DeviceTaskCustomFieldsEntity>
        {
            Entity = new(hasUserSession, taskId, task.Device.Id),
            UserSyncId = hasUserSession.UserSession.UserId,
            FileManager = CustomFieldFileManager.FileManager
        }.Execute(dc, ct);

        var preconditions = await new GetDeviceTaskPreconditionWarnings(hasUserSession, fileManager)
        {
            HasUserSession = hasUserSession,
            DeviceTaskId = taskId,
            DeviceId = task.Device.Id,
            UserId = hasUserSession.UserSession.UserId
        }.Execute(dc, ct);

        // An update-blocked task still gets a model, but its custom fields become read-only and
        // the reasons are logged.
        var canBeUpdated = task.CanBeUpdated(user);
        if (!canBeUpdated)
        {
            LogCanBeUpdatedReasons(task, user);
            CustomFieldsModel.MakeReadOnly();
        }

        // CanBeUnableToPerform needs all three: the task can be updated, the template allows
        // skipping, and the user may abandon the task. Because && short-circuits, the
        // production-cell query runs only when the device reports an ACC model. Warning stays null
        // when no preconditions result comes back.
        Model = new DeviceTaskActionsModel(task, hasUserSession)
        {
            CanBeReset = task.CanBeReset(user),
            CanBeUpdated = canBeUpdated,
            CanBeUnableToPerform = canBeUpdated && task.TaskTemplate?.AllowSkip == true && user.CanAbandonDeviceTask(task),
            IsProgressRequired = task.TaskTemplate?.AllowPercentComplete == true,
            HasCustomFields = CustomFieldsModel.HasFields,
            HasAccModel = task.Device?.HasAccModel == true && await GetDeviceTaskDetailsContainerModelAction.IsInAnyProductionCellAsync(dc, task, ct),
            AccModelViewerUrl = task.Device?.AccModelViewerUrl,
            Warning = preconditions?.TaskActionsWarningMessage
        };
    }

    /// <summary>
    /// Only for diagnostics: it checks the three conditions separately, logs each failing one, then
    /// logs a summary. It changes no state.
    /// </summary>
    private void LogCanBeUpdatedReasons(DeviceTask deviceTask, User user)
    {
        logger.LogWarning(
            "CanBeUpdated is false for DeviceTask {TaskId} (SyncId: {TaskSyncId}). Evaluating conditions:",
            deviceTask.Id,
            deviceTask.SyncId);

        var hasPermission = user.CanUpdateDeviceTask(deviceTask);
        if (!hasPermission)
        {
            user.LogCanUpdateDeviceTaskPermissionDenial(deviceTask, logger);
        }

        var isEditable = deviceTask.IsEditable;
        if (!isEditable)
        {
            logger.LogWarning(
                "DeviceTask - Task is not editable: TaskStatus {TaskStatus} does not allow editing (must be Open, InProgress, Paused, PendingApproval, or Rejected)",
                deviceTask.Status);
        }

        var canChangeStatus = deviceTask.CanChangeStatus;
        if (!canChangeStatus)
        {
            // When the SR state is present, its fields are logged to show why status changes are
            // blocked.
            if (deviceTask.Sr?.State != null)
            {
                logger.LogWarning(
                    "DeviceTask - Cannot change status: SR State {StateId} (Name: {StateName}) does not allow task status changes. AllowsTaskStatusChanges={AllowsTaskStatusChanges}, IsClosed={IsClosed}",
                    deviceTask.Sr.State.Id,
                    deviceTask.Sr.State.Name,
                    deviceTask.Sr.State.AllowsTaskStatusChanges,
                    deviceTask.Sr.State.IsClosed);
            }
            else
            {
                logger.LogWarning(
                    "DeviceTask - Cannot change status: Unexpected condition (SR.State is null but CanChangeStatus is false)");
            }
        }

        logger.LogWarning(
            "Summary for DeviceTask {TaskId}: CanUpdateDeviceTask={HasPermission}, IsEditable={IsEditable}, CanChangeStatus={CanChangeStatus}",
            deviceTask.Id,
            hasPermission,
            isEditable,
            canChangeStatus);
    }

    /// <summary>
    /// Uses the list-details query shape and returns null when no task matches taskId.
    /// </summary>
    private async Task<DeviceTask?> GetTaskAsync(DbContext dc, CancellationToken ct) =>
        await dc.Set<DeviceTask>().GetDeviceTaskListDetails().FirstOrDefaultAsync(it => it.Id == taskId, ct);

    private async Task<User?> GetUserAsync(DbContext dc, CancellationToken ct) =>
        await UserQueries.GetUserAsync(dc, hasUserSession, ct);

    public ReactiveCommand<Unit, Unit> OpenFormCommand { get; }

    public ReactiveCommand<Unit, bool> CompleteCommand { get; }

    public ReactiveCommand<Unit, bool> ResumeCommand { get; }

    public ReactiveCommand<Unit, bool> SaveCommand { get; }

    public ReactiveCommand<Unit, bool> PauseCommand { get; }

    public ReactiveCommand<Unit, bool> UnableToPerformCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCaseCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowFormCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ShowAccModelCommand { get; }

    public ReactiveCommand<Unit, Unit>? CollapseExpandDescriptionCommand { get; set; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    /// <summary>
    /// The confirmation text depends on the current status: a completed task resets to in-progress,
    /// any other status resets to new. A dismissed prompt (null) or a declined one aborts the
    /// reset.
    /// </summary>
    private async Task DoResetAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "DeviceTaskActionsViewReset", nameof(DoResetAsync), AnalyticsEventProperties.WithId(task.SyncId));
        var result = await MessagePresenter.Present(task.Status == TaskStatus.Completed ? AppResources.ResetDeviceTaskToInProgress : AppResources.ResetDeviceTaskToNew, hasConfirmButton: true, AppResources.Reset, AppResources.Cancel, ct: ct);
        if (result is null || !await result.Result)
            return;

        // Every task action in this class sets ForceClose before calling DoCloseWindow; the plain
        // CloseCommand does not.
        ForceClose = true;
        await DoCloseWindow(ct);
        await deviceTaskActionManager.ResetTask(taskId, false, ct);
    }

    /// <summary>
    /// Shared by Complete, Resume, Save, Pause, UnableToPerform and the open-form path with
    /// changes. It returns false, and leaves the view open, when validation fails or the torque
    /// guard answers GoBack. Otherwise the result comes from the action manager.
    /// </summary>
    private async Task<bool> DoUpdateTaskAsync(string eventName, TaskStatus taskStatus, bool forceCheckRequired = false, CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), eventName, nameof(DoUpdateTaskAsync), AnalyticsEventProperties.WithId(task.SyncId));
        // Required fields are checked only for completion or when forceCheckRequired is set. For
        // example, Pause with an empty required field still passes that check, though other
        // validation errors block it.
        if (await FormHasErrorsAsync(taskStatus == TaskStatus.Completed || forceCheckRequired, ct))
            return false;

        string? additionalCompletionComment = null;
        SnapOnManualActualTorque? manualActual = null;
        if (taskStatus == TaskStatus.Completed)
        {
            // Only completion consults the guard. Its comment and any manual torque value are
            // carried into the update below.
            var guardResult = await bteMissingTorqueCompletionGuard.EvaluateAsync(taskId, ct: ct);
            if (guardResult.Decision == BteMissingTorqueDecision.GoBack)
                return false;

            additionalCompletionComment = guardResult.CompletionComment;
            manualActual = guardResult.ManualActual;
        }

        // Suggestions are persisted before the view closes, from the field values that just passed
        // validation.
        AutoCompleteProvider.PersistSuggestions(CustomFieldsModel?.GroupTypeMap);

        // Close this view before performing the update, in case a new task becomes available.
        ForceClose = true;
        await DoCloseWindow(ct);

        // The using declaration keeps the staged manual entry alive until the method ends, which
        // is after UpdateTask has completed.
        using var stagedManualEntry = manualActual is null
            ? null
            : bteMissingTorqueCompletionGuard.StageManualEntry(taskId, manualActual);

        return await deviceTaskActionManager.UpdateTask(taskId, taskStatus, CustomFieldsModel, additionalCompletionComment, ct);
    }

    private async Task<bool> DoCompleteTaskAsync(CancellationToken ct = default) =>
        await DoUpdateTaskAsync("DeviceTaskActionsViewComplete", TaskStatus.Completed, ct: ct);

    private async Task<bool> DoResumeTaskAsync(CancellationToken ct = default) =>
        await DoUpdateTaskAsync("DeviceTaskActionsViewResume", TaskStatus.InProgress, ct: ct);

    /// <summary>
    /// Save and Resume both move the task to InProgress; only their analytics event names differ.
    /// </summary>
    private async Task<bool> DoSaveTaskAsync(CancellationToken ct = default) =>
        await DoUpdateTaskAsync("DeviceTaskActionsViewSave", TaskStatus.InProgress, ct: ct);

    private async Task<bool> DoPauseTaskAsync(CancellationToken ct = default) =>
        await DoUpdateTaskAsync("DeviceTaskActionsViewPause", TaskStatus.Paused, ct: ct);

    private async Task<bool> DoUnableToPerformTaskAsync(CancellationToken ct = default) =>
        await DoUpdateTaskAsync("DeviceTaskActionsViewUnableToPerform", TaskStatus.UnableToPerform, ct: ct);

    /// <summary>
    /// Validates with required fields first. With no changes, it only closes this view. With
    /// changes, it goes through DoUpdateTaskAsync, which validates again and closes the view. In
    /// both cases it then shows the editable form. Each checkpoint is recorded as app-run activity.
    /// </summary>
    private async Task DoOpenFormAsync(CancellationToken ct = default)
    {
        RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.Start");
        await AnalyticsManager.Add(GetType(), "DeviceTaskActionsViewOpenForm", nameof(DoOpenFormAsync), AnalyticsEventProperties.WithId(task.SyncId));
        if (await FormHasErrorsAsync(checkRequired: true, ct))
        {
            RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.ValidationFailed");
            return;
        }

        RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.ValidationCompleted", persistence: AppRunActivityPersistence.Throttled);

        // If no changes - no need to call update
        if (!CustomFieldsModel.HasChanges)
        {
            // Close this view prior to opening form page, no updates to be made, form view to handle and show busy animation if needed.
            ForceClose = true;
            RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.BeforeClose");
            await DoCloseWindow(ct);
            RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.AfterClose", persistence: AppRunActivityPersistence.Throttled);
        }
        else
        {
            RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.BeforeTaskUpdate");
            // A false result means validation or the guard stopped the update, so the form is not
            // opened.
            if (!await DoUpdateTaskAsync("DeviceTaskActionsViewOpenForm", TaskStatus.InProgress, true, ct))
            {
                RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.TaskUpdateStopped");
                return;
            }

            RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.AfterTaskUpdate", persistence: AppRunActivityPersistence.Throttled);
        }

        // The form is preloaded when the task was Open at load time or has no form data. For
        // example, an Open task with existing form data still gets forcePreload true.
        var forcePreload = task.Status == TaskStatus.Open || task.FormData is null;
        RecordOpenFormActivity(
            "DeviceTaskActionsViewModel.OpenForm.BeforeShowForm",
            new Dictionary<string, string>
            {
                ["ForcePreload"] = forcePreload.ToString()
            });
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            // Note - This opens the web form within the current Tab (CurrentTab context)
            await formManager.ShowDeviceTaskForm(dc, taskId, ct: ct, formDisplayType: FormDisplayType.Editable, forcePreload: forcePreload);
        }, ct);
        RecordOpenFormActivity("DeviceTaskActionsViewModel.OpenForm.Completed");
    }

    /// <summary>
    /// Always records TaskId and TaskSyncId (empty when no task is loaded). Extra properties are
    /// added with TryAdd, so they cannot overwrite those two keys.
    /// </summary>
    private void RecordOpenFormActivity(
        string name,
        IDictionary<string, string>? properties = null,
        AppRunActivityPersistence persistence = AppRunActivityPersistence.Immediate)
    {
        var activityProperties = new Dictionary<string, string>
        {
            ["TaskId"] = taskId.ToString(),
            ["TaskSyncId"] = task?.SyncId.ToString() ?? string.Empty
        };

        if (properties is not null)
        {
            foreach (var (key, value) in properties)
                activityProperties.TryAdd(key, value);
        }

        AppRunDiagnosticsRecorder.RecordActivity("DeviceTaskOpenForm", name, activityProperties, persistence);
    }

    private async Task DoShowAccModelAsync(CancellationToken ct = default)
    {
        // The pattern also matches a null id, so a missing task, device or non-positive id all
        // return without action.
        if (task?.Device?.Id is not > 0)
            return;

        // The 3D viewer needs a network connection; without one the user sees a message and
        // nothing opens.
        if (!networkStatusMonitor.IsNetworkConnectionReady())
        {
            await MessagePresenter.Present(AppResources.UnableToLoad3DViewCheckConnectivity, ct: ct);
            return;
        }

        await AccModelViewModel.OpenAsync(
            Navigator,
            dataActionExecutor,
            hasUserSession,
            MessagePresenter,
            task.Device.Id,
            backStack,
            ct,
            Model?.AccModelViewerUrl);
    }

    private async Task DoShowCaseAsync(CancellationToken ct = default)
    {
        // With no SR linked there is no case to open, and no analytics event is recorded.
        if (task?.SrId is null)
            return;

        await AnalyticsManager.Add(GetType(), "DeviceTaskActionsViewShowCase", nameof(DoShowCaseAsync), AnalyticsEventProperties.WithId(task.Sr?.SyncId));
        await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(new()
        {
            EntityId = task.SrId.Value,
            BackStack = backStack
        }, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Shows the task's form read-only without actions, except when an image or a PowerDb revision
    /// is present, in which case it returns.
    /// </summary>
    private async Task DoShowFormAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "DeviceTaskActionsViewShowForm", nameof(DoShowFormAsync), AnalyticsEventProperties.WithId(task.SyncId));

        // These should really be guarded in the views and/or commands, using HasForm, FormImage, and IsPowerDbFormRevision properties, but FWIW
        if (Model.FormImage != null || Model.IsPowerDbFormRevision)
            return;

        await dataActionExecutor.Run(async (dc, ct) =>
        {
            // Note - This opens the web form within the current Tab (CurrentTab context)
            await formManager.ShowDeviceTaskForm(dc, taskId, ct: ct, formDisplayType: FormDisplayType.ReadOnlyNoActions);
        }, ct);
    }

    /// <summary>
    /// No custom fields means no errors. Otherwise every field in every group is validated on a
    /// DataContext. On any error the messages go to ErrorMessages and true is returned.
    /// </summary>
    private async Task<bool> FormHasErrorsAsync(bool checkRequired, CancellationToken ct)
    {
        if (CustomFieldsModel is null)
            return false;

        // Unsafe HTML is cleaned in the field values themselves before validation, so the values
        // change even if validation then fails.
        SafeHtmlHelper.CleanUnsafeHtmlValues(CustomFieldsModel.GroupTypeMap);
        var customFields = CustomFieldsModel.GroupTypeMap.SelectMany(it => it.Value).ToList();
        var errors = await dataActionExecutor.Run(async (dc, ct) => await customFields.ValidateAsync(dc, checkRequired, ct), ct);
        if (!errors.Any())
            return false;

        ErrorMessages.Set(errors);
        return true;
    }

    /// <summary>
    /// Only marks the model for a UI refresh; it does nothing when no model has been loaded yet.
    /// </summary>
    [Subscribe]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event) =>
        Model?.SetNeedsUiRefresh();

    /// <summary>
    /// TaskId is required at construction and becomes the taskId that every load and action uses.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required long TaskId { get; init; }
    }
}
