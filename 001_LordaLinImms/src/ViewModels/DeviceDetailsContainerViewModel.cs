/*
 * Shows the details screen for one device. It builds ten child section view models and gives each
 * the same command gate. SetParameter hands each child the device id, callbacks and one back-stack
 * snapshot. A local reload (RefreshViewModelAsync) closes the screen when the device is gone or
 * disabled. On the first load it hands child loading to RefreshHelper; after that it refreshes
 * each child in turn through RefreshAsync. RefreshAsync can then start a server refresh through a
 * generation-tagged coordinator, followed by background refreshes of related components and
 * connections. The class also handles favorites, email, copy link and history links, and reloads
 * on bus events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceDetailsContainerViewModel : DeviceContainerViewModel<DeviceDetailsContainerViewModel.Parameter>, ISearchableDetailsViewModel,
    IHasEmailActionViewModel, IHasCopyLinkViewModel, IDeferredInitializationViewModel, IRefreshableViewModel
{
    private readonly IHasUserSession hasUserSession;
    private readonly IClipboard clipboard;
    private readonly IFavoriteScreenManager favoriteScreenManager;
    private readonly ILocalSettingManager localSettingManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    /// <summary>
    /// Gate shared by every child section and by the lockable commands. It starts true, and this
    /// class never calls OnNext on it itself.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Holds the refresh generation, the flag saying automatic refresh was already checked, and the
    /// refreshing state. Its callback, set up in the constructor, starts a manual server refresh
    /// for the generation it is given.
    /// </summary>
    private readonly DeviceDetailsServerRefreshCoordinator serverRefreshLifecycle;
    /// <summary>
    /// True after SetParameter until the first RefreshViewModelAsync. While true, that first load
    /// goes through RefreshHelper instead of RefreshAsync.
    /// </summary>
    private bool shouldShowInitialLoadingOverlay = true;
    /// <summary>
    /// True when the parameter marks the screen as drawing-owned or supplies an OnClose callback.
    /// It is passed to three children and decides GetDirectlyHandledDeviceIdForDrawingRefresh.
    /// </summary>
    private bool isDrawingOwnedDeviceDetails;
    /// <summary>
    /// Null until RefreshAsync runs with an active session. OnActivated compares it with the
    /// current BTE flag to spot a change made while the screen was away.
    /// </summary>
    private bool? bteActiveAtLastLoad;
    private const string TypeName = nameof(DeviceDetailsContainerViewModel);
    /// <summary>
    /// Most candidate devices fetched for one background batch; the limit applies to components and
    /// to connections separately.
    /// </summary>
    private const int BackgroundChildRefreshItemLimit = 20;
    /// <summary>
    /// An automatic refresh is skipped when the effective last refresh is younger than this. For
    /// example, last refresh 10:00 and now 10:03 gives 3 minutes, under 5, so it is skipped; at
    /// 10:06 it proceeds.
    /// </summary>
    private static readonly TimeSpan AutomaticRefreshGracePeriod = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Passed to the coordinator's RunAsync as the time limit for one device-details refresh.
    /// </summary>
    private static readonly TimeSpan DeviceDetailsRefreshTimeout = TimeSpan.FromSeconds(10);

    [Reactive]
    private ScreenParameter favoriteScreenParameter;

    [Reactive]
    private bool displayLoadingOverlay;

    [Reactive]
    private bool shouldDisplayOpenIssueHistoryMenuItem;

    [Reactive]
    private bool shouldDisplayOpenPmHistoryMenuItem;

    [Reactive]
    private bool isFavorite;

    [Reactive]
    private bool hasShowMoreSearchResults;

    /// <summary>
    /// Navigation input. SetParameter copies its callbacks and ids to this container and its
    /// children.
    /// </summary>
    public sealed class Parameter : SearchableViewModelBackStackParameter
    {
        public DeviceContainer ParentDeviceContainer { get; set; }
        public Action<long> OnDeviceSynchronized { get; set; }
        public Action OnDrawingSelected { get; set; }
        public bool IsDrawingOwnedDeviceDetails { get; set; }
        public Action<long> OnZoomHere { get; set; }
        public Action OnClose { get; set; }
        public ScreenParameter FavoriteScreenParameter { get; set; }
        public HashSet<long> DrawingDevices { get; set; }

        /// <summary>
        /// Excluded from System.Text.Json serialization, so a restored parameter has this at its
        /// default false.
        /// </summary>
        [JsonIgnore] public bool IsBarcodeResult { get; set; }
    }

    /// <summary>
    /// Identifies this device screen in the favorites list by SidebarId.
    /// </summary>
    public sealed class ScreenParameter : BaseScreenParameter
    {
        /// <summary>
        /// Filter arguments are ignored. Two parameters match when they are the same instance, or
        /// have the same runtime type and SidebarId; Name is not compared, so a renamed favorite
        /// still matches.
        /// </summary>
        public override bool IsEqual(BaseScreenParameter other, bool includeFilters = true, bool useLocalFilters = false)
        {
            if (ReferenceEquals(other, this))
                return true;

            return other is not null && GetType() == other.GetType() && SidebarId == other.SidebarId;
        }

        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            // Accessible when, after the NonRefOnly filter, a device with this SyncId exists and
            // is not disabled.
            IsAccessible = await dc.Set<Device>()
                .NonRefOnly()
                .AnyAsync(it => it.SyncId == SidebarId && !it.Disabled, ct);
        }
    }

    private Action<long> OnZoomHere { get; set; }
    private Action OnClose { get; set; }
    public string SearchQuery { get; private set; }
    public IList<BaseSearchListModel> SearchResults { get; private set; }

    /// <summary>
    /// The zoom entry appears only on non-phone idioms, and only when a zoom callback was supplied.
    /// </summary>
    public bool HasZoomMenu => AppDeviceIdiom.IsNotPhone && OnZoomHere != null;

    public DeviceDetailsViewModel DeviceDetailsViewModel { get; }
    public DeviceDetailsProductionCellTasksViewModel DeviceDetailsProductionCellTasksViewModel { get; }
    public DeviceDetailsCustomFieldsViewModel DeviceDetailsCustomFieldsViewModel { get; }
    public DeviceDetailsConnectionsViewModel DeviceDetailsConnectionsViewModel { get; }
    public DeviceDetailsAssetViewModel DeviceDetailsAssetViewModel { get; }
    public DeviceDetailsNextDueMaintenanceTaskViewModel DeviceDetailsNextDueMaintenanceTaskViewModel { get; }
    public DeviceDetailsPendingWorkViewModel DeviceDetailsPendingWorkViewModel { get; }
    public DeviceDetailsFeederViewModel DeviceDetailsFeederViewModel { get; }
    public DeviceCaseListViewModel DeviceCaseListViewModel { get; }
    public DeviceDetailsCommentsViewModel DeviceDetailsCommentsViewModel { get; }
    
    public ReactiveCommand<Unit, Unit> ShowMoreSearchResultsCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> EmailCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyLinkCommand { get; }
    public ReactiveCommand<Unit, Unit> ZoomHereCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenIssueHistoryCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenPmHistoryCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleFavoriteCommand { get; }

    /// <summary>
    /// Only CompletedOrSkipped lets the background child refresh start. NotStarted means a
    /// precondition such as session or server connection failed before any work.
    /// </summary>
    private enum DeviceDetailsRefreshStageOutcome
    {
        CompletedOrSkipped,
        NotStarted
    }

    public DeviceDetailsContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        INetworkActionMonitor networkActionMonitor,
        IEventBus eventBus,
        IClipboard clipboard,
        IFavoriteScreenManager favoriteScreenManager,
        ILocalSettingManager localSettingManager,
        INetworkStatusMonitor networkStatusMonitor)
        : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
    {
        // Each dependency is required; a null argument throws at construction.
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        this.favoriteScreenManager = favoriteScreenManager ?? throw new ArgumentNullException(nameof(favoriteScreenManager));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        // The coordinator calls back with a generation number; that starts a manual refresh for
        // that generation, bound to DisposeToken and not awaited.
        serverRefreshLifecycle = new(
            networkActionMonitor,
            generation => RefreshDeviceDetailsFromServerAsync(DetailsRefreshMode.Manual, DisposeToken, generation).RunAndForget());

        // Every child is created attached to this view model and given the shared gate before
        // SetParameter configures it.
        DeviceDetailsViewModel = this.NewAttached<DeviceDetailsViewModel>();
        DeviceDetailsViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsProductionCellTasksViewModel = this.NewAttached<DeviceDetailsProductionCellTasksViewModel>();
        DeviceDetailsProductionCellTasksViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsConnectionsViewModel = this.NewAttached<DeviceDetailsConnectionsViewModel>();
        DeviceDetailsConnectionsViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsAssetViewModel = this.NewAttached<DeviceDetailsAssetViewModel>();
        DeviceDetailsAssetViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsNextDueMaintenanceTaskViewModel = this.NewAttached<DeviceDetailsNextDueMaintenanceTaskViewModel>();
        DeviceDetailsNextDueMaintenanceTaskViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsPendingWorkViewModel = this.NewAttached<DeviceDetailsPendingWorkViewModel>();
        DeviceDetailsPendingWorkViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsFeederViewModel = this.NewAttached<DeviceDetailsFeederViewModel>();
        DeviceDetailsFeederViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceCaseListViewModel = this.NewAttached<DeviceCaseListViewModel>();
        DeviceCaseListViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsCommentsViewModel = this.NewAttached<DeviceDetailsCommentsViewModel>();
        DeviceDetailsCommentsViewModel.SetCanExecuteCommands(canExecuteCommands);
        
        DeviceDetailsCustomFieldsViewModel = this.NewAttached<DeviceDetailsCustomFieldsViewModel>();
        DeviceDetailsCustomFieldsViewModel.SetCanExecuteCommands(canExecuteCommands);

        // Refresh, Email, ShowMore and ToggleFavorite are lockable and wait on the shared gate;
        // CopyLink and ZoomHere have no gate.
        RefreshCommand = LockableReactiveCommand.CreateFromLockableTask(RefreshDeviceAsync, canExecuteCommands);
        EmailCommand = LockableReactiveCommand.CreateFromLockableTask(DoEmailAsync, canExecuteCommands);
        CopyLinkCommand = ReactiveCommand.CreateFromTask(DoCopyLinkAsync);
        ZoomHereCommand = ReactiveCommand.Create(ZoomHere);
        // The history commands are enabled by the menu-visibility flags, observed on the main
        // thread.
        OpenIssueHistoryCommand = ReactiveCommand.CreateFromTask(DoOpenIssueHistoryAsync, this.WhenAnyValue(vm => vm.ShouldDisplayOpenIssueHistoryMenuItem).ObserveOn(RxApp.MainThreadScheduler));
        OpenPmHistoryCommand = ReactiveCommand.CreateFromTask(DoOpenPmHistoryAsync, this.WhenAnyValue(vm => vm.ShouldDisplayOpenPmHistoryMenuItem).ObserveOn(RxApp.MainThreadScheduler));
        ShowMoreSearchResultsCommand = LockableReactiveCommand.CreateFromLockableTask(ShowMoreSearchResultsAsync, canExecuteCommands);
        
        // ToggleFavorite also needs a non-null favorite parameter, in addition to the shared gate.
        var canExecuteScreenInFavoriteCommand = this.WhenAnyValue(it => it.FavoriteScreenParameter)
            .Select(param => param != null)
            .ObserveOn(RxApp.MainThreadScheduler);

        ToggleFavoriteCommand = LockableReactiveCommand.CreateFromLockableTask(ToggleFavoriteAsync, canExecuteCommands, canExecuteScreenInFavoriteCommand);
    }

    public override void SetParameter(Parameter parameter)
    {
        // The base call runs first; DeviceId and the back stack below depend on what it sets.
        base.SetParameter(parameter);

        SetDeviceId(parameter.EntityId);
        OnDeviceSynchronized = parameter.OnDeviceSynchronized;
        OnZoomHere = parameter.OnZoomHere;
        OnClose = parameter.OnClose;
        // Having an OnClose callback alone is enough to count the screen as drawing-owned.
        isDrawingOwnedDeviceDetails = parameter.IsDrawingOwnedDeviceDetails || parameter.OnClose != null;
        // For example, a single result gives false; a null list fails the pattern and also gives
        // false.
        HasShowMoreSearchResults = parameter.SearchResults is {Count: > 1};
        SearchQuery = parameter.SearchQuery;
        // Null becomes an empty list, so readers of SearchResults never see null.
        SearchResults = parameter.SearchResults ?? [];
        // One back-stack snapshot is taken here and shared by every child section.
        var backStack = ToBackStack();

        DeviceDetailsViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsViewModel.ParentDeviceContainer = parameter.ParentDeviceContainer;
        DeviceDetailsViewModel.OnDeviceSynchronized = parameter.OnDeviceSynchronized;
        DeviceDetailsViewModel.OnDrawingSelected = parameter.OnDrawingSelected;
        DeviceDetailsViewModel.IsDrawingOwnedDeviceDetails = isDrawingOwnedDeviceDetails;
        DeviceDetailsViewModel.BackStack = backStack;
        
        DeviceDetailsProductionCellTasksViewModel.DeviceId = parameter.EntityId;
        // A method group, not a value: the pending task ids are read from the pending-work child
        // each time the production-cell child calls it.
        DeviceDetailsProductionCellTasksViewModel.PendingTaskIds = GetPendingTaskIds;
        DeviceDetailsProductionCellTasksViewModel.BackStack = backStack;

        DeviceDetailsCustomFieldsViewModel.EntityId = parameter.EntityId;
        DeviceDetailsCustomFieldsViewModel.DrawingDevices = parameter.DrawingDevices;
        DeviceDetailsCustomFieldsViewModel.BackStack = backStack;
        
        DeviceDetailsConnectionsViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsConnectionsViewModel.OnDeviceSynchronized = parameter.OnDeviceSynchronized;
        DeviceDetailsConnectionsViewModel.IsDrawingOwnedDeviceDetails = isDrawingOwnedDeviceDetails;
        DeviceDetailsConnectionsViewModel.BackStack = backStack;
        
        DeviceDetailsAssetViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsAssetViewModel.BackStack = backStack;
        
        DeviceDetailsNextDueMaintenanceTaskViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsNextDueMaintenanceTaskViewModel.BackStack = backStack;
        
        DeviceDetailsPendingWorkViewModel.EntityId = parameter.EntityId;
        DeviceDetailsPendingWorkViewModel.BackStack = backStack;
        
        DeviceDetailsFeederViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsFeederViewModel.OnDeviceSynchronized = parameter.OnDeviceSynchronized;
        DeviceDetailsFeederViewModel.IsDrawingOwnedDeviceDetails = isDrawingOwnedDeviceDetails;
        DeviceDetailsFeederViewModel.BackStack = backStack;
        
        DeviceCaseListViewModel.DeviceId = parameter.EntityId;
        DeviceCaseListViewModel.BackStack = backStack;
        
        DeviceDetailsCommentsViewModel.DeviceId = parameter.EntityId;
        DeviceDetailsCommentsViewModel.BackStack = backStack;

        FavoriteScreenParameter = parameter.FavoriteScreenParameter;
        // Resetting the coordinator and the overlay flag makes a reused instance treat the new
        // device as a first load, including a fresh automatic-refresh check.
        serverRefreshLifecycle.Reset();
        shouldShowInitialLoadingOverlay = true;
    }
    
    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);
        // Builds the favorite parameter in the background after base initialization; the call is
        // not awaited.
        DataActionExecutor.Run(CreateScreenParameterIfNeededAsync, ct).RunAndForget();
    }
    
    protected override void OnViewDisappearing(ViewStateFlags flags)
    {
        // When the custom-fields child reports it reset enabled safety locks, an event is posted
        // before the base handling runs.
        if (DeviceDetailsCustomFieldsViewModel.ResetEnabledSafetyLocks())
            EventBus.Post(new DeviceResetSafetyLockEvent()).RunAndForget();
        
        base.OnViewDisappearing(flags);
    }
    
    private async Task CreateScreenParameterIfNeededAsync(DataContext dc, CancellationToken ct)
    {
        // A parameter passed in by navigation is kept; the database is queried only when none was
        // supplied.
        if (FavoriteScreenParameter != null)
            return;

        var data = await dc.Set<Device>()
            .Where(it => it.Id == DeviceId)
            .Select(it => new {Id = it.Id , SyncId = it.SyncId, Name = it.Name})
            .FirstOrDefaultAsync(it => it.Id == DeviceId, ct);

        if (data == null)
        {
            Logger.LogError("Couldn't find a device with id: {DeviceId}", DeviceId);
            return;
        }

        // A device without a SyncId gets no favorite parameter, so ToggleFavoriteCommand stays
        // disabled for it.
        if (data.SyncId == null)
            return;
        
        var screenParameter = new ScreenParameter{ SidebarId = data.SyncId.Value, Name = data.Name};
        // A matching screen returned by the manager is used in place of the new one, so its Uuid
        // is what HasScreen checks later.
        FavoriteScreenParameter = favoriteScreenManager.GetSimilar(screenParameter) ?? screenParameter;
    }
    
    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        // Without an active session nothing is refreshed, not even the BTE flag.
        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
        {
            return;
        }

        bteActiveAtLastLoad = hasUserSession.IsBteTorqueFunctionalityActive();

        // The children are refreshed one by one in this order, all on the same DataContext.
        List<IRefreshableViewModel> refreshableViewModels = [
            DeviceDetailsViewModel,
            DeviceDetailsConnectionsViewModel,
            DeviceDetailsAssetViewModel,
            DeviceDetailsNextDueMaintenanceTaskViewModel,
            DeviceDetailsPendingWorkViewModel,
            DeviceDetailsFeederViewModel,
            DeviceCaseListViewModel,
            DeviceDetailsCommentsViewModel,
            DeviceDetailsCustomFieldsViewModel,
            DeviceDetailsProductionCellTasksViewModel
        ];

        foreach (var viewModel in refreshableViewModels)
        {
            // Stopwatch timestamp taken per child; it feeds the elapsed time in the log entries.
            var childWatchStartTimestamp = Stopwatch.GetTimestamp();
            var childType = viewModel.GetType();
            if (Logger.IsEnabled(LogLevel.Information))
            {
                Logger.LogInformation("{TypeName} refreshing child {ChildTypeName} for device {DeviceId}.", TypeName, childType.Name, DeviceId);
            }

            try
            {
                await DetailsSectionRefreshHelper.Default.RefreshAsync(viewModel, dc, ct);
                if (Logger.IsEnabled(LogLevel.Information))
                {
                    Logger.LogInformation(
                        "{TypeName} refreshed child {ChildTypeName} for device {DeviceId}. Elapsed: {Elapsed}", TypeName,
                        childType.Name, DeviceId,
                        childWatchStartTimestamp.GetElapsedTime());
                }
            }
            catch (OperationCanceledException)
            {
                if (Logger.IsEnabled(LogLevel.Information))
                {
                    Logger.LogInformation(
                        "{TypeName} child {ChildTypeName} refresh cancelled for device {DeviceId}. Elapsed: {Elapsed}", TypeName,
                        childType.Name, DeviceId, childWatchStartTimestamp.GetElapsedTime());
                }

                // Cancellation and other failures are logged and rethrown. A failing child stops
                // the ones after it and skips the status update and the automatic refresh.
                throw;
            }
            catch (Exception ex)
            {
                if (Logger.IsEnabled(LogLevel.Error))
                {
                    Logger.LogError(ex,
                        "{TypeName} child {ChildTypeName} refresh failed for device {DeviceId}. Elapsed: {Elapsed}", TypeName,
                        childType.Name, DeviceId, childWatchStartTimestamp.GetElapsedTime());
                }

                throw;
            }
        }

        // Runs only after every child has refreshed; it may then start one automatic server
        // refresh per coordinator generation.
        await UpdateRefreshStatusAsync(dc, ct);
        StartAutomaticRefreshIfNeeded();
    }

    public void ZoomHere()
    {
        // The analytics event is posted without waiting, before either zoom path.
        EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsContainerViewZoomHere", nameof(ZoomHere)).RunAndForget();
        
        if (AppDeviceIdiom.IsNotPhone)
        {
            // On tablets and desktops, the host's callback gets the local device id.
            OnZoomHere?.Invoke(DeviceId);
        }
        else
        {
            ZoomHereOnPhoneAsync().RunAndForget();
        }
    }
    
    private async Task ZoomHereOnPhoneAsync()
    {
        // On phones, zooming goes back to the previous screen; with an empty back stack nothing
        // happens.
        if (BackStack.IsEmpty)
            return;

        OnClose?.Invoke();

        // When the previous entry is a drawing, its parameter is changed in place so the drawing
        // opens focused on this device.
        if (BackStack.Peek().Request.Parameter is DrawingViewModel.Parameter parameter)
        {
            parameter.DrawingNavigationOptions = new DrawingNavigationOptions
            {
                ObjectType = DrawingObjectType.Device,
                Id = DeviceId
            };
        }
        
        // Re-runs the top back-stack entry's navigation action and cannot be cancelled.
        await BackStack.Peek().Action(Navigator, CancellationToken.None);
    }

    protected override Task GoBackCore(CancellationToken ct = default)
    {
        // OnClose is invoked before the base navigation runs.
        OnClose?.Invoke();
        return base.GoBackCore(ct);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Skipped before the first load, while the stored flag is null. After that, a change in
        // BTE torque status triggers a reload of the main details section.
        if (bteActiveAtLastLoad is { } bteActiveAtLastLoadValue &&
            bteActiveAtLastLoadValue != hasUserSession.IsBteTorqueFunctionalityActive())
        {
            RefreshDeviceDetailsForBteFunctionalityChange();
        }

        // Fires when a non-null favorite parameter is set or the favorite screen list changes;
        // IsFavorite is recomputed on the main thread. The subscription ends on deactivation.
        Observable.Merge(
            this.WhenAnyValue(it => it.FavoriteScreenParameter)
                .Where(param => param != null)
                .Select(_ => Unit.Default),
            favoriteScreenManager.Screens.Connect()
                .Select(_ => Unit.Default)
        )
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(_ =>
        {
            if (FavoriteScreenParameter != null)
            {
                IsFavorite = favoriteScreenManager.HasScreen(FavoriteScreenParameter.Uuid);
            }
        }).DisposeWith(disposables);
    }

    protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
    {
        await base.RefreshModelAsync(dc, ct);
        await RefreshHistoryMenuVisibilityAsync(dc, ct);
        // While the first load is pending, this view model is registered as the only
        // deferred-initialization view model for RefreshHelper.
        if (shouldShowInitialLoadingOverlay)
            RefreshHelper.DeferredInitializationViewModels = [this];
    }

    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // RefreshModelAsync also updates the history-menu flags before the device checks below.
        await RefreshModelAsync(dc, ct);
        // A missing or disabled device closes the screen instead of refreshing it.
        if (Device == null || Device.Disabled)
        {
            await Navigator.Close(this, null, ct);
            return;
        }
        
        if (shouldShowInitialLoadingOverlay)
        {
            // The flag is cleared before awaiting, so a later call takes the RefreshAsync path.
            shouldShowInitialLoadingOverlay = false;
            await RefreshHelper.RefreshViewModels(ct);
        }
        else
        {
            await RefreshAsync(dc, ct);
        }
    }

    private void RefreshDeviceDetailsForBteFunctionalityChange()
    {
        // The stored flag is updated first, so the next activation does not trigger this reload
        // again.
        bteActiveAtLastLoad = hasUserSession.IsBteTorqueFunctionalityActive();
        // Only the main details child is reloaded, in the background, bound to DisposeToken.
        DataActionExecutor.Run((dc, ct) => DeviceDetailsViewModel.RefreshAsync(dc, ct), DisposeToken)
            .RunAndForget();
    }

    private async Task RefreshDeviceAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsContainerViewRefresh", nameof(RefreshDeviceAsync), AnalyticsEventProperties.WithId(Device?.SyncId));
        // The refresh button always uses manual mode: it shows progress and a message when local
        // updates are pending.
        await RefreshDeviceDetailsFromServerAsync(DetailsRefreshMode.Manual, ct);
    }

    private async Task DoEmailAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsContainerViewEmail", nameof(DoEmailAsync), AnalyticsEventProperties.WithId(Device?.SyncId));
        
        // Without a loaded details model, no email is built; the analytics event above is still
        // posted.
        if (DeviceDetailsViewModel?.Model == null)
            return;

        var deviceSyncId = await DataActionExecutor.Run(DoGetDeviceSyncIdAsync, ct);
        // Subject is "header - type"; the body is two blank lines followed by the device's details
        // URL built from its sync id.
        var message = new EmailMessage(
            $"{DeviceDetailsViewModel.Model.SectionHeader} - {DeviceDetailsViewModel.Model.Type}",
            "\n\n" + UrlHelper.EntityDetailsUrl(hasUserSession, "Device", deviceSyncId));

        await EmailUtils.OpenClientAsync(Navigator, message, null, ct);
    }
    
    private async Task DoCopyLinkAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsContainerViewCopyLink", nameof(DoCopyLinkAsync), AnalyticsEventProperties.WithId(Device?.SyncId));
        var deviceSyncId = await DataActionExecutor.Run(DoGetDeviceSyncIdAsync, ct);
        await clipboard.SetTextAsync(UrlHelper.EntityDetailsUrl(hasUserSession, "Device", deviceSyncId));
        await Navigator.NavigateMessage(AppResources.CopiedLinkToClipboard, ct: ct);
    }
    
    private async Task DoOpenIssueHistoryAsync(CancellationToken ct = default)
    {
        var deviceSyncId = await DataActionExecutor.Run(DoGetDeviceSyncIdAsync, ct);
        var caseProblemTypeIds = await DataActionExecutor.Run(DoGetSrCategoryProblemTypeSyncIdsAsync, ct);

        // Problem-category sync ids are comma joined. For example, ids 4 and 9 give
        // "category.id=4,9"; with no ids the value is empty.
        var caseProblemTypeIdsString = string.Join(",", caseProblemTypeIds);
        var uri =
            new Uri($"{hasUserSession.UserSession.Uri}#:Cases;category.id={caseProblemTypeIdsString};devices.device.id={deviceSyncId}");

        await BrowserUtils.OpenBrowser(uri.AbsoluteUri);
    }
    
    private async Task DoOpenPmHistoryAsync(CancellationToken ct = default)
    {
        var deviceSyncId = await DataActionExecutor.Run(DoGetDeviceSyncIdAsync, ct);

        // Opens completed PM performance for this device on the server, newest completion first.
        var uri = new Uri($"{hasUserSession.UserSession.Uri}#:PMPerformanceByDevice;device.id={deviceSyncId};status=COMPLETED;sortDir=DESC;sortField=lastCompletionUpdate.effectiveTime");

        await BrowserUtils.OpenBrowser(uri.AbsoluteUri);
    }
    
    /// <summary>
    /// FirstAsync throws when no device row has this id.
    /// </summary>
    private Task<long> DoGetDeviceSyncIdAsync(DataContext dc, CancellationToken ct) =>
        dc.Set<Device>()
            .Where(it => it.Id == DeviceId)
            .Select(it => it.SyncId!.Value)
            .FirstAsync(ct);
    
    private async Task RefreshHistoryMenuVisibilityAsync(DataContext dc, CancellationToken ct)
    {
        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
        // A missing user counts as lacking the permission.
        var hasPermission = user?.MobileSustainmentLoadType() ?? false;
        // Both history menu items are shown or hidden together from the same permission.
        ShouldDisplayOpenIssueHistoryMenuItem = hasPermission;
        ShouldDisplayOpenPmHistoryMenuItem = hasPermission;
    }

    private static Task<List<long>> DoGetSrCategoryProblemTypeSyncIdsAsync(DataContext dc, CancellationToken ct)
    {
        // Only problem-type categories that already have a server sync id are included.
        return dc.Set<SRCategory>()
            .Where(it => it.Type == MaintenanceCategoryType.Problem && it.SyncId.HasValue)
            .Select(it => it.SyncId.Value)
            .ToListAsync(ct);
    }

    private HashSet<long> GetPendingTaskIds()
    {
        // Returns null when the pending-work model or its task list is not loaded; otherwise it
        // returns the set of task ids.
        return DeviceDetailsPendingWorkViewModel?.Model?.Tasks?.Select(it => it.Id).ToHashSet();
    }

    private async Task ShowMoreSearchResultsAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceDetailsContainerViewShowMoreSearchResults", nameof(ShowMoreSearchResultsAsync), AnalyticsEventProperties.WithId(Device?.SyncId));
        // The cast calls the ISearchableDetailsViewModel implementation of the same name, not this
        // private method.
        await ((ISearchableDetailsViewModel)this).ShowMoreSearchResultsAsync(Navigator, EventBus, ct);
    }

    private async Task ToggleFavoriteAsync(CancellationToken ct)
    {
        if (FavoriteScreenParameter == null)
        {
            Logger.LogWarning("Favorite screen parameter is not initialized for device id: {DeviceId}", DeviceId);
            return;
        }

        // IsFavorite picks the branch: remove when it is set, otherwise run the naming dialog and
        // save.
        if (IsFavorite)
        {
            favoriteScreenManager.Remove(FavoriteScreenParameter);
        }
        else
        {
            await AddToFavoritesAsync(ct);
        }

        var analyticsProperties = new Dictionary<string, string>
        {
            {"ToggleAddToFavoritesAction", IsFavorite ? AppResources.RemoveInternal : AppResources.AddInternal}
        };
        
        EventBus.PostAnalyticsEvent(GetType(), "ToggleAddToFavorites", nameof(ToggleFavoriteAsync), analyticsProperties).RunAndForget();
    }

    private async Task AddToFavoritesAsync(CancellationToken ct = default)
    {
        if (FavoriteScreenParameter == null)
        {
            Logger.LogWarning("Favorite screen parameter is not initialized for device id: {DeviceId}", DeviceId);
            return;
        }

        // Missing SidebarId or Name is filled from the database before the naming dialog opens.
        if (FavoriteScreenParameter.SidebarId == null || string.IsNullOrEmpty(FavoriteScreenParameter.Name))
        {
            var device = await DataActionExecutor.Run(async (dc, ct2) => await dc.Set<Device>()
                .Where(it => it.Id == DeviceId)
                .Select(it => new {it.Id, it.SyncId, it.Name})
                .FirstOrDefaultAsync(ct2), ct);
            
            if (device == null)
            {
                Logger.LogError("Couldn't find a device with id: {DeviceId}", DeviceId);
                return;
            }

            // A device without a SyncId is not added; it simply returns.
            if (device.SyncId == null) // Do not add to favorites for new Devices.
                return;
            
            // Each change clones and reassigns rather than mutating, so the reactive property
            // raises a change for the new instance.
            var updatedScreenParameter = FavoriteScreenParameter.Clone();
            updatedScreenParameter.SidebarId = device.SyncId.Value;
            updatedScreenParameter.Name = device.Name;
            FavoriteScreenParameter = updatedScreenParameter;
        }

        var parameter = new SaveToFavoritesViewModel.Parameter
        {
            Name = FavoriteScreenParameter.Name,
            BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        };
        
        // The favorite name comes from a navigated dialog. A null view model or a blank result
        // cancels without saving.
        var vm = await Navigator.Navigate<SaveToFavoritesViewModel, SaveToFavoritesViewModel.Parameter>(parameter, ct: ct);
        if (vm == null)
            return;

        var newName = await vm.Result;

        if (string.IsNullOrWhiteSpace(newName))
            return;
        
        var renamedScreenParameter = FavoriteScreenParameter.Clone();
        renamedScreenParameter.Name = newName;
        FavoriteScreenParameter = renamedScreenParameter;
            
        // Saved under the user's chosen name; the manager's list change then updates IsFavorite
        // through the OnActivated subscription.
        favoriteScreenManager.Save(FavoriteScreenParameter);
    }
    
    private void StartAutomaticRefreshIfNeeded()
    {
        // Runs at most once per coordinator generation: after MarkAutomaticRefreshChecked, later
        // RefreshAsync calls skip it.
        if (serverRefreshLifecycle.AutomaticRefreshChecked)
            return;

        RefreshDeviceAndChildDetailsFromServerAsync(DisposeToken).RunAndForget();
    }

    private async Task RefreshDeviceAndChildDetailsFromServerAsync(CancellationToken ct)
    {
        // The device id is captured before awaiting. Child refresh starts only if this screen
        // still shows that device and is not disposed.
        var refreshDeviceId = DeviceId;
        var deviceRefreshResult = await RefreshDeviceDetailsFromServerAsync(DetailsRefreshMode.Automatic, ct);
        if (deviceRefreshResult == DeviceDetailsRefreshStageOutcome.CompletedOrSkipped &&
            CanRefreshCurrentDeviceDetails(refreshDeviceId))
            StartChildRefreshIfNeeded();
    }

    private async Task<DeviceDetailsRefreshStageOutcome> RefreshDeviceDetailsFromServerAsync(
        DetailsRefreshMode refreshMode,
        CancellationToken ct,
        int? expectedRefreshGeneration = null)
    {
        // The coordinator callback passes its own generation; every other caller captures the
        // current one here.
        var refreshGeneration = expectedRefreshGeneration ?? serverRefreshLifecycle.CaptureGeneration();
        var refreshDeviceId = DeviceId;
        // A missing session or, in automatic mode, no server connection returns NotStarted before
        // the automatic check is recorded, so a later RefreshAsync can try again.
        if (!hasUserSession.HasActiveUserSession(Logger))
        {
            return DeviceDetailsRefreshStageOutcome.NotStarted;
        }

        if (refreshMode == DetailsRefreshMode.Automatic && !networkStatusMonitor.IsServerConnectionReady())
        {
            return DeviceDetailsRefreshStageOutcome.NotStarted;
        }

        if (refreshMode == DetailsRefreshMode.Automatic)
            serverRefreshLifecycle.MarkAutomaticRefreshChecked(refreshGeneration);

        // Pending local updates for this device block the server refresh; a manual refresh tells
        // the user, and both modes report CompletedOrSkipped.
        if (ServerUpdateQueueService.HasUpdatePendingFor(typeof(Device), refreshDeviceId))
        {
            if (refreshMode == DetailsRefreshMode.Manual)
                await Navigator.NavigateMessage(AppResources.DeviceHasPendingUpdates, ct: ct);
            return DeviceDetailsRefreshStageOutcome.CompletedOrSkipped;
        }

        // The coordinator runs the refresh under the generation, both tokens, the timeout and a
        // wait gate. It uses the progress factory, the refresh body and the cancellation callback
        // defined below.
        await serverRefreshLifecycle.RunAsync(
            refreshGeneration,
            refreshMode,
            ct,
            DisposeToken,
            DeviceDetailsRefreshTimeout,
            DetailsRefreshGateBehavior.Wait,
            CreateProgressController,
            RunRefreshAsync,
            UpdateRefreshingStatusAfterCanceledRefreshAsync,
            Logger,
            "Device",
            refreshDeviceId);

        return DeviceDetailsRefreshStageOutcome.CompletedOrSkipped;

        Task<ProgressContext> CreateProgressController(CancellationToken progressCt) =>
            Navigator.DisplayProgressAsync(ct: progressCt);

        async Task RunRefreshAsync(
            ProgressContext progressController,
            CancellationToken progressCancellationToken,
            CancellationToken refreshCt,
            DateTime? refreshStartedAt)
        {
            await DataActionExecutor.Run(
                async (dc, dataCt) =>
                {
                    // Inside the data action, the device is re-checked: a screen switched to
                    // another device or disposed does nothing.
                    if (!CanRefreshCurrentDeviceDetails(refreshDeviceId))
                        return;

                    var device = await DeviceQueries.GetContainerDeviceAsync(dc, refreshDeviceId, dataCt);
                    // Devices without a server sync id cannot be refreshed from the server.
                    if (device?.SyncId is not { } deviceSyncId)
                        return;

                    var userSession = hasUserSession.UserSession;
                    if (userSession == null)
                    {
                        DeviceDetailsViewModel.UpdateRefreshStatus(null, false);
                        return;
                    }

                    var refreshAt = await ResolveEffectiveRefreshAtAsync(dc, deviceSyncId, userSession, dataCt);
                    // Automatic mode stops here when the effective last refresh is within the
                    // grace period.
                    if (refreshMode == DetailsRefreshMode.Automatic && refreshAt.HasValue &&
                        DateTime.Now - refreshAt.Value < AutomaticRefreshGracePeriod)
                        return;

                    // The details section is marked as refreshing, with the current effective
                    // time, before the network call starts.
                    DeviceDetailsViewModel.UpdateRefreshStatus(refreshAt, true);
                    await RefreshDeviceDetailsFromServerAsync(
                        refreshDeviceId,
                        deviceSyncId,
                        refreshAt,
                        refreshMode,
                        progressController,
                        progressCancellationToken,
                        refreshCt,
                        refreshStartedAt);
                },
                refreshCt);
        }

        Task UpdateRefreshingStatusAfterCanceledRefreshAsync() =>
            DataActionExecutor.Run(UpdateRefreshStatusAsync, CancellationToken.None);
    }

    /// <summary>
    /// Overload that uses the currently shown DeviceId as the device whose screen is refreshed.
    /// </summary>
    internal Task RefreshDeviceDetailsFromServerAsync(
        long deviceSyncId,
        DateTime? effectiveRefreshAt,
        DetailsRefreshMode refreshMode,
        ProgressContext progressController,
        CancellationToken progressCancellationToken,
        CancellationToken ct,
        DateTime? refreshStartedAt = null) =>
        RefreshDeviceDetailsFromServerAsync(
            DeviceId,
            deviceSyncId,
            effectiveRefreshAt,
            refreshMode,
            progressController,
            progressCancellationToken,
            ct,
            refreshStartedAt);

    private async Task RefreshDeviceDetailsFromServerAsync(
        long refreshDeviceId,
        long deviceSyncId,
        DateTime? effectiveRefreshAt,
        DetailsRefreshMode refreshMode,
        ProgressContext progressController,
        CancellationToken progressCancellationToken,
        CancellationToken ct,
        DateTime? refreshStartedAt = null)
    {
        // The grace period is checked again because the internal overload can reach this method
        // without passing through RunRefreshAsync.
        if (refreshMode == DetailsRefreshMode.Automatic && effectiveRefreshAt.HasValue &&
            DateTime.Now - effectiveRefreshAt.Value < AutomaticRefreshGracePeriod)
            return;

        var userSession = hasUserSession.UserSession;
        if (userSession == null)
        {
            DeviceDetailsViewModel.UpdateRefreshStatus(null, false);
            return;
        }

        // The shared handler runs RefreshAsync. It routes a device that no longer exists or cannot
        // be accessed to HandleDeviceNotAvailableAsync, and other exceptions to
        // HandleRefreshExceptionAsync.
        await DetailsRefreshExceptionHandler.RunRefreshAsync(
            RefreshAsync,
            HandleDeviceNotAvailableAsync,
            HandleRefreshExceptionAsync);

        return;

        async Task RefreshAsync()
        {
            // One bundle request for this device. It asks for data updated after the effective
            // time; progress is shown only for manual refreshes that have a progress controller.
            var refreshAction = new DeviceDetailsBundleRefreshNetworkAction(hasUserSession)
            {
                DeviceSyncId = deviceSyncId,
                RefreshMode = refreshMode,
                UpdatedAfter = effectiveRefreshAt,
                RefreshStartedAt = refreshStartedAt,
                Progress = refreshMode == DetailsRefreshMode.Manual && progressController != null
                    ? progressController.ViewModel.Progress
                    : null
            };
            
            await NetworkActionExecutor.Run(refreshAction, ct);
            // When nothing was imported, no timestamps are stored and nothing is reloaded.
            if (!refreshAction.ImportedData)
                return;

            var refreshedAt = DateTime.Now;
            // The device and every refreshed case get the same timestamp, which later feeds
            // ResolveEffectiveRefreshAtAsync.
            StoreDeviceRefreshTimestamp(userSession, deviceSyncId, refreshedAt);
            StoreCaseRefreshTimestamps(
                userSession,
                refreshAction.RefreshedCaseSyncIds,
                refreshedAt);
            
            long? deviceId = null;
            // The screen is reloaded only if it still shows this device. The callback fires only
            // if that still holds after the reload.
            if (CanRefreshCurrentDeviceDetails(refreshDeviceId))
            {
                await DataActionExecutor.Run(RefreshCurrentDeviceViewModelAsync, CancellationToken.None);
                if (CanRefreshCurrentDeviceDetails(refreshDeviceId) && OnDeviceSynchronized != null)
                {
                    OnDeviceSynchronized(refreshDeviceId);
                    deviceId = refreshDeviceId;
                }
            }

            // The event carries the local id only when the callback was invoked; otherwise it
            // carries null.
            EventBus.Post(CreateDeviceSynchronizedEvent(deviceSyncId, deviceId)).RunAndForget();
        }

        async Task RefreshCurrentDeviceViewModelAsync(DataContext dc, CancellationToken dataCt)
        {
            if (CanRefreshCurrentDeviceDetails(refreshDeviceId))
                await RefreshViewModelAsync(dc, dataCt);
        }

        async Task HandleDeviceNotAvailableAsync()
        {
            Logger.LogInformation("No access or does not exist Device details for sync id {DeviceSyncId}", deviceSyncId);
            // The local device row is deleted by sync id. A synchronized event with false is then
            // posted for that sync id.
            await DataActionExecutor.Run(RemoveDeviceAndRefreshAsync, CancellationToken.None);
            EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Device, deviceSyncId, false, null)).RunAndForget();
        }

        async Task RemoveDeviceAndRefreshAsync(DataContext dc, CancellationToken dataCt)
        {
            await dc.BatchDeleteObjectsBySyncIdsAsync<Device>([deviceSyncId], false, dataCt);
            // RefreshViewModelAsync closes the screen when Device comes back null or disabled
            // after this delete.
            if (CanRefreshCurrentDeviceDetails(refreshDeviceId))
                await RefreshViewModelAsync(dc, dataCt);
        }

        // Hands the exception, mode, tokens and failure message to the shared handler, which
        // returns how it was handled.
        async Task<DetailsRefreshExceptionHandlingResult> HandleRefreshExceptionAsync(
            Exception ex) =>
            await DetailsRefreshExceptionHandler.HandleRefreshExceptionAsync(
                ex,
                deviceSyncId,
                "Device",
                AppResources.DeviceRefreshFailed,
                refreshMode,
                Navigator,
                Logger,
                progressCancellationToken,
                DisposeToken);
    }

    /// <summary>
    /// True only while this view model is not disposed and still shows the given device.
    /// </summary>
    private bool CanRefreshCurrentDeviceDetails(long refreshDeviceId) =>
        !DisposeToken.IsCancellationRequested && DeviceId == refreshDeviceId;

    /// <summary>
    /// A drawing-owned screen handles drawing refreshes for its device itself; otherwise it returns
    /// null.
    /// </summary>
    protected override long? GetDirectlyHandledDeviceIdForDrawingRefresh(long deviceId) =>
        isDrawingOwnedDeviceDetails ? deviceId : null;

    private async Task UpdateRefreshStatusAsync(DataContext dc, CancellationToken ct = default)
    {
        // Without a device sync id or a session, the refresh status is cleared and shown as not
        // refreshing.
        if (Device is not {SyncId: { } deviceSyncId} || hasUserSession.UserSession is not { } userSession)
        {
            DeviceDetailsViewModel.UpdateRefreshStatus(null, false);
            return;
        }

        var refreshAt = await ResolveEffectiveRefreshAtAsync(dc, deviceSyncId, userSession, ct);
        // Shows the effective last refresh time, and the refreshing state that the coordinator
        // reports.
        DeviceDetailsViewModel.UpdateRefreshStatus(refreshAt, serverRefreshLifecycle.IsRefreshing);
    }
    
    private async Task<DateTime?> ResolveEffectiveRefreshAtAsync(
        DataContext dc,
        long deviceSyncId,
        UserSession userSession,
        CancellationToken ct)
    {
        // Sync ids of the contracts linked to the current DeviceId that already have a server id.
        var deviceContractSyncIds = await dc.Set<DeviceContract>()
            .Where(it => it.DeviceId == DeviceId && it.Contract.SyncId != null)
            .Select(it => it.Contract.SyncId!.Value)
            .ToListAsync(ct);

        // Latest load date among the session's data-loader models for those contracts.
        // DefaultIfEmpty makes Max return null when there are none.
        var contractRefreshAt = userSession.GetDataLoaderTypeLoadModels()
            .Where(model => deviceContractSyncIds.Contains(model.ContractSyncId))
            .Select(model => (DateTime?)model.LastSynchronizationDate)
            .DefaultIfEmpty()
            .Max();

        // With no contract date, it uses the local last-sync or initial-preload time instead.
        var preloadRefreshAt = contractRefreshAt ?? await localSettingManager.GetLastSyncOrInitialPreload(dc, ct);
        // A missing entry yields default(DateTime), which is turned into null below.
        var deviceRefreshAt = userSession.DeviceDetailsRefreshTimestamps.GetValueOrDefault(deviceSyncId);

        // The later of the two values wins. For example, contract load 09:00 and device refresh
        // 09:30 give 09:30; if both are null, the result is null.
        return new DateTime?[]
            {
                preloadRefreshAt,
                deviceRefreshAt == default ? null : deviceRefreshAt
            }
            .Where(value => value.HasValue)
            .OrderByDescending(value => value!.Value)
            .FirstOrDefault();
    }

    private static void StoreDeviceRefreshTimestamp(
        UserSession userSession,
        long deviceSyncId,
        DateTime refreshedAt) =>
        DetailsRefreshTimestampStore.StoreDeviceRefreshTimestamp(userSession, deviceSyncId, refreshedAt);

    internal static void StoreCaseRefreshTimestamps(
        IHasUserSession hasUserSession,
        IEnumerable<long> caseSyncIds,
        DateTime refreshedAt) =>
        DetailsRefreshTimestampStore.StoreCaseRefreshTimestamps(hasUserSession, caseSyncIds, refreshedAt);

    internal static void StoreCaseRefreshTimestamps(
        UserSession userSession,
        IEnumerable<long> caseSyncIds,
        DateTime refreshedAt) =>
        DetailsRefreshTimestampStore.StoreCaseRefreshTimestamps(userSession, caseSyncIds, refreshedAt);
    
    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Checks are in priority order and only the first match is handled. A local update to this
        // device reloads everything; otherwise task and then case updates reload only if they
        // concern this device.
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Device, DeviceId, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
            return;
        }
        
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask, actionKind: UpdateActionKind.Local))
        {
            RefreshIfDeviceHasTasks(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask), DisposeToken).RunAndForget();
            return;
        }
        
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, actionKind: UpdateActionKind.Local))
        {
            RefreshIfDeviceHasCases(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.Case), DisposeToken).RunAndForget();
        }
    }
    
    [Subscribe]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent _)
    {
        // Any production-cell change reloads this screen, whichever cell changed.
        DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
    }

    public override void Dispose()
    {
        // The coordinator is disposed before the base class tears down.
        serverRefreshLifecycle.Dispose();
        base.Dispose();
    }

    [Subscribe]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent _)
    {
        // Passes the cancelled re-authentication to the coordinator, which decides how pending
        // refreshes react.
        serverRefreshLifecycle.OnReAuthenticationCanceled();
    }

    private void StartChildRefreshIfNeeded()
    {
        // Background child refresh runs only for synced devices whose type is not a system type,
        // and only with an active session.
        if (Device is not {SyncId: {}} || Device.Type?.IsSystem == true)
            return;

        if (!hasUserSession.HasActiveUserSession(Logger))
            return;

        RefreshChildDetailsInBackgroundAsync().RunAndForget();
    }

    private async Task RefreshChildDetailsInBackgroundAsync()
    {
        // Records which target is running, so the cancellation log can name it.
        DeviceDetailsBackgroundRefreshTarget? currentTarget = null;
        try
        {
            await serverRefreshLifecycle.RunChildRefreshAsync(DisposeToken, async childCt =>
            {
                currentTarget = DeviceDetailsBackgroundRefreshTarget.Components;
                await RefreshChildDetailsBatchAsync(DeviceDetailsBackgroundRefreshTarget.Components, childCt);
                // Connections are refreshed only after components, and only if the child token was
                // not cancelled.
                if (childCt.IsCancellationRequested)
                    return;

                currentTarget = DeviceDetailsBackgroundRefreshTarget.Connections;
                await RefreshChildDetailsBatchAsync(DeviceDetailsBackgroundRefreshTarget.Connections, childCt);
            });
        }
        catch (OperationCanceledException) when (DisposeToken.IsCancellationRequested)
        {
            Logger.LogDebug(
                "Refreshing related {Target} cancelled because the parent device details page was closed for device id {DeviceId}",
                currentTarget == DeviceDetailsBackgroundRefreshTarget.Components ? "components" : "connections",
                DeviceId);
        }
        catch (Exception e)
        {
            Logger.LogWarning(e, "Failed to refresh child details in the background for device id {DeviceId}", DeviceId);
        }
    }

    private async Task RefreshChildDetailsBatchAsync(
        DeviceDetailsBackgroundRefreshTarget target,
        CancellationToken ct)
    {
        // Each batch re-checks session, server connection and device type, because it can run some
        // time after it was scheduled.
        if (!hasUserSession.HasActiveUserSession(Logger))
            return;

        if (!networkStatusMonitor.IsServerConnectionReady())
            return;

        if (Device?.Type?.IsSystem == true)
            return;

        // Up to BackgroundChildRefreshItemLimit candidates are picked for the target. None means
        // no network call.
        var candidates = await DataActionExecutor.Run(
            new GetDeviceDetailsBackgroundRefreshCandidatesAction
            {
                DeviceId = DeviceId,
                Target = target,
                HasUserSession = hasUserSession,
                MaxCount = BackgroundChildRefreshItemLimit
            },
            ct);

        if (candidates.Count == 0)
            return;

        Logger.LogInformation(
            "Refreshing {Count} related {Target} for device id {DeviceId}",
            candidates.Count,
            target == DeviceDetailsBackgroundRefreshTarget.Components ? "components" : "connections",
            DeviceId);

        // One automatic bundle request covers all candidate sync ids together.
        var refreshAction = new DeviceDetailsBundleRefreshNetworkAction(hasUserSession)
        {
            DeviceSyncIds = candidates.Select(it => it.DeviceSyncId).ToHashSet(),
            RefreshMode = DetailsRefreshMode.Automatic
        };

        await NetworkActionExecutor.Run(refreshAction, ct);

        var userSession = hasUserSession.UserSession;
        if (userSession == null)
            return;

        // Only candidates the server reports as refreshed get timestamps, callbacks and events.
        var refreshedCandidates = candidates
            .Where(candidate => refreshAction.RefreshedDeviceSyncIds.Contains(candidate.DeviceSyncId))
            .ToArray();
        if (refreshedCandidates.Length == 0)
            return;

        var refreshedAt = DateTime.Now;
        DetailsRefreshTimestampStore.StoreDeviceRefreshTimestamps(
            userSession,
            refreshedCandidates.Select(it => it.DeviceSyncId),
            refreshedAt);
        StoreCaseRefreshTimestamps(userSession, refreshAction.RefreshedCaseSyncIds, refreshedAt);

        // After the timestamps are stored, cancellation stops the loop before any callback or
        // event is raised.
        ct.ThrowIfCancellationRequested();

        foreach (var candidate in refreshedCandidates)
        {
            long? refreshedDeviceId = null;
            if (OnDeviceSynchronized != null)
            {
                OnDeviceSynchronized(candidate.DeviceId);
                refreshedDeviceId = candidate.DeviceId;
            }

            // Each refreshed candidate posts its own synchronized event. The local id is included
            // only when the callback was invoked.
            EventBus.Post(CreateDeviceSynchronizedEvent(candidate.DeviceSyncId, refreshedDeviceId)).RunAndForget();
        }
    }
}
