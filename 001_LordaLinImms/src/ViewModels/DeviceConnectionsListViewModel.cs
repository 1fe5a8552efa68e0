/*
 * Loads the enabled links that start or end at one device and have an enabled provider device,
 * splits them into incoming and outgoing lists, and offers filter segments by provider state.
 * SetParameter must supply DeviceId before Initialize runs RefreshModelsAsync through the data
 * action executor, which fills allConnections, both lists and the segments, then picks a segment.
 * While activated, a change of SelectedSegment runs UpdateFilterSegments, which saves the segment
 * name in the user session store, narrows allConnections by provider state, and refreshes the
 * selectable ids and both lists. Section visibility and header counts follow the lists through
 * subscriptions made in OnActivated. The bulk update and case creation commands act on the links
 * currently selected in ObjectSelectionManager.
 */
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceConnectionsListViewModel : ViewModelWithBackStack<DeviceConnectionsListViewModel.Parameter>, IIsSelectable
{
    /// <summary>
    /// Navigation parameter whose values SetParameter copies into the view model's own properties.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Links match when either their From or their To end is this device.
        /// </summary>
        public long DeviceId { get; set; }

        /// <summary>
        /// Passed on unchanged to the device details view that ShowDeviceDetails opens.
        /// </summary>
        public Action<long>? OnDeviceSynchronized { get; set; }

        public bool IsDrawingOwnedDeviceDetails { get; set; }
    }

    private readonly IDataActionExecutor dataActionExecutor;

    private readonly IHasUserSession hasUserSession;

    private readonly IAnalyticsManager analyticsManager;

    private readonly IMessagePresenter messagePresenter;

    /// <summary>
    /// After a refresh, the first entry is the "All" segment, followed by one segment per provider
    /// state in State.Order.
    /// </summary>
    private readonly SourceList<Segment> filterSegments = new();

    /// <summary>
    /// Setting a non-null value while the view is activated runs UpdateFilterSegments.
    /// </summary>
    [Reactive]
    private Segment? selectedSegment;

    public IObservableList<DeviceLinkModel> IncomingConnections => incomingConnections;

    public IObservableList<DeviceLinkModel> OutgoingConnections => outgoingConnections;

    public IObservableList<Segment> FilterSegments => filterSegments;

    [Reactive]
    private bool hasNoConnections;

    [Reactive]
    private bool areAllSelected;

    [Reactive]
    private bool viewReloadToggle;

    public ICollection<long> AllSelectableIds { get; set; } = [];

    [Reactive]
    private bool canBulkUpdate;

    [Reactive]
    private bool incomingSectionVisible;

    [Reactive]
    private string incomingSectionHeaderString;

    [Reactive]
    private bool outgoingSectionVisible;

    [Reactive]
    private string outgoingSectionHeaderString;

    /// <summary>
    /// Unfiltered result of the last refresh. Each segment filter starts again from this list, so
    /// filters never stack.
    /// </summary>
    private List<DeviceLinkModel> allConnections = [];

    private readonly SourceList<DeviceLinkModel> incomingConnections = new();

    private readonly SourceList<DeviceLinkModel> outgoingConnections = new();

    /// <summary>
    /// The same subject is given to both lockable commands. It starts as true.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);

    public IObjectSelectionManager ObjectSelectionManager { get; }

    public SelectedObjectType SelectedObjectType => SelectedObjectType.Link;

    public long DeviceId { get; set; }

    public Action<long>? OnDeviceSynchronized { get; set; }

    public bool IsDrawingOwnedDeviceDetails { get; set; }

    public ReactiveCommand<Unit, Unit> ShowBulkUpdate { get; }
    public ReactiveCommand<Unit, Unit> ShowCaseCreate { get; }

    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }

    public DeviceConnectionsListViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IHasUserSession hasUserSession,
        IObjectSelectionManager objectSelectionManager,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        ObjectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        // Both commands also depend on CanBulkUpdate, whose changes are delivered on the main
        // thread scheduler.
        ShowBulkUpdate = LockableReactiveCommand.CreateFromLockableTask(DoShowBulkUpdate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));
        ShowCaseCreate = LockableReactiveCommand.CreateFromLockableTask(DoShowCaseCreate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));

        ToggleSelectAllCommand = ReactiveCommand.Create(((IIsSelectable)this).ToggleSelectAll);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // DeviceId should already be set through SetParameter; otherwise the query uses its
        // default value of 0.
        return dataActionExecutor.Run(RefreshModelsAsync, ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        DeviceId = parameter.DeviceId;
        OnDeviceSynchronized = parameter.OnDeviceSynchronized;
        IsDrawingOwnedDeviceDetails = parameter.IsDrawingOwnedDeviceDetails;
    }

    public override void Dispose()
    {
        ((IIsSelectable)this).DeselectAll();
        base.Dispose();
    }

    public void ShowDeviceDetails(long deviceId)
    {
        // If we are already showing these details, no need to do it again
        if (Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DeviceDetailsContainerViewModel.Parameter>(ViewPresenterTags.RightFrameTag, out var currentHeadParameter)
            && currentHeadParameter.EntityId == deviceId)
        {
            return;
        }

        // The current back stack from ToBackStack travels with the parameter, along with the
        // callback and the ownership flag.
        var parameter = new DeviceDetailsContainerViewModel.Parameter
        { EntityId = deviceId, OnDeviceSynchronized = OnDeviceSynchronized, IsDrawingOwnedDeviceDetails = IsDrawingOwnedDeviceDetails, BackStack = ToBackStack() };
        Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // WhenAnyValue emits the current value when subscribed, so a segment chosen during
        // Initialize is applied on activation. Null values are skipped.
        this.WhenAnyValue(vm => vm.SelectedSegment)
            .WhereNotNull()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateFilterSegments)
            .DisposeWith(disposables);

        // Connect emits the initial contents and then each change. The handler reads Count
        // directly, so three incoming links show a visible section with a header ending in "(3)",
        // and zero links hide the section.
        IncomingConnections.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var count = IncomingConnections.Count;
                IncomingSectionVisible = count > 0;
                IncomingSectionHeaderString = $"{AppResources.IncomingConnections} " + $"({count})";
            })
            .DisposeWith(disposables);

        OutgoingConnections.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var count = OutgoingConnections.Count;
                OutgoingSectionVisible = count > 0;
                OutgoingSectionHeaderString = $"{AppResources.OutgoingConnections} " + $"({count})";
            })
            .DisposeWith(disposables);

        // Routes selection manager events to the IIsSelectable handler. The event is unhooked when
        // the activation disposables are disposed.
        Observable.FromEventPattern<SelectionEventArgs>(
                eventHandler => ObjectSelectionManager.SelectionChanged += eventHandler,
                eventHandler => ObjectSelectionManager.SelectionChanged -= eventHandler)
             .Subscribe(eventPattern => ((IIsSelectable)this).OnSelectionChanged(eventPattern.Sender, eventPattern.EventArgs))
             .DisposeWith(disposables);
    }

    public void UpdateFilter(string tabTitle)
    {
        // Matches on Title, which includes the count, such as "Name (2)". An unmatched title sets
        // null, which WhereNotNull ignores, so the lists stay as they were.
        SelectedSegment = FilterSegments.Items.FirstOrDefault(it => it.Title == tabTitle);
    }

    private async Task RefreshModelsAsync(DataContext dc, CancellationToken ct = default)
    {
        // The inner joins drop links whose provider device is disabled or has no matching state
        // row. AsNoTrackingWithIdentityResolution gives one instance per key, so links that share
        // a device share one entity.
        allConnections = (await dc.Set<DeviceLink>()
                .Include(it => it.From.State)
                .Include(it => it.To.State)
                .Where(it => !it.Disabled)
                .Where(it => it.ProviderId.HasValue)
                .Where(it => it.FromId == DeviceId || it.ToId == DeviceId)
                .Join(
                    dc.Set<Device>().Where(provider => !provider.Disabled),
                    deviceLink => deviceLink.ProviderId,
                    provider => provider.Id,
                    (deviceLink, provider) => new { DeviceLink = deviceLink, Provider = provider })
                .Join(
                    dc.Set<DeviceState>(),
                    data => data.Provider.StateId,
                    state => state.Id,
                    (data, state) => new { data.DeviceLink, data.Provider, ProviderState = state })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct))
        .Select(@record => new DeviceLinkModel(@record.DeviceLink, DeviceId))
        .ToList();

        // Reflects the unfiltered count, not the count for the current segment.
        HasNoConnections = allConnections.Count == 0;

        // Shows every link at once. The segment chosen below may narrow the lists again.
        UpdateConnectionsLists(allConnections);

        var deviceIds = allConnections.Select(it => it.Provider).GetIds().ToList();

        var segments = await GetDeviceFilterSegmentsAsync(dc, deviceIds, ct);

        filterSegments.Set(segments);

        // A segment name saved in the user session takes precedence and is consumed on read.
        // Otherwise the first segment, "All", is chosen, but the assignment is skipped when it
        // already equals the current segment, so UpdateFilterSegments does not run again.
        if (RestoreSelectedSegment() is Segment savedSelectedSegment)
        {
            SelectedSegment = savedSelectedSegment;
        }
        else if (segments.FirstOrDefault() is Segment selectedSegment && selectedSegment is not null && selectedSegment != SelectedSegment)
        {
            SelectedSegment = selectedSegment;
        }
    }

    /// <summary>
    /// Returns "All" first, then one segment per named state of the given devices, with a count for
    /// each.
    /// </summary>
    private static async Task<ICollection<Segment>> GetDeviceFilterSegmentsAsync(DbContext dc, ICollection<long> deviceIds, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(deviceIds, nameof(deviceIds));
        ct.ThrowIfCancellationRequested();

        // Devices without a named state, type or state machine are dropped by the inner joins.
        // Devices still in their machine's default initial state are dropped by the Where clause.
        var stateSegments = await dc.Set<Device>()
                .Where(it => deviceIds.Contains(it.Id))
                .Join(
                    dc.Set<DeviceState>().Where(it => !string.IsNullOrWhiteSpace(it.Name)),
                    device => device.StateId,
                    state => state.Id,
                    (device, state) => new { Device = device, State = state })
                .Join(
                    dc.Set<DeviceType>(),
                    data => data.Device.TypeId,
                    type => type.Id,
                    (data, type) => new { data.Device, data.State, Type = type })
                .Join(
                    dc.Set<DeviceStateMachine>(),
                    data => data.Type.MachineId,
                    machine => machine.Id,
                    (data, machine) => new { data.Device, data.State, Machine = machine })
                .Where(it => it.State.Id != it.Machine.DefaultInitialStateId)
                .Select(data => new { data.State, data.Device })
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

        // Grouping by the State entity relies on identity resolution to collapse equal rows into
        // one key. For example, two devices in state X and one in state Y give the titles "X (2)"
        // and "Y (1)".
        var stateSegmentsWithCount = stateSegments
                .GroupBy(@record => @record.State)
                .ToDictionary(grouping => grouping.Key, grouping => grouping.Count())
                .OrderBy(entry => entry.Key.Order)
                .Select(entry => new Segment
                {
                    Name = entry.Key.Name,
                    Title = $"{entry.Key.Name} ({entry.Value})",
                    Value = entry.Key
                })
                .ToList();

        // "All" has no Value, so UpdateFilterSegments takes its default arm. Its count covers
        // every id passed in, including devices left out of the state segments.
        stateSegmentsWithCount.Insert(0, new Segment { Name = "All", Title = $"{AppResources.All} ({deviceIds.Count})" });

        return stateSegmentsWithCount;
    }

    private void UpdateFilterSegments(Segment segment)
    {
        ArgumentNullException.ThrowIfNull(segment, nameof(segment));

        SaveSelectedSegment(segment);

        // Only a DeviceState value filters, by comparing the provider's State.Id. Anything else
        // keeps allConnections. The provider ids of the result then become the selectable ids.
        var filteredDevices = segment.Value switch
        {
            DeviceState state => allConnections
                .Where(it => it.Provider.State.Id == state.Id)
                .ToList(),
            _ => allConnections
        };

        ((IIsSelectable)this).UpdateAllSelectableIds(filteredDevices.Select(it => it.Provider.Id).ToList());

        UpdateConnectionsLists(filteredDevices);
    }

    private void UpdateConnectionsLists(List<DeviceLinkModel> connections)
    {
        // Each list is replaced as a whole with Set, which updates the header subscriptions from
        // OnActivated.
        incomingConnections.Set(OrderDeviceLinkModels(connections.Where(it => it.Incoming)));
        outgoingConnections.Set(OrderDeviceLinkModels(connections.Where(it => !it.Incoming)));
    }

    private static IOrderedEnumerable<DeviceLinkModel> OrderDeviceLinkModels(IEnumerable<DeviceLinkModel> connections)
    {
        // Sorts by provider name, ignoring case, then by link name with the default comparer.
        return connections
            .OrderBy(model => model.Provider.ResolveName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(model => model.Name);
    }

    private void SaveSelectedSegment(Segment segment)
    {
        // Must match the key used in RestoreSelectedSegment.
        const string SelectedComponentsListSegmentNameKey = "SelectedComponentsListSegmentName";

        // Stored by Name rather than Title, so the match still holds after the counts change.
        hasUserSession.UserSession.Store.Set(SelectedComponentsListSegmentNameKey, segment.Name);
    }

    private Segment? RestoreSelectedSegment()
    {
        const string SelectedComponentsListSegmentNameKey = "SelectedComponentsListSegmentName";

        var segmentName = hasUserSession.UserSession.Store.Get<string>(SelectedComponentsListSegmentNameKey);
        if (string.IsNullOrEmpty(segmentName))
        {
            return null;
        }

        // Removed once read, even when no segment matches, so a saved choice is applied at most
        // once.
        hasUserSession.UserSession.Store.Remove(SelectedComponentsListSegmentNameKey);

        return FilterSegments.Items.FirstOrDefault(it => it.Name == segmentName);
    }

    private async Task DoShowBulkUpdate(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceConnectionsListViewShowBulkUpdate", nameof(DoShowBulkUpdate));

        // The back stack is kept only on Android phones. Otherwise an empty stack is sent.
        var parameter = new BulkActionViewModel.Parameter
        {
            Entity = BulkActionEntity.Device,
            Ids = ObjectSelectionManager.GetSelected(SelectedObjectType),
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };
        await Navigator.Navigate<BulkActionViewModel, BulkActionViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    private async Task DoShowCaseCreate(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "DeviceConnectionsListViewShowCaseCreate", nameof(DoShowCaseCreate));

        var caseDeviceIds = ObjectSelectionManager.GetSelected(SelectedObjectType);
        // Stops without navigating when CanCreateCases returns false for this number of selected
        // ids.
        if (!await CaseUpdateViewModel.CanCreateCases(messagePresenter, caseDeviceIds.Count, ct))
        {
            return;
        }

        var parameter = new CaseUpdateViewModel.Parameter
        {
            CaseDeviceIds = caseDeviceIds,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        };

        // Uses the ReturnExisting duplicate policy and waits for the target view model to finish
        // initializing.
        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting), ct)
            .AwaitInitialization();
    }
}
