using System.Drawing;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Sentry.Protocol;

#nullable enable

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Shared view model base for update entity form views.
/// 
/// <para>This class is intended to form the base of all entity update form view models
/// in IMMS. As such, it provides functionality that is common to at least some of the
/// update form view models present in the system, including but not limited to
/// device/system/activity selection, the general opening, closing, and saving of update forms,
/// and more.</para>
/// </summary>
/// <typeparam name="TUpdateModel">The update model to use in association with this view model.</typeparam>
/// <typeparam name="TUpdateViewModel">The update view model to use in association with thsi view model.</typeparam>
/// <typeparam name="TParameter">The update form parameter type used by this view model.</typeparam>
public abstract partial class BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>
    : ViewModelWithBackStack<TParameter>
    where TUpdateModel : BaseUpdateModel
    where TUpdateViewModel : BaseUpdateViewModel
    where TParameter : ViewModelBackStackParameter
{
    private const string NetworkUnavailableExceptionMessage = "Network Unavailable";
    protected readonly IHasUserSession HasUserSession = null!;
    protected TUpdateViewModel BaseUpdateViewModel = null!;
    protected readonly IDataActionExecutor DataActionExecutor = null!;
    protected readonly IAnalyticsManager AnalyticsManager = null!;

    [Reactive] private TUpdateModel? model = null!;
    public IObservableList<DeviceUpdateModel> DeviceUpdateModels => deviceUpdateModelsSource.AsObservableList();
    private readonly SourceList<DeviceUpdateModel> deviceUpdateModelsSource = new();
    private readonly IBarcodeScanner barcodeScanner = null!;
    private readonly IActionManager<TUpdateModel> actionManager = null!;
    private readonly IDeviceActionManager deviceActionManager = null!;
    private readonly SemaphoreSlim formOperationSemaphore = new(1, 1);
    [Reactive]
    private bool canSave;
    [Reactive]
    private bool isFormOperationInProgress;
    protected readonly BehaviorSubject<bool> CanExecuteCommands = new(true);
    protected readonly IEventBus EventBus = null!;

    public ReactiveCommand<Point, Unit> ShowPrioritiesCommand { get; }
    public ReactiveCommand<Point, Unit> ShowStateReasonsCommand { get; }
    public ReactiveCommand<Point, Unit> ShowDevicesCommand { get; }
    public ReactiveCommand<Point, Unit> ShowJobNumbersCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteJobNumberCommand { get; }
    public ReactiveCommand<Point, Unit> ShowLocationsCommand { get; }
    public ReactiveCommand<Point, Unit> ShowSymptomsCommand { get; }
    public ReactiveCommand<long?, Unit> ShowSymptomsForDeviceCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteSymptomsCommand { get; }
    public ReactiveCommand<long?, Unit> DeleteSymptomsForDeviceCommand { get; set; }
    public ReactiveCommand<long?, Unit> ShowResolveBeforeCommand { get; }
    public ReactiveCommand<(long? DeviceId, Point OpenLocation), Unit> ShowProblemCausesCommand { get; }
    public ReactiveCommand<long?, Unit> DeleteProblemCausesCommand { get; }
    public ReactiveCommand<(long? DeviceId, Point OpenLocation), Unit> ShowResolutionsCommand { get; }
    public ReactiveCommand<long?, Unit> DeleteResolutionsCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteStateReasonCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteExpectedReleaseDateCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteEffectiveTimeCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteScheduledDateCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteDueDateCommand { get; }
    public ReactiveCommand<ShowDeviceTransitionModel, Unit> ShowDeviceTransitionCommand { get; }
    public ReactiveCommand<long, Unit> RemoveDeviceTransitionCommand { get; }
    public ReactiveCommand<Point, Unit> AddAssignedCommand { get; }
    public ReactiveCommand<Unit, Unit> AddActivityCommand { get; }
    public ReactiveCommand<string, Unit> EditActivityCommand { get; }
    public ReactiveCommand<string, Unit> DeleteActivityCommand { get; }
    public ReactiveCommand<bool, Unit> AddResourceUsageCommand { get; }
    public ReactiveCommand<string, Unit> EditResourceUsageCommand { get; }
    public ReactiveCommand<string?, Unit> DeleteResourceUsageCommand { get; }
    public ReactiveCommand<bool, Unit> CloseWindowCommand { get; }
    public ReactiveCommand<Unit, bool> SaveFormCommand { get; }
    public ReactiveCommand<UpdateFormBarcodeScanFields, string?> ScanBarcodeCommand { get; }
    public ReactiveCommand<Unit, Unit> AssignCurrentUserCommand { get; }
    public IFileManager FileManager { get; }
    public IFormFileManager FormFileManager { get; }
    public ICustomFieldFileManager CustomFieldFileManager { get; }
    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
    public IAutoCompleteProvider AutoCompleteProvider { get; }

    /// <summary>
    /// Every dependency is null-checked here, so the rest of the class can use these fields without
    /// guarding; the null! initialisers only satisfy nullable analysis before this runs.
    /// </summary>
    protected BaseUpdateFormViewModel(
        IViewModelNavigator navigator,
        IFormFileManager formFileManager,
        ICustomFieldFileManager customFieldFileManager,
        IFileManager fileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        IActionManager<TUpdateModel> actionManager,
        IDeviceActionManager deviceActionManager,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IEventBus eventBus,
        IAnalyticsManager analyticsManager,
        IBarcodeScanner barcodeScanner)
        : base(navigator)
    {
        FormFileManager = formFileManager ?? throw new ArgumentNullException(nameof(formFileManager));
        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.actionManager = actionManager ?? throw new ArgumentNullException(nameof(actionManager));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        AnalyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.barcodeScanner = barcodeScanner ?? throw new ArgumentNullException(nameof(barcodeScanner));
        // Commands built with CanExecuteCommands are disabled while that subject holds false; the
        // delete, edit, transition, close, save, scan and assign commands are not gated by it.
        ShowPrioritiesCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowPrioritiesAsync, CanExecuteCommands);
        ShowStateReasonsCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowStateReasonsAsync, CanExecuteCommands);
        ShowDevicesCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowDevicesAsync, CanExecuteCommands);
        ShowJobNumbersCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowJobNumbersAsync, CanExecuteCommands);
        DeleteJobNumberCommand = ReactiveCommand.Create(DoDeleteJobNumber);
        ShowLocationsCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowLocationsAsync, CanExecuteCommands);
        ShowSymptomsCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(ShowSymptomsAsync, CanExecuteCommands);
        ShowSymptomsForDeviceCommand = LockableReactiveCommand.CreateFromTask<long?>(DoShowSymptomsForDevice, CanExecuteCommands);
        DeleteSymptomsCommand = ReactiveCommand.Create(DoDeleteSymptoms, CanExecuteCommands);
        DeleteSymptomsForDeviceCommand = ReactiveCommand.Create<long?>(DoDeleteSymptomsForDevice, CanExecuteCommands);
        ShowResolveBeforeCommand = LockableReactiveCommand.CreateFromLockableTask<long?>(DoShowResolveBeforeAsync, CanExecuteCommands);
        ShowProblemCausesCommand = LockableReactiveCommand.CreateFromLockableTask<(long? DeviceId, Point OpenLocation)>(DoShowProblemCausesAsync, CanExecuteCommands);
        DeleteProblemCausesCommand = ReactiveCommand.Create<long?>(DoDeleteProblemCause);
        ShowResolutionsCommand = LockableReactiveCommand.CreateFromLockableTask<(long? DeviceId, Point OpenLocation)>(DoShowResolutionsAsync, CanExecuteCommands);
        DeleteResolutionsCommand = ReactiveCommand.Create<long?>(DoDeleteResolution);
        DeleteStateReasonCommand = ReactiveCommand.Create(DoDeleteStateReason);
        DeleteExpectedReleaseDateCommand = ReactiveCommand.Create(DoDeleteExpectedReleaseDate);
        DeleteEffectiveTimeCommand = ReactiveCommand.Create(DoDeleteEffectiveTime);
        DeleteScheduledDateCommand = ReactiveCommand.Create(DoDeleteScheduledDate);
        DeleteDueDateCommand = ReactiveCommand.Create(DoDeleteDueDate);
        ShowDeviceTransitionCommand = LockableReactiveCommand.CreateFromTask<ShowDeviceTransitionModel>(DoShowDeviceTransitionAsync);
        RemoveDeviceTransitionCommand = ReactiveCommand.Create<long>(DoRemoveDeviceTransition);
        AddAssignedCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(AddAssignedAsync, CanExecuteCommands);
        AddActivityCommand = LockableReactiveCommand.CreateFromLockableTask(AddActivityAsync, CanExecuteCommands);
        EditActivityCommand = LockableReactiveCommand.CreateFromTask<string>(EditActivityAsync);
        DeleteActivityCommand = ReactiveCommand.CreateFromTask<string>(DoDeleteActivityAsync);
        AddResourceUsageCommand = LockableReactiveCommand.CreateFromLockableTask<bool>(AddResourceUsageAsync, CanExecuteCommands);
        EditResourceUsageCommand = LockableReactiveCommand.CreateFromTask<string>(EditResourceUsageAsync);
        DeleteResourceUsageCommand = ReactiveCommand.Create<string?>(DeleteResourceUsage);
        // SynchronizedTaskNoWait wraps the close so that repeated close requests do not run
        // CloseWindowAsync concurrently.
        CloseWindowCommand = ReactiveCommand.CreateFromTask<bool>(FuncDecorator.SynchronizedTaskNoWait<bool>(CloseWindowAsync));
        // Save is only enabled by CanSave, which is false while another form operation holds the
        // semaphore; a save under way or done is shared, one that gave false (e.g. a validation
        // error) runs again once the form is corrected. ObserveOn keeps can-execute updates on the UI thread.
        Task<bool>? save = null;
        SaveFormCommand = ReactiveCommand.CreateFromTask(
            (CancellationToken ct) => save is { IsCompleted: false } or { IsCompletedSuccessfully: true, Result: true } ? save : save = DoSaveFormAsync(ct),
            this.WhenAnyValue(it => it.CanSave).ObserveOn(RxApp.MainThreadScheduler));
        ScanBarcodeCommand = ReactiveCommand.CreateFromTask<UpdateFormBarcodeScanFields, string?>(OnScanBarcode);
        AssignCurrentUserCommand = ReactiveCommand.Create(AssignCurrentUser);
    }

    /// <summary>
    /// Model must be set before activation; the null-forgiving access below throws if it is not.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        Model!.Activate();

        // CanSave combines the inner view model's own save rule with the form operation flag, so
        // Save stays disabled while a device change or another save is running.
        this
            .WhenAnyValue(vm => vm.BaseUpdateViewModel.CanSave, vm => vm.IsFormOperationInProgress,
                (baseCanSave, operationInProgress) => baseCanSave && !operationInProgress)
            .BindTo(this, vm=> vm.CanSave)
            .DisposeWith(disposables);

            // Subscribing this instance routes events such as ThumbnailsCreatedEvent to the
            // [Subscribe] handlers, and disposal on deactivation stops them.
            EventBus.Subscribe(this)
            .DisposeWith(disposables);
    }

    protected abstract ActivityRelatedObjectModel GetActivityRelatedObjectModel();

    /// <summary>
    /// overrideCheck is passed through so a caller can close without the dirty-form check; OnCreate
    /// uses true after a successful save.
    /// </summary>
    private async Task CloseWindowAsync(bool overrideCheck, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewCloseWindow", nameof(CloseWindowAsync));
        var didClose = false;
        // The callback only runs when CloseIfNotDirty decides to close, so didClose tells whether
        // the user cancelled; navigation is only triggered here on Android phones.
        await BaseUpdateViewModel.CloseIfNotDirty(() => {
            didClose = true;
            if (AppDeviceIdiom.IsAndroidPhone) Navigator.Close(this, null, ct).RunAndForget();
        }, overrideCheck, ct);

        // When the close was cancelled the subclass hook must not run, because the form stays
        // open.
        if (!didClose) {
            return;
        }

        await OnCloseNotCanceledAsync(ct);
    }

    protected virtual Task<UnassignedCaseResultAction> PerformPreCreationActionsAsync(DataContext dc, CancellationToken ct) => Task.FromResult(UnassignedCaseResultAction.UnassignedContinueSave);
    protected virtual Task BeforeCreateSaveAttemptAsync(CancellationToken ct) => Task.CompletedTask;
    protected virtual Task<bool> EnsureSaveStateCurrentAsync(CancellationToken ct) => Task.FromResult(true);
    protected virtual Task OnCreateSaveSucceededAsync(long? createdEntityId, CancellationToken ct) => Task.CompletedTask;
    protected virtual Task OnCloseNotCanceledAsync(CancellationToken ct) => Task.CompletedTask;

    /// <summary>
    /// Adds the current user to the assigned users sorted by FullName; nothing here stops the same
    /// user being added twice if already assigned.
    /// </summary>
    public void AssignCurrentUser()
    {
        if(!Model!.CanChangeAssignedUsers) return;
        var users = Model.AssignedUsers.Items.ToList();
        users.Add(Model.User);
        Model.UpdateAssignedUsers(users.OrderBy(it => it.FullName));
    }
    /// <summary>
    /// Removes every assigned user with the given id; an id not in the list leaves the set
    /// unchanged apart from the update call.
    /// </summary>
    public void DeleteAssigned(long id)
    {
        if(!Model!.CanChangeAssignedUsers) return;
        Model.UpdateAssignedUsers(Model.AssignedUsers.Items.Where(it => it.Id != id));
    }

    /// <summary>
    /// Runs under the form operation lock so a device removal cannot overlap a save or the device
    /// picker.
    /// </summary>
    public async Task DeleteDeviceAsync(long deviceId, CancellationToken ct = default)
    {
        await ExecuteFormOperationAsync(async _ =>
        {
            // Throws InvalidOperationException when no device model with this id exists on the
            // form.
            var deviceModel = ResolveDeviceModel(deviceId);
            if (!await TryClearDeviceIssueAsync(deviceModel, _))
            {
                return;
            }

            // The device is disabled rather than removed so the change is still present in the
            // device models passed to UpdateDeviceModels.
            deviceModel.Disabled = true;
            Model!.UpdateDeviceModels(Model.DeviceModels.Items);
        }, ct);
    }

    /// <summary>
    /// Returns true when the device may be removed; false only when the check says not clearable
    /// and that answer is server authoritative, after showing a message.
    /// </summary>
    private async Task<bool> TryClearDeviceIssueAsync(BaseUpdateModel.DeviceModel deviceModel, CancellationToken ct)
    {
        // Subclasses that cannot run the preflight let every removal proceed.
        if (IsDeviceIssueClearabilityPreflightUnavailable)
        {
            return true;
        }

        var clearabilityResult = await GetDeviceIssueClearabilityAsync(deviceModel, ct);
        if (!clearabilityResult.IsClearable)
        {
            // A non-authoritative "not clearable" answer does not block removal; only an
            // authoritative one does.
            if (!clearabilityResult.IsServerAuthoritative)
            {
                return true;
            }

            await ViewModelNavigatorExtensions.NavigateMessage(
                Navigator,
                AppResources.DeviceIssueIsNotClearable,
                ct: ct);
            return false;
        }

        return true;
    }

    protected virtual bool IsDeviceIssueClearabilityPreflightUnavailable => false;

    /// <summary>
    /// The default asks local data and always reports a non-authoritative result, so with this
    /// default a device removal is never blocked.
    /// </summary>
    protected virtual async Task<DeviceIssueClearabilityResult> GetDeviceIssueClearabilityAsync(
        BaseUpdateModel.DeviceModel deviceModel,
        CancellationToken ct)
    {
        var isClearable = await DataActionExecutor.Run(
            (dc, ct) => dc.IsDeviceIssueClearableAsync(
                deviceModel.DeviceIssueId ?? throw new InvalidOperationException(nameof(deviceModel.DeviceIssueId)),
                ct),
            ct);
        return new DeviceIssueClearabilityResult(
            IsClearable: isClearable,
            IsServerAuthoritative: false);
    }

    /// <summary>
    /// Delete symptoms from the current form.
    /// </summary>
    public void DoDeleteSymptoms() => BaseUpdateViewModel.DeleteSymptoms(Model!);

    public void DoDeleteSymptomsForDevice(long? deviceId = null) => BaseUpdateViewModel.DeleteDeviceSymptoms(Model!, deviceId);

    /// <summary>
    /// Overload without a location opens the symptom picker at Point.Empty.
    /// </summary>
    public Task DoShowSymptomsForDevice(long? deviceId = null, CancellationToken ct = default)
        => DoShowSymptomsForDevice(deviceId, default, ct);

    public Task DoShowSymptomsForDevice(long? deviceId = null, Point buttonLocation = default, CancellationToken ct = default)
        => BaseUpdateViewModel.ShowSymptomSelectionAsync(Model!, deviceId, buttonLocation, ct);

    /// <summary>
    /// A null id or an id not among the visible devices leaves the form unchanged; the analytics
    /// event is still posted.
    /// </summary>
    protected virtual void DoDeleteProblemCause(long? deviceId)
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteProblemCauses", nameof(DoDeleteProblemCause)).RunAndForget();
        if (!deviceId.HasValue)
        {
            return;
        }

        var deviceModel = Model!.VisibleDevices.FirstOrDefault(it => it.Id == deviceId!.Value);
        if (deviceModel is null)
        {
            return;
        }

        // UpdateDeviceModels is called with the same items so observers of the model see the
        // cleared cause.
        deviceModel.Cause = null;
        Model.UpdateDeviceModels(Model.DeviceModels.Items);
    }

    /// <summary>
    /// Same rules as problem cause deletion: null or unknown ids are ignored after posting the
    /// event.
    /// </summary>
    protected virtual void DoDeleteResolution(long? deviceId)
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteResolutions", nameof(DoDeleteResolution)).RunAndForget();
        if (!deviceId.HasValue)
        {
            return;
        }


        var deviceModel = Model!.VisibleDevices.FirstOrDefault(it => it.Id == deviceId!.Value);
        if (deviceModel is null)
        {
            return;
        }

        deviceModel.Resolution = null;
        Model.UpdateDeviceModels(Model.DeviceModels.Items);
    }

    /// <summary>
    /// The base only records the analytics event; subclasses that hold a job number override this
    /// to clear it.
    /// </summary>
    protected virtual void DoDeleteJobNumber()
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteJobNumber", nameof(DoDeleteJobNumber)).RunAndForget();
    }

    /// <summary>
    /// Update device model issue occurred date.
    /// </summary>
    /// <param name="date">Date to use.</param>
    /// <param name="deviceId">Device id.</param>
    public void UpdateDeviceIssueOccuredDate(DateTime? date, long deviceId)
    {
        // Throws InvalidOperationException when the device id is not on the form.
        ResolveDeviceModel(deviceId).IssueOccurred = date;
        Model!.UpdateDeviceModels(Model.DeviceModels.Items);
    }

    /// <summary>
    /// Update device model issue restored date.
    /// </summary>
    /// <param name="date">Date to use.</param>
    /// <param name="deviceId">Device id.</param>
    public void UpdateDeviceIssueRestoredDate(DateTime? date, long deviceId)
    {
        ResolveDeviceModel(deviceId).IssueRestored = date;
        Model!.UpdateDeviceModels(Model.DeviceModels.Items);
    }

    /// <summary>
    /// Persist suggestions.
    /// </summary>
    protected virtual void PersistSuggestions()
    {
        // Do nothing
        return;
    }

    /// <summary>
    /// The default ignores scanField and scans with no extra argument; subclasses can vary the scan
    /// per field.
    /// </summary>
    protected virtual Task<string?> OnScanBarcode(UpdateFormBarcodeScanFields scanField, CancellationToken ct) => barcodeScanner.Scan(null, ct);

    // Show resolve before modal.
    private async Task DoShowResolveBeforeAsync(long? deviceId, CancellationToken ct = default)
    {
        // Returns before posting analytics when the model does not allow changing resolve before.
        if(!Model!.CanChangeResolveBefore) return;
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowResolveBefore", nameof(DoShowResolveBeforeAsync));
        await BaseUpdateViewModel.ShowResolveBeforeSelectionAsync(Model!, deviceId, ct);
    }

    // Show problem causes modal.
    private async Task DoShowProblemCausesAsync((long? DeviceId, Point OpenLocation) @params, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowProblemCauses", nameof(DoShowProblemCausesAsync));
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowProblemCauseSelectionAsync(dc, Model!, @params.DeviceId, @params.OpenLocation, ct);
        }, ct);
    }

    // Show resolutions modal.
    private async Task DoShowResolutionsAsync((long? DeviceId, Point OpenLocation) @params, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowResolutions", nameof(DoShowResolutionsAsync));
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowResolutionSelectionAsync(dc, Model!, @params.DeviceId, @params.OpenLocation, ct);
        }, ct);
    }

    // Resolve device model by id.
    private BaseUpdateModel.DeviceModel ResolveDeviceModel(long deviceId)
    {
        return Model!.DeviceModels.Items.FirstOrDefault(it => it.Id == deviceId)
            ?? throw new InvalidOperationException("deviceModel");
    }

    // Show Symptoms
    private async Task ShowSymptomsAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowSymptoms", nameof(ShowSymptomsAsync));
        await DoShowSymptomsForDevice(null, buttonLocation, ct);
    }

    // Show devices modal.
    private Task ShowDevicesAsync(Point buttonLocation, CancellationToken ct) => ExecuteFormOperationAsync(async _ =>
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowDevices", nameof(ShowDevicesAsync));
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowDeviceSelectionAsync(
                dc,
                Model!,
                TryClearDeviceIssueAsync,
                buttonLocation,
                ct);
        }, _);
    }, ct);

    // Show Job Numbers
    private async Task ShowJobNumbersAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowJobNumbers", nameof(ShowJobNumbersAsync));
        // Analytics is posted before the permission check, so the event is recorded even when the
        // picker does not open.
        if(!Model!.CanChangeJobNumber) return;
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowJobNumberSelectionAsync(dc, Model!, buttonLocation, ct);
        }, ct);
    }

    // Show locations modal.
    private async Task ShowLocationsAsync(Point buttonLocation, CancellationToken ct)
    {
        // Here the permission check comes first, so no analytics event is posted when locations
        // cannot change.
        if (!Model!.CanChangeLocation) return;
        
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowLocations", nameof(ShowLocationsAsync));
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowLocationSelectionAsync(dc, Model!, buttonLocation, ct);
        }, ct);
    }

    // Show Priority
    private async Task ShowPrioritiesAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowPriorities", nameof(ShowPrioritiesAsync));
        await DataActionExecutor.Run(async (dc, ct) => {
            await BaseUpdateViewModel.ShowPrioritySelectionAsync(dc, Model!, buttonLocation, ct);
        }, ct);
    }

    private async Task ShowStateReasonsAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowStateReasons", nameof(ShowStateReasonsAsync));
        await BaseUpdateViewModel.ShowStateReasonSelectionAsync(Model!, buttonLocation, ct);
    }

    private async Task AddAssignedAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewAddAssigned", nameof(AddAssignedAsync));
        if (!Model!.CanChangeAssignedUsers) return;
        await BaseUpdateViewModel.ShowAssignedSelectionAsync(Model, buttonLocation, ct);
    }

    private async Task AddActivityAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewAddActivity", nameof(AddActivityAsync));
        await BaseUpdateViewModel.ShowActivityAddFormAsync(Model!,
            GetActivityRelatedObjectModel(), ct);
    }
    
    private async Task EditActivityAsync(string uuid, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewEditActivity", nameof(EditActivityAsync));
        await BaseUpdateViewModel.ShowActivityEditFormAsync(Model!, uuid, ct);
    }

    private async Task DoDeleteActivityAsync(string uuid, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteActivity", nameof(DoDeleteActivityAsync));
        // Looks the activity up by Uuid; an unknown uuid does nothing.
        var updateModel = (Model as BaseUpdateModel)?.ActivityUpdateModels.FirstOrDefault(it => it.Uuid == uuid);
        if (updateModel is null)
        { 
            return;
        }

        // An activity that fails validation is not disabled, and the user is shown a message
        // instead.
        var errors =
            await DataActionExecutor.Run((dc, ct)
                => updateModel.ValidateModelAsync(dc, HasUserSession, ct), ct);
        
        if(errors.Count > 0)
        {
            await Navigator.NavigateMessage(
                AppResources.ActivityValidationError,
                ct: ct);
            return;
        }
        // Disabled rather than removed, so the change is still passed to UpdateActivity.
        updateModel.Disabled = true;
        (Model as BaseUpdateModel)?.UpdateActivity(updateModel);
    }
    
    /// <summary>
    /// Add resource usage to the current form from user.
    /// </summary>
    private async Task AddResourceUsageAsync(bool isMaterialUsage, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewAddResourceUsage", nameof(AddResourceUsageAsync));
        await BaseUpdateViewModel.ShowResourceUsageAddFormAsync(Model!, isMaterialUsage, ct);
    }

    private async Task EditResourceUsageAsync(string uuid, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewEditResourceUsage", nameof(EditResourceUsageAsync));
        await BaseUpdateViewModel.ShowResourceUsageEditFormAsync(Model!, uuid, ct);
    }

    private void DeleteResourceUsage(string? uuid)
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteResourceUsage", nameof(DeleteResourceUsage)).RunAndForget();
        // A null or unknown uuid matches nothing and leaves the resource usages unchanged.
        var updateModel = (Model as BaseUpdateModel)?.ResourceUsageUpdateModels?.FirstOrDefault(it => it.Uuid == uuid);
        if (updateModel is null)
        { 
            return;
        }

        updateModel.Disabled = true;
        (Model as BaseUpdateModel)?.UpdateResourceUsage(updateModel);
    }

    private void DoDeleteStateReason()
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteStateReason", nameof(DoDeleteStateReason)).RunAndForget();
        Model!.StateReason = null;
    }

    private void DoDeleteExpectedReleaseDate()
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteExpectedReleaseDate", nameof(DoDeleteExpectedReleaseDate)).RunAndForget();
        Model!.ExpectedReleaseDate = null;
    }

    private void DoDeleteScheduledDate()
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteScheduledDate", nameof(DoDeleteScheduledDate)).RunAndForget();
        Model!.ScheduledDate = null;
    }

    private void DoDeleteDueDate()
    {
        // When the due date cannot change, the command does nothing and posts no analytics.
        if (!Model!.CanChangeDueDate) return;
        
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteDueDate", nameof(DoDeleteDueDate)).RunAndForget();
        Model.DueDate = null;
    }

    private void DoDeleteEffectiveTime()
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewDeleteEffectiveTime", nameof(DoDeleteEffectiveTime)).RunAndForget();
        Model!.EffectiveTime = null;
    }

    private async Task DoShowDeviceTransitionAsync(ShowDeviceTransitionModel model, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewShowDeviceTransition", nameof(DoShowDeviceTransitionAsync));
        // The caller's asset flag is only a hint; the device's transition context must also report
        // SupportsAssets, and a missing context counts as false.
        var hasAssetCapabilities = model.HasAssetCapabilities;
        if (hasAssetCapabilities)
        {
            hasAssetCapabilities = await DataActionExecutor.Run(async (dc, ct) => {
                return (await dc.GetDeviceAssetTransitionContextAsync(model.DeviceId, ct))?.SupportsAssets ?? false;
            }, ct);
        }

        if (hasAssetCapabilities)
        {
            // A null result means the dialog was dismissed, and the pending transition and label
            // are left untouched.
            var result = await BaseUpdateViewModel.ShowDeviceAssetTransitionAsync(model, ct);
            if (result is null)
            {
                return;
            }

            // The set is rebuilt and assigned back to the source list; an equal model already
            // present is not added twice.
            var items = deviceUpdateModelsSource.Items.ToHashSet();
            var updateModel = GenerateDeviceUpdateModel(result);
            // For Sr entities the transition is scoped to the entity being edited.
            if (Model!.EntityDetails.CustomFieldEntityType is CustomFieldEntityType.Sr)
            { 
                updateModel.ScopeSrId = Model.EntityDetails.Id;
            }
            items.Add(updateModel);
            deviceUpdateModelsSource.Set(items);

            // Throws if the device is not on the form; the label shows the transition name or a
            // not-available text.
            ResolveDeviceModel(model.DeviceId).SelectedTransition =
                $"{AppResources.Pending} {result.TransitionName ?? AppResources.NotAvailable}";
        }
        else
        {
            var result = await BaseUpdateViewModel.ShowDeviceCustomFieldsAsync(model, ct);
            if (result is null)
            {
                return;
            }

            // We need to keep the custom fields models around until the validate/process step, so we keep
            // them around in a separate list that does not effect the ui.
            var items = deviceUpdateModelsSource.Items.ToHashSet();
            items.Add(result);
            deviceUpdateModelsSource.Set(items);
            
            ResolveDeviceModel(model.DeviceId).SelectedTransition =
                $"{AppResources.Pending} {result.CustomFieldsModel?.TransitionName ?? AppResources.NotAvailable}";
        }
        
        Model!.SetNeedsUiRefresh();
    }

    /// <summary>
    /// Removes every pending transition for the device from the hidden list, then clears its label.
    /// </summary>
    private void DoRemoveDeviceTransition(long deviceId)
    {
        EventBus.PostAnalyticsEvent(GetType(), "BaseUpdateFormViewRemoveDeviceTransition", nameof(DoRemoveDeviceTransition)).RunAndForget();
        var items = deviceUpdateModelsSource.Items.ToHashSet();
        items.RemoveWhere(it => it.DeviceId == deviceId);
        deviceUpdateModelsSource.Set(items);
        
        // Update device model display.

        ResolveDeviceModel(deviceId).SelectedTransition = null;
        
        Model!.SetNeedsUiRefresh();
    }

    /// <summary>
    /// Save form to the database and validate the form if required.
    /// </summary>
    /// <returns>True if form saved successfully. False otherwise.</returns>
    private Task<bool> DoSaveFormAsync(CancellationToken ct = default) =>
        ExecuteFormOperationAsync(DoSaveFormCoreAsync, ct);

    /// <summary>
    /// Steps run in order: validate, subclass state check, build action data, device custom fields,
    /// attachments, pre-creation actions, rebuild action data, create. Any early false leaves the
    /// form open.
    /// </summary>
    private async Task<bool> DoSaveFormCoreAsync(CancellationToken ct)
    {
        // Add the analytics event
        EventBus.PostAnalyticsEvent(GetType(), nameof(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>), nameof(DoSaveFormAsync)).RunAndForget();

        // Validate the form.
        var validationErrors = await DataActionExecutor.Run(Model!.ValidateModelAsync, ct);
        if (validationErrors.Count != 0)
        {
#if SUBSYSTEM_COPY // other version's subsystem/device compatibility markers: no validator here gives them
            // Errors other than the two incompatibility markers are shown joined as they are; only
            // when all errors are incompatibility markers are they translated to localized text.
            var uiMessageError = validationErrors.Where(it => it is not (SubsystemModel.IncompatibleMessage or DeviceModel.IncompatibleMessage)).ToList();
            if (uiMessageError.Count > 0)
            {
                await Navigator.NavigateMessage(string.Join(", ", uiMessageError), ct: ct);
                return false;
            }

            var validationMessage = validationErrors
                .Select(it => it switch
                {
                    SubsystemModel.IncompatibleMessage => AppResources.CurrentSubsystemIsNotCompatibleWithSelectedDevice,
                    DeviceModel.IncompatibleMessage => AppResources.CurrentDeviceIsNotCompatibleWithSelectedSubsystem,
                    _ => throw new ArgumentOutOfRangeException(nameof(validationErrors), it, null)
                });

            await Navigator.NavigateMessage(string.Join(Environment.NewLine, validationMessage), ct: ct);
#else
            await Navigator.NavigateMessage(string.Join(", ", validationErrors), ct: ct);
#endif
            return false;
        }

        // A subclass can stop the save here after validation but before any data is built or files
        // are saved.
        if (!await EnsureSaveStateCurrentAsync(ct))
        {
            return false;
        }
        
        // This is used as part of the server workflow. Without it, the cases that are created appear unassigned. This will be automatically reverted if the user does not continue with the create.
        var originalAssignedUsers = Model!.AssignedUsers.Items.ToList();
        originalAssignedUsers.Add(Model.User);
        
        UnassignedCaseResultAction caseResultAction = await DataActionExecutor.Run(async (dc, ct) => {
            return await PerformPreCreationActionsAsync(dc, ct);
        }, ct);

        if (caseResultAction == UnassignedCaseResultAction.Cancel)
        {
            Model.UpdateAssignedUsers(originalAssignedUsers.Take(originalAssignedUsers.Count - 1).ToList());
            return false;
        }
       
        try
        {
            await BeforeCreateSaveAttemptAsync(ct);
            // The action manager builds the entity's action data from the model as it is now, after
            // PerformPreCreationActionsAsync may have changed it, for example its assigned users.
            var isSaved = false;
            long? createdEntityId = null;
            if (Model.IsCreate)
            {
                await actionManager.CreateEntity(Model, id =>
                {
                    isSaved = true;
                    createdEntityId = id;
                    return Task.CompletedTask;
                }, ct: ct);
            }
            else
            {
                isSaved = await actionManager.CreateEntityUpdate(Model, ct: ct) is not null;
                createdEntityId = Model.EntityDetails?.Id;
            }

            if (isSaved)
            {
                // Device updates need the entity's id and are skipped when it is absent (several
                // cases created at once).
                if (createdEntityId.HasValue)
                {
                    foreach (var deviceUpdateModel in deviceUpdateModelsSource.Items)
                    {
                        // As when the transition is chosen, only Sr entities scope it.
                        if (Model.EntityDetails?.CustomFieldEntityType is CustomFieldEntityType.Sr)
                            deviceUpdateModel.ScopeSrId = createdEntityId;
                        await deviceActionManager.CreateDeviceUpdate(deviceUpdateModel, ct: ct);
                    }
                }

                // FinalizeData resets the change monitor only on success, so a failed save keeps
                // the form marked as changed.
                SaveFinalization();
                await OnCreate(createdEntityId);
                return true;
            }
            
            SaveFinalization(false);
            return false;
        }
        catch (Exception e)
        {
            EventBus.PostAnalyticsEvent(GetType(), nameof(BaseUpdateFormViewModel<TUpdateModel, TUpdateViewModel, TParameter>), nameof(DoSaveFormAsync), 
                new Dictionary<string, string>()
                {
                    ["Exception"]=e.ToStringDemystified()
                }).RunAndForget();
            return false;
        }
    }

    /// <summary>
    /// The semaphore allows one form operation at a time; a second caller waits, or throws on
    /// cancellation before the flag is set.
    /// </summary>
    private async Task ExecuteFormOperationAsync(Func<CancellationToken, Task> operation, CancellationToken ct)
    {
        await formOperationSemaphore.WaitAsync(ct);
        IsFormOperationInProgress = true;
        try
        {
            await operation(ct);
        }
        finally
        {
            // The flag is cleared before the release so CanSave turns true again only once the
            // lock is free.
            IsFormOperationInProgress = false;
            formOperationSemaphore.Release();
        }
    }

    private async Task<TResult> ExecuteFormOperationAsync<TResult>(Func<CancellationToken, Task<TResult>> operation, CancellationToken ct)
    {
        await formOperationSemaphore.WaitAsync(ct);
        IsFormOperationInProgress = true;
        try
        {
            return await operation(ct);
        }
        finally
        {
            IsFormOperationInProgress = false;
            formOperationSemaphore.Release();
        }
    }

    private void SaveFinalization(bool resetChangeMonitor = true)
    {
        // Update IHasUserSession with effective time.
        HasUserSession.SetLastUsedEffectiveTime(Model!.EffectiveTime);
        Model!.FinalizeData(resetChangeMonitor);
        PersistSuggestions();
    }

    /// <summary>
    /// The result is set only when an id exists; the hook runs without cancellation and the window
    /// then closes without the dirty check.
    /// </summary>
    private async Task OnCreate(long? id)
    {
        if (id.HasValue)
        {
            BaseUpdateViewModel.SetResult(id.Value);
        }

        await OnCreateSaveSucceededAsync(id, CancellationToken.None);
        await CloseWindowAsync(true);
    }

    /// <summary>
    /// EffectiveTime is local time at the moment the transition is chosen, not at save.
    /// </summary>
    private static DeviceUpdateModel GenerateDeviceUpdateModel(DeviceAssetTransitionModel model) =>
        new()
        {
            DeviceId = model.Device.Id,
            TransitionId = model.Transition.Id,
            TransitionDescription = model.TransitionName,
            CustomFieldsModel = model.CustomFieldsModel,
            Comment = model.Comments,
            EffectiveTime = DateTime.Now,
            DeviceAssetTransitionModel = model
        };

    /// <summary>
    /// Thumbnails finishing triggers a UI refresh so attachment previews appear on the open form.
    /// </summary>
    [Subscribe]
    private void OnThumbnailCreatedComplete(ThumbnailsCreatedEvent @event)
    {
        (Model as BaseUpdateModel)?.SetNeedsUiRefresh();
    }

    /// <summary>
    /// IsServerAuthoritative decides whether a not-clearable answer blocks device removal.
    /// </summary>
    protected readonly record struct DeviceIssueClearabilityResult(bool IsClearable, bool IsServerAuthoritative);
}
