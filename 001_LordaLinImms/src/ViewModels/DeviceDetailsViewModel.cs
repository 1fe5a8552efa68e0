/*
 * Shows one device's details and lets the user branch out to related pages. RefreshAsync loads the
 * data in stages. It publishes the primary model first, then the drawing list, then a copy with
 * the custom-field and Go To flags filled in. A generation counter makes any older, overlapping
 * refresh stop before it writes state. Each navigation command combines a shared
 * canExecuteCommands subject with a condition read from the current Model. Each handler then
 * checks the model again before it logs analytics and navigates. The drawing list is cached under
 * a device id and drawing id key. UpdateSelectedDrawing keeps that key in step with the selected
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsViewModel
: ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel, IActivatableViewModel, IDisposable
{
    /// <summary>
    /// Passed as the {TypeName} argument of every log message below, so all entries from this class
    /// share one prefix.
    /// </summary>
    private const string TypeName = nameof(DeviceDetailsViewModel);

    private readonly IViewModelNavigator navigator;
    private readonly IHasUserSession hasUserSession;
    private readonly IFileManager fileManager;
    private readonly IDeviceActionManager deviceActionManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly IMessagePresenter messagePresenter;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDrawingNavigator? drawingNavigator;
    private readonly IDrawingManager? drawingManager;
    /// <summary>
    /// Cache key for DrawingListModel, together with loadedDrawingListDrawingId.
    /// RefreshDrawingListAsync reuses the list only when both values match the current DeviceId and
    /// container DrawingId and a list is already loaded.
    /// </summary>
    private long loadedDrawingListDeviceId;
    private long? loadedDrawingListDrawingId;
    /// <summary>
    /// Incremented once per RefreshAsync call. Each refresh keeps its own number and stops writing
    /// state as soon as the counter has moved past it.
    /// </summary>
    private long refreshGeneration;

    [Reactive]
    private bool dataLoadTimedOut;

    [Reactive]
    private DeviceDetailsModel model;

    [Reactive]
    private string refreshStatusText;

    [Reactive]
    private bool isCheckingForUpdates;

    [Reactive]
    private DeviceDrawingListModel drawingListModel;

    [Reactive]
    private ChildTaskSummaryModel? conductorDrilldown;

    /// <summary>
    /// Kept so the network-status handler in OnActivated can rebuild RefreshStatusText without
    /// waiting for another UpdateRefreshStatus call.
    /// </summary>
    private DateTime? lastRefreshAt;

    /// <summary>
    /// Starts as true, so commands are usable until another subject is forwarded in. The commands
    /// capture this instance in the constructor. SetCanExecuteCommands therefore forwards values
    /// into it instead of replacing it.
    /// </summary>
    private BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Holds the single active forwarding subscription. Assigning a new one disposes the previous
    /// one, so only the latest source subject drives canExecuteCommands.
    /// </summary>
    private readonly SerialDisposable canExecuteForwarding = new();

    public long DeviceId { get; set; }

    public DeviceContainer? ParentDeviceContainer { get; set; }

    public Action<long>? OnDeviceSynchronized { get; set; }

    public Action? OnDrawingSelected { get; set; }

    public bool IsDrawingOwnedDeviceDetails { get; set; }

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public static string LoadingText => AppResources.LoadingColonDetails;

    public ReactiveCommand<Unit, Unit> ShowStatusCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowLocationCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowCustomFieldsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowGoToOptionsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowComponentsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowConnectionsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowParentDeviceCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowConnectedToDeviceCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowAccModelCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowRefreshInfoCommand { get; }

    public ReactiveCommand<DeviceGoToDrawingItemModel, Unit> NavigateDrawingCommand { get; }

    public ReactiveCommand<ChildTaskSummaryModel, Unit> ShowChildTaskConductorsCommand { get; }

    public ReactiveCommand<ChildTaskSummaryModel, Unit> ShowChildTasksCommand { get; }

    public ReactiveCommand<Unit, Unit> DismissConductorDrilldownCommand { get; }

    public ReactiveCommand<string, Unit> ShowSyntheticTerminationDrawingCommand { get; }

    public DeviceDetailsViewModel(
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        IDeviceActionManager deviceActionManager,
        IAnalyticsManager analyticsManager,
        INetworkStatusMonitor networkStatusMonitor,
        IMessagePresenter messagePresenter,
        IDataActionExecutor dataActionExecutor,
        IDrawingNavigator? drawingNavigator = null,
        IDrawingManager? drawingManager = null)
    {
        this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.drawingNavigator = drawingNavigator;
        this.drawingManager = drawingManager;

        // Shared by the components and connections commands, which only need a loaded model.
        // Values are delivered on the main thread, like the other conditions below.
        var hasModel = this.WhenAnyValue(vm => vm.Model)
            .Select(modelProperty => modelProperty is not null)
            .ObserveOn(RxApp.MainThreadScheduler);

        ShowStatusCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowStatusDetailsAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model.CanShowStatus)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        ShowLocationCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowLocationAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model.IsValidLocation)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        // The selector maps a null Model to false, so the command stays disabled until details are
        // loaded.
        ShowCustomFieldsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowCustomFieldsAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model,
                    modelProperty => modelProperty?.HasCustomFields ?? false)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        ShowGoToOptionsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowGoToOptionsAsync,
            canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model,
                modelProperty => modelProperty?.CanGoTo ?? false)
                  .ObserveOn(RxApp.MainThreadScheduler)
        );

        ShowComponentsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowComponentsAsync,
            this.canExecuteCommands, 
            hasModel
        );

        ShowConnectionsCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowConnectionsAsync,
            this.canExecuteCommands, 
            hasModel
        );

        // Enabled only when a model exists and has a TerminationParentId. ShowParentDeviceAsync
        // checks the same condition again before navigating.
        ShowParentDeviceCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowParentDeviceAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model,
                    modelProperty => modelProperty is not null && modelProperty.TerminationParentId.HasValue)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        ShowConnectedToDeviceCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowConnectedToDeviceAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model,
                    modelProperty => modelProperty is not null && modelProperty.TerminationConnectedToId.HasValue)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        ShowAccModelCommand = LockableReactiveCommand.CreateFromLockableTask(
            ShowAccModelAsync,
            this.canExecuteCommands, 
            this.WhenAnyValue(vm => vm.Model.HasAccModel)
                .ObserveOn(RxApp.MainThreadScheduler)
        );

        // Not tied to canExecuteCommands, so the refresh information message can still be opened
        // while the other commands are locked.
        ShowRefreshInfoCommand = ReactiveCommand.CreateFromTask(ShowRefreshInfoAsync);

        // Built without the canExecuteCommands subject. NavigateDrawingAsync does its own null
        // checks on the navigator and the argument.
        NavigateDrawingCommand = LockableReactiveCommand.CreateFromTask<DeviceGoToDrawingItemModel>(NavigateDrawingAsync);
        // Plain synchronous commands. Opening and closing the conductor drilldown only changes
        // ConductorDrilldown and is not gated by canExecuteCommands.
        ShowChildTaskConductorsCommand = ReactiveCommand.Create<ChildTaskSummaryModel>(ShowChildTaskConductors);
        // Gated only by canExecuteCommands. ShowChildTasksAsync itself rejects summaries that are
        // missing, disabled or not part of the current Model.
        ShowChildTasksCommand = LockableReactiveCommand.CreateFromLockableTask<ChildTaskSummaryModel>(ShowChildTasksAsync, canExecuteCommands);
        DismissConductorDrilldownCommand = ReactiveCommand.Create(DismissConductorDrilldown);
        ShowSyntheticTerminationDrawingCommand = ReactiveCommand.CreateFromTask<string>(ShowSyntheticTerminationDrawingAsync);
    }

    /// <summary>
    /// Three stages, with a staleness check after each await. Primary details are published as soon
    /// as they are known. The drawing list follows. Model is then replaced by a copy carrying the
    /// custom-field and drawing-based Go To flags. Cancellation and failures are logged and
    /// rethrown to the caller.
    /// </summary>
    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // Example: refresh A takes generation 1, then refresh B starts and takes 2. When A resumes
        // after an await, IsCurrentRefresh(1) is false, so A returns without touching Model or the
        // drawing list.
        var currentRefreshGeneration = Interlocked.Increment(ref this.refreshGeneration);
        // An open drilldown belongs to the previous model's summaries, so it is closed before the
        // new model arrives.
        this.DismissConductorDrilldown();

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        if (this.Logger.IsEnabled(LogLevel.Information))
        {
            this.Logger.LogInformation("{TypeName} refresh started for device {DeviceId}.",
                TypeName, this.DeviceId);
        }

        try
        {
            var deviceInfo = await this.GetDeviceDetailsInfoAsync(dc, ct);
            ct.ThrowIfCancellationRequested();
            if (!this.IsCurrentRefresh(currentRefreshGeneration))
                return;

            if (deviceInfo is null)
            {
                // No active session or no matching device row. Model is cleared, which turns
                // hasModel and the model-based command conditions false.
                this.Model = default!;

                if (this.Logger.IsEnabled(LogLevel.Information))
                {
                    this.Logger.LogInformation("{TypeName} refresh completed with no model for device {DeviceId}. Elapsed: {Elapsed}",
                        TypeName, this.DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
                }

                return;
            }

            var (deviceDetailsModel, hasParent, hasLocation) = deviceInfo.Value;
            if (!this.IsCurrentRefresh(currentRefreshGeneration))
                return;

            // Provisional value from the parent and location flags only. The drawing check in
            // GetModelWithSecondaryAvailabilityAsync can still turn it on.
            deviceDetailsModel.CanGoTo = hasParent || hasLocation;
            this.Model = deviceDetailsModel;

            var drawingListRefresh = await this.RefreshDrawingListAsync(dc, ct);
            ct.ThrowIfCancellationRequested();
            // Besides the generation check, stop if Model is no longer the instance this refresh
            // published. Example: it was cleared or replaced while the drawing list loaded.
            if (!this.IsCurrentRefresh(currentRefreshGeneration) || !ReferenceEquals(this.Model, deviceDetailsModel))
                return;

            // A cache hit returns the already loaded list and key, so there is nothing to assign.
            if (drawingListRefresh.ShouldPublish)
            {
                this.DrawingListModel = drawingListRefresh.Model;
                this.loadedDrawingListDeviceId = drawingListRefresh.DeviceId;
                this.loadedDrawingListDrawingId = drawingListRefresh.DrawingId;
            }

            if (this.Logger.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation("{TypeName} primary details model published for device {DeviceId}. Elapsed: {Elapsed}",
                    TypeName, this.DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            }

            // Second, slower stage: the custom-fields lookup, plus a drawing query when the device
            // has neither parent nor location.
            var detailsWithSecondaryAvailability = await this.GetModelWithSecondaryAvailabilityAsync(
                dc,
                deviceDetailsModel,
                hasParent,
                hasLocation,
                totalWatchStartTimestamp,
                ct);

            ct.ThrowIfCancellationRequested();

            if (!this.IsCurrentRefresh(currentRefreshGeneration) || !ReferenceEquals(this.Model, deviceDetailsModel))
                return;

            // Replaces the primary model with the copy from WithSecondaryAvailability, which
            // carries the final CanGoTo and HasCustomFields values.
            this.Model = detailsWithSecondaryAvailability;

            if (this.Logger.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation("{TypeName} refresh completed for device {DeviceId}. Elapsed: {Elapsed}",
                    TypeName, this.DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            }
        }
        catch (OperationCanceledException)
        {
            if (this.Logger.IsEnabled(LogLevel.Information))
            {
                this.Logger.LogInformation("{TypeName} refresh cancelled for device {DeviceId}. Elapsed: {Elapsed}",
                    TypeName, this.DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            }

            throw;
        }
        catch (Exception ex)
        {
            if (this.Logger.IsEnabled(LogLevel.Error))
            {
                this.Logger.LogError(ex, "{TypeName} refresh failed for device {DeviceId}. Elapsed: {Elapsed}",
                    TypeName, this.DeviceId, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
            }

            throw;
        }
    }

    /// <summary>
    /// The commands built in the constructor keep the subject they captured; this forwards the
    /// given subject's values into it.
    /// </summary>
    public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
    {
        // Subscribes canExecuteCommands.OnNext to the given subject. Every later value is passed
        // to the commands built in the constructor, and a second call ends the earlier forwarding
        // through the SerialDisposable.
        canExecuteForwarding.Disposable = canExecute.Subscribe(canExecuteCommands.OnNext);
    }

    /// <summary>
    /// Records the refresh time and in-progress flag, then formats the status text using the
    /// current server connection state and local time.
    /// </summary>
    public void UpdateRefreshStatus(DateTime? refreshedAt, bool isRefreshing)
    {
        // Stored for OnActivated, which re-formats the text whenever network status changes.
        lastRefreshAt = refreshedAt;
        IsCheckingForUpdates = isRefreshing;
        RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(refreshedAt, isRefreshing, networkStatusMonitor.IsServerConnectionReady(), DateTime.Now);
    }

    private void ShowChildTaskConductors(ChildTaskSummaryModel? summary)
    {
        // A null Model makes the Contains expression null, and null != true returns early. So do
        // summaries that are not in the current model's list, for example one left over from a
        // list that has since been replaced.
        if (summary is null || !summary.CanDrillIntoConductors || Model?.ChildTaskSummaries.Contains(summary) != true)
        {
            return;
        }

        ConductorDrilldown = summary;
    }

    private void DismissConductorDrilldown()
    {
        ConductorDrilldown = null;
    }

    private async Task ShowChildTasksAsync(ChildTaskSummaryModel? summary, CancellationToken ct = default)
    {
        // Same guard as ShowChildTaskConductors, but checked against CanShowChildTasks.
        if (summary is null || !summary.CanShowChildTasks || Model?.ChildTaskSummaries.Contains(summary) != true)
        {
            return;
        }

        // The child task list opens with the parent device id and the summary's template id and
        // name, and inherits this page's back stack.
        await navigator.Navigate<DeviceChildTaskListViewModel, DeviceChildTaskListViewModel.Parameter>(
            new DeviceChildTaskListViewModel.Parameter
            {
                ParentDeviceId = this.DeviceId,
                TaskTemplateId = summary.TaskTemplateId,
                TaskTemplateName = summary.TaskTemplateName,
                BackStack = this.BackStack
            },
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct);
    }

    /// <summary>
    /// Opens the synthetic termination drawing for one conductor of the open drilldown. The
    /// conductor must be non-blank and listed in the summary's ConductorValues, and the summary
    /// must still belong to the current Model.
    /// </summary>
    private async Task ShowSyntheticTerminationDrawingAsync(string conductor, CancellationToken ct = default)
    {
        var summary = ConductorDrilldown;
        if (summary is null ||
            !summary.CanDrillIntoConductors ||
            Model?.ChildTaskSummaries.Contains(summary) != true ||
            string.IsNullOrWhiteSpace(conductor) ||
            !summary.ConductorValues.Contains(conductor))
        {
            return;
        }

        // Copied into locals before the drilldown is dismissed, so the navigation parameter no
        // longer depends on ConductorDrilldown.
        long taskTemplateId = summary.TaskTemplateId;
        string? taskTemplateName = summary.TaskTemplateName;

        // Closes the conductor drilldown before the drawing page is opened.
        DismissConductorDrilldown();

        // True only on a non-phone Apple device whose session reports a synthetic termination form
        // sheet already active.
        bool isExistingAppleFormSheetActive =
            AppDeviceIdiom.IsApple &&
            AppDeviceIdiom.IsNotPhone &&
            hasUserSession.IsSyntheticTerminationFormSheetActive();

        // Three presentation choices. An active form sheet on a non-phone Apple device uses the
        // "SyntheticTerminationOverlay" options. Any other non-phone Apple device uses
        // "CenterFrame". All other devices use the default options.
        var options = isExistingAppleFormSheetActive
            ? ViewPresenterOptionsProvider.GetOptions("SyntheticTerminationOverlay", duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)
            : AppDeviceIdiom.IsApple && AppDeviceIdiom.IsNotPhone
                ? ViewPresenterOptionsProvider.GetOptions("CenterFrame", duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)
                : ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

        await this.navigator.Navigate<SyntheticTerminationDrawingViewModel, SyntheticTerminationDrawingViewModel.Parameter>(
            new SyntheticTerminationDrawingViewModel.Parameter
            {
                ParentDeviceId = this.DeviceId,
                TaskTemplateId = taskTemplateId,
                TaskTemplateName = taskTemplateName,
                Conductor = conductor,
                UseOverlayPresentation = isExistingAppleFormSheetActive ||
                                         (AppDeviceIdiom.IsApple && AppDeviceIdiom.IsNotPhone),
                BackStack = AppDeviceIdiom.IsPhone
                    ? ImmutableStack<ViewModelBackStackEntry>.Empty
                    : this.BackStack
            },
            options,
            ct);
    }

    private async Task ShowStatusDetailsAsync(CancellationToken ct = default)
    {
        if (this.Model is null)
            return;

        // The analytics event is recorded before the status entity is checked. It is logged even
        // when there is no status page to open.
        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowStatus", nameof(ShowStatusDetailsAsync), AnalyticsEventProperties.WithId(this.Model.SyncId, nameof(this.Model.SyncId)));

        // Nothing to open when no status entity is set or it has no id.
        if (this.Model.StatusEntity == DeviceDetailsModel.StatusEntityType.None || !this.Model.StatusEntityId.HasValue)
            return;

        switch (this.Model.StatusEntity)
        {
            case DeviceDetailsModel.StatusEntityType.DeviceUpdate:
                // ReturnExisting is passed instead of Allow, the only two places in this file to
                // do so. The back stack is kept only on Android phones; every other device gets an
                // empty one.
                var updateOptions = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.DeviceStatusIdentifier, duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting);
                await this.navigator.Navigate<DeviceStateUpdateDetailsViewModel, BaseStateUpdateDetailsViewModel.Parameter>(
                    new BaseStateUpdateDetailsViewModel.Parameter { 
                        EntityUpdateId = this.Model.StatusEntityId.Value,
                        BackStack = AppDeviceIdiom.IsAndroidPhone
                            ? this.BackStack
                            : ImmutableStack<ViewModelBackStackEntry>.Empty }, 
                    updateOptions,
                    ct);
                break;
            case DeviceDetailsModel.StatusEntityType.DeviceTask:
                var taskOptions = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting);
                await this.navigator.Navigate<DeviceTaskDetailsListViewModel, BaseTaskDetailsListViewModel.Parameter>(
                    new BaseTaskDetailsListViewModel.Parameter { 
                        EntityId = this.Model.StatusEntityId.Value, 
                        BackStack = this.BackStack }, 
                    taskOptions,
                    ct);
                break;
            default:
                // Reached for any StatusEntity value other than None, DeviceUpdate and DeviceTask.
                throw new ArgumentOutOfRangeException(this.Model.StatusEntity.ToString());
        }
    }

    private async Task ShowLocationAsync(CancellationToken ct = default)
    {
        // Only a null check here. Model.Location is dereferenced next, and the command condition
        // relies on Model.IsValidLocation.
        if (this.Model is null)
            return;

        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowLocation", nameof(ShowLocationAsync), AnalyticsEventProperties.WithId(this.Model.Location.SyncId, nameof(this.Model.Location.SyncId)));

        var param = new LocationDetailsContainerViewModel.Parameter {
            EntityId = this.Model.Location.Id, 
            BackStack = this.BackStack };

        await this.navigator.Navigate<LocationDetailsContainerViewModel, 
            LocationDetailsContainerViewModel.Parameter>(param, 
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct);
    }

    private async Task ShowCustomFieldsAsync(CancellationToken ct = default)
    {
        // Reads the backing field directly. A null model and a model without custom fields both
        // return here.
        if (this.model?.HasCustomFields != true)
            return;

        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowCustomFields", nameof(ShowCustomFieldsAsync), AnalyticsEventProperties.WithId(this.model.SyncId, nameof(this.model.SyncId)));

        var param = new DeviceCustomFieldsViewModel.Parameter 
        { 
            DeviceId = this.DeviceId, 
            BackStack = AppDeviceIdiom.IsAndroidPhone
                ? this.BackStack
                : ImmutableStack<ViewModelBackStackEntry>.Empty
        };
     
        // navigation is null when the navigator returns no navigation for this request.
        var navigation = await this.navigator.Navigate<DeviceCustomFieldsViewModel, DeviceCustomFieldsViewModel.Parameter>(
            param,
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct);

        if (navigation is null)
            return;

        // Waits on the custom fields page's Result. A non-null model returned from that page is
        // turned into a device update through the device action manager.
        var model = await navigation.Result;
        if (model is not null)
        {
            await this.deviceActionManager.CreateDeviceUpdate(
                model, 
                options: ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct: ct);
        }
    }

    private async Task ShowGoToOptionsAsync(CancellationToken ct = default)
    {
        if (this.model is null)
            return;

        await this.analyticsManager.Add(
            this.GetType(),
            "DeviceDetailsViewShowGoToOptions",
            nameof(ShowGoToOptionsAsync),
            AnalyticsEventProperties.WithId(this.Model.SyncId, nameof(this.Model.SyncId)));

        // Passes ParentDeviceContainer and the OnDrawingSelected callback through, so a drawing
        // chosen on the Go To page is reported to the same callback this page holds.
        var param = new DeviceGoToContainerViewModel.Parameter
        {
            DeviceId = this.DeviceId,
            ParentDeviceContainer = this.ParentDeviceContainer,
            BackStack = this.BackStack,
            OnDrawingSelected = this.OnDrawingSelected
        };

        await this.navigator.Navigate<DeviceGoToContainerViewModel, DeviceGoToContainerViewModel.Parameter>(
            param, 
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct);
    }

    private async Task ShowComponentsAsync(CancellationToken ct = default)
    {
        // Copied into a local, so the null check and the analytics id use the same instance even
        // if a refresh replaces Model during the awaits.
        var model = this.model;
        if (model is null)
            return;

        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowComponents", nameof(ShowComponentsAsync), AnalyticsEventProperties.WithId(model.SyncId, nameof(this.Model.SyncId)));

        // The synchronization callback and the drawing-owned flag are forwarded, so the components
        // list behaves like this page in those respects.
        var param = new DeviceComponentsListViewModel.Parameter { 
            DeviceId = this.DeviceId, 
            OnDeviceSynchronized = this.OnDeviceSynchronized, 
            IsDrawingOwnedDeviceDetails = this.IsDrawingOwnedDeviceDetails,
            BackStack = this.BackStack };

        await this.navigator.Navigate<DeviceComponentsListViewModel, 
            DeviceComponentsListViewModel.Parameter>(
                param, 
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), 
                ct);
    }

    private async Task ShowConnectionsAsync(CancellationToken ct = default)
    {
        var model = this.model;
        if (model is null)
            return;

        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowConnections", nameof(ShowConnectionsAsync), AnalyticsEventProperties.WithId(model.SyncId, nameof(this.Model.SyncId)));

        var param = new DeviceConnectionsListViewModel.Parameter 
        { 
            DeviceId = this.DeviceId, 
            OnDeviceSynchronized = this.OnDeviceSynchronized,
            IsDrawingOwnedDeviceDetails = this.IsDrawingOwnedDeviceDetails,
            BackStack = this.BackStack 
        };

        await this.navigator.Navigate<DeviceConnectionsListViewModel, 
            DeviceConnectionsListViewModel.Parameter>(
                param, 
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), 
                ct);
    }

    private async Task ShowParentDeviceAsync(CancellationToken ct = default)
    {
        // Re-checks TerminationParentId on the copied model; it may have changed since the command
        // condition was evaluated.
        var currentModel = this.model;
        if (currentModel is null || !currentModel.TerminationParentId.HasValue)
            return;

        // Besides SyncId, the event records the TerminationParent value of the model.
        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowParentDevice", nameof(ShowParentDeviceAsync), AnalyticsEventProperties.WithProperty(AnalyticsEventProperties.WithId(currentModel.SyncId, nameof(currentModel.SyncId)), nameof(DeviceDetailsModel.TerminationParent), currentModel.TerminationParent));
        // Opens another device details container, for the parent device, carrying over the
        // callbacks, the drawing-owned flag and the back stack.
        var viewModel = new DeviceDetailsContainerViewModel.Parameter 
        { 
            EntityId = currentModel.TerminationParentId.Value, 
            OnDeviceSynchronized = this.OnDeviceSynchronized,
            IsDrawingOwnedDeviceDetails = this.IsDrawingOwnedDeviceDetails,
            BackStack = this.BackStack 
        };

        await this.navigator.Navigate<DeviceDetailsContainerViewModel, 
            DeviceDetailsContainerViewModel.Parameter>(
                viewModel, 
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), 
                ct);
    }

    private async Task ShowConnectedToDeviceAsync(CancellationToken ct = default)
    {
        var currentModel = this.model;
        // Same pattern as ShowParentDeviceAsync, using the connected-to device id and name.
        if (currentModel is null || !currentModel.TerminationConnectedToId.HasValue)
            return;

        await this.analyticsManager.Add(this.GetType(), "DeviceDetailsViewShowConnectedToDevice", nameof(ShowConnectedToDeviceAsync), AnalyticsEventProperties.WithProperty(AnalyticsEventProperties.WithId(currentModel.SyncId, nameof(currentModel.SyncId)), nameof(DeviceDetailsModel.TerminationConnectedTo), currentModel.TerminationConnectedTo));
        var viewModel = new DeviceDetailsContainerViewModel.Parameter 
        { 
            EntityId = currentModel.TerminationConnectedToId.Value, 
            OnDeviceSynchronized = this.OnDeviceSynchronized,
            IsDrawingOwnedDeviceDetails = this.IsDrawingOwnedDeviceDetails,
            BackStack = this.BackStack 
        };

        await this.navigator.Navigate<DeviceDetailsContainerViewModel, 
            DeviceDetailsContainerViewModel.Parameter>(
                viewModel, 
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), 
                ct);
    }

    private async Task ShowAccModelAsync(CancellationToken ct = default)
    {
        // Checks the network connection before opening the 3D view; without one, a message is
        // shown and nothing else happens.
        if (!this.networkStatusMonitor.IsNetworkConnectionReady())
        {
            await this.messagePresenter.Present(AppResources.UnableToLoad3DViewCheckConnectivity, ct: ct);
            return;
        }

        // AccModelViewerUrl is passed as it stands and is null when no model is loaded.
        await AccModelViewModel.OpenAsync(
            this.navigator,
            this.dataActionExecutor,
            this.hasUserSession,
            this.messagePresenter,
            this.DeviceId,
            this.BackStack,
            ct,
            this.Model?.AccModelViewerUrl);
    }

    private Task ShowRefreshInfoAsync(CancellationToken ct = default)
    {
        return this.messagePresenter.Present(AppResources.DeviceDetailsRefreshStatusInfo, ct: ct);
    }

    private async Task NavigateDrawingAsync(DeviceGoToDrawingItemModel drawing, CancellationToken ct = default)
    {
        // The drawing navigator is optional in the constructor; without one, drawing navigation
        // does nothing.
        if (this.drawingNavigator is null || drawing is null)
            return;

        // Updates the container and list selection before navigating. The next
        // RefreshDrawingListAsync then finds a key that matches the new container drawing id and
        // reuses the list.
        this.UpdateSelectedDrawing(drawing);

        await DeviceDrawingNavigationHelper.NavigateToDrawingAsync(
            this.hasUserSession,
            this.navigator,
            this.drawingNavigator,
            this.DeviceId,
            drawing,
            this.OnDrawingSelected,
            ct);
    }

    private bool IsCurrentRefresh(long currentRefreshGeneration)
    {
        // Volatile.Read pairs with the Interlocked.Increment in RefreshAsync, so a refresh
        // resuming on another thread sees the latest generation.
        return Volatile.Read(ref this.refreshGeneration) == currentRefreshGeneration;
    }

    /// <summary>
    /// Result of RefreshDrawingListAsync. ShouldPublish is false only for CacheHit, which tells
    /// RefreshAsync to leave DrawingListModel and the cache key untouched.
    /// </summary>
    private readonly record struct DrawingListRefreshResult(
        DeviceDrawingListModel Model,
        long DeviceId,
        long? DrawingId,
        bool ShouldPublish)
    {
        public static DrawingListRefreshResult CacheHit(DeviceDrawingListModel model, long deviceId, long? drawingId)
        {
            return new DrawingListRefreshResult(model, deviceId, drawingId, false);
        }

        public static DrawingListRefreshResult Publish(DeviceDrawingListModel model, long deviceId, long? drawingId)
        {
            return new DrawingListRefreshResult(model, deviceId, drawingId, true);
        }
    }

    private async Task<DrawingListRefreshResult> RefreshDrawingListAsync(DataContext dc, CancellationToken ct)
    {
        var deviceId = this.DeviceId;
        // Requires ParentDeviceContainer to be set before a refresh; reading Value on an empty
        // nullable throws InvalidOperationException.
        var container = this.ParentDeviceContainer!.Value;
        var drawingId = container.DrawingId;

        // Example: a list loaded for device 42 with drawing 7 is reused while the container still
        // says drawing 7. After the container switches to drawing 9, the key no longer matches and
        // the list is loaded again.
        if (this.loadedDrawingListDeviceId == deviceId &&
            this.loadedDrawingListDrawingId == drawingId &&
            this.DrawingListModel is not null)
        {
            return DrawingListRefreshResult.CacheHit(this.DrawingListModel, deviceId, drawingId);
        }

        // Device ids of zero or below are not queried; an empty list is published under that key
        // instead.
        if (deviceId <= 0)
        {
            return DrawingListRefreshResult.Publish(DeviceDrawingListModel.Empty, deviceId, drawingId);
        }

        var drawingListModel = await new GetDeviceDrawingListModelAction(deviceId, container)
            .Execute(dc, ct);

        // Thumbnails are filled only when a drawing manager was supplied; otherwise the list is
        // published without them.
        if (this.drawingManager is not null)
        {
            await this.LoadDrawingThumbnailsAsync(drawingListModel.Drawings, ct);
        }

        return DrawingListRefreshResult.Publish(drawingListModel, deviceId, drawingId);
    }

    private async Task LoadDrawingThumbnailsAsync(
        IEnumerable<DeviceGoToDrawingItemModel> drawings,
        CancellationToken ct)
    {
        // Loads one thumbnail at a time, awaiting each before the next. Null items and drawings
        // without a SyncId are skipped.
        foreach (var drawing in drawings)
        {
            if (drawing?.SyncId is { } syncId)
            {
                drawing.Thumbnail = await this.drawingManager!.LoadThumbnail(syncId, ct);
            }
        }
    }

    private void UpdateSelectedDrawing(DeviceGoToDrawingItemModel drawing)
    {
        // Rebuilds the container with the system fields unchanged and the drawing id, sync id and
        // name taken from the chosen drawing.
        this.ParentDeviceContainer = new DeviceContainer(
            this.ParentDeviceContainer!.Value.SystemId,
            this.ParentDeviceContainer.Value.SystemSyncId,
            this.ParentDeviceContainer.Value.SystemName,
            this.ParentDeviceContainer.Value.HasDrawings,
            drawing.Id,
            drawing.SyncId,
            drawing.Name,
            this.ParentDeviceContainer.Value.AllowDefaultSystem);

        if (this.DrawingListModel is null)
            return;

        // Marks exactly the items whose Id equals the chosen drawing's Id as selected and clears
        // the rest.
        foreach (var item in this.DrawingListModel.Drawings)
            item.IsSelected = item.Id == drawing.Id;

        // Keeps the cache key equal to the drawing id just placed in the container, so the loaded
        // list is not discarded as stale.
        this.loadedDrawingListDrawingId = drawing.Id;
    }

    /// <summary>
    /// Returns null when there is no active user session or no Device row with this id. Otherwise
    /// returns the full details model with the device's parent and location flags.
    /// </summary>
    private async Task<(DeviceDetailsModel DeviceDetailsModel, bool HasParent, bool HasLocation)?> GetDeviceDetailsInfoAsync(
        DataContext dc,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        if (!this.hasUserSession.HasActiveUserSession(Logging.GetLogger(this.GetType())))
            return null;

        // Lightweight projection that checks the row exists and reads two flags before the full
        // model is built.
        var deviceQuery = await dc.Set<Device>()
            .Where(it => it.Id == this.DeviceId)
            .Select(it => new {
                HasParent = it.ParentId.HasValue,
                HasLocation = it.LocationId.HasValue
            })
            .FirstOrDefaultAsync(ct);

        if (deviceQuery is null)
            return null;

        var deviceDetailsModel = await new GetDeviceDetailsModelAction
        {
            DeviceId = this.DeviceId,
            HasUserSession = this.hasUserSession,
            FileManager = fileManager
        }
        .Execute(dc, ct);

        return (deviceDetailsModel, deviceQuery.HasParent, deviceQuery.HasLocation);
    }

    /// <summary>
    /// Computes the two values that need extra queries: whether custom-field groups exist and
    /// whether Go To is available. It then returns the model from WithSecondaryAvailability with
    /// both applied.
    /// </summary>
    private async Task<DeviceDetailsModel> GetModelWithSecondaryAvailabilityAsync(
        DataContext dc,
        DeviceDetailsModel deviceDetailsModel,
        bool hasParent,
        bool hasLocation,
        long totalWatchStartTimestamp,
        CancellationToken ct)
    {
        long customFieldsWatchStartTimestamp = Stopwatch.GetTimestamp();

        var customFields = await new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
        {
            Entity = new DeviceCustomFieldsEntity(this.hasUserSession, this.DeviceId),
            UserSyncId = this.hasUserSession.UserSession.UserId,
            FileManager = this.fileManager
        }.Execute(dc, ct);

        // Custom fields count as present when at least one entry exists in GroupTypeMap.
        bool hasCustomFields = customFields.GroupTypeMap.Any();

        if (this.Logger.IsEnabled(LogLevel.Information))
        {
            this.Logger.LogInformation(
                "{TypeName} custom-field summary resolved for device {DeviceId}. HasCustomFields: {HasCustomFields}. StepElapsed: {StepElapsed}. TotalElapsed: {Elapsed}",
                TypeName,
                this.DeviceId,
                hasCustomFields,
                StopwatchUtils.GetElapsedTime(customFieldsWatchStartTimestamp),
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        }

        long canGoToWatchStartTimestamp = Stopwatch.GetTimestamp();

        // The drawing query runs only when the device has neither parent nor location. Example:
        // hasParent false and hasLocation false makes CanGoTo depend on HasDrawingsAsync.
        bool canGoTo = hasParent || hasLocation;
        if (!canGoTo)
        {
            canGoTo = await HasDrawingsAsync(dc, ct);
        }

        if (this.Logger.IsEnabled(LogLevel.Information))
        {
            this.Logger.LogInformation(
                "{TypeName} Go To availability resolved for device {DeviceId}. CanGoTo: {CanGoTo}. StepElapsed: {StepElapsed}. TotalElapsed: {Elapsed}",
                TypeName,
                this.DeviceId,
                canGoTo,
                StopwatchUtils.GetElapsedTime(canGoToWatchStartTimestamp),
                StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        }

        return deviceDetailsModel.WithSecondaryAvailability(canGoTo, hasCustomFields);
    }

    /// <summary>
    /// True when at least one drawing assembly for this device has a SyncId.
    /// </summary>
    private Task<bool> HasDrawingsAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<DrawingAssembly>()
            .Where(it => it.DeviceId == this.DeviceId && it.SyncId.HasValue)
            .AnyAsync(ct);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // While the view model is active, each network status change re-formats RefreshStatusText
        // on the main thread from the stored refresh time and flag. The subscription is added to
        // the activation disposables, which also detaches the event handler.
        Observable.FromEventPattern<NetworkStatusEventArgs>(
                handler =>
                {
                    this.networkStatusMonitor.StatusChanged += handler;
                },
                handler =>
                {
                    this.networkStatusMonitor.StatusChanged -= handler;
                })
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                this.RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(
                    this.lastRefreshAt,
                    this.IsCheckingForUpdates,
                    this.networkStatusMonitor.IsServerConnectionReady(),
                    DateTime.Now);
            })
            .DisposeWith(disposables);
    }
}
