/*
 * Runs the app's navigation menu: it holds one command per top-level screen, plus commands for the
 * recent and favorite dialogs, the production-cell picker, user-session switching, the sync menu
 * and drawer width. Each command funnels into `DoDisplayScreenAsync`, the drawing/device resolvers
 * or the task-list and search-result helpers. These store the selected system in the session, skip
 * screens already at the head of the main frame, post a `DeviceContainerDisplayEvent`, navigate,
 * then post a `NavigationPointChangeEvent`. Navigation steps are serialized by a semaphore whose
 * state is mirrored to a `BehaviorSubject` that enables or disables the commands. Event-bus
 * handlers keep the current navigation point, device container, permissions and the last-sync text
 * in step with the rest of the app.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class NavigationViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    /// <summary>
    /// Used only by session switching, to store the login prefill model and to start the session
    /// change.
    /// </summary>
    private readonly AppModel appModel;
    private readonly IHasUserSession hasUserSession;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    private readonly IEventBus eventBus;
    private readonly IRecentScreenManager recentScreenManager;
    private readonly IFavoriteScreenManager favoriteScreenManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly ILocalSettingManager localSettingManager;
    private readonly IButtonStateManager buttonStateManager;
    private readonly IStaticDataLastSyncChecker staticDataLastSyncChecker;
    private readonly IAppUriRouterService appUriRouterService;
    /// <summary>
    /// Static, so it is one timer shared by every instance: starting it from one instance stops
    /// whatever timer any instance had running.
    /// </summary>
    private static Timer? debugDiagnosticsTimer;
    /// <summary>
    /// Set from the session's data-loader type in `UpdateNavigationPermissionsAsync`; drives
    /// drawing-item enablement, `CanSelectSystem`, `CanShowSystemHint` and whether device-container
    /// events replace `DeviceContainer`.
    /// </summary>
    [Reactive] private bool isContractLoadingUser;
    [Reactive] private bool isCenterVisible;
    /// <summary>
    /// Set first in `Dispose` so an in-flight `UpdateLastSynchronizedTextAsync` that wakes up
    /// afterwards returns before touching the data layer.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Created in the constructor and disposed in `Dispose`; it is told about view creation,
    /// appearance and restored-screen display, and asked to show the home screen.
    /// </summary>
    private readonly NavigationStartupCoordinator startupCoordinator;
    /// <summary>
    /// Refreshes the last-sync text once a minute while the drawer is expanded; null whenever it is
    /// stopped.
    /// </summary>
    private Timer? lastSyncTimer;

    [Reactive] private string userName = null!;
    /// <summary>
    /// Assigned in `Initialize`, by `OnNavigationPointChange`, and reset to None when local
    /// contract data is deleted; navigation methods never set it directly but post an event
    /// instead.
    /// </summary>
    [Reactive] private NavigationPoint currentNavigationPoint;
    [Reactive] private NavigationPermissionModel navigationPermission = null!;
    [Reactive] private bool showPerCategoryCaseScreens;
    [Reactive] private BaseScreenParameter selectedScreen = null!;
    [Reactive] private bool menuExpanded;
    [Reactive] private string lastSynchronizedText = null!;
    [Reactive] private int actionQueueSize;
    /// <summary>
    /// Replaced by `MainViewModel`'s container on activation and by accepted device-container
    /// events; its `SystemId` decides which recent screen `GetOrNew` and `GetLast` return.
    /// </summary>
    [Reactive] private DeviceContainer deviceContainer = DeviceContainer.Default;
    [Reactive] private bool isDrawingsNavigationItemEnabled;
    [Reactive] private ProductionCellModel currentProductionCell = null!;
    [Reactive] private DebugDiagnosticsModel debugDiagnostics = null!;

    /// <summary>
    /// Guards the pairs "try-acquire the semaphore / publish false" and "release / publish true",
    /// so the subject's value and the semaphore state are changed together.
    /// </summary>
    private readonly Lock navigationCommandStateLock = new();
    /// <summary>
    /// One permit: at most one navigation body inside `ExecuteNavigationCommandAsync` runs at a
    /// time.
    /// </summary>
    private readonly SemaphoreSlim navigationCommandSemaphore = new(1, 1);
    /// <summary>
    /// Starts true and is fed to every gated command as its can-execute source, so the bound
    /// buttons are disabled while any gated navigation runs.
    /// </summary>
    private readonly BehaviorSubject<bool> navigationCommandAvailable = new(true);
    /// <summary>
    /// Caps the visible recent list, including the trailing "all recent" entry; kept between 1 and
    /// 10 by `UpdateRecentScreensCount`.
    /// </summary>
    private int maxRecentScreensCount = 10;

    public int MaxRecentScreensCount { get; private set; } = 10;

    public MainViewModel MainViewModel { get; }

    public ReactiveCommand<Unit, Unit> DisplayProductionCellsCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayHomeScreenCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayCasesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayLotoCasesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayPlansAndPermitsCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayIssuesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayPreventiveMaintenanceCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayDrawingsAndDevicesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayDevicesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayDeviceTasksCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayWorkPackagesCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayAssetsCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayWorkTicketsCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayCalendarCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplaySwitchUserSessionCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowSynchronizationMenuCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleWidthCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayNavigationDrawerCommand { get; }

    public ReactiveCommand<DeviceOrientation, Unit> UpdateNavigationDrawerWidthCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowRecentScreensCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowFavoriteScreensCommand { get; }

    public ReactiveCommand<BaseScreenParameter, Unit> DisplayScreenCommand { get; }

    /// <summary>
    /// Read-only mirror of `IsContractLoadingUser`.
    /// </summary>
    public bool CanShowSystemHint => IsContractLoadingUser;

    public bool IsDedicatedLotoCasesNavigationAvailable { get; set; }

    public bool CanSwitchUserSession => true;

    /// <summary>
    /// Backing list for `RecentScreens`, rebuilt wholesale by `UpdateRecentList` rather than edited
    /// item by item.
    /// </summary>
    private readonly SourceList<BaseScreenParameter> recentScreens = new();
    public IObservableList<BaseScreenParameter> RecentScreens => recentScreens;

    /// <summary>
    /// Checks every injected service for null, builds the startup coordinator and the commands,
    /// seeds the queue size, and resolves `MainViewModel`.
    /// </summary>
    public NavigationViewModel(
        AppModel appModel,
        IHasUserSession hasUserSession,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IRecentScreenManager recentScreenManager,
        IDataActionExecutor dataActionExecutor,
        IFavoriteScreenManager favoriteScreenManager,
        ILocalSettingManager localSettingManager,
        IButtonStateManager buttonStateManager,
        IStaticDataLastSyncChecker staticDataLastSyncChecker,
        IAppUriRouterService appUriRouterService)
        : base(navigator)
    {
        this.appModel = appModel ?? throw new ArgumentNullException(nameof(appModel));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.recentScreenManager = recentScreenManager ?? throw new ArgumentNullException(nameof(recentScreenManager));
        this.favoriteScreenManager = favoriteScreenManager ?? throw new ArgumentNullException(nameof(favoriteScreenManager));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.buttonStateManager = buttonStateManager ?? throw new ArgumentNullException(nameof(buttonStateManager));
        this.staticDataLastSyncChecker = staticDataLastSyncChecker ?? throw new ArgumentNullException(nameof(staticDataLastSyncChecker));
        this.appUriRouterService = appUriRouterService ?? throw new ArgumentNullException(nameof(appUriRouterService));

        // The coordinator gets getters rather than values, so it reads the navigation point and
        // whether this view has reached Appearing at the moment it asks. It gets the two display
        // callbacks so it can restore a screen or fall back to the home screen.
        startupCoordinator = new NavigationStartupCoordinator(
            this.eventBus,
            this.appUriRouterService,
            this.hasUserSession,
            this.staticDataLastSyncChecker,
            navigator,
            this.recentScreenManager,
            () => CurrentNavigationPoint,
            () => ((IViewModel)this).Metadata.ViewState >= ViewState.Appearing,
            DisplayRestoredScreenAsync,
            DisplayHomeScreenForStartupAsync);
        // Built directly instead of through `CreateNavigationCommand` because
        // `DoDisplayProductionCellsAsync` enters the navigation gate itself only for opening the
        // picker. That way the wait for the picked cell happens outside the gate.
        DisplayProductionCellsCommand = LockableReactiveCommand.CreateFromTask(action: DoDisplayProductionCellsAsync, canExecuteNavigationCommand: navigationCommandAvailable);

        // Each of these list commands tries the gate once and does nothing when another navigation
        // holds it.
        DisplayCasesCommand = CreateNavigationCommand(DoDisplayCasesAsync);
        DisplayLotoCasesCommand = CreateNavigationCommand(DoDisplayLotoCasesAsync);
        DisplayPlansAndPermitsCommand = CreateNavigationCommand(DoDisplayPlansAndPermitsAsync);
        DisplayIssuesCommand = CreateNavigationCommand(DoDisplayIssuesAsync);
        DisplayPreventiveMaintenanceCommand = CreateNavigationCommand(DoDisplayPmAsync);
        DisplayAssetsCommand = CreateNavigationCommand(DoDisplayAssetsAsync);
        DisplayDrawingsAndDevicesCommand = CreateNavigationCommand(DoDisplayDrawingsAndDevicesAsync);
        // The home command passes true, so it waits for the running navigation to finish instead
        // of being dropped; startup relies on this when it requests the home screen.
        DisplayHomeScreenCommand = CreateNavigationCommand(DoDisplayHomeScreenAsync, true);
        DisplayDevicesCommand = CreateNavigationCommand(DoDisplayDevicesAsync);
        DisplayDeviceTasksCommand = CreateNavigationCommand(DoDisplayDeviceTasksAsync);
        DisplayWorkPackagesCommand = CreateNavigationCommand(DoDisplayWorkPackagesAsync);
        DisplayWorkTicketsCommand = CreateNavigationCommand(DoDisplayWorkTicketsAsync);
        DisplayCalendarCommand = CreateNavigationCommand(DoDisplayCalendarAsync);

        // Like the production-cell command, session switching takes the gate itself only while
        // opening the picker.
        DisplaySwitchUserSessionCommand = LockableReactiveCommand.CreateFromTask(action: DoDisplaySwitchUserSession, canExecuteNavigationCommand: navigationCommandAvailable);

        // Not tied to `navigationCommandAvailable`, so the sync menu stays reachable while a
        // navigation is running.
        ShowSynchronizationMenuCommand = LockableReactiveCommand.CreateFromTask(action: DoShowSynchronizationMenuAsync);

        // Plain ReactiveUI commands with no navigation gate: drawer state changes can run at any
        // time.
        ToggleWidthCommand = ReactiveCommand.CreateFromTask(DoToggleWidth);

        DisplayNavigationDrawerCommand = ReactiveCommand.CreateFromTask(DoDisplayNavigationDrawer);

        UpdateNavigationDrawerWidthCommand =
            ReactiveCommand.CreateFromTask<DeviceOrientation>(DoUpdateNavigationDrawerWidthAsync);

        // Gated for its can-execute only; the dialog method calls `ExecuteNavigationCommandAsync`
        // twice itself, once to open the dialog and once to show the choice.
        ShowRecentScreensCommand = LockableReactiveCommand.CreateFromTask(
            action: ShowRecentScreensDialogAsync,
            canExecuteNavigationCommand: navigationCommandAvailable);
        ShowFavoriteScreensCommand = LockableReactiveCommand.CreateFromTask(
            action: ShowFavoriteScreensDialogAsync,
            canExecuteNavigationCommand: navigationCommandAvailable);
        // Waits for the gate rather than dropping the request, so a screen chosen while another
        // navigation is running is still displayed afterwards.
        DisplayScreenCommand = LockableReactiveCommand.CreateFromTask<BaseScreenParameter>(
            action: async (screen, ct) => await ExecuteNavigationCommandAsync(runToken => DisplayScreenAsync(screen, runToken), ct, true),
            canExecuteNavigationCommand: navigationCommandAvailable);

        // Seeds the badge count before `OnActivated` subscribes to `QueueChanged`, so it is
        // correct before the first change event.
        ActionQueueSize = serverUpdateQueueService.CountUserInitiatedPendingJobs();

        // Requires `MainViewModel` to be in the view-model store already; otherwise construction
        // throws `InvalidOperationException`.
        MainViewModel =
            App.Services.GetService<IViewModelStore>()?.OfType<MainViewModel>().FirstOrDefault()
            ?? throw new InvalidOperationException(nameof(MainViewModel));
    }

    /// <summary>
    /// Wraps a navigation body in the shared gate and uses the subject as can-execute, so every
    /// command built here disables the others while it runs.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreateNavigationCommand(
        Func<CancellationToken, Task> execute,
        bool waitForAvailability = false)
        => LockableReactiveCommand.CreateFromTask(
            async ct => await ExecuteNavigationCommandAsync(execute, ct, waitForAvailability),
            navigationCommandAvailable);

    /// <summary>
    /// Returns false without running `execute` when `waitForAvailability` is false and the
    /// semaphore is taken. Otherwise it runs `execute` with the availability subject held at false
    /// and returns true once it completes. An exception from `execute` propagates after the
    /// `finally` has released the semaphore and republished true.
    /// </summary>
    private async Task<bool> ExecuteNavigationCommandAsync(
        Func<CancellationToken, Task> execute,
        CancellationToken ct,
        bool waitForAvailability = false)
    {
        if (waitForAvailability)
        {
            // Cancellation before a permit is granted throws here, before the `try`, so nothing is
            // released that was not acquired.
            await navigationCommandSemaphore.WaitAsync(ct);
        }
        else
        {
            // `Wait(0)` is a non-blocking try; doing it under the same lock as the release keeps a
            // concurrent `finally` from interleaving between the check and the subject update.
            using (navigationCommandStateLock.EnterScope())
            {
                if (!navigationCommandSemaphore.Wait(0, ct))
                {
                    return false;
                }
            }
        }

        try
        {
            using (navigationCommandStateLock.EnterScope())
            {
                // Publishing false disables every command bound to `navigationCommandAvailable`
                // until the `finally` runs.
                navigationCommandAvailable.OnNext(false);
            }

            await execute(ct);
            return true;
        }
        finally
        {
            using (navigationCommandStateLock.EnterScope())
            {
                // The release comes before re-enabling, so a command that becomes executable on
                // true can acquire the permit at once.
                navigationCommandSemaphore.Release();
                navigationCommandAvailable.OnNext(true);
            }
        }
    }

    /// <summary>
    /// Every subscription here is added to `disposables`, so it lives only while the view model is
    /// activated.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The queue event carries no count, so each change recounts the user-initiated pending
        // jobs.
        Observable
            .FromEventPattern<EventHandler<EventArgs>, EventArgs>(
                eventHandler => serverUpdateQueueService.QueueChanged += eventHandler,
                eventHandler => serverUpdateQueueService.QueueChanged -= eventHandler)
            .Subscribe(_ => OnActionQueueChanged())
            .DisposeWith(disposables);

        // Any change to the recent-screen source rebuilds the visible list on the main thread,
        // whatever the change was.
        recentScreenManager.Screens.Connect().ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateRecentList())
            .DisposeWith(disposables);

        // The drawings item is enabled when the container holds a valid system or the user is not
        // a contract-loading user. For example, a contract-loading user with no valid system
        // selected gets it disabled; any other user always gets it enabled.
        this.WhenAnyValue(vm => vm.DeviceContainer, vm => vm.IsContractLoadingUser,
                (deviceContainer, isContractLoadingUser) =>
                    new { deviceContainer, isContractLoadingUser })
            .Subscribe(tuple =>
            {
                IsDrawingsNavigationItemEnabled = tuple.deviceContainer.IsValidSystem || !tuple.isContractLoadingUser;
            }).DisposeWith(disposables);

        // `CanSelectSystem` depends on `IsContractLoadingUser`, so it is recomputed whenever that
        // flag changes.
        this.WhenAnyValue(vm => vm.IsContractLoadingUser)
            .Subscribe(_ => UpdateCanSelectSystem())
            .DisposeWith(disposables);

        // Expired recent entries are dropped before the container is copied, so later `GetOrNew`
        // and `GetLast` lookups do not return them.
        recentScreenManager.ClearExpired();
        DeviceContainer = MainViewModel.DeviceContainer;

        // Writes the container just taken from `MainViewModel` into the session store.
        hasUserSession.SetDeviceContainerData(DeviceContainer);
    }

    /// <summary>
    /// Copies the manager's screens. When the list is not empty it truncates and appends one "all
    /// recent" entry so the total never exceeds the cap. With a cap of 10: 12 screens become 9 plus
    /// the entry; 10 screens become 9 plus the entry; 4 screens become 4 plus the entry. An empty
    /// source gives an empty list with no extra entry.
    /// </summary>
    private void UpdateRecentList()
    {
        var screens = recentScreenManager.Screens.Items.ToList();
        if (screens.Count != 0)
        {
            if (screens.Count >= maxRecentScreensCount)
                screens = screens.Take(maxRecentScreensCount - 1).ToList();
            screens.Add(new BaseScreenParameter { Name = AppResources.AllRecent });
        }
        recentScreens.Set(screens);
        // Selection follows the manager's last screen, not the first item of the rebuilt list.
        SelectedScreen = recentScreenManager.GetLast();
    }

    /// <summary>
    /// The flag is set before the coordinator and base are disposed, so a delayed last-sync refresh
    /// that resumes later stops at its `isDisposed` check.
    /// </summary>
    public override void Dispose()
    {
        isDisposed = true;
        startupCoordinator.Dispose();

        base.Dispose();
    }

    private void OnActionQueueChanged()
    {
        ActionQueueSize = serverUpdateQueueService.CountUserInitiatedPendingJobs();
    }

    /// <summary>
    /// Loads per-session state in a fixed order: user name, drawer state, navigation point, the
    /// system-selection flag, the last-sync text, then menu and permissions, then any pending
    /// device-container event, the production cell and the debug timer.
    /// </summary>
    public override async Task Initialize(CancellationToken ct = default)
    {
        UserName = hasUserSession.UserSession.UserName;
        MenuExpanded = hasUserSession.IsNavDrawerExpanded();
        CurrentNavigationPoint = hasUserSession.GetNavigationPoint();
        UpdateCanSelectSystem();
        // Called without delay, so the text is fetched once here rather than starting a
        // self-repeating refresh.
        await UpdateLastSynchronizedTextAsync(default, ct);

        // One data context serves all three steps. `SetupMenuAsync` runs first because
        // `UpdateNavigationPermissionsAsync` reads `ShowPerCategoryCaseScreens` when it resolves
        // case-menu visibility.
        await dataActionExecutor.Run(async (dc, ct) =>
        {
            await SetupMenuAsync(dc, ct);
            await UpdateNavigationPermissionsAsync(dc, default, ct);
            await MainViewModel.UpdateFouoAsync(dc, ct);
        }, ct);

        // A device-container event stored on the session before this view model existed is
        // replayed through the same handler, then cleared so it is not replayed again.
        if (hasUserSession.UserSession.DeviceContainerDisplayEvent != null)
        {
            OnDeviceContainerSelected(hasUserSession.UserSession.DeviceContainerDisplayEvent);
            hasUserSession.UserSession.DeviceContainerDisplayEvent = null;
        }

        CurrentProductionCell = hasUserSession.GetCurrentProductionCell();

        // The memory-usage sampler runs only when this branch enables the diagnostics view;
        // `StartDebugDiagnosticsTimer` further limits it to Apple devices.
        if (BranchBehaviors.IsDebugDiagnosticsViewEnabled)
        {
            StartDebugDiagnosticsTimer();
        }
    }

    /// <summary>
    /// Static so callers without an instance can reset the stored point. The posted event is not
    /// awaited; an existing instance handles it in `OnNavigationPointChange`, where it is ignored
    /// if the point is already None.
    /// </summary>
    public static void ClearNavigationPoint(IHasUserSession hasUserSession, IEventBus eventBus)
    {
        hasUserSession.ResetNavigationPoint();
        eventBus.Post(new NavigationPointChangeEvent(NavigationPoint.None)).RunAndForget();
    }

    /// <summary>The session store key under which the navigation drawer's expanded state is kept (HasUserSessionExtensions.SetNavDrawerExpanded).</summary>
    public const string NavigationMenuExpandedKey = nameof(NavigationMenuExpandedKey);

    /// <summary>
    /// True for the three points served by the drawings-and-devices resolver, which
    /// `UpdateCanSelectSystem` and `OnDeviceContainerSelected` treat specially.
    /// </summary>
    public static bool IsDrawingAndDevicesNavigationPoint(NavigationPoint navigationPoint) =>
        navigationPoint is NavigationPoint.DrawingDevices or NavigationPoint.Drawing or NavigationPoint.DrawingSelector;

    /// <summary>
    /// Maps a navigation point to the parameter type of its screen. None maps to null, and any
    /// value not listed throws `ArgumentOutOfRangeException`, so a new navigation point must be
    /// added here.
    /// </summary>
    public static Type? NavigationPointToScreenType(NavigationPoint navigationPoint) => navigationPoint switch
    {
        NavigationPoint.Drawing => typeof(DrawingViewModel.Parameter),
        NavigationPoint.DrawingDevices => typeof(DrawingDeviceListViewModel.Parameter),
        NavigationPoint.Devices => typeof(DeviceListViewModel.Parameter),
        NavigationPoint.DrawingSelector => typeof(DrawingListViewModel.Parameter),
        NavigationPoint.Cases => typeof(CaseListViewModel.Parameter),
        NavigationPoint.Assets => typeof(AssetListViewModel.Parameter),
        NavigationPoint.WorkTickets => typeof(WorkTicketListViewModel.Parameter),
        NavigationPoint.Calendar => typeof(CalendarViewModel.Parameter),
        NavigationPoint.EntityTasks => typeof(BaseTaskListViewModel.Parameter),
        NavigationPoint.SearchResults => typeof(SearchResultsViewModel.Parameter),
        NavigationPoint.LotoCases => typeof(LotoCaseListViewModel.Parameter),
        NavigationPoint.PlansAndPermits => typeof(PlansAndPermitsListViewModel.Parameter),
        NavigationPoint.Issues => typeof(IssuesListViewModel.Parameter),
        NavigationPoint.PreventiveMaintenance => typeof(PreventiveMaintenanceListViewModel.Parameter),
        NavigationPoint.HomeScreen => typeof(HomeScreenViewModel.Parameter),
        NavigationPoint.DeviceTasks => typeof(DeviceTaskListViewModel.Parameter),
        NavigationPoint.WorkPackages => typeof(WorkPackageListViewModel.Parameter),
        NavigationPoint.None => null,
        _ => throw new ArgumentOutOfRangeException(nameof(navigationPoint), navigationPoint, null),
    };

    /// <summary>
    /// Clamps to 1..10, so 0 becomes 1 and 25 becomes 10. An unchanged value returns without
    /// rebuilding; otherwise the recent list is rebuilt at once with the new cap.
    /// </summary>
    public void UpdateRecentScreensCount(int count)
    {
        var clampedCount = Math.Clamp(count, 1, 10);
        if (maxRecentScreensCount == clampedCount) return;

        maxRecentScreensCount = clampedCount;
        UpdateRecentList();
    }

    /// <summary>
    /// Subscribes to the event bus before notifying the coordinator, so the `[Subscribe]` handlers
    /// below already receive events that the startup sequence posts.
    /// </summary>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);
        eventBus.Subscribe(this);
        startupCoordinator.OnViewCreated();
    }

    /// <summary>
    /// Does nothing without an active session. With the drawer expanded it starts the minute timer,
    /// which fires immediately; with it collapsed the text is refreshed once, fire-and-forget.
    /// </summary>
    protected override void OnViewAppearing(ViewStateFlags flags)
    {
        base.OnViewAppearing(flags);

        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
        {
            return;
        }

        if (hasUserSession.IsNavDrawerExpanded())
        {
            StartLastSyncTimer();
        }
        else
        {
            UpdateLastSynchronizedTextAsync().RunAndForget();
        }
    }

    /// <summary>
    /// Lets the coordinator continue its startup work once the view is visible.
    /// </summary>
    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        startupCoordinator.OnViewAppeared();
    }

    /// <summary>
    /// Mirrors `OnViewCreated`: stops event delivery and both timers before the base tears the view
    /// down.
    /// </summary>
    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        eventBus.Unsubscribe(this);
        StopLastSyncTimer();
        StopDebugDiagnosticsTimer();
        base.OnViewDestroyed(flags);
    }

    /// <summary>
    /// Runs two separate gated steps. It opens the recent-screens dialog, awaits the user's choice
    /// outside the gate so other navigation is not blocked while the dialog is open, then shows the
    /// choice in a second gated step. That second step does not wait, so if another navigation
    /// holds the gate at that moment, the chosen screen is silently not shown.
    /// </summary>
    private async Task ShowRecentScreensDialogAsync(CancellationToken ct)
    {
        // Only phones close the drawer; on other devices `HideNavigationDrawerIfNeeded` returns at
        // once.
        HideNavigationDrawerIfNeeded();

        ScreensViewModel? viewModel = null;
        var canNavigate = await ExecuteNavigationCommandAsync(async runCt =>
        {
            viewModel = await Navigator.Navigate<ScreensViewModel, ScreensViewModel.Parameter>(
                new ScreensViewModel.Parameter
                {
                    ScreenType = ScreensViewModel.Type.Recent,
                    BackStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty),
                },
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
                runCt);
        }, ct);
        // False means the gate was busy; a null view model means navigation produced none. Either
        // way there is no dialog result to wait for.
        if (!canNavigate || viewModel is null) return;

        // Waits for the dialog's result; cancelling `ct` abandons the wait, not the dialog.
        var screen = await viewModel.Result.WaitAsync(ct);
        // A null result means the dialog closed without a choice.
        if (screen is null) return;

        (screen as BaseTaskListViewModel.Parameter)?.SetupBackNavigation();

        // `UpdateOrder` true moves the reopened screen to the front of the recent list.
        await ExecuteNavigationCommandAsync(async runCt =>
        {
            // Track that the user viewed one of their recent screens
            await eventBus.PostAnalyticsEvent(GetType(), "ViewRecentScreens", nameof(ShowRecentScreensDialogAsync));
            await DisplayScreenAsync(new DisplayScreenConfiguration
            {
                ScreenParameter = screen, UpdateOrder = true
            }, runCt);
        }, ct);
    }

    /// <summary>
    /// Same two-step pattern as the recent dialog. The back stack is captured before the dialog
    /// opens so it describes the screen underneath; on Android phones it becomes the back stack of
    /// a chosen device-details screen.
    /// </summary>
    private async Task ShowFavoriteScreensDialogAsync(CancellationToken ct)
    {
        HideNavigationDrawerIfNeeded();

        var backStack = Navigator.GetBackStack(false, () => ImmutableStack<ViewModelBackStackEntry>.Empty);
        ScreensViewModel? viewModel = null;
        var canNavigate = await ExecuteNavigationCommandAsync(async runCt =>
        {
            viewModel = await Navigator.Navigate<ScreensViewModel, ScreensViewModel.Parameter>(
                new ScreensViewModel.Parameter { ScreenType = ScreensViewModel.Type.Favorite, BackStack = backStack },
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow),
                runCt);
        }, ct);
        if (!canNavigate || viewModel is null) return;

        // Cancelling `ct` ends the wait; a null result means nothing was picked.
        var screen = await viewModel.Result.WaitAsync(ct);
        if (screen is null) return;

        (screen as BaseTaskListViewModel.Parameter)?.SetupBackNavigation();

        // Only device-details screens on Android phones get the captured back stack;
        // `DoDisplayDeviceDetailsAsync` uses the parameter's own back stack on Android phones.
        if (AppDeviceIdiom.IsAndroidPhone && screen is DeviceDetailsContainerViewModel.ScreenParameter)
        {
            screen.BackStack = backStack;
        }

        // Unlike the recent dialog, `CreateCopy` is set, so most branches of `DisplayScreenAsync`
        // navigate with the parameter's `Clone()` rather than the favorite list's instance.
        await ExecuteNavigationCommandAsync(async runCt =>
        {
            // Track that the user viewed one of their favorited/starred screens
            await eventBus.PostAnalyticsEvent(GetType(), "ViewFavoriteScreens", nameof(ShowFavoriteScreensDialogAsync));
            await DisplayScreenAsync(new DisplayScreenConfiguration
            {
                ScreenParameter = screen, UpdateOrder = true, CreateCopy = true
            }, runCt);
        }, ct);
    }

    /// <summary>
    /// Remembers the current cell, opens the picker in a gated step, then awaits the picked cell
    /// outside the gate. The result becomes `CurrentProductionCell` whatever it is, but
    /// `ProductionCellChangedEvent` is posted only when it differs from the cell held before.
    /// </summary>
    private async Task DoDisplayProductionCellsAsync(CancellationToken ct = default)
    {
        var previousProductionCell = hasUserSession.GetCurrentProductionCell();
        ProductionCellsViewModel? viewModel = null;
        var canNavigate = await ExecuteNavigationCommandAsync(async runCt =>
        {
            await eventBus.PostAnalyticsEvent(GetType(), "ViewAssignedProductionCellsList", nameof(DoDisplayProductionCellsAsync));
            viewModel =
                await Navigator.Navigate<ProductionCellsViewModel>(ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), runCt);
        }, ct);
        if (!canNavigate || viewModel is null) return;

        CurrentProductionCell = await viewModel.Result.WaitAsync(ct);
        if (previousProductionCell != CurrentProductionCell)
        {
            await eventBus.Post(new ProductionCellChangedEvent(CurrentProductionCell));
        }
    }

    /// <summary>
    /// The body of `DisplayScreenCommand`, already inside the gate. It records the screen's runtime
    /// type in analytics, dispatches with default configuration (no copy, no reordering) and only
    /// then marks the screen as selected.
    /// </summary>
    private async Task DisplayScreenAsync(BaseScreenParameter screen, CancellationToken ct)
    {
        (screen as BaseTaskListViewModel.Parameter)?.SetupBackNavigation();

        await eventBus.PostAnalyticsEvent(GetType(), "ViewScreen", nameof(DisplayScreenAsync), AnalyticsEventProperties.WithProperty("ScreenType", screen.GetType().ToString()));
        await DisplayScreenAsync(new DisplayScreenConfiguration
        {
            ScreenParameter = screen,
        }, ct);
        SelectedScreen = screen;
    }

    // Displays a restored (favorite or recent) screen during OnViewCreated.
    private Task DisplayRestoredScreenAsync(BaseScreenParameter screen, CancellationToken ct) => DisplayScreenAsync(new DisplayScreenConfiguration
    {
        ScreenParameter = screen, IsOnViewCreated = true
    }, ct);

    /// <summary>
    /// Startup fallback. Without waiting it fires the home command and returns; that command is
    /// itself built to wait for the gate. With waiting it awaits the first true can-execute value,
    /// checks cancellation once more, then executes and awaits completion.
    /// </summary>
    private async Task DisplayHomeScreenForStartupAsync(bool waitForAvailability, CancellationToken ct)
    {
        if (!waitForAvailability)
        {
            DisplayHomeScreenCommand.InvokeCommand();
            return;
        }

        await DisplayHomeScreenCommand.CanExecute.FirstAsync(canExecute => canExecute)
            .ToTask(ct);

        // Cancellation that arrives between the can-execute signal and execution is caught here
        // instead of starting a navigation.
        ct.ThrowIfCancellationRequested();

        await DisplayHomeScreenCommand.Execute().ToTask(ct);
    }

    /// <summary>
    /// Dispatches on the parameter's runtime type. Cases match top to bottom, so a parameter type
    /// that derives from an earlier case's type is handled by that earlier case. Most branches
    /// honor `CreateCopy` and `UpdateOrder`. The home screen always reorders and never copies,
    /// device details ignores both flags, and an unknown type throws.
    /// </summary>
    private async Task DisplayScreenAsync(DisplayScreenConfiguration configuration, CancellationToken ct = default)
    {
        // Drawing and device screens navigate via ResolveDrawingsAndDevicesNavigationAsync — never DoDisplayScreenAsync

        switch (configuration.ScreenParameter)
        {
            case AssetListViewModel.Parameter assetParameter:
                await DoDisplayScreenAsync<AssetListViewModel, AssetListViewModel.Parameter>(
                    NavigationPoint.Assets,
                    configuration.CreateCopy ? assetParameter.Clone() : assetParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case CaseListViewModel.Parameter caseParameter:
                await DoDisplayScreenAsync<CaseListViewModel, CaseListViewModel.Parameter>(
                    NavigationPoint.Cases,
                    configuration.CreateCopy ? caseParameter.Clone() : caseParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case LotoCaseListViewModel.Parameter lotoCaseParameter:
                await DoDisplayScreenAsync<LotoCaseListViewModel, LotoCaseListViewModel.Parameter>(
                    NavigationPoint.LotoCases,
                    configuration.CreateCopy ? lotoCaseParameter.Clone() : lotoCaseParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case PlansAndPermitsListViewModel.Parameter plansAndPermitsParameter:
                await DoDisplayScreenAsync<PlansAndPermitsListViewModel, PlansAndPermitsListViewModel.Parameter>(
                    NavigationPoint.PlansAndPermits,
                    configuration.CreateCopy ? plansAndPermitsParameter.Clone() : plansAndPermitsParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case IssuesListViewModel.Parameter issuesParameter:
                await DoDisplayScreenAsync<IssuesListViewModel, IssuesListViewModel.Parameter>(
                    NavigationPoint.Issues,
                    configuration.CreateCopy ? issuesParameter.Clone() : issuesParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case PreventiveMaintenanceListViewModel.Parameter preventiveMaintenanceParameter:
                await DoDisplayScreenAsync<PreventiveMaintenanceListViewModel, PreventiveMaintenanceListViewModel.Parameter>(
                    NavigationPoint.PreventiveMaintenance,
                    configuration.CreateCopy ? preventiveMaintenanceParameter.Clone() : preventiveMaintenanceParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case WorkTicketListViewModel.Parameter workTicketParameter:
                await DoDisplayScreenAsync<WorkTicketListViewModel, WorkTicketListViewModel.Parameter>(
                    NavigationPoint.WorkTickets,
                    configuration.CreateCopy ? workTicketParameter.Clone() : workTicketParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case DeviceListViewModel.Parameter deviceListParameter:
                await DoDisplayScreenAsync<DeviceListViewModel, DeviceListViewModel.Parameter>(
                    NavigationPoint.Devices,
                    configuration.CreateCopy ? deviceListParameter.Clone() : deviceListParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case DeviceTaskListViewModel.Parameter deviceTaskParameter:
                await DoDisplayScreenAsync<DeviceTaskListViewModel, DeviceTaskListViewModel.Parameter>(
                    NavigationPoint.DeviceTasks,
                    configuration.CreateCopy ? deviceTaskParameter.Clone() : deviceTaskParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case CalendarViewModel.Parameter calendarParameter:
                await DoDisplayScreenAsync<CalendarViewModel, CalendarViewModel.Parameter>(
                    NavigationPoint.Calendar,
                    configuration.CreateCopy ? calendarParameter.Clone() : calendarParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case DrawingDeviceListViewModel.Parameter drawingDeviceListParameter:
                await ResolveDrawingsAndDevicesNavigationAsync(
                    configuration.CreateCopy ? drawingDeviceListParameter.Clone() : drawingDeviceListParameter,
                    configuration.UpdateOrder,
                    ct: ct);
                break;
            case DrawingViewModel.Parameter drawingParameter:
                await ResolveDrawingsAndDevicesNavigationAsync(
                    configuration.CreateCopy ? drawingParameter.Clone() : drawingParameter,
                    configuration.UpdateOrder,
                    ct: ct);
                break;
            case DrawingListViewModel.Parameter drawingListParameter:
                await ResolveDrawingsAndDevicesNavigationAsync(
                    configuration.CreateCopy ? drawingListParameter.Clone() : drawingListParameter,
                    configuration.UpdateOrder,
                    ct: ct);
                break;
            case BaseTaskListViewModel.Parameter taskListParameter:
                await ResolveEntityTaskListScreen(
                    configuration.CreateCopy ? taskListParameter.Clone() : taskListParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case SearchResultsViewModel.Parameter searchResultsParameter:
                await DisplaySearchResultsScreenAsync(
                    configuration.CreateCopy ? searchResultsParameter.Clone() : searchResultsParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case HomeScreenViewModel.Parameter homeScreenParameter:
                await DoDisplayScreenAsync<HomeScreenViewModel, HomeScreenViewModel.Parameter>(
                    NavigationPoint.HomeScreen,
                    homeScreenParameter,
                    true,
                    ct);
                break;
            case WorkPackageListViewModel.Parameter workPackageParameter:
                await DoDisplayScreenAsync<WorkPackageListViewModel, WorkPackageListViewModel.Parameter>(
                    NavigationPoint.WorkPackages,
                    configuration.CreateCopy ? workPackageParameter.Clone() : workPackageParameter,
                    configuration.UpdateOrder,
                    ct);
                break;
            case DeviceDetailsContainerViewModel.ScreenParameter deviceDetailsParameter:
                await DoDisplayDeviceDetailsAsync(deviceDetailsParameter, ct);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(configuration.ScreenParameter));
        }
        // Restored screens notify the coordinator after they are displayed; an exception in the
        // switch above skips this notification.
        if (configuration.IsOnViewCreated)
        {
            await startupCoordinator.OnRestoredScreenDisplayedAsync();
        }
    }

    /// <summary>
    /// Shows the side bar, then resolves the device's local id from its sync id among devices that
    /// are not disabled. `FirstOrDefaultAsync` yields 0 when nothing matches, and the method then
    /// stops without navigating.
    /// </summary>
    private async Task DoDisplayDeviceDetailsAsync(DeviceDetailsContainerViewModel.ScreenParameter screenParameter, CancellationToken ct)
    {
        eventBus.Post(new DisplaySideBarEvent(true)).RunAndForget();
        var entityId = await dataActionExecutor.Run(async (dc, ct) =>
        {

            return await dc.Set<Device>()
                .NonRefOnly()
                .Where(it => !it.Disabled && it.SyncId == screenParameter.SidebarId)
                .Select(it => it.Id)
                .FirstOrDefaultAsync(ct);
        }, ct);
        if (entityId == 0)
        {
            return;
        }
        // Android phones reuse the back stack stored on the screen parameter; other devices take
        // the navigator's current stack.
        var parameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = entityId,
            ParentDeviceContainer = screenParameter.DeviceContainer,
            FavoriteScreenParameter = screenParameter,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? screenParameter.BackStack : Navigator.GetBackStack(),
        };
        // If the stack already ends with a device-details screen, that entry is popped, so opening
        // device details from device details does not leave one details screen under another.
        if (!parameter.BackStack.IsEmpty && parameter.BackStack.Peek().Request.ViewModelType == typeof(DeviceDetailsContainerViewModel))
        {
            parameter.BackStack = parameter.BackStack.Pop();
        }
        await Navigator.Navigate<DeviceDetailsContainerViewModel,
            DeviceDetailsContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Each list command follows the same pattern: post an analytics event, then call
    /// `DoDisplayScreenAsync` with no parameter. That makes it reuse the last recent parameter of
    /// that type for the current device container, or a new one, and reorder the recent list.
    /// </summary>
    private async Task DoDisplayCasesAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewCaseList", nameof(DoDisplayCasesAsync));
        await DoDisplayScreenAsync<CaseListViewModel, CaseListViewModel.Parameter>(NavigationPoint.Cases, null, true, ct);
    }

    private async Task DoDisplayLotoCasesAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewLotoCaseList", nameof(DoDisplayLotoCasesAsync));
        await DoDisplayScreenAsync<LotoCaseListViewModel, LotoCaseListViewModel.Parameter>(NavigationPoint.LotoCases, null, true, ct);
    }

    private async Task DoDisplayPlansAndPermitsAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewPlansAndPermitsCaseList", nameof(DoDisplayPlansAndPermitsAsync));
        await DoDisplayScreenAsync<PlansAndPermitsListViewModel, PlansAndPermitsListViewModel.Parameter>(NavigationPoint.PlansAndPermits, null, true, ct);
    }

    private async Task DoDisplayIssuesAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewIssuesCaseList", nameof(DoDisplayIssuesAsync));
        await DoDisplayScreenAsync<IssuesListViewModel, IssuesListViewModel.Parameter>(NavigationPoint.Issues, null, true, ct);
    }

    private async Task DoDisplayPmAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewPreventiveMaintenanceCaseList", nameof(DoDisplayPmAsync));
        await DoDisplayScreenAsync<PreventiveMaintenanceListViewModel, PreventiveMaintenanceListViewModel.Parameter>(NavigationPoint.PreventiveMaintenance, null, true, ct);
    }

    private async Task DoDisplayAssetsAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewAssetList", nameof(DoDisplayAssetsAsync));
        await DoDisplayScreenAsync<AssetListViewModel, AssetListViewModel.Parameter>(NavigationPoint.Assets, null, true, ct);
    }

    private async Task DoDisplayDrawingsAndDevicesAsync(CancellationToken ct = default)
    {
        // With no screen, the resolver decides between the drawing viewer and the drawing selector
        // from the current navigation point and the recent screens.
        await ResolveDrawingsAndDevicesNavigationAsync(null, true, ct: ct);
    }

    private async Task DoDisplayHomeScreenAsync(CancellationToken ct)
    {
        // When this branch has no home-screen functionality the command succeeds without
        // navigating or posting analytics.
        if (!BranchBehaviors.IsHomeScreenFunctionalityActive) return;

        await eventBus.PostAnalyticsEvent(GetType(), "ViewHomeScreen", nameof(DoDisplayHomeScreenAsync));
        await DoDisplayScreenAsync<HomeScreenViewModel, HomeScreenViewModel.Parameter>(NavigationPoint.HomeScreen, null, true, ct);
    }

    private async Task DoDisplayDevicesAsync(CancellationToken ct)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewDeviceList", nameof(DoDisplayDevicesAsync));
        await DoDisplayScreenAsync<DeviceListViewModel, DeviceListViewModel.Parameter>(NavigationPoint.Devices, null, true, ct);
    }

    private async Task DoDisplayDeviceTasksAsync(CancellationToken ct)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewDeviceTaskList", nameof(DoDisplayDeviceTasksAsync));
        await DoDisplayScreenAsync<DeviceTaskListViewModel, DeviceTaskListViewModel.Parameter>(NavigationPoint.DeviceTasks, null, true, ct);
    }

    private async Task DoDisplayWorkPackagesAsync(CancellationToken ct)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewWorkPackageList", nameof(DoDisplayWorkPackagesAsync));
        await DoDisplayScreenAsync<WorkPackageListViewModel, WorkPackageListViewModel.Parameter>(NavigationPoint.WorkPackages, null, true, ct);
    }

    private async Task DoDisplayWorkTicketsAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewWorkTicketList", nameof(DoDisplayWorkTicketsAsync));
        await DoDisplayScreenAsync<WorkTicketListViewModel, WorkTicketListViewModel.Parameter>(NavigationPoint.WorkTickets, null, true, ct);
    }

    private async Task DoDisplayCalendarAsync(CancellationToken ct = default)
    {
        await eventBus.PostAnalyticsEvent(GetType(), "ViewCalendar", nameof(DoDisplayCalendarAsync));
        // The calendar flag on `MainViewModel` is set before navigation starts.
        MainViewModel.IsCalendarVisible = true;
        await DoDisplayScreenAsync<CalendarViewModel, CalendarViewModel.Parameter>(NavigationPoint.Calendar, null, true, ct);
    }

    /// <summary>
    /// Opens the session picker in a gated step and awaits the pick outside the gate. Android
    /// phones give the picker the current back stack; other devices an empty one.
    /// </summary>
    private async Task DoDisplaySwitchUserSession(CancellationToken ct = default)
    {
        HideNavigationDrawerIfNeeded();

        SwitchSessionPickerViewModel? viewModel = null;
        var canNavigate = await ExecuteNavigationCommandAsync(async runCt =>
        {
            viewModel = await Navigator.Navigate<SwitchSessionPickerViewModel, ViewModelBackStackParameter>(new ViewModelBackStackParameter
            {
                BackStack = AppDeviceIdiom.IsAndroidPhone
                    ? Navigator.GetBackStack(centerFrame: !AppDeviceIdiom.IsApplePhone)
                    : [],
            }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), runCt);
        }, ct);
        if (!canNavigate || viewModel is null) return;

        var screen = await viewModel.Result.WaitAsync(ct);
        // A null result means the picker was dismissed; the session stays as it is.
        if (screen is null) return;
        // Only a pick that carries a user session prefills the login model from it. A non-null
        // result without one still reaches `ChangeUserSessionAsync`, with whatever prefill model
        // was already set.
        if (screen.UserSession is { } userSession)
        {
            appModel.LoginSwitchSessionModel = new LoginSwitchSessionModel
            {
                ServerUri = userSession.Uri.AbsoluteUri,
                Username = userSession.UserName,
                AuthenticationProviderId = userSession.AuthenticationProviderId,
                AuthScheme = userSession.AuthScheme,
            };
        }

        await eventBus.PostAnalyticsEvent(GetType(), "ViewSwitchUserSessionOption", nameof(DoDisplaySwitchUserSession));
        await appModel.ChangeUserSessionAsync(null, ct);
    }

    /// <summary>
    /// Not gated by `ExecuteNavigationCommandAsync`; it hides the drawer on phones and returns the
    /// navigation task directly.
    /// </summary>
    private Task DoShowSynchronizationMenuAsync(CancellationToken ct = default)
    {
        HideNavigationDrawerIfNeeded();
        return Navigator.Navigate<SynchronizationMenuViewModel, ViewModelBackStackParameter>(
            new ViewModelBackStackParameter(),
            ViewPresenterOptionsProvider.GetOptions(null, "SynchronizationMenuButton", DuplicateViewModelPolicy.Allow),
            ct);
    }

    /// <summary>
    /// Flips and persists the drawer state, then posts `NavigationMenuExpandedEvent`. This class
    /// handles that event too, in `OnNavigationDrawerExpanded`, which stores the state again and
    /// starts or stops the last-sync timer to match.
    /// </summary>
    private async Task DoToggleWidth(CancellationToken ct = default)
    {
        MenuExpanded = !MenuExpanded;
        hasUserSession.SetNavDrawerExpanded(MenuExpanded);
        await eventBus.PostAnalyticsEvent(GetType(), "NavigationMenuToggleWidth", nameof(DoToggleWidth));
        await eventBus.Post(new NavigationMenuExpandedEvent(MenuExpanded));
    }
    private Task DoDisplayNavigationDrawer(CancellationToken ct = default)
         => eventBus.Post(new NavigationDrawerStateChangeEvent(true));

    /// <summary>
    /// Phones are always expanded. Elsewhere the drawer expands only outside portrait and when the
    /// stored state is expanded: a tablet in portrait gets false even if stored true, and in
    /// landscape it follows the stored value. The stored value itself is not changed here.
    /// </summary>
    private Task DoUpdateNavigationDrawerWidthAsync(DeviceOrientation orientation, CancellationToken ct = default)
    {
        MenuExpanded = AppDeviceIdiom.IsPhone ||
                       (orientation != DeviceOrientation.Portrait && hasUserSession.IsNavDrawerExpanded());
        return eventBus.Post(new NavigationMenuExpandedEvent(MenuExpanded));
    }

    /// <summary>
    /// Uses `screen` when it is a `TParameter`. Any other or null screen falls back to the recent
    /// manager's last or new parameter for the current container, keyed by type.
    /// </summary>
    private async Task DoDisplayScreenAsync<TViewModel, TParameter>(
        NavigationPoint navigationPoint,
        BaseScreenParameter? screen = null,
        bool updateOrder = true,
        CancellationToken ct = default)
        where TViewModel : ViewModel, IViewModelWithParameter<TParameter>
        where TParameter : BaseScreenParameter, new()
    {
        var parameter = screen as TParameter ??
                        recentScreenManager.GetOrNew<TParameter>(DeviceContainer);

        // A container without a system stores system id 0.
        hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);

        // If this exact parameter instance already heads the main frame, the method returns before
        // the recent order, top-bar buttons, events or navigation point are touched.
        if (IsMainBackStackHeadParameter(parameter))
        {
            return;
        }

        // Here the recent list is reordered before navigation, whereas the task-list, search and
        // drawing paths reorder after it.
        if (updateOrder) recentScreenManager.UpdateOrder();

        ResetTopBarButtonsVisibility();
        // Posted with this class as sender. `OnDeviceContainerSelected` receives it, and
        // `ShouldReloadCurrentNavigationScreenForDeviceContainerEvent` returns false for this
        // sender, so displaying a screen never triggers a reload of the current screen.
        await eventBus.Post(new DeviceContainerDisplayEvent(parameter.DeviceContainer, GetType()));
        // Null presenter options, unlike the dialog and device-details navigations, which pass
        // options that allow duplicate view models.
        await Navigator.Navigate<TViewModel, TParameter>(parameter, null, ct);
        // Posts the point change rather than assigning it; `CurrentNavigationPoint` updates when
        // `OnNavigationPointChange` runs on the main thread.
        SetNavigationPoint(navigationPoint);
    }

    /// <summary>
    /// Displays a case or work-ticket task list from an explicit parameter, so there is no
    /// recent-screen fallback here.
    /// </summary>
    private async Task ResolveEntityTaskListScreen(BaseTaskListViewModel.Parameter screen, bool updateOrder, CancellationToken ct)
    {
        hasUserSession.SetSystemStoreData(screen.DeviceContainer.SystemId ?? 0);

        if (IsMainBackStackHeadParameter(screen))
        {
            return;
        }

        ResetTopBarButtonsVisibility();

        // On phones, a task list opened directly, not from recents or favorites, with no back
        // stack gets one. Android phones go back to the phone navigation menu; other phones get
        // this view model's own back stack from `ToBackStack()`.
        if (!screen.LoadedFromRecentOrFavorites && screen.BackStack.IsEmpty && AppDeviceIdiom.IsPhone)
        {
            screen.BackStack = AppDeviceIdiom.IsAndroidPhone
                ? ViewModelBackStackEntry.Create<NavigationPhoneViewModel>(new ViewModelBackStackParameter()).ToBackStack()
                : ToBackStack();
        }
        await eventBus.Post(new DeviceContainerDisplayEvent(screen.DeviceContainer, GetType()));

        // Only the two task-list kinds shown are supported; any other value throws after the
        // container event has already been posted.
        switch (screen.TaskListType)
        {
            case BaseTaskListViewModel.TaskListType.CaseTaskList:
                await Navigator.Navigate<CaseTaskListViewModel, BaseTaskListViewModel.Parameter>(screen, null, ct);
                break;
            case BaseTaskListViewModel.TaskListType.WorkTicketTaskList:
                await Navigator.Navigate<WorkTicketTaskListViewModel, BaseTaskListViewModel.Parameter>(screen, null, ct);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(BaseTaskListViewModel.TaskListType));
        }

        SetNavigationPoint(NavigationPoint.EntityTasks);

        // Reordered only after navigation and the point change, so a failed navigation leaves the
        // recent order unchanged.
        if (updateOrder) recentScreenManager.UpdateOrder();
    }

    /// <summary>
    /// Same sequence as the task-list path without the back-stack setup: store the system, skip if
    /// already shown, reset buttons, post the container event, navigate, set the point, then
    /// reorder.
    /// </summary>
    private async Task DisplaySearchResultsScreenAsync(
        SearchResultsViewModel.Parameter screen,
        bool updateOrder,
        CancellationToken ct)
    {
        hasUserSession.SetSystemStoreData(screen.DeviceContainer.SystemId ?? 0);

        if (IsMainBackStackHeadParameter(screen))
        {
            return;
        }

        ResetTopBarButtonsVisibility();

        await eventBus.Post(new DeviceContainerDisplayEvent(screen.DeviceContainer, GetType()));

        await Navigator.Navigate<SearchResultsViewModel, SearchResultsViewModel.Parameter>(screen, null, ct);

        SetNavigationPoint(NavigationPoint.SearchResults);

        if (updateOrder) recentScreenManager.UpdateOrder();
    }

    /// <summary>
    /// Removes the "ShowGoToDetails" store entry and may auto-select a lone system, then chooses
    /// the screen. An explicit parameter opens its own screen. Otherwise, on Drawing without
    /// barcode search, the selector the drawing came from is reopened, or a fresh one is opened.
    /// Outside the selector, the last drawing for the container is reopened if one exists. Failing
    /// that, the drawing is cleared from the container and a selector is opened, reusing the last
    /// one for barcode searches.
    /// </summary>
    private async Task ResolveDrawingsAndDevicesNavigationAsync(
        BaseScreenParameter? screen = null,
        bool updateOrder = true,
        bool isBarcodeSearch = false,
        CancellationToken ct = default)
    {
        hasUserSession.UserSession.Store.Remove("ShowGoToDetails");
        // Runs before any choice is made, because selecting a lone system posts a container event
        // that can change `DeviceContainer`, which the recent lookups below depend on.
        await SetDeviceContainerIfOnlyOneTopLevelSystemLoaded(ct);
        if (screen is not null)
        {
            switch (screen)
            {
                case DrawingDeviceListViewModel.Parameter parameter:
                    await OpenDeviceListAsync(parameter, ct);
                    break;
                case DrawingViewModel.Parameter parameter:
                    await OpenDrawingViewerAsync(PrepareDrawingViewerParameterForReopen(parameter), ct);
                    break;
                case DrawingListViewModel.Parameter parameter:
                    await OpenDrawingSelectorAsync(parameter, isBarcodeSearch, ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(screen), screen, null);
            }

            // An explicit parameter is reordered here; the null-parameter paths that return early
            // below do not reorder.
            if (updateOrder) recentScreenManager.UpdateOrder();
            return;
        }

        if (CurrentNavigationPoint != NavigationPoint.DrawingSelector)
        {
            if (CurrentNavigationPoint == NavigationPoint.Drawing && !isBarcodeSearch)
            {
                // Reopens the selector only when the last drawing's back stack is non-empty and
                // its top entry carries a `DrawingListViewModel.Parameter`. A clone of that
                // parameter is reopened.
                if (recentScreenManager.GetLast<DrawingViewModel.Parameter>(DeviceContainer) is { BackStack: { IsEmpty: false } drawingBackStack }
                    && drawingBackStack.Peek().Request.Parameter is DrawingListViewModel.Parameter sourceDrawingListParameter)
                {
                    await OpenDrawingSelectorAsync(sourceDrawingListParameter.Clone(), false, ct);
                    return;
                }

                // No source selector is known, so the drawing is dropped from the container and
                // the selector starts from the bare system.
                DeviceContainer = DeviceContainer.CloneWithoutDrawing();
                await OpenDrawingSelectorAsync(new DrawingListViewModel.Parameter { DeviceContainer = DeviceContainer },
                    false, ct);
                return;
            }

            // Reached outside the selector, or on Drawing with a barcode search. The last drawing
            // for the container is reopened through a prepared clone.
            if (recentScreenManager.GetLast<DrawingViewModel.Parameter>(DeviceContainer) is { } drawingParameter)
            {
                await OpenDrawingViewerAsync(PrepareDrawingViewerParameterForReopen(drawingParameter), ct);
                return;
            }
        }

        // From here the selector is shown, so the drawing is cleared from the container first.
        DeviceContainer = DeviceContainer.CloneWithoutDrawing();

        // A barcode search reuses the last selector parameter for the container and keeps the
        // right side bar expanded; without one it falls through to a new selector.
        if (isBarcodeSearch
            && recentScreenManager.GetLast<DrawingListViewModel.Parameter>(DeviceContainer) is { } lastDrawingListParameter)
        {
            await OpenDrawingSelectorAsync(lastDrawingListParameter, true, ct);
            return;
        }

        await OpenDrawingSelectorAsync(new DrawingListViewModel.Parameter { DeviceContainer = DeviceContainer },
            isBarcodeSearch, ct);

        if (updateOrder) recentScreenManager.UpdateOrder();
    }

    /// <summary>
    /// Reloads the drawing area in place. The last drawing is reopened only when the current point
    /// is Drawing and one exists for the container; otherwise the drawing is cleared and the last
    /// selector is reopened with its own side-bar setting, or a new one is opened.
    /// </summary>
    private async Task RefreshDrawingsAndDevicesNavigationAsync(CancellationToken ct = default)
    {
        hasUserSession.UserSession.Store.Remove("ShowGoToDetails");
        await SetDeviceContainerIfOnlyOneTopLevelSystemLoaded(ct);

        var drawingParameter = CurrentNavigationPoint == NavigationPoint.Drawing
            ? recentScreenManager.GetLast<DrawingViewModel.Parameter>(DeviceContainer)
            : null;

        if (drawingParameter is null)
        {
            DeviceContainer = DeviceContainer.CloneWithoutDrawing();
            if (recentScreenManager.GetLast<DrawingListViewModel.Parameter>(DeviceContainer) is
                { } selectorParameter)
            {
                await OpenDrawingSelectorAsync(selectorParameter, selectorParameter.KeepRightSideBarExpanded, ct);
            }
            else
            {
                await OpenDrawingSelectorAsync(new DrawingListViewModel.Parameter { DeviceContainer = DeviceContainer },
                    ct: ct);
            }
        }
        else
        {
            await OpenDrawingViewerAsync(PrepareDrawingViewerParameterForReopen(drawingParameter), ct);
        }
    }

    /// <summary>
    /// A null parameter becomes a new one for the current container.
    /// </summary>
    private async Task OpenDrawingSelectorAsync(DrawingListViewModel.Parameter? parameter, bool keepRightSideBarExpanded = false,
        CancellationToken ct = default)
    {
        parameter ??= new DrawingListViewModel.Parameter { DeviceContainer = DeviceContainer };
        hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);

        // The already-shown check runs before the back stack, `OnClose` and the side-bar flag are
        // changed, so an already-shown selector keeps its settings.
        if (IsMainBackStackHeadParameter(parameter))
        {
            return;
        }

        // If the stack already ends with a selector it is popped, so opening a selector from a
        // selector does not stack them.
        var backStack = Navigator.GetBackStack(centerFrame: !AppDeviceIdiom.IsApplePhone);
        if (!backStack.IsEmpty && backStack.Peek().Request.ViewModelType == typeof(DrawingListViewModel))
        {
            backStack = backStack.Pop();
        }

        ResetTopBarButtonsVisibility();

        parameter.BackStack = backStack;
        // Closing the selector runs `OnDrawingSelectorClosed`, which recomputes the navigation
        // point from what lies underneath.
        parameter.OnClose = OnDrawingSelectorClosed;
        parameter.KeepRightSideBarExpanded = keepRightSideBarExpanded;

        await Navigator.Navigate<DrawingListViewModel, DrawingListViewModel.Parameter>(parameter, null, ct);

        SetNavigationPoint(NavigationPoint.DrawingSelector);
    }

    /// <summary>
    /// Pops entries from the current back stack until the top carries a `BaseScreenParameter` that
    /// is not a selector parameter. If the stack runs out, nothing changes. Otherwise the
    /// navigation point and stored system are set from that parameter's type. The switch matches
    /// top to bottom, and a screen parameter type not listed throws.
    /// </summary>
    private void OnDrawingSelectorClosed()
    {
        var backStack = Navigator.GetBackStack(centerFrame: !AppDeviceIdiom.IsApplePhone);

        ViewModelRequest topRequest;
        while (true)
        {
            if (backStack.IsEmpty) return;
            topRequest = backStack.Peek().Request;
            if (topRequest.Parameter is not DrawingListViewModel.Parameter &&
                topRequest.Parameter is BaseScreenParameter)
            {
                break;
            }

            backStack = backStack.Pop();
        }

        ResetTopBarButtonsVisibility();

        switch (topRequest.Parameter)
        {
            case HomeScreenViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.HomeScreen);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case CaseListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Cases);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case LotoCaseListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.LotoCases);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case PlansAndPermitsListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.PlansAndPermits);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case IssuesListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Issues);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case PreventiveMaintenanceListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.PreventiveMaintenance);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case WorkPackageListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.WorkPackages);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case WorkTicketListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.WorkTickets);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case AssetListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Assets);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case CalendarViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Calendar);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case DrawingViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Drawing);
                // Only the drawing case stores the drawing id as well as the system id.
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0, parameter.DeviceContainer.DrawingId ?? 0);
                break;
            case DrawingDeviceListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.DrawingDevices);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case DeviceListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.Devices);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case DeviceTaskListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.DeviceTasks);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case BaseTaskListViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.EntityTasks);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            case SearchResultsViewModel.Parameter parameter:
                SetNavigationPoint(NavigationPoint.SearchResults);
                hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(ViewModelRequest.Parameter), topRequest.Parameter, null);
        }
    }

    /// <summary>
    /// Stores system and drawing ids, skips if already shown, then replaces the parameter's back
    /// stack with a single selector entry built from the drawing's container, set and location.
    /// Going back from the viewer therefore lands on that selector, whose `OnClose` recomputes the
    /// navigation point.
    /// </summary>
    private async Task OpenDrawingViewerAsync(DrawingViewModel.Parameter parameter, CancellationToken ct)
    {
        hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0,
            parameter.DeviceContainer.DrawingId ?? 0);

        if (IsMainBackStackHeadParameter(parameter))
        {
            return;
        }

        var drawingListParameter = new DrawingListViewModel.Parameter
        {
            DeviceContainer = parameter.DeviceContainer,
            SelectedDrawingSet = parameter.SelectedDrawingSet,
            SelectedLocation = parameter.SelectedLocation,
            OnClose = OnDrawingSelectorClosed,
        };

        ResetTopBarButtonsVisibility();

        parameter.BackStack = ViewModelBackStackEntry.Create<DrawingListViewModel>(drawingListParameter).ToBackStack();

        await Navigator.Navigate<DrawingViewModel, DrawingViewModel.Parameter>(parameter, null, ct);

        SetNavigationPoint(NavigationPoint.Drawing);
    }

    /// <summary>
    /// Works on a clone and clears its direct-source navigation context before the viewer is
    /// reopened; null throws `ArgumentNullException`.
    /// </summary>
    private static DrawingViewModel.Parameter PrepareDrawingViewerParameterForReopen(DrawingViewModel.Parameter parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        var preparedParameter = parameter.Clone();
        preparedParameter.ClearDirectSourceNavigationContext();
        return preparedParameter;
    }

    /// <summary>
    /// Same sequence as the other openers, but the navigation passes explicit options tagged
    /// "CenterFrame" rather than null.
    /// </summary>
    private async Task OpenDeviceListAsync(DrawingDeviceListViewModel.Parameter parameter, CancellationToken ct)
    {
        hasUserSession.SetSystemStoreData(parameter.DeviceContainer.SystemId ?? 0);

        if (IsMainBackStackHeadParameter(parameter))
        {
            return;
        }

        ResetTopBarButtonsVisibility();

        var options = new ViewPresenterOptions
        {
            Tag = "CenterFrame",
        };
        await Navigator.Navigate<DrawingDeviceListViewModel, DrawingDeviceListViewModel.Parameter>(
            parameter,
            options,
            ct);

        SetNavigationPoint(NavigationPoint.DrawingDevices);
    }

    /// <summary>
    /// Redisplays the screen for the current point after the device container changes, using recent
    /// parameters for the new container. The home screen is redisplayed only on Android phones; the
    /// first matching case with the `when` guard takes it there. Home elsewhere, None, EntityTasks
    /// and SearchResults display nothing. Unlisted points throw.
    /// </summary>
    private async Task LoadCurrentNavigationScreen(bool isBarcodeSearch, CancellationToken ct = default)
    {
        switch (CurrentNavigationPoint)
        {
            case NavigationPoint.HomeScreen when AppDeviceIdiom.IsAndroidPhone:
                await DoDisplayScreenAsync<HomeScreenViewModel, HomeScreenViewModel.Parameter>(NavigationPoint.HomeScreen, null, true, ct);
                break;
            case NavigationPoint.Assets:
                await DoDisplayScreenAsync<AssetListViewModel, AssetListViewModel.Parameter>(NavigationPoint.Assets, null, true, ct);
                break;
            case NavigationPoint.Cases:
                await DoDisplayScreenAsync<CaseListViewModel, CaseListViewModel.Parameter>(NavigationPoint.Cases, null, true, ct);
                break;
            case NavigationPoint.LotoCases:
                await DoDisplayScreenAsync<LotoCaseListViewModel, LotoCaseListViewModel.Parameter>(NavigationPoint.LotoCases, null, true, ct);
                break;
            case NavigationPoint.PlansAndPermits:
                await DoDisplayScreenAsync<PlansAndPermitsListViewModel, PlansAndPermitsListViewModel.Parameter>(NavigationPoint.PlansAndPermits, null, true, ct);
                break;
            case NavigationPoint.Issues:
                await DoDisplayScreenAsync<IssuesListViewModel, IssuesListViewModel.Parameter>(NavigationPoint.Issues, null, true, ct);
                break;
            case NavigationPoint.PreventiveMaintenance:
                await DoDisplayScreenAsync<PreventiveMaintenanceListViewModel, PreventiveMaintenanceListViewModel.Parameter>(NavigationPoint.PreventiveMaintenance, null, true, ct);
                break;
            case NavigationPoint.Drawing:
            case NavigationPoint.DrawingDevices:
            case NavigationPoint.DrawingSelector:
                await ResolveDrawingsAndDevicesNavigationAsync(ct: ct, isBarcodeSearch: isBarcodeSearch);
                break;
            case NavigationPoint.Devices:
                await DoDisplayScreenAsync<DeviceListViewModel, DeviceListViewModel.Parameter>(NavigationPoint.Devices, null, true, ct);
                break;
            case NavigationPoint.DeviceTasks:
                await DoDisplayScreenAsync<DeviceTaskListViewModel, DeviceTaskListViewModel.Parameter>(NavigationPoint.DeviceTasks, null, true, ct);
                break;
            case NavigationPoint.WorkPackages:
                await DoDisplayScreenAsync<WorkPackageListViewModel, WorkPackageListViewModel.Parameter>(NavigationPoint.WorkPackages, null, true, ct);
                break;
            case NavigationPoint.WorkTickets:
                await DoDisplayScreenAsync<WorkTicketListViewModel, WorkTicketListViewModel.Parameter>(NavigationPoint.WorkTickets, null, true, ct);
                break;
            case NavigationPoint.Calendar:
                await DoDisplayScreenAsync<CalendarViewModel, CalendarViewModel.Parameter>(NavigationPoint.Calendar, null, true, ct);
                break;
            case NavigationPoint.HomeScreen:
            case NavigationPoint.None:
            case NavigationPoint.EntityTasks:
            case NavigationPoint.SearchResults:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Runs after every handled case, including those that displayed nothing.
        recentScreenManager.UpdateOrder();
    }

    /// <summary>
    /// Fire-and-forget post; the point changes once `OnNavigationPointChange` handles the event on
    /// the main thread.
    /// </summary>
    private void SetNavigationPoint(NavigationPoint navigationPoint)
    {
        eventBus.Post(new NavigationPointChangeEvent(navigationPoint)).RunAndForget();
    }

    /// <summary>
    /// Without delay it refreshes the text once. With delay it waits a minute, refreshes, and calls
    /// itself again, so it keeps repeating until the instance is disposed, the fetch fails, or `ct`
    /// cancels.
    /// </summary>
    private async Task UpdateLastSynchronizedTextAsync(bool delay = false, CancellationToken ct = default)
    {
        if (delay)
        {
            // Cancellation during the wait throws here, outside the `try`, to the caller.
            await Task.Delay(TimeSpan.FromMinutes(1), ct);
        }

        // Checked after the wait, so a refresh scheduled before `Dispose` does nothing once it
        // wakes.
        if (isDisposed) return;

        try
        {
            var newLastSynchronizedText =
                await dataActionExecutor.Run(localSettingManager.GetLastSyncText, ct);
            LastSynchronizedText = newLastSynchronizedText;
        }
        catch (Exception e)
        {
            // A failed fetch is reported and ignored; it leaves the previous text and also ends a
            // repeating refresh.
            CrashHelper.TrackError(e);
            ExceptionHandler.OnIgnoredException(e);
            return;
        }

        // On OnSynchronized LastSyncText doesn't invalidate automatically, so it need timer to update every 1 minute.
        if (delay)
        {
            UpdateLastSynchronizedTextAsync(delay, ct).RunAndForget();
        }
    }

    /// <summary>
    /// Either branch flag can turn the per-category case screens on. The first enables them
    /// outright; the second only when the server's instance setting also does. Because `||` and
    /// `&amp;&amp;` short-circuit, the server is queried only when the always-on flag is off and
    /// the second flag is on.
    /// </summary>
    private async Task SetupMenuAsync(DbContext dc, CancellationToken ct = default)
    {
        var shouldShowPerCategoryCaseScreens = BranchBehaviors.IsAlwaysShowPerCategoryCaseScreensEnabled
            || (BranchBehaviors.IsShowPerCategoryCaseScreensEnabled
                && await IsServerConfiguredForPerCategoryScreensAsync(dc, ct));
        ShowPerCategoryCaseScreens = shouldShowPerCategoryCaseScreens;
    }

    /// <summary>
    /// A missing instance setting counts as false.
    /// </summary>
    private static async Task<bool> IsServerConfiguredForPerCategoryScreensAsync(DbContext dc, CancellationToken ct)
        => (await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct))?.ShowPerCategoryCaseScreens ?? false;

    /// <summary>
    /// Recomputes permission-driven state from the current user: clears session caches, sets the
    /// contract-loading flag, and on non-sync calls rebuilds the production and sustainment
    /// permission models. It then loads the navigation permission model, resolves the LOTO menu
    /// flag and validates the stored production cell.
    /// </summary>
    private async Task UpdateNavigationPermissionsAsync(DataContext dc, bool forSync = false, CancellationToken ct = default)
    {
        // Ensure UserSession is initialized (null check handles cases where it's still null)
        if (hasUserSession?.UserSession is { Initialized: false }) return;

        // Caches are invalidated before the user is queried, so the query does not read cached
        // data.
        SessionMemoryCache.InvalidateCaches();

        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
        // Without a user row nothing else changes, including `NavigationPermission`.
        if (user is null) return;

        IsContractLoadingUser = hasUserSession.UserSession.DataLoaderType.IsContractLoadingType();

        // Sync-triggered calls skip rebuilding the two permission models; only `Initialize` passes
        // false.
        if (!forSync)
        {
            hasUserSession.SetMobileProductionPermissionModel(new(user));
            hasUserSession.SetMobileSustainmentPermissionModel(new(user));
        }

        var permission = await new GetNavigationPermissionModelAction(hasUserSession, user).Execute(dc, ct);

        // Assigned even when null, so the menu sees a missing permission model before the early
        // return below.
        NavigationPermission = permission;

        if (permission is null) return;

        var navigationCaseMenuVisibility = NavigationCaseMenuVisibilityModel.Resolve(permission, ShowPerCategoryCaseScreens);
        IsDedicatedLotoCasesNavigationAvailable = navigationCaseMenuVisibility.CanShowDedicatedLotoCases;

        // Validate that user still has access to the production cell
        if (hasUserSession.GetCurrentProductionCellId() is { } productionCellId)
        {
            // The stored cell is kept only if the permission allows production cells and the user
            // is still assigned to that cell id. Otherwise both the session's cell and
            // `CurrentProductionCell` are cleared.
            if (!permission.CanShowProductionCell ||
                !(await dc.Set<ProductionCellPerson>()
                    .Where(it => it.ProductionCellId != null && it.AssigneeId == user.Id)
                    .Select(it => it.ProductionCellId!.Value)
                    .ToHashSetAsync(ct))
                    .Contains(productionCellId))
            {
                // User doesn't have access to this production cell anymore.
                hasUserSession.ClearCurrentProductionCell();
                CurrentProductionCell = null!;
            }
        }
    }

    /// <summary>
    /// On phones it asks `MainViewModel` to close the drawer; larger devices keep it visible.
    /// </summary>
    private void HideNavigationDrawerIfNeeded()
    {
        if (AppDeviceIdiom.IsNotPhone) return;

        MainViewModel.ShouldHideNavigationDrawer = true;
    }

    /// <summary>
    /// Apple phones show main screens in the "RightFrame"-tagged frame, other devices in
    /// "CenterFrame". The result is true only when that frame's head parameter is this same
    /// instance; an equal but separate parameter returns false and navigation goes ahead.
    /// </summary>
    private bool IsMainBackStackHeadParameter<TParameter>(TParameter parameter)
        where TParameter : BaseScreenParameter
    {
        var mainTag = AppDeviceIdiom.IsApplePhone ? "RightFrame" : "CenterFrame";
        return Navigator.ViewPresenter.FindBackStackHeadParameterByTag<TParameter>(mainTag, out var existingParameter)
               && ReferenceEquals(existingParameter, parameter);
    }

    /// <summary>
    /// Decides whether a device-container event reloads the current screen. A
    /// `ProjectListViewModel` sender always does. A `MainViewModel` sender does unless it is a
    /// barcode search while on Drawing. Any other sender, including this class, never does.
    /// </summary>
    internal static bool ShouldReloadCurrentNavigationScreenForDeviceContainerEvent(
        Type senderType,
        bool isBarcodeSearch,
        NavigationPoint currentNavigationPoint)
    {
        if (senderType == typeof(ProjectListViewModel))
        {
            return true;
        }

        if (senderType != typeof(MainViewModel))
        {
            return false;
        }

        return !isBarcodeSearch || currentNavigationPoint != NavigationPoint.Drawing;
    }

    /// <summary>
    /// Contract-loading users can always select a system; other users can only when the current
    /// point is not one of the three drawing points.
    /// </summary>
    private void UpdateCanSelectSystem()
    {
        MainViewModel.CanSelectSystem = IsContractLoadingUser || !IsDrawingAndDevicesNavigationPoint(CurrentNavigationPoint);
    }

    private void ResetTopBarButtonsVisibility()
    {
        buttonStateManager.Hide(ButtonIdentifier.WorkActivity, ButtonIdentifier.CaseFilter);
    }

    private void EnableLastSyncTimer(bool enable)
    {
        if (enable)
        {
            StartLastSyncTimer();
        }
        else
        {
            StopLastSyncTimer();
        }
    }

    /// <summary>
    /// Stops any running timer first so only one exists. A zero due time fires at once, then once a
    /// minute; each tick starts a single refresh without awaiting it.
    /// </summary>
    private void StartLastSyncTimer()
    {
        StopLastSyncTimer();

        lastSyncTimer = new Timer(
            callback: LastSyncTimerCallback,
            state: null,
            dueTime: TimeSpan.Zero,
            period: TimeSpan.FromMinutes(1));
    }

    private void LastSyncTimerCallback(object? state) => UpdateLastSynchronizedTextAsync().RunAndForget();

    private void StopLastSyncTimer()
    {
        if (lastSyncTimer is null)
        {
            return;
        }

        // Disarms the timer before disposing it, then nulls the field so a later stop returns
        // early.
        lastSyncTimer.Change(Timeout.Infinite, Timeout.Infinite);
        lastSyncTimer.Dispose();
        lastSyncTimer = null;
    }

    /// <summary>
    /// Only Apple devices sample memory. The instance is passed as timer state because the callback
    /// is static.
    /// </summary>
    private void StartDebugDiagnosticsTimer()
    {
        if (!AppDeviceIdiom.IsApple)
        {
            return;
        }

        StopDebugDiagnosticsTimer();

        debugDiagnosticsTimer = new Timer(
            callback: DebugTimerCallback,
            state: this,
            dueTime: TimeSpan.Zero,
            period: TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Runs each second on the timer's thread and replaces the whole model with a fresh memory
    /// reading; states of any other type are ignored.
    /// </summary>
    private static void DebugTimerCallback(object? state)
    {
        if (state is NavigationViewModel viewModel)
        {
            viewModel.DebugDiagnostics = new DebugDiagnosticsModel
            {
                MemoryUsage = App.Services.GetRequiredService<IMemoryUsageProvider>().GetMemoryUsage()
            };
        }
    }

    private static void StopDebugDiagnosticsTimer()
    {
        if (debugDiagnosticsTimer is null)
        {
            return;
        }

        debugDiagnosticsTimer.Change(Timeout.Infinite, Timeout.Infinite);
        debugDiagnosticsTimer.Dispose();
        debugDiagnosticsTimer = null;
    }

    /// <summary>
    /// Runs only when no system is selected (id 0). It finds top-level, non-disabled devices that
    /// have children and belong to one of the session's contract sync ids, noting whether each has
    /// drawings. Exactly one match is posted as the selected container; zero or several leave the
    /// selection alone.
    /// </summary>
    private async Task SetDeviceContainerIfOnlyOneTopLevelSystemLoaded(CancellationToken ct)
    {
        if (hasUserSession.GetSelectedSystemId() != 0) return;
        var contractSyncIds = hasUserSession.GetDataLoaderTypeContractSyncIds();
        var loadedSystems = await dataActionExecutor.Run(async (dc, ct) => await dc
            .Set<Device>()
            .NonRefOnly()
            .Where(it => !it.Disabled
                         && it.Contracts.Any(c => c.Contract.SyncId != null && contractSyncIds.Contains(c.Contract.SyncId.Value))
                         && it.ParentId == null
                         && it.Children.Any())
            .Select(it => new
            {
                Device = it,
                HasDrawings = dc.Set<DrawingAssembly>().Any(i => i.DeviceId == it.Id)
            })
            .ToListAsync(ct), ct);
        if (loadedSystems.Count == 1)
        {
            var system = loadedSystems.First();
            var sendEvent = new DeviceContainerDisplayEvent(new(system.Device.Id, system.Device.SyncId ?? 0,
                    system.Device.GetParentString(" > "),
                    system.HasDrawings, default, default), GetType(), false);
            // Sent with this class as sender, so the handler updates the container without
            // reloading the current screen.
            await eventBus.Post(sendEvent);
        }
    }

    /// <summary>
    /// Runs on the main thread for every container event, including the one replayed by
    /// `Initialize`. The container is adopted only for contract-loading users or outside the
    /// drawing points, but the session store is written either way.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDeviceContainerSelected(DeviceContainerDisplayEvent @event)
    {
        if (IsContractLoadingUser || !IsDrawingAndDevicesNavigationPoint(CurrentNavigationPoint))
        {
            DeviceContainer = @event.DeviceContainer;
        }

        hasUserSession.SetDeviceContainerData(DeviceContainer);

        // An invalid system reported by the local contract-data deletion clears the screen:
        // buttons reset, the point goes to None directly, every view model in both frames is
        // closed, and the side bar is hidden.
        if (!@event.DeviceContainer.IsValidSystem && @event.SenderType == typeof(DeleteLocalContractDataAction))
        {
            ResetTopBarButtonsVisibility();
            CurrentNavigationPoint = NavigationPoint.None;

            var viewModels = Navigator.ViewPresenter.FindViewModelsByTag("CenterFrame")
                .Union(Navigator.ViewPresenter.FindViewModelsByTag("RightFrame"));
            foreach (var viewModel in viewModels)
            {
                Navigator.Close(viewModel).RunAndForget();
            }

            eventBus.Post(new DisplaySideBarEvent(false));
        }

        // Reloads the current screen for the new container when the sender rules allow it; the
        // reload runs fire-and-forget.
        if (ShouldReloadCurrentNavigationScreenForDeviceContainerEvent(
                @event.SenderType,
                @event.IsBarcodeSearch,
                CurrentNavigationPoint))
        {
            LoadCurrentNavigationScreen(@event.IsBarcodeSearch).RunAndForget();
        }

        // Clears any session-stored event so `Initialize` does not replay it later.
        if (hasUserSession.UserSession.DeviceContainerDisplayEvent != null)
        {
            hasUserSession.UserSession.DeviceContainerDisplayEvent = null;
        }
    }

    /// <summary>
    /// Refreshes the sync text once, then reruns menu setup, permissions and the FOUO update on a
    /// new data context, because a sync can change contract or security data. `forSync` true keeps
    /// the production and sustainment permission models as they were.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        UpdateLastSynchronizedTextAsync().RunAndForget();

        // These need to happen after a sync because the contract or security columns might have changed.
        dataActionExecutor.Run(async (dc, ct) =>
        {
            await SetupMenuAsync(dc, ct);
            await UpdateNavigationPermissionsAsync(dc, true, ct);
            await MainViewModel.UpdateFouoAsync(dc, ct);
        }).RunAndForget();
    }

    /// <summary>
    /// Both timers stop while the app is in the background.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnEnterBackground(EnterBackgroundEvent @event)
    {
        StopLastSyncTimer();
        StopDebugDiagnosticsTimer();
    }

    /// <summary>
    /// The last-sync timer restarts only if the drawer is expanded, matching `OnViewAppearing`.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnEnterForeground(EnterForegroundEvent @event)
    {
        if (MenuExpanded)
        {
            StartLastSyncTimer();
        }

        if (BranchBehaviors.IsDebugDiagnosticsViewEnabled)
        {
            StartDebugDiagnosticsTimer();
        }
    }

    /// <summary>
    /// Only the drawing area is refreshed, and only when it is currently shown.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnScreenAccessibilityUpdated(ScreenAccessibilityUpdatedEvent @event)
    {
        if (IsDrawingAndDevicesNavigationPoint(CurrentNavigationPoint))
        {
            RefreshDrawingsAndDevicesNavigationAsync().RunAndForget();
        }
    }

    /// <summary>
    /// Ignores a repeat of the current point. Otherwise it persists the point, updates it,
    /// recomputes `CanSelectSystem` and closes the drawer on phones.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnNavigationPointChange(NavigationPointChangeEvent @event)
    {
        if (CurrentNavigationPoint == @event.NavigationPoint) return;

        hasUserSession.SetNavigationPoint(@event.NavigationPoint);
        CurrentNavigationPoint = @event.NavigationPoint;
        UpdateCanSelectSystem();
        HideNavigationDrawerIfNeeded();
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnNavigationDrawerExpanded(NavigationMenuExpandedEvent @event)
    {
        // With no session there is nowhere to persist the state, so the event is ignored.
        if (hasUserSession.UserSession == null) return;

        MenuExpanded = @event.IsExpanded;
        hasUserSession.SetNavDrawerExpanded(MenuExpanded);
        EnableLastSyncTimer(MenuExpanded);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnMainViewSideBarChanged(MainViewSideBarChangedEvent @event)
    {
        // The pattern `is Default or Medium` binds before `&&`, so the drawer collapses when the
        // side bar is Default or Medium width and the menu is expanded; toggling then flips it
        // closed.
        if (@event.SideBarWidth is MainViewSideBarWidth.Default or MainViewSideBarWidth.Medium && MenuExpanded)
        {
            DoToggleWidth().RunAndForget();
        }
    }

    /// <summary>
    /// Marks the parameter as coming from the home screen, presets the calendar type when a
    /// calendar parameter carries one, then navigates by the event's view-model type without the
    /// gate or a recent-screen update.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnHomeScreenViewEvent(HomeScreenViewEvent @event)
    {
        if (@event.Parameter is not null)
        {
            @event.Parameter.NavigatedFromHomeScreen = true;
        }
        if (@event.Parameter is CalendarViewModel.Parameter { InitialSelectedCalendarType: {} initialType})
        {
            MainViewModel.SetCalendarType(initialType);
        }
        var request = new ViewModelRequest(@event.HomeScreenType, @event.Parameter);
        Navigator.Navigate(request).RunAndForget();
        SetNavigationPoint(@event.NavigationPoint);
    }

    /// <summary>
    /// Always asks the coordinator for the home screen. When the user has no contract access, it
    /// also clears every recent screen and removes every favorite.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnDisplayHomeScreenEvent(DisplayHomeScreenEvent @event)
    {
        startupCoordinator.RequestHomeScreenDisplay();

        if (!@event.UserHasNoContractAccess)
        {
            return;
        }

        recentScreenManager.ClearAll();

        foreach (var screen in favoriteScreenManager.Screens.Items)
        {
            favoriteScreenManager.Remove(screen);
        }
    }

    /// <summary>
    /// Options for `DisplayScreenAsync`; each flag defaults to false when not set in the
    /// initializer.
    /// </summary>
    private sealed class DisplayScreenConfiguration
    {
        public BaseScreenParameter ScreenParameter { get; init; }

        /// <summary>
        /// True only for restored screens, which then notify the startup coordinator after display.
        /// </summary>
        public bool IsOnViewCreated { get; init; }

        /// <summary>
        /// Moves the displayed screen to the front of the recent list.
        /// </summary>
        public bool UpdateOrder { get; init; }

        /// <summary>
        /// Makes most branches of `DisplayScreenAsync` navigate with the parameter's `Clone()`.
        /// </summary>
        public bool CreateCopy { get; init; }
    }
}
