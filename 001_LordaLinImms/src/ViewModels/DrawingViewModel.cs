/*
 * Drives the drawing screen: it keeps the scene's render objects in a SourceList, exposes reactive
 * flags and commands the view binds to, and reacts to device selection, isolation, work-package
 * sweep and pin-reposition events. SetParameter copies the navigation parameters and resets the
 * sweep state. OnViewCreated runs its startup once per instance: it resolves the right-side screen
 * and then runs startup. OnViewAppeared subscribes to selection and reposition events, restores
 * the selection and replays any pending sweep target. OnViewDisappearing and OnViewDisappeared
 * clear the selection and work-package state and unsubscribe. workPackageSelectionLifecycleVersion
 * is bumped atomically at each of these lifecycle points.
 */
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.RemoteDrawings;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection.Metadata.Ecma335;
using System.Threading;
using System.Threading.Tasks;
using TouchTracking;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
    private const float TouchDelta = 25f;
    private const int MaxDownloadRetries = 5;
    /// <summary>
    /// The view reads this value through WorkPackageBannerDuration.
    /// </summary>
    private const double WorkPackageBannerDurationSeconds = 5.0;
    /// <summary>
    /// Created in the constructor from sceneObjects.Connect() and released in Dispose after
    /// base.Dispose().
    /// </summary>
    private readonly IDisposable sceneObjectIndexSubscription;
    private readonly IDrawingManager drawingManager;
    private readonly IObjectSelectionManager objectSelectionManager;
    private readonly IButtonStateManager buttonStateManager;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IMessagePresenter messagePresenter;
    private readonly IRemoteDrawingDownloadService? remoteDrawingDownloadService;
    /// <summary>
    /// Constant named like its type; every selection call in this class passes it, so only Device
    /// selections are read, handled or cleared here.
    /// </summary>
    private const SelectedObjectType SelectedObjectType = SelectedObjectType.Device;
    private readonly List<AssemblyObject> assemblyUpdateBuffer = [];
    private readonly List<long> deviceIdBuffer = [];
    private readonly HashSet<long> customColorVisibleDeviceIds = [];
    private readonly HashSet<long> isolatedSceneObjectIds = [];
    /// <summary>
    /// Both semaphores start with one free slot and allow at most one, so each lets one holder in
    /// at a time.
    /// </summary>
    private readonly SemaphoreSlim updateAssembliesSemaphore = new(1, 1);
    private readonly SemaphoreSlim sweepPlanPublicationSemaphore = new(1, 1);
    /// <summary>
    /// Rebuilt through RebuildSceneObjectIndex on every change notification from sceneObjects.
    /// </summary>
    private readonly DrawingSceneObjectIndex sceneObjectIndex = new();
    private DrawingModel? drawingModel;
    private bool forceLoadImage = false;
    private int downloadRetryCount = 0;
    private bool hasLoggedMemoryAfterRender = false;
    private bool isolationFilterApplied = false;
    /// <summary>
    /// Read together with safetyLockRestoreCount inside safetyLockSync in OnViewDisappearing, so
    /// both values are checked under the same lock.
    /// </summary>
    private volatile bool safetyLockEnabled;
    private int safetyLockRestoreCount;
    private readonly Lock safetyLockSync = new();
    /// <summary>
    /// Emptied when the view disappears while the safety lock is active or work packages are
    /// selected.
    /// </summary>
    private List<long> selectedAssemblies = [];
    /// <summary>
    /// Flags combined with bitwise OR, so the Assembly, RedBadge and LockOut layers all start
    /// enabled.
    /// </summary>
    private RenderLayer filter = RenderLayer.Assembly | RenderLayer.RedBadge | RenderLayer.LockOut;

    /// <summary>
    /// SetParameter assigns this and falls back to an empty list when the parameter carries null,
    /// so it is never null after that call.
    /// </summary>
    private List<long> drawingInSetIds = [];
    private int indexToDisplay = -1;
    private readonly SourceList<RenderObjectBase> sceneObjects = new();
    private WorkActivity workActivity;
    /// <summary>
    /// Set at the end of the first OnViewCreated; later calls return at the guard.
    /// </summary>
    private bool initialized = false;
    private DrawingNavigationOptions? drawingNavigationOptions;
    private Action<long>? onDrawingSaved;
    private CancellationTokenSource? navigationTokenSource;
    private LassoObject? lassoObject;
    private readonly WorkPackageSweepSession workPackageSweepSession;
    /// <summary>
    /// Volatile because it can be read off the UI thread; OnViewAppeared sets it to true.
    /// </summary>
    private volatile bool viewHasAppeared;
    private volatile bool sweepPlanPublished;
    /// <summary>
    /// Changed only through Interlocked.Increment in SetParameter, OnViewDisappearing and
    /// OnViewDisappeared.
    /// </summary>
    private int workPackageSelectionLifecycleVersion;
    private bool cameFromWorkPackageDetails;
    /// <summary>
    /// These source fields are filled in SetParameter, which prefers the Parameter value and uses
    /// drawingNavigationOptions only when the parameter value is null.
    /// </summary>
    private long? sourceWorkPackageId;
    private WorkPackageListViewModel.Parameter? sourceWorkPackageListParameter;
    private long? sourceCaseId;
    private string? sourceCaseListParameterJson;

    [Reactive]
    private bool hasQuickFilters;

    [Reactive]
    private bool isSurfaceDirty;

    [Reactive]
    private SKImage? drawing;

    [Reactive]
    private bool showCantLoadMessage;

    [Reactive]
    private bool showBackNavigationRequested;

    [Reactive]
    public partial bool SelectionModeAvailable { get; set; }

    [Reactive]
    public partial bool SelectionModeEnabled { get; set; }

    [Reactive]
    public partial bool IsolationModeVisible { get; set; }

    [Reactive]
    public partial bool IsolationModeEnabled { get; set; }

    [Reactive]
    public partial bool WorkPackageModeEnabled { get; set; }

    [Reactive]
    public partial bool ClearSelectionVisible { get; set; }

    public ReactiveCommand<Unit, Unit> ShowLabelsOnlyCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowBoxesOnlyCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowEverythingCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowNothingCommand { get; }

    [Reactive]
    private string? sequenceName;

    [Reactive]
    public partial bool IsPreviousAvailable { get; set; }

    [Reactive]
    public partial bool IsNextAvailable { get; set; }

    public ReactiveCommand<Unit, Unit> ShowPreviousCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowNextCommand { get; }

    [Reactive]
    public partial bool IsSweepActive { get; set; }

    [Reactive]
    public partial bool IsNextSweepAvailable { get; set; }

    [Reactive]
    public partial bool ShowSweepControls { get; set; }

    public ReactiveCommand<Unit, Unit> NextSweepCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleSweepCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleSelectionModeCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleIsolationModeCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleLassoSelectionModeCommand { get; }

    [Reactive]
    private string? selectedItemsString;

    public ReactiveCommand<Unit, Unit> ClearSelectionCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleColorsInversionCommand { get; }

    [Reactive]
    public partial bool ShouldInvertColors { get; set; }

    [Reactive]
    public partial bool CanInvertColors { get; set; }

    [Reactive]
    private string? selectedRenderFilter;

    [Reactive]
    private bool requireViewSizeUpdate;

    /// <summary>
    /// Returns an empty immutable array until drawingModel is assigned, so bindings never see null.
    /// </summary>
    public ICollection<DrawingModel.QuickFilterModel> QuickFilters => drawingModel is null ? ImmutableArray<DrawingModel.QuickFilterModel>.Empty : drawingModel.Filters;

    /// <summary>
    /// Same fallback as QuickFilters, using an empty immutable dictionary.
    /// </summary>
    public IDictionary<string, TaskDrawingReportModel> DrawingReports => drawingModel is null ? ImmutableDictionary<string, TaskDrawingReportModel>.Empty : drawingModel.TaskColoringReports;

    [Reactive]
    private bool navigationViewExpanded;

    [Reactive]
    private MainViewSideBarWidth sideBarWidth;

    [Reactive]
    private bool hasNoDrawing;

    [Reactive]
    private bool hasMissingSplnxImage;

    [Reactive]
    private IZoomableObject? objectToZoom;

    [Reactive]
    private bool isLassoModeEnabled;

    [Reactive]
    private bool drawingLocked;

    [Reactive]
    public partial bool IsLoadingDeviceDetailsPhone { get; set; }

    [Reactive]
    private bool isDrawingReportColoringVisible;

    [Reactive]
    private string? selectedDrawingReportTitle;

    [Reactive]
    private bool isWorkPackagesVisible;

    [Reactive]
    public partial bool IsOffSheetReferencesVisible { get; set; }

    [Reactive]
    private DrawingWorkPackageData? pendingWorkPackageBanner;

    public double WorkPackageBannerDuration => WorkPackageBannerDurationSeconds;

    /// <summary>
    /// Created in the constructor as an identity command, so its output is exactly the banner data
    /// it was executed with.
    /// </summary>
    public ReactiveCommand<DrawingWorkPackageData, DrawingWorkPackageData> ShowWorkPackageBannerCommand
    {
        get;
    }

    public ReactiveCommand<string, Unit> DrawingReportSelectedCommand { get; }

    public ReactiveCommand<Unit, Unit> SelectDrawingReportCommand { get; }

    public ReactiveCommand<DrawingModel.QuickFilterModel, Unit> QuickFilterSelectedCommand { get; }
    public ReactiveCommand<Unit, Unit> ViewOnWebCommand { get; }
    public ReactiveCommand<Unit, Unit> ViewInAppCommand { get; }

    private readonly IDrawingPinRepositionManager drawingPinRepositionManager;

    public ReactiveCommand<Unit, Unit> ShowWorkPackagesCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowOffSheetReferencesCommand { get; }

    private bool isCreatingCase;

    [Reactive]
    public partial bool PinPlacementAvailable { get; set; }

    [Reactive]
    public partial bool PinPlacementModeEnabled { get; set; }

    [Reactive]
    public partial bool PinReplacementModeEnabled { get; set; }

    public ReactiveCommand<Unit, Unit> TogglePinPlacementModeCommand { get; }

    /// <summary>
    /// Reports 0 while no drawing model is loaded.
    /// </summary>
    public long DrawingId => drawingModel?.Id ?? 0;

    public IObservableList<RenderObjectBase> SceneObjects => sceneObjects;

    /// <summary>
    /// Passes through to ScreenParameter, so this is only valid after SetParameter has run.
    /// </summary>
    public SKPoint SceneCenter => ScreenParameter.SceneCenter;

    public float SceneScale => ScreenParameter.SceneScale;

    /// <summary>
    /// Every dependency except the optional remote download service is checked and throws
    /// ArgumentNullException when null; the download service may remain null.
    /// </summary>
    public DrawingViewModel(IDataActionExecutor dataActionExecutor, IEventBus eventBus,
        IDrawingManager drawingManager,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IObjectSelectionManager objectSelectionManager,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager,
        IDrawingPinRepositionManager drawingPinRepositionManager,
        IButtonStateManager buttonStateManager,
        INetworkActionExecutor networkActionExecutor,
        IMessagePresenter messagePresenter,
        IRemoteDrawingDownloadService? remoteDrawingDownloadService = null)
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.drawingManager = drawingManager ?? throw new ArgumentNullException(nameof(drawingManager));
        this.objectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));
        this.drawingPinRepositionManager = drawingPinRepositionManager ?? throw new ArgumentNullException(nameof(drawingPinRepositionManager));
        this.buttonStateManager = buttonStateManager ?? throw new ArgumentNullException(nameof(buttonStateManager));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.remoteDrawingDownloadService = remoteDrawingDownloadService;
        // The sweep session shares this screen's data action executor.
        workPackageSweepSession = new WorkPackageSweepSession(dataActionExecutor);
        // Subscribed before any command exists, so the index follows sceneObjects from the first
        // change onward.
        sceneObjectIndexSubscription = sceneObjects.Connect().Subscribe(_ => RebuildSceneObjectIndex());
        ShowLabelsOnlyCommand = LockableReactiveCommand.Create(DoShowLabelsOnly);
        ShowBoxesOnlyCommand = LockableReactiveCommand.Create(DoShowBoxesOnly);
        ShowEverythingCommand = LockableReactiveCommand.Create(DoShowEverything);
        ShowNothingCommand = LockableReactiveCommand.Create(DoShowNothing);
        // Each can-execute observable is moved onto the main thread scheduler, so enabled state
        // follows the bound flag; for example, ShowNextCommand is enabled only while
        // IsNextAvailable is true.
        ShowPreviousCommand = LockableReactiveCommand.Create(DoShowPrevious, this.WhenAnyValue(vm => vm.IsPreviousAvailable).ObserveOn(RxApp.MainThreadScheduler));
        ShowNextCommand = LockableReactiveCommand.Create(DoShowNext, this.WhenAnyValue(vm => vm.IsNextAvailable).ObserveOn(RxApp.MainThreadScheduler));
        NextSweepCommand = LockableReactiveCommand.CreateFromTask(MoveToNextSweepAsync, this.WhenAnyValue(vm => vm.IsNextSweepAvailable).ObserveOn(RxApp.MainThreadScheduler));
        ToggleSweepCommand = LockableReactiveCommand.Create(DoToggleSweep, this.WhenAnyValue(vm => vm.ShowSweepControls).ObserveOn(RxApp.MainThreadScheduler));
        ToggleSelectionModeCommand = LockableReactiveCommand.Create(DoToggleSelectionMode);
        ToggleIsolationModeCommand = LockableReactiveCommand.Create(DoToggleIsolationMode, this.WhenAnyValue(it => it.IsolationModeVisible).ObserveOn(RxApp.MainThreadScheduler));
        ToggleLassoSelectionModeCommand = LockableReactiveCommand.Create(DoToggleLassoSelectionMode);
        ClearSelectionCommand = LockableReactiveCommand.Create(DoClearSelection);
        ToggleColorsInversionCommand = LockableReactiveCommand.Create(DoToggleColorsInversion);
        TogglePinPlacementModeCommand = LockableReactiveCommand.Create(DoTogglePinPlacementMode, this.WhenAnyValue(it => it.PinPlacementAvailable).ObserveOn(RxApp.MainThreadScheduler));
        QuickFilterSelectedCommand = LockableReactiveCommand.CreateFromTask<DrawingModel.QuickFilterModel>(DoQuickFilterSelected);
        SelectDrawingReportCommand = LockableReactiveCommand.CreateFromTask(DoSelectDrawingReport);
        DrawingReportSelectedCommand = LockableReactiveCommand.CreateFromTask<string>(DoDrawingReportSelectedAsync);
        ViewOnWebCommand = LockableReactiveCommand.CreateFromTask(DoViewOnWebAsync);
        ViewInAppCommand = LockableReactiveCommand.CreateFromTask(DoViewInAppAsync);
        ShowWorkPackagesCommand = LockableReactiveCommand.CreateFromTask(DoShowWorkPackagesAsync);
        // Enabled only while IsOffSheetReferencesVisible is true.
        ShowOffSheetReferencesCommand = LockableReactiveCommand.CreateFromTask(
            DoShowOffSheetReferencesAsync,
            this.WhenAnyValue(vm => vm.IsOffSheetReferencesVisible).ObserveOn(RxApp.MainThreadScheduler));
        // Uses plain ReactiveCommand rather than LockableReactiveCommand, unlike the other
        // commands.
        ShowWorkPackageBannerCommand = ReactiveUI.ReactiveCommand.Create<DrawingWorkPackageData, DrawingWorkPackageData>(data => data);
        // Posted without awaiting; the constructor does not wait for the memory log.
        EventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    public override void Dispose()
    {
        base.Dispose();
        // Disposed after the base, which ends the sceneObjects-to-index subscription.
        sceneObjectIndexSubscription.Dispose();
    }

    private void OnSelectionChanged(object? sender, SelectionEventArgs e)
    {
        // Events for any other object type are ignored.
        if (e.Type != SelectedObjectType)
        {
            return;
        }
        var selected = objectSelectionManager.GetSelected(SelectedObjectType);
        SelectAssemblies(selected);
        UpdateSelectionString(selected.Count);
        ClearSelectionVisible = selected.Count > 0;
        // Isolation can't stay on without a selection. If the last device is deselected, the count
        // is 0, IsolationModeVisible becomes false and IsolationModeEnabled is forced false before
        // FilterIsolatedSceneObjects receives it.
        IsolationModeVisible = selected.Count > 0;
        if (!IsolationModeVisible)
        {
            IsolationModeEnabled = false;
        }
        FilterIsolatedSceneObjects(IsolationModeEnabled, selected);
        InvalidateOffSheetSelectedScope(selected);
        Logger.LogInformation("Selection changed: selectedItemCount={SelectedItemsCount}, clearSelectionVisible={ClearSelectionVisible},isolationModeVisible={IsolationModeVisible}, isolationModeEnabled={IsolationModeEnabled}",
            selected.Count, ClearSelectionVisible, IsolationModeVisible, IsolationModeEnabled);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // Runs the Initialize overload through DataActionExecutor and passes the cancellation
        // token along.
        return DataActionExecutor.Run(Initialize, ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        drawingInSetIds = parameter.DrawingInSetSyncIds ?? [];
        SelectionModeEnabled = parameter.SelectionModeEnabled;
        IsolationModeEnabled = parameter.IsolationModeEnabled;
        CanInvertColors = parameter.CanInvertColors;
        ShouldInvertColors = parameter.ShouldInvertColors ?? false;
        drawingNavigationOptions = parameter.DrawingNavigationOptions;
        // True if either the parameter or its navigation options says so.
        cameFromWorkPackageDetails = parameter.CameFromWorkPackageDetails || drawingNavigationOptions?.CameFromWorkPackageDetails == true;
        // A non-null parameter value wins; the navigation options only fill a missing one.
        sourceWorkPackageId = parameter.SourceWorkPackageId ?? drawingNavigationOptions?.WorkPackageId;
        sourceWorkPackageListParameter = parameter.SourceWorkPackageListParameter ?? drawingNavigationOptions?.SourceWorkPackageListParameter;
        sourceCaseId = parameter.SourceCaseId ?? drawingNavigationOptions?.SourceCaseId;
        sourceCaseListParameterJson = parameter.SourceCaseListParameterJson ?? drawingNavigationOptions?.SourceCaseListParameterJson;
        // Starts a fresh sweep lifecycle. The version bump and the unpublished plan flag come
        // before the session reset and flag clears, and availability is recomputed last from the
        // reset state.
        Interlocked.Increment(ref workPackageSelectionLifecycleVersion);
        sweepPlanPublished = false;
        workPackageSweepSession.Reset();
        IsSweepActive = false;
        ShowSweepControls = false;
        UpdateSweepAvailability();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // Added to the activation disposables, so the isolation subscription ends when the screen
        // is deactivated.
        this.WhenAnyValue(vm => vm.IsolationModeEnabled).Subscribe(OnIsolationEnabled).DisposeWith(disposables);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Guard so the display event, startup and selection-mode setup happen once per instance
        // even if the view is created again.
        if (initialized)
        {
            return;
        }

        base.OnViewCreated(flags);
        EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, GetType())).RunAndForget();
        // The selected item is resolved first; the startup then decides what shows first (the
        // sidebar list when nothing else is asked for).
        async Task StartAsync()
        {
            // Awaited so startup sees the resolved right-side screen.
            await DataActionExecutor.Run(ResolveRightSideScreen);
            await startup(DisposeToken);
        }

        // Started without awaiting, so SelectionModeAvailable and initialized are set before
        // StartAsync has finished.
        StartAsync().RunAndForget();
        // OnViewAppeared subscribes to selection changes only when this is true.
        SelectionModeAvailable = BranchBehaviors.AreBulkUpdatesEnabled;
        initialized = true;
    }

    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        viewHasAppeared = true;

        // Without bulk updates enabled, OnSelectionChanged is never attached, so selection changes
        // don't update this screen.
        if (SelectionModeAvailable)
        {
            objectSelectionManager.SelectionChanged += OnSelectionChanged;
        }

        // Runs after the selection handler is attached.
        RestoreSelection();
        drawingPinRepositionManager.RepositionStateChanged += OnRepositionStateChanged;
        // Shows any sweep target recorded before the view appeared; the call is not awaited and is
        // cancelled through DisposeToken.
        workPackageSweepSession.ShowPendingTargetAsync(ShowSweepTargetAsync, DisposeToken).RunAndForget();
    }

    protected override void OnViewDisappearing(ViewStateFlags flags)
    {
        // The bump lets any code holding an older version tell that the view has started to leave.
        Interlocked.Increment(ref workPackageSelectionLifecycleVersion);
        var safetyLockWasActive = false;

        // EnterScope takes the lock, and the using block releases it when the scope ends.
        using (safetyLockSync.EnterScope())
        {
            // Counts as active when the flag is set or safetyLockRestoreCount is above zero;
            // either case turns isolation off and empties the selected assemblies.
            safetyLockWasActive = safetyLockEnabled || safetyLockRestoreCount > 0;
            if (safetyLockWasActive)
            {
                IsolationModeEnabled = false;
                selectedAssemblies.Clear();
            }
        }

        // The null-conditional chain yields false when the model or its list is null, so clearing
        // happens only when work packages are actually selected.
        if (drawingModel?.SelectedWorkPackageIds?.Count > 0)
        {
            drawingModel.SelectedWorkPackageIds.Clear();
            IsolationModeEnabled = false;
            WorkPackageModeEnabled = false;
            selectedAssemblies.Clear();
        }

        base.OnViewDisappearing(flags);
        // On phones, leaving while device details are loading locks the drawing before the screen
        // goes away.
        if (AppDeviceIdiom.IsPhone && IsLoadingDeviceDetailsPhone)
        {
            LockDrawing();
        }
    }

    protected override void OnViewDisappeared(ViewStateFlags flags)
    {
        Interlocked.Increment(ref workPackageSelectionLifecycleVersion);
        // The handler is detached before DeselectAll, so this screen's OnSelectionChanged is no
        // longer attached when the device selection is cleared.
        objectSelectionManager.SelectionChanged -= OnSelectionChanged;
        objectSelectionManager.DeselectAll(SelectedObjectType);
        // Detached here to match the attach in OnViewAppeared.
        drawingPinRepositionManager.RepositionStateChanged -= OnRepositionStateChanged;
        base.OnViewDisappeared(flags);
    }
}
