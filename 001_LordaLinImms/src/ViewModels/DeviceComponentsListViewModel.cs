/*
 * Loads one device's components through a data action, groups them by state into filter segments,
 * and shows the components of the selected segment sorted by name. A refresh starts from
 * initialization or from a text filter change. Each refresh takes a generation number under a
 * lock, and only the newest one that is not cancelled, on a view that is not destroyed, publishes
 * its model on the main thread. Publishing rebuilds the segments and picks a segment, and while
 * the view is active that choice drives UpdateFilterSegments, which fills the visible list and the
 * selectable ids. Two commands navigate to bulk update or case creation with the selected
 * component ids.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LordaLin.Imms.Data.Entities;
using ReactiveUI.SourceGenerators;

#pragma warning disable SYSLIB1045

namespace LordaLin.Imms.ViewModels;

public partial class DeviceComponentsListViewModel : ViewModelWithBackStack<DeviceComponentsListViewModel.Parameter>,
    IIsSelectable
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IMessagePresenter messagePresenter;

    /// <summary>
    /// Backs Components and holds only the current segment's items, not the whole model.
    /// </summary>
    private readonly SourceList<DeviceListModel> components = new();
    private readonly SourceList<Segment> filterSegments = new();
    /// <summary>
    /// Gate shared by both lockable commands; it starts at true.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Guards refreshCancellationTokenSource and refreshGeneration, which both the main thread and
    /// Dispose touch.
    /// </summary>
    private readonly Lock refreshRequestLock = new();
    private string? filterText;
    /// <summary>
    /// Stays null until the first refresh publishes; GetDeviceFilterSegments and
    /// UpdateFilterSegments dereference it, so they are only reached after a publish.
    /// </summary>
    private DeviceComponentsListModel model = null!;
    /// <summary>
    /// Token source of the latest interactive refresh only; initialization refreshes never store
    /// one here.
    /// </summary>
    private CancellationTokenSource? refreshCancellationTokenSource;
    /// <summary>
    /// Raised by every refresh start and by cancellation. Example: Initialize takes 1 and typing
    /// then takes 2, so the result for 1 is dropped even if it arrives last.
    /// </summary>
    private long refreshGeneration;
    private long deviceId;
    private Action<long>? onDeviceSynchronized;
    private bool isDrawingOwnedDeviceDetails;

    public DeviceComponentsListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IObjectSelectionManager objectSelectionManager,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter
        ) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        ObjectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        // Both commands run only while CanBulkUpdate is true, and ShowCaseCreate reuses that same
        // flag.
        ShowBulkUpdate = LockableReactiveCommand.CreateFromLockableTask((ct) => DoShowBulkUpdate(ct), canExecuteCommands,
            this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));

        ShowCaseCreate = LockableReactiveCommand.CreateFromLockableTask((ct) => DoShowCaseCreate(ct), canExecuteCommands,
            this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));

        ToggleSelectAllCommand = ReactiveCommand.Create((this as IIsSelectable).ToggleSelectAll);
    }

    public IObservableList<DeviceListModel> Components => components;

    public IObservableList<Segment> FilterSegments => filterSegments;

    public ICollection<long> AllSelectableIds { get; set; } = ArraySegment<long>.Empty;

    public IObjectSelectionManager ObjectSelectionManager { get; }

    public SelectedObjectType SelectedObjectType => SelectedObjectType.Component;

    public ReactiveCommand<Unit, Unit> ShowBulkUpdate { get; }

    public ReactiveCommand<Unit, Unit> ShowCaseCreate { get; }

    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }

    [Reactive]
    public partial Segment SelectedSegment { get; set; }

    [Reactive]
    public partial bool HasNoComponents { get; set; }

    [Reactive]
    public partial bool AreAllSelected { get; set; }

    [Reactive]
    public partial bool ViewReloadToggle { get; set; }

    [Reactive]
    public partial bool CanBulkUpdate { get; set; }

    [Reactive]
    public partial bool DisplayTextFilter { get; set; }

    /// <summary>
    /// A non-interactive refresh, so it neither cancels nor is cancelled by an interactive one;
    /// only its generation can go stale.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default) => RefreshModelsAsync(ct, interactive: false);

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current value on subscribe, so a segment chosen before activation
        // is applied when the view activates.
        this.WhenAnyValue(vm => vm.SelectedSegment).WhereNotNull().ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateFilterSegments)
            .DisposeWith(disposables);

        Observable.FromEventPattern<SelectionEventArgs>(eh => ObjectSelectionManager.SelectionChanged += eh, eh => ObjectSelectionManager.SelectionChanged -= eh)
            .Subscribe(eventPattern => (this as IIsSelectable).OnSelectionChanged(eventPattern.Sender, eventPattern.EventArgs))
            .DisposeWith(disposables);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }
        public Action<long>? OnDeviceSynchronized { get; set; }
        public bool IsDrawingOwnedDeviceDetails { get; set; }
    }

    /// <summary>
    /// deviceId is read by every refresh, so the parameter must be set before Initialize runs.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        this.deviceId = parameter.DeviceId;
        this.onDeviceSynchronized = parameter.OnDeviceSynchronized;
        this.isDrawingOwnedDeviceDetails = parameter.IsDrawingOwnedDeviceDetails;
    }

    /// <summary>
    /// Cancelling first also bumps the generation, so any refresh still running cannot publish into
    /// a disposed view model.
    /// </summary>
    public override void Dispose()
    {
        // Cancel and dispose any in-flight refresh request first.
        CancelAndDisposeRefreshRequest();

        base.Dispose();
        (this as IIsSelectable).DeselectAll();
    }

    public void ShowDeviceDetails(long id)
    {
        // The right frame already shows this device, so no second navigation is started.
        if (Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DeviceDetailsContainerViewModel.Parameter>("RightFrame", out var deviceDetailsParameter)
             && deviceDetailsParameter.EntityId == id)
        {
            return;
        }
        var parameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = id,
            OnDeviceSynchronized = this.onDeviceSynchronized,
            IsDrawingOwnedDeviceDetails = this.isDrawingOwnedDeviceDetails,
            BackStack = ToBackStack()
        };
        // Not awaited; failures of the navigation do not reach the caller.
        Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow)).RunAndForget();
    }

    /// <summary>
    /// When no title matches, null is assigned and WhereNotNull drops it, so the shown list stays
    /// unchanged.
    /// </summary>
    public void UpdateFilter(string tabTitle) =>
        SelectedSegment = FilterSegments.Items.FirstOrDefault(it => it.Title == tabTitle)!;

    public void UpdateTextFilter(string text)
    {
        if (((IViewModel)this).Metadata.ViewDestroyed) return;

        // Changes where both the old and new text are empty or shorter than 3 characters only
        // store the text. Example: "ab" to "a" does not reload, but "abc" to "ab" does, and that
        // reload then sends an empty query.
        if (this.filterText == text || ((String.IsNullOrEmpty(this.filterText) || this.filterText.Length < 3) && (String.IsNullOrEmpty(text) || text.Length < 3)))
        {
            this.filterText = text;
            return;
        }
        this.filterText = text;
        RefreshModelsAsync(DisposeToken, interactive: true).RunAndForget();
    }

    private async Task RefreshModelsAsync(CancellationToken ct, bool interactive)
    {
        var request = interactive
            ? await BeginInteractiveRefreshAsync(ct)
            : await BeginInitializationRefreshAsync(ct);
        // Null means the view was already destroyed when the request was built.
        if (request is null) return;

        try
        {
            // Null or empty text passes as is, 1 or 2 characters become an empty query, and 3 or
            // more are sent unchanged.
            var refreshedModel = await dataActionExecutor.Run(new GetDeviceComponentsListAction
            {
                HasUserSession = hasUserSession,
                DeviceId = deviceId,
                SearchQuery = string.IsNullOrEmpty(filterText) || filterText.Length > 2 ? filterText : string.Empty
            }, request.Value.Token);

            await PublishCurrentRefreshAsync(request.Value, refreshedModel);
        }
        finally
        {
            // Only the linked source is disposed here; the per-request source in the field is
            // disposed by the next interactive refresh or by Dispose.
            request.Value.CancellationTokenSource.Dispose();
        }
    }

    private async Task<RefreshRequest?> BeginInteractiveRefreshAsync(CancellationToken ct)
    {
        CancellationTokenSource? previousCancellationTokenSource = null;
        // Swaps the stored source and raises the generation on the main thread under the lock; the
        // old source is cancelled only after the lock is released.
        var request = await MainThreadHelper.RunOnMainThreadAsync(() =>
        {
            if (((IViewModel)this).Metadata.ViewDestroyed) return default(RefreshRequest?);

            lock (this.refreshRequestLock)
            {
                previousCancellationTokenSource = this.refreshCancellationTokenSource;
                var newCancellationTokenSource = new CancellationTokenSource();
                this.refreshCancellationTokenSource = newCancellationTokenSource;
                var generation = ++this.refreshGeneration;
                // Linked to the caller's token, disposal, and this request's own source, so a
                // later interactive refresh cancels it.
                return new RefreshRequest(generation, CancellationTokenSource.CreateLinkedTokenSource(
                    ct,
                    DisposeToken,
                    newCancellationTokenSource.Token));
            }
        });

        if (previousCancellationTokenSource is not null)
        {
            // Even if the old data action still completes, its publish sees a cancelled token and
            // returns.
            previousCancellationTokenSource.Cancel();
            previousCancellationTokenSource.Dispose();
        }

        return request;
    }

    private Task<RefreshRequest?> BeginInitializationRefreshAsync(CancellationToken ct) =>
        MainThreadHelper.RunOnMainThreadAsync(() =>
    {
        if (((IViewModel)this).Metadata.ViewDestroyed) return default(RefreshRequest?);

        lock (this.refreshRequestLock)
        {
            var generation = ++this.refreshGeneration;
            return new RefreshRequest(generation, CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken));
        }
    });

    private bool IsCurrentRefresh(long generation)
    {
        lock (this.refreshRequestLock)
        {
            // ViewDestroyed is checked together with the generation so that a refresh finishing
            // after destruction is ignored.
            return !((IViewModel)this).Metadata.ViewDestroyed && generation == this.refreshGeneration;
        }
    }

    private Task PublishCurrentRefreshAsync(RefreshRequest request, DeviceComponentsListModel refreshedModel) =>
        MainThreadHelper.RunOnMainThreadAsync(() => PublishCurrentRefresh(request, refreshedModel));

    private void PublishCurrentRefresh(RefreshRequest request, DeviceComponentsListModel refreshedModel)
    {
        if (!IsCurrentRefresh(request.Generation) || request.Token.IsCancellationRequested) return;

        this.model = refreshedModel;
        HasNoComponents = model.Components.Count == 0;
        // Example: a TotalCount of 9 hides the text filter and 10 shows it.
        DisplayTextFilter = model.TotalCount >= 10;
        var segments = GetDeviceFilterSegments();
        filterSegments.Set(segments);
        // Restoring removes the stored name, but the UpdateFilterSegments call that follows the
        // selection saves it again.
        var persistedSegment = RestoreSelectedSegment();
        // Falls back to the first segment, "All", when no name is stored or the stored state no
        // longer has a segment.
        var segment = persistedSegment ?? segments.FirstOrDefault();
        // Segments are new objects on every publish, so this normally assigns and refilters the
        // list after each refresh.
        if (segment is not null && !ReferenceEquals(segment, SelectedSegment))
        {
            SelectedSegment = segment;
        }
    }

    private void CancelAndDisposeRefreshRequest()
    {
        CancellationTokenSource? cancellationTokenSource;
        lock (this.refreshRequestLock)
        {
            cancellationTokenSource = this.refreshCancellationTokenSource;
            this.refreshCancellationTokenSource = null;
            // Raising the generation invalidates every outstanding refresh, including
            // initialization ones, which have no source to cancel.
            ++this.refreshGeneration;
        }

        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();
    }

    private readonly record struct RefreshRequest(long Generation, CancellationTokenSource CancellationTokenSource)
    {
        public CancellationToken Token => CancellationTokenSource.Token;
    }

    /// <summary>
    /// Builds "All" with the total count, then one segment per state that has components, ordered
    /// by the state's Order. Example: two components in state A and one in B give "All (3)", "A
    /// (2)", "B (1)".
    /// </summary>
    private List<Segment> GetDeviceFilterSegments()
    {
        var filterSegments = new List<Segment>
        {
            new()
            {
                Name = AppResources.AllInternal,
                Title = $"{AppResources.All} ({model.Components.Count})"
            }
        };
        // Grouping uses the state objects' own equality, while UpdateFilterSegments matches
        // components by state Id.
        var deviceCounts = model.Components.Items.GroupBy(childDevice => childDevice.State)
            .ToDictionary(grouping => grouping.Key, grouping => grouping.Count());
        filterSegments.AddRange(deviceCounts.OrderBy(it => it.Key.Order)
            .Select(it => new Segment
            {
                Name = it.Key.Name,
                Title = $"{it.Key.Name} ({it.Value})",
                Value = it.Key
            }));
        return filterSegments;
    }

    private void UpdateFilterSegments(Segment segment)
    {
        ArgumentNullException.ThrowIfNull(segment);
        SaveSelectedSegment(segment);

        // The "All" segment has no DeviceState value, so it takes the default branch and keeps
        // every component.
        IReadOnlyList<DeviceListModel> deviceListModels = segment.Value switch
        {
            DeviceState deviceState => model.Components.Items.Where(it => it.State.Id == deviceState.Id).ToList(),
            _ => model.Components.Items.ToList()
        };

        (this as IIsSelectable).UpdateAllSelectableIds([.. deviceListModels.Select(componentModel => componentModel.Id)]);
        // Sorted by ResolveName without regard to case.
        components.Set(deviceListModels.OrderBy(componentModel => componentModel.ResolveName, StringComparer.OrdinalIgnoreCase));
        // Flipping the flag produces a change notification on every refilter, even when the items
        // are equal.
        ViewReloadToggle = !ViewReloadToggle;
    }

    private void SaveSelectedSegment(Segment segment)
    {
        // Uses the same key that RestoreSelectedSegment reads and removes.
        hasUserSession.UserSession.Store.Set("SelectedComponentsListSegmentName", segment.Name);
    }

    private Segment? RestoreSelectedSegment()
    {
        var segmentName = hasUserSession.UserSession.Store.Get<string>("SelectedComponentsListSegmentName", null);
        if (string.IsNullOrEmpty(segmentName)) return null;
        hasUserSession.UserSession.Store.Remove("SelectedComponentsListSegmentName");
        return FilterSegments.Items.FirstOrDefault(it => it.Name == segmentName);
    }

    private async Task DoShowBulkUpdate(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceComponentsListViewShowBulkUpdate", nameof(DoShowBulkUpdate));

        var parameter = new BulkActionViewModel.Parameter
        {
            Entity = BulkActionEntity.Device,
            Ids = ObjectSelectionManager.GetSelected(SelectedObjectType.Component),
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        await Navigator.Navigate<BulkActionViewModel, BulkActionViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
    }

    private async Task DoShowCaseCreate(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceComponentsListViewShowCaseCreate", nameof(DoShowCaseCreate));

        var caseDeviceIds = ObjectSelectionManager.GetSelected(SelectedObjectType.Component);
        // Stops without navigating when CanCreateCases returns false for this number of selected
        // ids.
        if (!await CaseUpdateViewModel.CanCreateCases(messagePresenter, caseDeviceIds.Count, ct))
        {
            return;
        }

        var parameter = new BaseUpdateViewModel.Parameter
        {
            CaseDeviceIds = caseDeviceIds,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        // ReturnExisting reuses an open case editor, unlike the Allow policy used elsewhere here,
        // and the call waits until that view model is initialized.
        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.ReturnExisting), ct)
            .AwaitInitialization();
    }
}
