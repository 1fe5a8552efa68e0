/*
 * Shows a pageable, segment-filtered list of devices, either for a device container or, when a
 * drawing model is supplied, embedded next to a drawing whose visible devices it filters. Loads
 * start with a generation taken from filterGeneration under filterRequestLock. Every result is
 * rechecked with IsCurrentPublication and applied on the main thread through
 * TryPublishOnOwnerAsync, so output from a superseded load is dropped rather than shown.
 * Initialization loads the unsegmented first page and the segments, then picks a segment.
 * Assigning SelectedSegment drives UpdateFilterSegmentsAsync, which loads that segment unless the
 * data is already present. Loading-indicator ownership is tracked by operation id so only the
 * latest operation clears it.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DrawingDeviceListViewModel : PageableListViewModel<DrawingDeviceListViewModel.Parameter>, IHasGoToOptions, IIsSelectable, IExportableListViewModel, IRightFrameLocallySearchableListViewModel, ISearchableListViewModel
{
    #region Parameters

    public sealed partial class Parameter : BaseScreenParameter
    {
        /// <summary>
        /// Persisted id of the device shown in the sidebar; SetParameter copies it into the view
        /// model only when it has a value, and ShowDeviceDetailsAsync writes it back on every
        /// selection.
        /// </summary>
        [DataMember] public long? SelectedEntityId { get; set; }

        /// <summary>
        /// Persisted name of the selected segment, written by UpdateRecentScreenDataAsync and read
        /// both by RestoreSelectedSegment and as the saved name of each new PendingScreenSetup.
        /// </summary>
        [DataMember] [Reactive] private string segmentName;

        /// <summary>
        /// Runtime-only inputs supplied at navigation time; they are not serialized, so a restored
        /// screen gets them only from a fresh SetParameter call.
        /// </summary>
        [IgnoreDataMember] [JsonIgnore] public long LocationId { get; init; }
        [IgnoreDataMember] [JsonIgnore] public DrawingModel DrawingModel { get; set; }

        /// <summary>
        /// Callback invoked after a device's details have been navigated to, receiving the device
        /// id and DrawingObjectType.Device.
        /// </summary>
        [IgnoreDataMember] [JsonIgnore]
        public Action<long, DrawingObjectType> OnItemSelected { get; set; }

        /// <summary>
        /// After the base access check, resets SidebarId to 0 when no Device exists with that sync
        /// id, so a restored screen does not try to reopen details for a device that is gone.
        /// </summary>
        public override async Task UpdateAccessibility(
            DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            await base.UpdateAccessibility(dc, systemAccessible, ct);

            if (!IsAccessible)
            {
                return;
            }

            if (!await EntityExistsBySyncIdAsync<Device>(dc, SidebarId, ct))
            {
                SidebarId = 0;
            }
        }

        /// <summary>
        /// Clears the saved segment and table scroll offset as well as the base state, so a reset
        /// screen starts on the default segment at the top of the list.
        /// </summary>
        public override void ResetToDefault()
        {
            base.ResetToDefault();

            SegmentName = null;
            TableContentOffsetY = null;
        }

        /// <summary>
        /// Null means no offset has been saved yet; HasSavedTableContentOffset exposes that
        /// difference, while TableContentOffsetY reports 0 for it.
        /// </summary>
        [DataMember] public double? TableContentOffsetY { get; set; }
    }

    #endregion
    
    
    /// <summary>
    /// All collaborators are required and fail fast with ArgumentNullException. Bulk update and
    /// case creation share one enablement source, CanBulkUpdate observed on the main thread, which
    /// OnActivated and the selection handlers keep in step with the selection count.
    /// </summary>
    public DrawingDeviceListViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator,
        IEventBus eventBus, IHasUserSession hasUserSession, IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager, IObjectSelectionManager objectSelectionManager,
        IMessagePresenter messagePresenter, IDrawingSnapshotProvider drawingSnapshotProvider,
        IButtonStateManager buttonStateManager, IAnnotationsProvider annotationsProvider,
        IFileManager fileManager, IVersionTracking versionTracking)
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.drawingSnapshotProvider = drawingSnapshotProvider ?? throw new ArgumentNullException(nameof(drawingSnapshotProvider));
        this.buttonStateManager = buttonStateManager ?? throw new ArgumentNullException(nameof(buttonStateManager));
        this.annotationsProvider = annotationsProvider ?? throw new ArgumentNullException(nameof(annotationsProvider));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.versionTracking = versionTracking ?? throw new ArgumentNullException(nameof(versionTracking));
        ObjectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));

        ShowBulkUpdateCommand = LockableReactiveCommand.CreateFromLockableTask(
            DoShowBulkUpdate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));
        ShowCaseCreateCommand = LockableReactiveCommand.CreateFromLockableTask(
            DoShowCaseCreate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));
        ShowDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(
            ShowDeviceDetailsAsync, canExecuteCommands);
        ToggleSelectAllCommand = ReactiveCommand.Create(((IIsSelectable)this).ToggleSelectAll);
    }

    #region IPageableListViewModel<DrawingDeviceListViewModel.Parameter>

    /// <summary>
    /// BeginInitializationPublicationAsync returns null once the view is destroyed, in which case
    /// nothing loads. The private three-argument overload is called directly, so the generation
    /// reserved here is not replaced by a second reservation from the protected override.
    /// </summary>
    public override async Task Initialize(CancellationToken ct = default)
    {
        var generation = await BeginInitializationPublicationAsync();
        if (generation is not { } initializationGeneration)
        {
            return;
        }

        await RunWithLoadingAsync(() =>
            DataActionExecutor.Run((dc, ct2) => InitializeViewModelAsync(dc, ct2, initializationGeneration), ct));
    }

    /// <summary>
    /// Turns the export action on whenever the view appears; OnViewDestroyed turns it off again.
    /// </summary>
    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        ((IExportableListViewModel)this).OnDisplayExport(EventBus, true);
    }

    /// <summary>
    /// A non-null DrawingModel is what makes this a secondary (drawing-embedded) view, so it must
    /// be set here before anything reads IsSecondaryView. A parameter without a SelectedEntityId
    /// leaves the current selection untouched. Embedded lists cannot be added to favorites.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        
        drawingModel = parameter.DrawingModel;
        locationId = parameter.LocationId;
        onItemSelected = parameter.OnItemSelected;
        if (parameter.SelectedEntityId is { } selectedEntityId)
        {
            SelectedEntityId = selectedEntityId;
        }
        
        CanAddToFavorites = !IsSecondaryView;
    }

    /// <summary>
    /// Cancelling first bumps filterGeneration, so loads still in flight fail IsCurrentPublication
    /// and publish nothing after disposal. Only the primary view clears the device selection; the
    /// embedded view leaves it as it is.
    /// </summary>
    public override void Dispose()
    {
        CancelAndDisposeFilterRequest();

        if (IsSecondaryView)
        {
            base.Dispose();
            return;
        }

        ((IIsSelectable)this).DeselectAll();
        base.Dispose();
    }

    #endregion

    #region Methods

    /// <summary>
    /// The selection is stored both on the view model and on the screen parameter so it survives
    /// saving and restoring the screen state. Any active local search in the right frame is closed
    /// before details are shown.
    /// </summary>
    private async Task ShowDeviceDetailsAsync(long deviceId, CancellationToken ct = default)
    {
        SelectedEntityId = deviceId;
        ScreenParameter.SelectedEntityId = deviceId;

        if (this is IRightFrameLocallySearchableListViewModel searchableListViewModel)
        {
            searchableListViewModel.DeactivateSearch(Navigator);
        }

        // Don't let navigation failures block workflow
        EventBus.Post(new DisplaySideBarEvent(true, null)).RunAndForget();

        // After initialization, reselecting the device already at the head of the right frame's
        // back stack does nothing, which avoids pushing a duplicate details screen.
        if (initialized && Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DeviceDetailsContainerViewModel.Parameter>("RightFrame", out var parameter) && parameter.EntityId == deviceId)
        {
            return;
        }

        // On phones the details screen gets this screen's back stack; on larger devices an
        // embedded list passes on its inherited BackStack and a primary list passes an empty one.
        // Zoom-to-device is offered only in the embedded view and only when the drawing contains
        // the device.
        var detailsParameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = deviceId,
            ParentDeviceContainer = ScreenParameter.DeviceContainer,
            OnDeviceSynchronized = OnDeviceSynchronized,
            OnDrawingSelected = drawingModel == null ? null : drawingModel.LockDrawing,
            DrawingDevices = drawingModel?.Devices.Select(it => it.Id).ToHashSet() ?? [],
            BackStack = AppDeviceIdiom.IsPhone
                ? ToBackStack()
                : IsSecondaryView
                    ? BackStack
                    : [],
            OnZoomHere = IsSecondaryView && drawingModel != null && drawingModel.IsDeviceInDrawing(deviceId)
                ? drawingModel.ZoomToDevice
                : null
        };
        await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(
            detailsParameter, ViewPresenterOptionsProvider.GetOptions(
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
        
        // Runs after navigation completes, so the drawing is notified only once the details screen
        // has been requested.
        onItemSelected?.Invoke(deviceId, DrawingObjectType.Device);
    }

    #endregion
    
    private readonly IHasUserSession hasUserSession;
    private readonly IAnnotationsProvider annotationsProvider;
    private readonly IMessagePresenter messagePresenter;
    private readonly IDrawingSnapshotProvider drawingSnapshotProvider;
    private readonly IButtonStateManager buttonStateManager;
    private readonly IFileManager fileManager;
    private readonly IVersionTracking versionTracking;
    private User user;
    /// <summary>
    /// Rows per page. When the query does not report CanLoadMore, a full page is taken to mean more
    /// rows may follow: 100 rows means true, 37 rows means false.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Index of the last page published for the current generation; LoadMoreCoreAsync requests
    /// currentPage + 1.
    /// </summary>
    private int currentPage = 0;
    private CancellationTokenSource filterCancellationTokenSource;
    /// <summary>
    /// Version counter guarded by filterRequestLock. Each invalidation increments it, and any load
    /// holding an older value stops publishing.
    /// </summary>
    private long filterGeneration;
    /// <summary>
    /// Source for loading-operation ids, advanced with Interlocked so ids stay unique across
    /// threads.
    /// </summary>
    private long loadingOperationSequence;
    /// <summary>
    /// Set just before code assigns SelectedSegment, so UpdateFilterSegmentsAsync can tell a
    /// programmatic change from a user tap. Together with the paired generation it lets that change
    /// reuse the current generation instead of starting a new interactive request; -1 means no
    /// pending marker.
    /// </summary>
    private Segment programmaticSegmentSelection;
    private long programmaticSegmentSelectionGeneration = -1;
    /// <summary>
    /// Describes which segment the screen should land on after initialization; it is cleared once a
    /// result for that segment has been applied, or when the filter request is cancelled.
    /// </summary>
    private PendingScreenSetup pendingScreenSetup;
    private DrawingModel drawingModel;
    private WorkActivity workActivity;
    private DeviceListFilterSegmentsModel segmentsModel;
    /// <summary>
    /// Full ordered id list for the selected segment, captured from page 0. It is passed to later
    /// page queries so their rows follow the same order, and it becomes null whenever the list is
    /// invalidated.
    /// </summary>
    private IReadOnlyList<long> orderedFilteredDeviceIds = [];
    /// <summary>
    /// Id of the segment that orderedFilteredDeviceIds belongs to; a match tells
    /// UpdateFilterSegmentsAsync that the segment's data is already loaded.
    /// </summary>
    private Guid? orderedFilteredDeviceIdsSegmentId;
    private long locationId;
    private bool initialized;
    private Action<long, DrawingObjectType> onItemSelected;
    /// <summary>
    /// Snapshot of the drawing's isolated device ids, reused across queries until the isolation set
    /// changes and OnIsolationChanged clears it.
    /// </summary>
    private List<long> cachedIsolatedDeviceIds;

    [Reactive] private Segment selectedSegment;
    [Reactive] private bool hasNoDevices;
    [Reactive] private bool canAddToFavorites;
    [Reactive] private bool areAllSelected;
    [Reactive] private bool viewReloadToggle;
    [Reactive] private bool canBulkUpdate;

    public IObjectSelectionManager ObjectSelectionManager { get; }
    public SelectedObjectType SelectedObjectType => SelectedObjectType.Device;
    public bool IsSecondaryView => drawingModel != null;
    public ICollection<long> AllSelectableIds { get; set; } = ArraySegment<long>.Empty;
    private readonly SourceList<DeviceListModel> devices = new();
    private readonly SourceList<Segment> filterSegments = new();
    /// <summary>
    /// filterSegmentsSemaphore serializes full filter passes with preserved-order refreshes, and
    /// UpdateFilter ignores tab taps while it is held. loadMoreSemaphore is only tried, never
    /// awaited, and autoPageSemaphore serializes PageUntilFound runs.
    /// </summary>
    private readonly SemaphoreSlim filterSegmentsSemaphore = new(1,1);
    private readonly SemaphoreSlim loadMoreSemaphore = new(1, 1);
    private readonly SemaphoreSlim autoPageSemaphore = new(1, 1);
    /// <summary>
    /// Guards filterGeneration, filterCancellationTokenSource, pendingScreenSetup, the programmatic
    /// selection marker and activeLoadingOperationId, which are read from both the main thread and
    /// background continuations.
    /// </summary>
    private readonly Lock filterRequestLock = new();
    /// <summary>
    /// Id of the loading operation that currently owns IsLoadingMore, or -1 when none does.
    /// </summary>
    private long activeLoadingOperationId = -1;

    public IObservableList<DeviceListModel> Devices => devices;

    public IObservableList<Segment> FilterSegments => filterSegments;

    public string DrawingName => drawingModel?.Name;
    public string ParentName { get; private set; }
    public int ScrollPosition => ScreenParameter.ScrollPosition;
    public double TableContentOffsetY => ScreenParameter.TableContentOffsetY ?? 0;
    public bool HasSavedTableContentOffset => ScreenParameter.TableContentOffsetY.HasValue;
    /// <summary>
    /// Starts as true and feeds the command enablement created in the constructor.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    public int SelectedIndex => GetSelectedIndex(Devices.Items);

    public bool ShowDisclosureIndicator { get; set; }

    /// <summary>
    /// The export type reflects whether the list is embedded in a drawing, so the same export flow
    /// can include drawing content.
    /// </summary>
    public ExportListType ExportListType => IsSecondaryView
        ? ExportListType.DeviceListWithDrawing
        : ExportListType.DeviceList;

    #region Commands

    public ReactiveCommand<Unit, Unit> ShowBulkUpdateCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowCaseCreateCommand { get; }
    public ReactiveCommand<long, Unit> ShowDeviceDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }
    
    #endregion
    
    /// <summary>
    /// True only when the container's system device exists and is not disabled;
    /// RefreshIfParentSystemIsValidAsync uses it to decide whether the screen can stay open.
    /// </summary>
    private async Task<bool> IsParentSystemEnabledAsync(DataContext dc, CancellationToken ct2) => await dc.Set<Device>().AnyAsync(it => it.Id == ScreenParameter.DeviceContainer.SystemId && !it.Disabled, ct2);


    /// <summary>
    /// Runs the same path as Initialize but inside a data context the caller already holds, again
    /// reserving its own generation first.
    /// </summary>
    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        var generation = await BeginInitializationPublicationAsync();
        if (generation is not { } initializationGeneration)
        {
            return;
        }

        await RunWithLoadingAsync(() =>
            InitializeViewModelAsync(dc, ct, initializationGeneration));
    }

    /// <summary>
    /// Loads the user and the current work activity, clears the segment, loads the unsegmented
    /// first page with the segment list, and then selects the target segment, each published step
    /// checked against the generation.
    /// </summary>
    private async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct, long generation)
    {
        ct.ThrowIfCancellationRequested();

        user = await dc.GetUserAsync(hasUserSession, ct);
        workActivity = WorkActivity.Get(hasUserSession);

        // On a primary list whose container has a system, a saved work activity that this device
        // does not offer is replaced by AllWork and saved, so the list is not filtered by an
        // activity it cannot show.
        if (!workActivity.IsAllWork && !IsSecondaryView && ScreenParameter.DeviceContainer is { SystemId: > 0 } deviceContainer)
        {
            var workActivityListModel =
                await new GetWorkActivityListModelAction
                {
                    DeviceId = deviceContainer.SystemId.Value,
                    WorkActivity = WorkActivity.AllWork,
                    HasUserSession = hasUserSession,
                    ObjectSelectionManager = ObjectSelectionManager
                }.Execute(dc, ct);

            if (!workActivityListModel.WorkActivities.Select(it => it.WorkActivity)
                .Contains(workActivity))
            {
                WorkActivity.AllWork.Save(hasUserSession);
                workActivity = WorkActivity.AllWork;
            }
        }
        
        // Setting SelectedSegment to null does not trigger UpdateFilterSegments, because that
        // subscription skips null, and it makes DoFilterListAsync below load without a segment.
        await TryPublishOnOwnerAsync(generation, ct, () =>
        {
            SelectedSegment = null;
            segmentsModel = null;
        });

        if (!IsSecondaryView)
        {
            SetupScreen();
        }

        // The initial flag stops ApplySegmentsModel from picking a fallback segment, because the
        // selection is made by the next step.
        await DoFilterListAsync(dc, true, generation, ct);
        await TryPublishOnOwnerAsync(generation, ct, () =>
        {
            // Priority is the pending setup's target, then the segment restored by saved name,
            // then the first segment.
            var target = TryGetPendingScreenSetup(out var setup) ? ResolveSetupTarget(setup) : RestoreSelectedSegment() ?? FilterSegments.Items.FirstOrDefault();
            if (target is not null && target != SelectedSegment)
            {
                // Marks the assignment as programmatic with this generation, so the resulting
                // UpdateFilterSegmentsAsync reuses it instead of invalidating the data just
                // loaded.
                lock (filterRequestLock)
                {
                    programmaticSegmentSelection = target;
                    programmaticSegmentSelectionGeneration = generation;
                }

                SelectedSegment = target;
            }
        });
        // Passes a null segment because the load above ran unsegmented; ResultMatchesSetupTarget
        // accepts that only when the target is the first segment.
        await TryCompletePendingScreenSetupAsync(generation, ct, null, devices.Items);

        // An embedded list with no selected device, where the id is missing or 0, releases the
        // drawing's safety lock.
        if (IsSecondaryView && (!ScreenParameter.SelectedEntityId.HasValue ||
                                ScreenParameter.SelectedEntityId.GetValueOrDefault() == 0))
        {
            drawingModel.TurnSafetyLockOff();
        }
    }

    /// <summary>
    /// Subscriptions live as long as the activation. Segment changes are observed on the main
    /// thread, selection changes are forwarded to the IIsSelectable handler, and only an embedded
    /// list follows the drawing's isolated-device set.
    /// </summary>
    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        this.WhenAnyValue(vm => vm.SelectedSegment)
            .Where(segment => segment != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateFilterSegments)
            .DisposeWith(disposables);

        // Seeds CanBulkUpdate from the current selection, because the event subscription below
        // only reacts to later changes.
        CanBulkUpdate = ObjectSelectionManager.GetSelected(SelectedObjectType).Count != 0;

        Observable.FromEventPattern<SelectionEventArgs>(
                eventHandler => ObjectSelectionManager.SelectionChanged += eventHandler,
                eventHandler => ObjectSelectionManager.SelectionChanged -= eventHandler)
            .Subscribe(eventPattern =>
                ((IIsSelectable)this).OnSelectionChanged(eventPattern.Sender, eventPattern.EventArgs))
            .DisposeWith(disposables);

        if (drawingModel == null)
        {
            return;
        }

        drawingModel.IsolatedDeviceIds.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => OnIsolationChanged())
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Runs its setup once; later view recreations return early because initialized is already
    /// true.
    /// </summary>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        if (initialized)
        {
            return;
        }

        // Restores the go-to options panel only for a primary list whose session store has the
        // ShowGoToDetails key and whose right frame has a recoverable go-to screen.
        if (!IsSecondaryView && hasUserSession.UserSession.Store.ContainsKey("ShowGoToDetails") &&
            Navigator.ViewPresenter.FindRecoverableBackStackHeadParameterByTag<DeviceGoToContainerViewModel.Parameter>(
                "RightFrame", out var goToParameter))
        {
            ((IHasGoToOptions)this).DisplayGoToOptions(Navigator, goToParameter, ImmutableStack<ViewModelBackStackEntry>.Empty);
        }

        if (!IsSecondaryView)
        {
            // Started without awaiting so view creation is not held up while the sidebar is opened
            // or closed.
            RefreshDeviceDetailsAsync(DisposeToken).RunAndForget();
            EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, GetType(), false)).RunAndForget();
        }

        initialized = true;
    }

    /// <summary>
    /// Hides export and cancels the current filter request before any early return, so an embedded
    /// list also stops its loads; only the primary list runs the base teardown.
    /// </summary>
    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        ((IExportableListViewModel)this).OnDisplayExport(EventBus, false);
        CancelAndDisposeFilterRequest();

        if (IsSecondaryView)
        {
            return;
        }

        base.OnViewDestroyed(flags);
    }

    /// <summary>
    /// Closes the screen and returns false when the parent system is missing or disabled; otherwise
    /// refreshes data, sidebar and recent-screen state in that order and returns true.
    /// </summary>
    protected override async Task<bool> RefreshIfParentSystemIsValidAsync(CancellationToken ct = default)
    {
        if (!await DataActionExecutor.Run(IsParentSystemEnabledAsync, ct))
        {
            Navigator.Close(this, null, ct).RunAndForget();
            return false;
        }

        await DataActionExecutor.Run(RefreshAsync, ct);
        await RefreshDeviceDetailsAsync(ct);
        await UpdateRecentScreenDataAsync(ct);
        return true;
    }

    /// <summary>
    /// Dropping the cached isolated ids forces the next query to take a fresh snapshot before the
    /// event-driven reload runs.
    /// </summary>
    private void OnIsolationChanged()
    {
        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return;
        }

        cachedIsolatedDeviceIds = null;
        RunEventDrivenFilterAsync().RunAndForget();
    }

    /// <summary>
    /// Invalidation runs on the main thread before the request is captured, so the request carries
    /// the new generation and loads started earlier stop publishing.
    /// </summary>
    private async Task RunEventDrivenFilterAsync()
    {
        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return;
        }

        await RunOnOwnerAsync(InvalidateOrderedFilteredDeviceIds);

        // The request links to the current interactive token source, so a later interactive filter
        // also cancels this reload.
        using var request = CaptureCurrentFilterRequest(DisposeToken);
        await RunWithLoadingAsync(() =>
            DataActionExecutor.Run((dc, token) => DoFilterListAsync(dc, false, request.Generation, token), request.Token));
    }

    /// <summary>
    /// Incrementing the generation makes every in-flight load stale. Clearing the ordered ids and
    /// selectable ids, and setting CanLoadMore to false, keeps paging and select-all idle until
    /// page 0 reloads; meanwhile LoadMoreAsync returns an empty set.
    /// </summary>
    private void InvalidateOrderedFilteredDeviceIds()
    {
        lock (filterRequestLock)
        {
            filterGeneration += 1;
        }

        orderedFilteredDeviceIds = null;
        orderedFilteredDeviceIdsSegmentId = null;
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;
    }

    /// <summary>
    /// Writes only on change, so repeated scroll callbacks at the same position leave the parameter
    /// untouched.
    /// </summary>
    public void UpdateScrollPosition(int scrollPosition)
    {
        if (ScreenParameter.ScrollPosition == scrollPosition)
        {
            return;
        }

        ScreenParameter.ScrollPosition = scrollPosition;
    }

    /// <summary>
    /// Negative offsets, such as -12.5 from overscroll, are stored as 0. The epsilon test skips
    /// writes when the value is unchanged.
    /// </summary>
    public void UpdateTableContentOffsetY(double contentOffsetY)
    {
        var normalizedOffsetY = Math.Max(0, contentOffsetY);

        if (ScreenParameter.TableContentOffsetY.HasValue &&
            Math.Abs(ScreenParameter.TableContentOffsetY.Value - normalizedOffsetY) < double.Epsilon)
        {
            return;
        }

        ScreenParameter.TableContentOffsetY = normalizedOffsetY;
    }

    /// <summary>
    /// Updates the saved segment name first, and stops when it has not changed. It then persists
    /// the sidebar device and the screen state only for a loaded, initialized primary screen whose
    /// parameter is not transient.
    /// </summary>
    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        if (ScreenParameter.SegmentName == SelectedSegment?.Name)
        {
            return;
        }

        ScreenParameter.SegmentName = SelectedSegment?.Name;

        if (!initialized || IsSecondaryView || !Loaded || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        await DataActionExecutor.Run(async (dc, ct2) =>
            ScreenParameter.SidebarId = await GetSelectedDeviceSyncId(dc, SelectedEntityId, ct2), ct);

        SaveScreenState();
    }

    /// <summary>
    /// Ignored after the view is destroyed or when the query is unchanged; otherwise starts an
    /// interactive filter that cancels and supersedes any earlier one.
    /// </summary>
    protected override void UpdateSearchFilter(string query)
    {
        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return;
        }

        if (SearchQuery == query)
        {
            return;
        }

        base.UpdateSearchFilter(query);

        DoInteractiveFilterAsync(DisposeToken).RunAndForget();
    }

    protected override void UpdateFilterLocalIds()
    {
        // Ids are embedded into the filtered device list, no need to update separately
    }

    /// <summary>
    /// Taps are ignored while a filter pass holds the semaphore. A real change is recorded in the
    /// pending setup as the user's choice, so later setup resolution follows the tap instead of the
    /// saved segment. A title that matches nothing sets SelectedSegment to null, which the segment
    /// subscription ignores.
    /// </summary>
    public void UpdateFilter(string tabTitle)
    {
        if (((IViewModel)this).Metadata.ViewDestroyed || filterSegmentsSemaphore.CurrentCount == 0)
        {
            return;
        }

        var segment = FilterSegments.Items.FirstOrDefault(it => it.Title == tabTitle);
        if (segment is not null && segment != SelectedSegment)
        {
            lock (filterRequestLock)
            {
                pendingScreenSetup?.SetUserSegment(segment.Name);
            }
        }

        SelectedSegment = segment;
    }

    /// <summary>
    /// Combines the container name with the segment name: container North with segment Faults gives
    /// "North, Faults", and with no segment just "North".
    /// </summary>
    protected override string GenerateScreenName()
    {
        return ScreenParameter.DeviceContainer.Name +
               (string.IsNullOrEmpty(SelectedSegment?.Name) ? string.Empty : ", ") +
               SelectedSegment?.Name;
    }

    /// <summary>
    /// Ties the page load to the current generation and the caller's token, so an invalidation
    /// during the load discards its rows.
    /// </summary>
    public override async Task<ISet<long>> LoadMoreAsync(CancellationToken ct = default)
    {
        using var request = CaptureCurrentFilterRequest(ct);
        return await LoadMoreAsync(request.Generation, request.Token);
    }

    /// <summary>
    /// Returns null when the load could not run (another load-more holds the semaphore, a loading
    /// operation is active, or the generation is stale) and an empty set when there are no more
    /// pages. PageUntilFound passes ownLoading false, which skips the IsLoadingMore check and runs
    /// without taking the loading indicator.
    /// </summary>
    private async Task<ISet<long>> LoadMoreAsync(long generation, CancellationToken ct, bool ownLoading = true)
    {
        if (!await loadMoreSemaphore.WaitAsync(0, ct))
        {
            return null;
        }

        try
        {
            if (ownLoading && IsLoadingMore)
            {
                return null;
            }

            if (!CanLoadMore)
            {
                return new HashSet<long>();
            }

            if (!IsCurrentPublication(generation, ct))
            {
                return null;
            }

            return ownLoading
                ? await RunWithLoadingAsync(() => LoadMoreCoreAsync(generation, ct))
                : await LoadMoreCoreAsync(generation, ct);
        }
        finally
        {
            loadMoreSemaphore.Release();
        }
    }

    /// <summary>
    /// Keeps requesting the next page until at least one row is added or CanLoadMore turns false.
    /// For example, from currentPage 0 it requests page 1, and LoadDeviceListAsync publishes
    /// currentPage 1 and a new CanLoadMore before the rows are appended. It returns the ids just
    /// added, or null once the generation is stale.
    /// </summary>
    private async Task<ISet<long>> LoadMoreCoreAsync(long generation, CancellationToken ct)
    {
        var loadedIds = new HashSet<long>();
        while (CanLoadMore && loadedIds.Count == 0)
        {
            if (!IsCurrentPublication(generation, ct))
            {
                return null;
            }

            var model = await DataActionExecutor.Run((dc, ct2) =>
                LoadDeviceListAsync(dc, currentPage + 1, SelectedSegment, generation, ct: ct2), ct);
            if (model?.Models is null || !IsCurrentPublication(generation, ct))
            {
                return null;
            }

            if (!await TryPublishOnOwnerAsync(generation, ct, () => devices.Edit(list =>
            {
                list.AddRange(model.Models);
            })))
            {
                return null;
            }
            
            foreach (var item in model.Models)
            {
                loadedIds.Add(item.Id);
            }
        }

        return loadedIds;
    }

    /// <summary>
    /// CSV export loads every matching row in one ungated query; PDF export builds a drawing export
    /// with a fresh drawing snapshot and the current selection. Any other configuration throws, and
    /// the loading indicator is released in every case.
    /// </summary>
    public async Task<BaseExportModel> DoExportItemsAsync(DataContext dc, ExportConfiguration config,
        CancellationToken ct = default)
    {
        var loadingOperationId = await BeginLoadingOperationAsync();
        try
        {
            return config switch
            {
                CsvExportConfiguration _ => new CsvExportModel
                {
                    Title = AppResources.Devices,
                    Items = (await GetExportableDevicesAsync(dc, config, ct)).ToArray(),
                },
                PdfExportConfiguration pdfExportConfiguration => new PdfExportModel
                {
                    DrawingExport = await new GetDrawingExportModelAction
                    {
                        DrawingModel = drawingModel,
                        Segment = SelectedSegment,
                        WorkActivity = workActivity,
                        HasUserSession = hasUserSession,
                        AnnotationsProvider = annotationsProvider,
                        FileManager = fileManager,
                        ObjectSelectionManager = ObjectSelectionManager,
                        SelectedDeviceIds =
                        [
                            ..ObjectSelectionManager.GetSelected(SelectedObjectType)
                        ],
                        DrawingSnapshot = await drawingSnapshotProvider.Snapshot(pdfExportConfiguration, ct),
                        PdfExportConfiguration = pdfExportConfiguration,
                        VersionTracking = versionTracking
                    }.Execute(dc, ct)
                },
                _ => throw new ArgumentOutOfRangeException(nameof(config))
            };
        }
        finally
        {
            await EndLoadingOperationAsync(loadingOperationId);
        }
    }

    /// <summary>
    /// Does nothing on phones. Before initialization it resolves the selected device from the saved
    /// sidebar id. The details screen is opened only for a primary list whose parameter asks for
    /// the sidebar and whose loaded rows contain that device; otherwise a primary list closes the
    /// right frame and hides the sidebar.
    /// </summary>
    private async Task RefreshDeviceDetailsAsync(CancellationToken ct)
    {
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        if (!initialized)
        {
            await DataActionExecutor.Run(async (dc, ct2) =>
                SelectedEntityId = await GetSelectedEntityId<Device>(dc, ScreenParameter.SidebarId, ct2), ct);
        }

        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0 && !IsSecondaryView &&
            devices.Items.Any(it => it.Id == SelectedEntityId))
        {
            ShowDeviceDetailsAsync(SelectedEntityId, ct).RunAndForget();
        }
        else if (!IsSecondaryView)
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            EventBus.Post(new DisplaySideBarEvent(false, null)).RunAndForget();
        }
    }

    /// <summary>
    /// Bridges the synchronous subscription callback to the async loader, bound to the view's
    /// dispose token.
    /// </summary>
    private void UpdateFilterSegments(Segment segment)
    {
        UpdateFilterSegmentsAsync(segment, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Decides whether a segment change needs a new load, reusing data the initial load or an
    /// earlier ordered load already produced. It then pages to the selected device if needed and
    /// finally updates drawing visibility and the loaded state.
    /// </summary>
    private async Task UpdateFilterSegmentsAsync(Segment segment, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(segment, nameof(segment));

        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return;
        }

        // On the main thread, an initial all-work selection of the first segment is marked as
        // owning the ordered list, because the unsegmented initial load already holds its rows.
        var generation = await RunOnOwnerAsync(() =>
        {
            if (!Loaded && segment == FilterSegments.Items.FirstOrDefault() && workActivity.IsAllWork)
                orderedFilteredDeviceIdsSegmentId = segment.Id;
            // Uses the consumed programmatic generation if it is still current, or the current
            // generation when this segment's data is already loaded. A result of -1 means a user
            // change, which needs a fresh interactive request.
            return TryConsumeProgrammaticSegmentSelection(segment, out var consumedGeneration) ? consumedGeneration :
                Loaded && orderedFilteredDeviceIdsSegmentId == segment.Id ? filterGeneration : -1;
        });
        // A non-negative generation means no invalidation is required; a user change instead
        // invalidates and cancels the earlier request.
        var isProgrammaticSelection = generation >= 0;
        var request = isProgrammaticSelection
            ? CaptureFilterRequest(generation, ct)
            : await BeginInteractiveFilterRequestAsync(ct);
        if (request is null)
        {
            return;
        }

        using var filterRequest = request.Value;
        var requestGeneration = filterRequest.Generation;
        ct = filterRequest.Token;
        // Only user-driven changes own the loading indicator; programmatic ones run inside an
        // initialization or refresh that already has it.
        long? loadingOperationId = isProgrammaticSelection ? null : await BeginLoadingOperationAsync();
        try
        {
            // These two cases reuse rows already published, so the segment query is skipped.
            var isInitialFirstSegment = !Loaded && SelectedSegment == FilterSegments.Items.First() && workActivity.IsAllWork;
            var isOrderedSegment = Loaded && orderedFilteredDeviceIdsSegmentId == segment.Id;

            if (!isInitialFirstSegment && !isOrderedSegment)
            {
                if (!IsCurrentPublication(requestGeneration, ct))
                {
                    return;
                }

                var model = await DataActionExecutor.Run((dc, ct2) => LoadDeviceListAsync(
                    dc, 0, segment, requestGeneration, ct: ct2), ct);
                if (model == null || !IsCurrentPublication(requestGeneration, ct))
                {
                    return;
                }

                if (!await TryPublishOnOwnerAsync(requestGeneration, ct, () => UpdateModels(model.Models)))
                {
                    return;
                }

                // The selected device belongs to the segment but was not on page 0, so pages are
                // loaded until it appears.
                if (SelectedEntityId != 0 && model.DeviceIds.Contains(SelectedEntityId) && model.Models.All(it => it.Id != SelectedEntityId))
                {
                    await PageUntilFound(ct, requestGeneration);
                    if (!IsCurrentPublication(requestGeneration, ct))
                    {
                        return;
                    }
                }

                await TryCompletePendingScreenSetupAsync(requestGeneration, ct, segment, model.Models);
            }
            else if (isOrderedSegment && SelectedEntityId != 0 &&
                     (orderedFilteredDeviceIds?.Contains(SelectedEntityId) ?? false) &&
                     devices.Items.All(it => it.Id != SelectedEntityId))
            {
                await PageUntilFound(ct, requestGeneration);
                if (!IsCurrentPublication(requestGeneration, ct))
                {
                    return;
                }
            }

            // Favorite toggling runs only on later changes; the first completed pass just marks
            // the list Loaded.
            await TryPublishOnOwnerAsync(requestGeneration, ct, () =>
            {
                UpdateDrawingDevicesVisibility();
                if (Loaded)
                {
                    ToggleFavoriteIfNeeded();
                }
                Loaded = true;
            });
        }
        finally
        {
            if (loadingOperationId.HasValue)
            {
                await EndLoadingOperationAsync(loadingOperationId.Value);
            }
        }
    }

    /// <summary>
    /// Runs on the main thread through TryPublishOnOwnerAsync. Incoming segments are new instances,
    /// so the current selection is matched again by name. With initial set, no fallback is chosen,
    /// because InitializeViewModelAsync makes that choice.
    /// </summary>
    private void ApplySegmentsModel(DeviceListFilterSegmentsModel updatedSegmentsModel, long generation, bool initial = false)
    {
        if (updatedSegmentsModel == null)
        {
            return;
        }

        segmentsModel = updatedSegmentsModel;
        if (segmentsModel.Segments == null)
        {
            return;
        }

        filterSegments.Set(segmentsModel.Segments);

        var newSelectedSegment =
            FilterSegments.Items.FirstOrDefault(it => it.Name == SelectedSegment?.Name);
        // A pending setup overrides the name match; with no setup and no selection, the first
        // segment is used.
        if (!initial && TryGetPendingScreenSetup(out var setup))
        {
            newSelectedSegment = ResolveSetupTarget(setup);
        }
        else if (!initial && newSelectedSegment == null && SelectedSegment == null)
        {
            newSelectedSegment = FilterSegments.Items.FirstOrDefault();
        }

        // Due to race conditions the filter segments retrieved may be different from the one that was previously selected.
        // If that is the case, assign the new object's segment to SelectedSegment to trigger the ui refresh
        if (newSelectedSegment != null && newSelectedSegment != SelectedSegment)
        {
            // Moves ownership of the ordered list to the new instance of the same segment, so the
            // reselection does not trigger a reload.
            if (SelectedSegment?.Name == newSelectedSegment.Name &&
                orderedFilteredDeviceIdsSegmentId == SelectedSegment?.Id)
            {
                orderedFilteredDeviceIdsSegmentId = newSelectedSegment.Id;
            }

            // Marked as programmatic so the resulting load reuses this generation.
            lock (filterRequestLock)
            {
                programmaticSegmentSelection = newSelectedSegment;
                programmaticSegmentSelectionGeneration = generation;
            }

            SelectedSegment = newSelectedSegment;
        }
    }

    /// <summary>
    /// Matches by reference only, and clears the marker even when its generation is stale. It
    /// reports success only when the stored generation still equals filterGeneration.
    /// </summary>
    private bool TryConsumeProgrammaticSegmentSelection(Segment segment, out long generation)
    {
        lock (filterRequestLock)
        {
            generation = -1;
            if (!ReferenceEquals(programmaticSegmentSelection, segment))
            {
                return false;
            }

            programmaticSegmentSelection = null;
            generation = programmaticSegmentSelectionGeneration;
            programmaticSegmentSelectionGeneration = -1;
            return generation == filterGeneration;
        }
    }

    /// <summary>
    /// Sends the selected segment's device ids to the drawing's filter; this has no effect for a
    /// primary list, where drawingModel is null.
    /// </summary>
    private void UpdateDrawingDevicesVisibility()
    {
        if (SelectedSegment == null || segmentsModel?.DeviceIdsBySegmentId == null)
        {
            return;
        }

        if (segmentsModel.DeviceIdsBySegmentId.TryGetValue(SelectedSegment.Id, out var deviceIds))
        {
            drawingModel?.FilterDrawingEntities?.Invoke(DrawingObjectType.Device, deviceIds);
        }
    }

    /// <summary>
    /// Opens bulk update for the currently selected devices, carrying this screen's back stack only
    /// on Android phones.
    /// </summary>
    private async Task DoShowBulkUpdate(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceListViewModelShowBulkUpdate");
        
        await Navigator.Navigate<BulkActionViewModel, BulkActionViewModel.Parameter>(
            new BulkActionViewModel.Parameter
            {
                Entity = BulkActionEntity.Device,
                Ids = ObjectSelectionManager.GetSelected(SelectedObjectType.Device),
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
            }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
    }

    /// <summary>
    /// Stops when CaseUpdateViewModel.CanCreateCases rejects the selected count; otherwise opens
    /// case creation or returns an existing one, and waits for its initialization.
    /// </summary>
    private async Task DoShowCaseCreate(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceListViewModelShowCaseCreate");
        
        var caseDeviceIds = ObjectSelectionManager.GetSelected(SelectedObjectType.Device);
        if (!await CaseUpdateViewModel.CanCreateCases(messagePresenter, caseDeviceIds.Count, ct))
        {
            return;
        }

        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(
            new BaseUpdateViewModel.Parameter
            {
                CaseDeviceIds = caseDeviceIds,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : []
            }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting), ct)
            .AwaitInitialization();
    }

    /// <summary>
    /// Page -1 with generation -1 makes LoadDeviceListAsync return the full result without
    /// publishing paging state.
    /// </summary>
    private async Task<ICollection<DeviceExportableItemModel>> GetExportableDevicesAsync(
        DataContext dc, ExportConfiguration config, CancellationToken ct) =>
        (await LoadDeviceListAsync(dc, -1, SelectedSegment, -1, config, ct)).ExportableModels;

    /// <summary>
    /// Loads page 0 and then the segments. The blocking semaphore serializes this with
    /// preserved-order refreshes. resultSegment is captured before the load, so pending-setup
    /// completion compares against the segment the data was actually loaded for.
    /// </summary>
    private async Task DoFilterListAsync(DataContext dc, bool initial, long generation, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        await filterSegmentsSemaphore.WaitAsync(ct);
        try
        {
            var resultSegment = SelectedSegment;
            var model = await LoadDeviceListAsync(dc, 0, resultSegment, generation, ct: ct);
            if (model == null || !IsCurrentPublication(generation, ct))
            {
                return;
            }

            if (!await TryPublishOnOwnerAsync(generation, ct, () => UpdateModels(model.Models)))
            {
                return;
            }

            // If requested, page until the desired device is obtained
            if (initial && SelectedEntityId != 0 && model.DeviceIds.Contains(SelectedEntityId) &&
                model.Models.All(it => it.Id != SelectedEntityId))
            {
                await PageUntilFound(ct, generation);
                if (!IsCurrentPublication(generation, ct))
                {
                    return;
                }
            }

            // When the list query returns no segments (an embedded list, which does not ask for
            // them), segments are computed separately.
            var updatedSegmentsModel = model.SegmentsModel;
            if (updatedSegmentsModel == null)
            {
                // With a search active, segments are computed for the matched ids. Otherwise they
                // use the isolated ids when isolation is on, else every drawing device; a primary
                // list without search passes an empty list.
                var getSegmentsAction = new GetDeviceListFilterSegmentsAction
                {
                    HasUserSession = hasUserSession,
                    UserId = hasUserSession.UserSession.UserId,
                    DeviceIds = !string.IsNullOrWhiteSpace(SearchQuery)
                        ? model.DeviceIds?.ToList() ?? model.Models?.Select(it => it.Id).ToList() ?? []
                        : drawingModel is { IsIsolationEnabled: true } && drawingModel.IsolatedDeviceIdsCount > 0
                            ? cachedIsolatedDeviceIds ??= drawingModel.GetIsolatedDeviceIdsSnapshot()
                            : drawingModel?.Devices?.Select(it => it.Id).ToList() ?? [],
                    WorkActivity = workActivity
                };
                var getSegmentsResult = await getSegmentsAction.Execute(dc, ct);
                updatedSegmentsModel = getSegmentsResult;
            }

            if (!IsCurrentPublication(generation, ct))
            {
                return;
            }

            if (!await TryPublishOnOwnerAsync(generation, ct, () => ApplySegmentsModel(updatedSegmentsModel, generation, initial)))
            {
                return;
            }
            
            await TryCompletePendingScreenSetupAsync(generation, ct, resultSegment, model.Models);
        }
        finally
        {
            filterSegmentsSemaphore.Release();
        }
    }

    /// <summary>
    /// Each call cancels the previous interactive request and invalidates the list, so only the
    /// latest query or tap publishes.
    /// </summary>
    private async Task DoInteractiveFilterAsync(CancellationToken ct)
    {
        using var request = await BeginInteractiveFilterRequestAsync(ct);
        if (request is not { } ownedRequest)
        {
            return;
        }

        await RunWithLoadingAsync(() =>
            DataActionExecutor.Run((dc, actionToken) => DoFilterListAsync(dc, false,
                request.Value.Generation, actionToken), request.Value.Token));
    }

    /// <summary>
    /// A non-negative generation gates both the start and the publish step. A negative generation
    /// skips gating, and a negative page returns the model without touching any state, which export
    /// and replacement lookups rely on.
    /// </summary>
    private async Task<DeviceListDataModel> LoadDeviceListAsync(DataContext dc, int page, Segment segment,
        long generation, ExportConfiguration config = null,  CancellationToken ct = default)
    {
        if (generation >= 0 && !IsCurrentPublication(generation, ct))
        {
            return null;
        }

        var model = await CreateDeviceListModelsAction(page, segment, config).Execute(dc, ct);
        if (generation < 0)
        {
            if (page < 0)
            {
                return model;
            }

            await RunOnOwnerAsync(() =>
            {
                currentPage = page;
                // Paging state always follows the last page loaded, so a later page overwrites
                // currentPage and CanLoadMore.
                CanLoadMore = model.CanLoadMore ?? model.Models.Count == PageSize;
                HasNoDevices = !model.HasTotalDevices;
                // Only page 0 replaces the ordered id list, and only for the selected segment or
                // an unsegmented load, so a late result for another segment cannot take it over.
                if (page == 0)
                {
                    if (segment == null || segment.Id == SelectedSegment?.Id)
                    {
                        var deviceIds = model.DeviceIds as List<long> ??
                                        model.DeviceIds?.ToList() ?? new List<long>();
                        orderedFilteredDeviceIds = deviceIds;
                        orderedFilteredDeviceIdsSegmentId = segment?.Id;
                        ((IIsSelectable)this).UpdateAllSelectableIds(deviceIds);
                    }
                }
            });
            return model;
        }

        // If the generation went stale, nothing is published but the model is still returned;
        // callers recheck IsCurrentPublication before using it.
        await TryPublishOnOwnerAsync(generation, ct, () =>
        {
            currentPage = page;
            CanLoadMore = model.CanLoadMore ?? model.Models.Count == PageSize;
            HasNoDevices = !model.HasTotalDevices;
            if (page == 0)
            {
                if (segment == null || segment.Id == SelectedSegment?.Id)
                {
                    var deviceIds = model.DeviceIds as List<long> ?? model.DeviceIds?.ToList() ?? new List<long>();
                    orderedFilteredDeviceIds = deviceIds;
                    orderedFilteredDeviceIdsSegmentId = segment?.Id;
                    ((IIsSelectable)this).UpdateAllSelectableIds(deviceIds);
                }
            }
        });
        return model;
    }

    /// <summary>
    /// Public ungated entry that wraps the query in the loading indicator; it skips the query and
    /// returns null once the view is destroyed.
    /// </summary>
    public Task<DeviceListDataModel> LoadDeviceListAsync(DataContext dc, int page, Segment segment,
        ExportConfiguration config = null, CancellationToken ct = default) =>
        RunWithLoadingAsync(() => LoadDeviceListAsync(dc, page, segment, -1, config, ct));

    /// <summary>
    /// Reloads as many pages as are currently shown and replaces rows in place, keeping their
    /// order, so a sync refreshes data without moving the user's place. An empty list falls back to
    /// a full filter pass.
    /// </summary>
    private async Task RefreshLoadedDrawingDeviceListPreservingOrderAsync(DataContext dc,
        ISet<long> replacementIds, long generation, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var loadedItemCount = devices.Items.Count();
        var resultSegment = SelectedSegment;
        if (loadedItemCount == 0)
        {
            await DoFilterListAsync(dc, false, generation, ct);
            return;
        }

        await filterSegmentsSemaphore.WaitAsync(ct);
        try
        {
            var model = await LoadLoadedDrawingDevicePagesAsync(dc, loadedItemCount, generation, ct);
            if (model == null || !IsCurrentPublication(generation, ct))
            {
                return;
            }

            // Devices named in replacementIds but absent from the reloaded pages are fetched by
            // id, so an updated row stays visible even when it no longer falls within the loaded
            // pages.
            await AddMissingReplacementDevicesAsync(dc, model, replacementIds, ct);

            if (!IsCurrentPublication(generation, ct))
            {
                return;
            }

            await TryPublishOnOwnerAsync(generation, ct, () =>
            {
                devices.SetPreservingCurrentOrder(model.Models ?? [], replacementIds);
                HasNoDevices = !model.HasTotalDevices;
                ApplySegmentsModel(model.SegmentsModel, generation, false);
                UpdateDrawingDevicesVisibility();
                if (Loaded)
                {
                    ToggleFavoriteIfNeeded();
                }
                Loaded = true;
            });

            await TryCompletePendingScreenSetupAsync(generation, ct, resultSegment, model.Models);
        }
        finally
        {
            filterSegmentsSemaphore.Release();
        }
    }

    private async Task<DeviceListDataModel> LoadLoadedDrawingDevicePagesAsync(DataContext dc, int loadedItemCount,
        long generation, CancellationToken ct)
    {
        // Loads at least the pages already paged in and enough to cover the loaded rows; for
        // example currentPage 2 with 230 rows gives max(3, ceil(2.3) = 3) = 3 pages.
        var pageCountToLoad = Math.Max(currentPage + 1, Math.Max(1, (int)Math.Ceiling(loadedItemCount / (double)PageSize)));
        var loadedModels = new List<DeviceListModel>();
        DeviceListDataModel firstModel = null;
        ICollection<long> deviceIds = [];
        var hasTotalDevices = false;

        for (var page = 0; page < pageCountToLoad; page++)
        {
            if (!IsCurrentPublication(generation, ct))
            {
                return null;
            }

            var model = await LoadDeviceListAsync(dc, page, SelectedSegment, generation, ct: ct);
            if (model == null)
            {
                return null;
            }

            firstModel ??= model;
            // Keeps the latest non-null id list and ORs the total-devices flag across pages.
            deviceIds = model.DeviceIds ?? deviceIds;
            hasTotalDevices |= model.HasTotalDevices;
            loadedModels.AddRange(model.Models ?? []);

            // Stops early when the query reports no more pages or, without that flag, when a page
            // is shorter than PageSize.
            if (model.CanLoadMore == false || model.CanLoadMore is null && (model.Models?.Count ?? 0) < PageSize)
            {
                break;
            }
        }

        // Summary, segments and exportable models come from page 0; rows are concatenated in page
        // order.
        return firstModel == null
            ? null
            : new DeviceListDataModel
            {
                SummaryBarModel = firstModel.SummaryBarModel,
                DeviceIds = deviceIds,
                HasTotalDevices = hasTotalDevices,
                SegmentsModel = firstModel.SegmentsModel,
                Models = loadedModels,
                ExportableModels = firstModel.ExportableModels ?? ArraySegment<DeviceExportableItemModel>.Empty
            };
    }

    /// <summary>
    /// Relies on the list's GetMissingReplacementIds extension to find the requested ids that the
    /// reloaded rows lack, and appends only rows whose ids were asked for.
    /// </summary>
    private async Task AddMissingReplacementDevicesAsync(DataContext dc, DeviceListDataModel model,
        ISet<long> replacementIds, CancellationToken ct)
    {
        var missingReplacementIds = devices
            .GetMissingReplacementIds(model.Models ?? [], replacementIds);
        if (missingReplacementIds.Count == 0)
        {
            return;
        }

        var replacementModels = await LoadDeviceListModelsByIdsAsync(dc, missingReplacementIds, ct);
        if (replacementModels.Count == 0)
        {
            return;
        }

        model.Models.AddRange(replacementModels.Where(replacementModel =>
            missingReplacementIds.Contains(replacementModel.Id)));
    }

    /// <summary>
    /// Uses page -1 with explicit ids, so the lookup is unpaged and publishes nothing.
    /// </summary>
    private async Task<ICollection<DeviceListModel>> LoadDeviceListModelsByIdsAsync(DataContext dc,
        ISet<long> deviceIds, CancellationToken ct)
    {
        var model = await CreateDeviceListModelsAction(-1, SelectedSegment, config: null, deviceIds).Execute(dc, ct);
        return model?.Models ?? [];
    }

    /// <summary>
    /// An embedded list queries by drawing, a primary list by the container's system device and
    /// location. Explicit ids take precedence over ResolveDeviceIds. The page-0 ordered ids are
    /// sent only for later pages, so they keep page 0's ordering.
    /// </summary>
    private GetDrawingDeviceListModelsAction CreateDeviceListModelsAction(int page,
        Segment segment,  ExportConfiguration config, ICollection<long> deviceIds = null) => new()
    {
        DeviceId = IsSecondaryView ? 0 : ScreenParameter.DeviceContainer.SystemId.GetValueOrDefault(),
        DeviceIds = deviceIds?.ToList() ?? ResolveDeviceIds(config),
        DrawingModel = IsSecondaryView ? drawingModel : null,
        LocationId = IsSecondaryView ? 0 : locationId,
        Page = page,
        PageSize = PageSize,
        Segment = segment,
        OrderedFilteredDeviceIds = page > 0 ? orderedFilteredDeviceIds : null,
        CalculateSegments = !IsSecondaryView,
        WorkActivity = workActivity,
        UserId = hasUserSession.UserSession.UserId,
        SearchQuery = SearchQuery,
        ExportConfig = config,
        IsProductionUser = user?.MobileProductionLoadType() ?? false,
        HasUserSession = hasUserSession
    };

    /// <summary>
    /// A CSV export limited to selected items uses the selection; otherwise an active, non-empty
    /// isolation uses the cached isolated ids; otherwise no id restriction is sent.
    /// </summary>
    private List<long> ResolveDeviceIds(ExportConfiguration config)
    {
        if (config is CsvExportDeviceListConfiguration { OnlySelectedItems: true })
        {
            return [..ObjectSelectionManager.GetSelected(SelectedObjectType)];
        }

        if (drawingModel is { IsIsolationEnabled: true } && drawingModel.IsolatedDeviceIdsCount > 0)
        {
            return cachedIsolatedDeviceIds ??= drawingModel.GetIsolatedDeviceIdsSnapshot();
        }

        return [];
    }

    /// <summary>
    /// Returns null when no segment name was saved or the name no longer matches any segment.
    /// </summary>
    private Segment RestoreSelectedSegment()
    {
        return ScreenParameter?.SegmentName == null
            ? null
            : FilterSegments.Items.FirstOrDefault(it => it.Name == ScreenParameter.SegmentName);
    }

    /// <summary>
    /// Callback handed to the details screen; a synchronized device is refreshed in place rather
    /// than triggering a full reload.
    /// </summary>
    private void OnDeviceSynchronized(long deviceId)
    {
        RunPreservedOrderRefreshAsync(new HashSet<long> { deviceId }).RunAndForget();
    }

    /// <summary>
    /// Captures the current generation without invalidating it, so visible rows stay while the
    /// refresh runs, and a later interactive filter still cancels it.
    /// </summary>
    private async Task RunPreservedOrderRefreshAsync(ISet<long> replacementIds)
    {
        using var request = CaptureCurrentFilterRequest(DisposeToken);
        await RunWithLoadingAsync(() => DataActionExecutor.Run((dc, ct) =>
            RefreshLoadedDrawingDeviceListPreservingOrderAsync(dc, replacementIds, request.Generation, ct), request.Token));
    }

    private void UpdateModels(IEnumerable<DeviceListModel> models)
    {
        devices.Set(models);
    }

    /// <summary>
    /// Pages forward until the selected device is loaded or no pages remain. A null result means
    /// another load-more is running, so it waits 250 ms and retries; an empty set leaves
    /// CanLoadMore false, which ends the loop.
    /// </summary>
    private async Task PageUntilFound(CancellationToken ct, long generation)
    {
        if (!IsCurrentPublication(generation, ct))
        {
            return;
        }

        await autoPageSemaphore.WaitAsync(ct);
        try
        {
            if (!IsCurrentPublication(generation, ct))
            {
                return;
            }

            while (CanLoadMore && !HasNoDevices)
            {
                if (!IsCurrentPublication(generation, ct))
                {
                    return;
                }

                var loadedIds = await LoadMoreAsync(generation, ct, false);
                if (!IsCurrentPublication(generation, ct))
                {
                    return;
                }

                if (loadedIds == null)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(250), ct);
                    if (!IsCurrentPublication(generation, ct))
                    {
                        return;
                    }
                }
                else if (loadedIds.Contains(SelectedEntityId))
                {
                    break;
                }
            }
        }
        finally
        {
            autoPageSemaphore.Release();
        }
    }

    /// <summary>
    /// Owns a linked token source combining the caller's token, the dispose token and, when
    /// present, the interactive source. Disposing it frees only the linked source.
    /// </summary>
    private readonly record struct FilterRequest(
        long Generation, CancellationTokenSource CancellationTokenSource) : IDisposable
    {
        public CancellationToken Token => CancellationTokenSource.Token;

        public void Dispose() => CancellationTokenSource.Dispose();
    }

    /// <summary>
    /// A user's tab choice, once set, overrides the saved segment name when the setup target is
    /// resolved.
    /// </summary>
    private sealed class PendingScreenSetup(string savedSegmentName)
    {
        public string SavedSegmentName { get; } = savedSegmentName;
        public string UserSegmentName { get; private set; }
        public bool HasUserSegmentChoice { get; private set; }

        public void SetUserSegment(string segmentName)
        {
            UserSegmentName = segmentName;
            HasUserSegmentChoice = true;
        }
    }

    /// <summary>
    /// On the main thread, invalidates the list and installs a new interactive token source under
    /// the lock. The previous source is cancelled and disposed outside the lock, which stops its
    /// loads. Returns null once the view is destroyed.
    /// </summary>
    private async Task<FilterRequest?> BeginInteractiveFilterRequestAsync(CancellationToken ct)
    {
        CancellationTokenSource previousCancellationTokenSource = null;
        var request = await RunOnOwnerAsync<FilterRequest?>(() =>
        {
            if (((IViewModel)this).Metadata.ViewDestroyed)
            {
                return null;
            }

            InvalidateOrderedFilteredDeviceIds();
            lock (filterRequestLock)
            {
                previousCancellationTokenSource = filterCancellationTokenSource;
                var cancellationTokenSource = new CancellationTokenSource();
                filterCancellationTokenSource = cancellationTokenSource;
                return new FilterRequest(filterGeneration,
                    CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken, cancellationTokenSource.Token));
            }
        });

        previousCancellationTokenSource?.Cancel();
        previousCancellationTokenSource?.Dispose();
        return request;
    }

    private FilterRequest CaptureCurrentFilterRequest(CancellationToken ct)
    {
        lock (filterRequestLock)
        {
            return CreateFilterRequest(filterGeneration, ct);
        }
    }

    /// <summary>
    /// Links to the interactive source when one exists, so cancelling an interactive request also
    /// stops event-driven and paging work that captured it.
    /// </summary>
    private FilterRequest CreateFilterRequest(long generation, CancellationToken ct)
    {
        if (filterCancellationTokenSource != null)
        {
            return new FilterRequest(generation,
                CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken, filterCancellationTokenSource.Token));
        }

        return new FilterRequest(generation, CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken));
    }

    /// <summary>
    /// Used for programmatic segment changes that carry an already-reserved generation instead of
    /// the current one.
    /// </summary>
    private FilterRequest CaptureFilterRequest(long generation, CancellationToken ct)
    {
        lock (filterRequestLock)
        {
            return CreateFilterRequest(generation, ct);
        }
    }

    /// <summary>
    /// All state publishing goes through MainThreadHelper, so list and reactive property changes
    /// happen on the main thread.
    /// </summary>
    private Task<T> RunOnOwnerAsync<T>(Func<T> func)
    {
        ArgumentNullException.ThrowIfNull(func);
        return MainThreadHelper.RunOnMainThreadAsync(func);
    }

    private Task RunOnOwnerAsync(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        return MainThreadHelper.RunOnMainThreadAsync(() =>
        {
            action();
            return true;
        });
    }

    /// <summary>
    /// An id of -1 means the view was destroyed, so the operation is skipped entirely.
    /// </summary>
    private async Task RunWithLoadingAsync(Func<Task> operation)
    {
        var operationId = await BeginLoadingOperationAsync();
        if (operationId < 0)
        {
            return;
        }

        try
        {
            await operation();
        }
        finally
        {
            await EndLoadingOperationAsync(operationId);
        }
    }

    /// <summary>
    /// Returns default, which is null for reference results, when the view is destroyed; callers
    /// treat that like a stale result.
    /// </summary>
    private async Task<T> RunWithLoadingAsync<T>(Func<Task<T>> operation)
    {
        var operationId = await BeginLoadingOperationAsync();
        if (operationId < 0)
        {
            return default;
        }

        try
        {
            return await operation();
        }
        finally
        {
            await EndLoadingOperationAsync(operationId);
        }
    }

    /// <summary>
    /// The generation check and the publish run in the same main-thread callback, so an
    /// invalidation cannot land between them.
    /// </summary>
    private Task<bool> TryPublishOnOwnerAsync(long generation, CancellationToken ct, Action publish) =>
        RunOnOwnerAsync(() =>
        {
            if (!IsCurrentPublication(generation, ct))
            {
                return false;
            }

            publish();
            return true;
        });

    /// <summary>
    /// The newest operation takes over the indicator. For example, if op 5 and then op 6 begin, op
    /// 5 ending leaves IsLoadingMore set and op 6 ending clears it.
    /// </summary>
    private Task<long> BeginLoadingOperationAsync()
    {
        var operationId = Interlocked.Increment(ref loadingOperationSequence);
        return RunOnOwnerAsync(() =>
        {
            if (((IViewModel)this).Metadata.ViewDestroyed)
            {
                return -1;
            }

            lock (filterRequestLock)
            {
                activeLoadingOperationId = operationId;
            }
            IsLoadingMore = true;
            return operationId;
        });
    }

    private Task EndLoadingOperationAsync(long operationId) =>
        RunOnOwnerAsync(() =>
        {
            var isActive = false;
            lock (filterRequestLock)
            {
                isActive = activeLoadingOperationId == operationId;
                if (isActive)
                {
                    activeLoadingOperationId = -1;
                }
            }

            if (isActive)
            {
                IsLoadingMore = false;
            }
        });

    /// <summary>
    /// Invalidates the list, creates a fresh pending setup from the saved segment name and returns
    /// the new generation, or null when the view is destroyed.
    /// </summary>
    private Task<long?> BeginInitializationPublicationAsync() => RunOnOwnerAsync<long?>(() =>
    {
        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return null;
        }

        InvalidateOrderedFilteredDeviceIds();
        lock (filterRequestLock)
        {
            var generation = filterGeneration;
            pendingScreenSetup = new PendingScreenSetup(ScreenParameter?.SegmentName);
            return generation;
        }
    });

    /// <summary>
    /// A publication is current only while the view is alive, its generation equals
    /// filterGeneration and its token is not cancelled.
    /// </summary>
    private bool IsCurrentPublication(long generation, CancellationToken ct = default)
    {
        lock (filterRequestLock)
        {
            return !((IViewModel)this).Metadata.ViewDestroyed && generation == filterGeneration && !ct.IsCancellationRequested;
        }
    }

    /// <summary>
    /// Incrementing the generation and clearing the pending setup under the lock make all
    /// outstanding loads stale; the old source is cancelled outside the lock.
    /// </summary>
    private void CancelAndDisposeFilterRequest()
    {
        CancellationTokenSource previousTokenSource;
        lock (filterRequestLock)
        {
            previousTokenSource = filterCancellationTokenSource;
            filterCancellationTokenSource = null;
            pendingScreenSetup = null;
            filterGeneration += 1;
        }

        previousTokenSource?.Cancel();
        previousTokenSource?.Dispose();
    }

    /// <summary>
    /// Applies parent name and work-activity button state only when the result belongs to the
    /// setup's target segment. It rechecks the generation, the identity of the setup and the target
    /// match before each further step, and clears the setup only if it is still the same instance.
    /// </summary>
    private async Task TryCompletePendingScreenSetupAsync(long generation, CancellationToken ct,
        Segment resultSegment, IEnumerable<DeviceListModel> resultModels)
    {
        await RunOnOwnerAsync(() =>
        {
            if (!IsCurrentPublication(generation, ct)
                || !TryGetPendingScreenSetup(out var setup))
            {
                return;
            }

            var target = ResolveSetupTarget(setup);
            if (!ResultMatchesSetupTarget(resultSegment, target))
            {
                return;
            }

            ParentName = resultModels?.FirstOrDefault()?.RootName;
            if (!IsCurrentPublication(generation, ct)
                || !TryGetPendingScreenSetup(out var currentSetup)
                || !ReferenceEquals(setup, currentSetup))
            {
                return;
            }

            target = ResolveSetupTarget(setup);
            if (!ResultMatchesSetupTarget(resultSegment, target))
            {
                return;
            }

            // The button is built with !HasNoDevices and is enabled only when no drawing report
            // title is stored in the session.
            var currentTitle = hasUserSession.UserSession.Store.Get<string>("SelectedDrawingReportTitle");
            buttonStateManager.SetState(ButtonIdentifier.WorkActivity,
                new ButtonState(!HasNoDevices)
                {
                    Title = currentTitle,
                    IsEnabled = string.IsNullOrWhiteSpace(currentTitle)
                });

            if (!IsCurrentPublication(generation, ct)
                || !TryGetPendingScreenSetup(out currentSetup)
                || !ReferenceEquals(setup, currentSetup)
                || !ResultMatchesSetupTarget(resultSegment, ResolveSetupTarget(setup)))
            {
                return;
            }

            lock (filterRequestLock)
            {
                if (ReferenceEquals(pendingScreenSetup, setup))
                {
                    pendingScreenSetup = null;
                }
            }
        });
    }

    private bool TryGetPendingScreenSetup(out PendingScreenSetup setup)
    {
        lock (filterRequestLock)
        {
            setup = pendingScreenSetup;
            return setup is not null;
        }
    }

    /// <summary>
    /// The user's choice wins over the saved name; an empty name, or one no longer present, falls
    /// back to the first segment, so a saved Faults segment that disappeared yields the first
    /// segment.
    /// </summary>
    private Segment ResolveSetupTarget(PendingScreenSetup setup)
    {
        var targetName = setup.HasUserSegmentChoice ? setup.UserSegmentName : setup.SavedSegmentName;
        return string.IsNullOrEmpty(targetName)
            ? FilterSegments.Items.FirstOrDefault()
            : FilterSegments.Items.FirstOrDefault(it => it.Name == targetName)
              ?? FilterSegments.Items.FirstOrDefault();
    }

    /// <summary>
    /// The selected segment must match the target by name. A null result segment, from the
    /// unsegmented initial load, counts only when the target is the first segment.
    /// </summary>
    private bool ResultMatchesSetupTarget(Segment resultSegment, Segment target)
    {
        return target is not null
               && SelectedSegment?.Name == target.Name
               && (resultSegment?.Name == target.Name
                   || (resultSegment is null && ReferenceEquals(target, FilterSegments.Items.FirstOrDefault())));
    }

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        RunEventDrivenFilterAsync().RunAndForget();
    }

    /// <summary>
    /// Reloads only when the announced activity differs from the cached one, invalidating first so
    /// earlier loads stop publishing.
    /// </summary>
    [Subscribe]
    private void OnWorkActivityDisplay(WorkActivityDisplayEvent @event)
    {
        if (((IViewModel)this).Metadata.ViewDestroyed)
        {
            return;
        }
        
        if (workActivity == @event.WorkActivity)
        {
            return;
        }

        InvalidateOrderedFilteredDeviceIds();
        DataActionExecutor.Run(RefreshAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Null when nothing is selected, so the preserved-order refresh then adds no replacement rows.
    /// </summary>
    private ISet<long> GetSelectedEntityIdReplacementSet()
    {
        return SelectedEntityId <= 0 ? null : new HashSet<long> { SelectedEntityId };
    }

    /// <summary>
    /// Routes search query updates to the base handler on the main thread.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    protected override void OnSearchQueryUpdated(SearchQueryUpdatedEvent @event)
        => base.OnSearchQueryUpdated(@event);

    /// <summary>
    /// Only device synchronizations refresh this list; the selected device is fetched as a
    /// replacement if the reloaded pages no longer include it.
    /// </summary>
    [Subscribe]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        if (((IViewModel)this).Metadata.ViewDestroyed || @event.ActionObject != UpdateActionObject.Device)
        {
            return;
        }

        RunPreservedOrderRefreshAsync(GetSelectedEntityIdReplacementSet()).RunAndForget();
    }
}
