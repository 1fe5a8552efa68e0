/*
 * Runs a paged, filterable device list screen. Contract, location, status, type and system id
 * sets, plus four column text filters, are turned into a GetDeviceListModelsAction for each page
 * of 100 rows, and the results go into the observable Devices list. Each page-0 reload increments
 * scopeGeneration, so results from older reloads or load-more calls that finish late are dropped
 * instead of being mixed in. Device sync events are batched through a lock-guarded queue that
 * re-reads every loaded page and keeps the current row order. Filters are saved to and restored
 * from the screen parameter as sync ids, and selection is shared through ObjectSelectionManager.
 */
using System.Collections;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class DeviceListViewModel : ScreenViewModelWithContractFilter<DeviceListViewModel.Parameter>, IIsSelectable, IExportableListViewModel, IHasGoToOptions
{
    /// <summary>
    /// Screen parameter. A nonzero LocationId becomes the only location filter in SetParameter.
    /// </summary>
    public sealed class Parameter : BaseScreenParameter
    {
        public long LocationId { get; init; }

        /// <summary>
        /// After the base accessibility check, resets SidebarId to 0 when no Device has that sync
        /// id, so a restored sidebar never points at a device that no longer exists.
        /// </summary>
        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            await base.UpdateAccessibility(dc, systemAccessible, ct);

            // An inaccessible screen skips the existence query entirely.
            if (!IsAccessible) return;

            if (!await EntityExistsBySyncIdAsync<Device>(dc, SidebarId, ct))
                SidebarId = 0;
        }
    }

    /// <summary>
    /// Chooses which of the four stored filter texts UpdateTextFilter writes.
    /// </summary>
    public enum SearchColumn
    {
        Name,
        Type,
        System,
        Status
    }

    /// <summary>
    /// Backing list. A page-0 load replaces it whole, LoadMoreAsync appends to it, and a
    /// synchronized refresh merges into it in place.
    /// </summary>
    private readonly SourceList<DeviceListModel> devices = new();
    public IObservableList<DeviceListModel> Devices => devices;

    public IObjectSelectionManager ObjectSelectionManager { get; }
    public SelectedObjectType SelectedObjectType { get; }
    public ICollection<long> AllSelectableIds { get; set; }
    /// <summary>
    /// Shared can-execute gate passed to each lockable command. It starts true.
    /// </summary>
    private BehaviorSubject<bool> canExecuteCommands = new(true);
    private readonly IHasUserSession hasUserSession;
    private readonly IMessagePresenter messagePresenter;
    private bool initialized;
    public ExportListType ExportListType => ExportListType.DeviceList;

    /// <summary>
    /// Local ids for the location, status, type and system filters. CreateDeviceListModelsAction
    /// reads them, and UpdateRecentScreenDataAsync stores them as sync ids.
    /// </summary>
    private HashSet<long> locationIds = [];
    private HashSet<long> stateIds = [];
    private HashSet<long> typeIds = [];
    private HashSet<long> systemIds = [];
    /// <summary>
    /// Resolved location name used by GenerateScreenName. It is refreshed after each list load.
    /// </summary>
    private string locationName;
    /// <summary>
    /// Each full load or order-preserving refresh cancels this source and replaces it, so a newer
    /// load stops the one still running.
    /// </summary>
    private CancellationTokenSource filterCancellationTokenSource;
    /// <summary>
    /// This lock guards the pending ids, the pending flag and the processing flag of the
    /// synchronized-refresh queue.
    /// </summary>
    private readonly Lock synchronizedDeviceRefreshLock = new();
    private readonly HashSet<long> pendingSynchronizedRefreshReplacementIds = [];
    private bool hasPendingSynchronizedRefresh;
    private bool isProcessingSynchronizedRefresh;

    /// <summary>
    /// Titles start at these fixed labels. GenerateScreenName compares against the same literals to
    /// decide which parts to append.
    /// </summary>
    [Reactive] private string contractButtonTitle = "Contract";
    [Reactive] private string locationButtonTitle = "Location";
    [Reactive] private string stateButtonTitle = "Status";
    [Reactive] private string typeButtonTitle = "Type";
    [Reactive] private string systemButtonTitle = "System";
    [Reactive] private EntityListSummaryBarModel summaryBarModel;
    [Reactive] private bool hasNoDevices;
    [Reactive] private string noDevicesText;
    [Reactive] private bool areAllSelected;
    [Reactive] private bool viewReloadToggle;
    [Reactive] private bool canBulkUpdate;

    private string nameFilterText;
    private string typeFilterText;
    private string topSystemFilterText;
    private string statusFilterText;

    /// <summary>
    /// A page that returns exactly this many rows sets CanLoadMore.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Index of the last page that was loaded into the list.
    /// </summary>
    private int currentPage;
    /// <summary>
    /// Incremented by each page-0 DoFilterListAsync. Loads capture it and drop their results if it
    /// has changed by the time they finish.
    /// </summary>
    private int scopeGeneration;

    public int SelectedIndex => GetSelectedIndex(Devices.Items);
    public int ScrollPosition => ScreenParameter.ScrollPosition;

    public ReactiveCommand<Unit, Unit> ShowContractPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowLocationPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowStatePickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowTypePickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowSystemPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowBulkUpdateCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowCaseCreateCommand { get; }
    public ReactiveCommand<long, Unit> ShowDeviceDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ToggleSelectAllCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersToDefaultCommand { get; }

    public DeviceListViewModel(
        IViewModelNavigator navigator,
        IRecentScreenManager recentScreenManager,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IFavoriteScreenManager favoriteScreenManager,
        IHasUserSession hasUserSession,
        IMessagePresenter messagePresenter,
        IObjectSelectionManager objectSelectionManager
    ) : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        ObjectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));

        // Every picker and navigation command shares the canExecuteCommands gate.
        ShowContractPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowContractPickerAsync, canExecuteCommands);
        ShowLocationPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowLocationPickerAsync, canExecuteCommands);
        ShowStatePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowStatePickerAsync, canExecuteCommands);
        ShowTypePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowTypePickerAsync, canExecuteCommands);
        ShowSystemPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSystemPickerAsync, canExecuteCommands);
        // Bulk update and case creation also require CanBulkUpdate, observed on the main thread.
        ShowBulkUpdateCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowBulkUpdate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));
        ShowCaseCreateCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowCaseCreate, canExecuteCommands, this.WhenAnyValue(vm => vm.CanBulkUpdate).ObserveOn(RxApp.MainThreadScheduler));
        ShowDeviceDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(ShowDeviceDetailsAsync, canExecuteCommands);
        // Seeds CanBulkUpdate from the selection already held by the manager, so the two bulk
        // commands start enabled when something is already selected.
        CanBulkUpdate = ObjectSelectionManager.GetSelected(SelectedObjectType).Any();
        ToggleSelectAllCommand = ReactiveCommand.Create(((IIsSelectable)this).ToggleSelectAll);
        ResetFiltersToDefaultCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetFiltersToDefaultAsync, canExecuteCommands);
    }

    /// <summary>
    /// DataActionExecutor supplies the DataContext that InitializeViewModelAsync uses.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default)
    {
        return DataActionExecutor.Run(InitializeViewModelAsync, ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // A zero LocationId leaves any existing location filter untouched.
        if (parameter.LocationId != 0)
            locationIds = [parameter.LocationId];
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Runs only once. The initialized flag also gates UpdateRecentScreenDataAsync and the
        // early return in ShowDeviceDetailsAsync.
        if (initialized) return;

        // The sidebar refresh and the container display event are fire-and-forget, so view
        // creation does not wait for them.
        if (CanUpdateEntityDetails()) RefreshDeviceDetailsAsync(DisposeToken).RunAndForget();
        EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, GetType())).RunAndForget();
        initialized = true;
    }

    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        ((IExportableListViewModel)this).OnDisplayExport(EventBus, false);
        // Cancels any in-flight filter load before the base class tears the view down.
        CancelAndDisposeFilterToken();
        base.OnViewDestroyed(flags);
    }

    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        ((IExportableListViewModel)this).OnDisplayExport(EventBus, true);
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The SelectionChanged subscription lasts only while the screen is activated, because it
        // is disposed with the activation disposables.
        Observable.FromEventPattern<SelectionEventArgs>(
            h => ObjectSelectionManager.SelectionChanged += h,
            h => ObjectSelectionManager.SelectionChanged -= h
        ).Subscribe(eventPattern => ((IIsSelectable)this).OnSelectionChanged(eventPattern.Sender, eventPattern.EventArgs)).DisposeWith(disposables);
    }

    public override void Dispose()
    {
        ((IIsSelectable)this).DeselectAll();
        base.Dispose();
    }

    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        // The IsLoadingMore check stops a second load-more from starting while a load is in
        // progress.
        if (!CanLoadMore || IsLoadingMore) return;

        // Captures the generation at the start. For example, while page 3 loads under generation
        // 5, a filter change moves scopeGeneration to 6, and the page-3 rows are then discarded
        // instead of being appended.
        var generation = scopeGeneration;
        // The linked token lets either the caller or screen disposal cancel the load.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
        var model = await DataActionExecutor.Run(
            (dc, ct) => LoadDeviceListAsync(dc, currentPage + 1, null, generation, ct),
            cts.Token
        );
        if (generation != scopeGeneration) return;
        devices.Edit(it => it.AddRange(model.Models));
    }

    public async Task<BaseExportModel> DoExportItemsAsync(DataContext dc, ExportConfiguration config, CancellationToken ct = default)
    {
        // The CSV export rows come from a page -1 load, so paging state and selectable ids stay
        // unchanged.
        return config switch
        {
            CsvExportConfiguration => new CsvExportModel
            {
                Title = AppResources.Devices,
                Items = [.. await GetExportableDevicesAsync(dc, config, ct)]
            },
            PdfExportConfiguration => throw new NotImplementedException(nameof(config)),
            _ => throw new ArgumentOutOfRangeException(nameof(config))
        };
    }

    public void UpdateTextFilter(string filterText, SearchColumn searchColumn)
    {
        // The change test uses the previously stored text for the column before that text is
        // overwritten below.
        var shouldUpdateList = searchColumn switch
        {
            SearchColumn.Name => GetShouldUpdateList(nameFilterText, filterText),
            SearchColumn.Type => GetShouldUpdateList(typeFilterText, filterText),
            SearchColumn.System => GetShouldUpdateList(topSystemFilterText, filterText),
            SearchColumn.Status => GetShouldUpdateList(statusFilterText, filterText),
            _ => throw new ArgumentOutOfRangeException(nameof(searchColumn), searchColumn, null)
        };

        // The new text is always stored, even when no reload follows, so the next comparison and
        // the next query use it.
        nameFilterText = searchColumn == SearchColumn.Name ? filterText : nameFilterText;
        typeFilterText = searchColumn == SearchColumn.Type ? filterText : typeFilterText;
        topSystemFilterText = searchColumn == SearchColumn.System ? filterText : topSystemFilterText;
        statusFilterText = searchColumn == SearchColumn.Status ? filterText : statusFilterText;

        if (!shouldUpdateList) return;

        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;

        // Fire-and-forget page-0 reload tied to the screen's lifetime.
        DataActionExecutor.Run(
            async (dc, ct) => { await DoFilterListAsync(dc, 0, ct); },
            DisposeToken
        ).RunAndForget();
    }

    public void UpdateScrollPosition(int scrollPosition)
    {
        // Writes only when the value actually changes.
        if (ScreenParameter.ScrollPosition == scrollPosition) return;
        ScreenParameter.ScrollPosition = scrollPosition;
    }

    protected override string GenerateScreenName()
    {
        // Starts from the container name plus the plural label, then appends a part for each
        // contract, location, status or type filter that is away from its default label. The
        // system filter is never included.
        var sb = new System.Text.StringBuilder(ScreenParameter.DeviceContainer.Name + " " + AppResources.Devices);

        if (ContractButtonTitle != "Contract") sb.Append($" for {ContractButtonTitle}");
        if (locationName != "Location") sb.Append($" at {locationName}");
        // A status title such as "Active" gets the singular label appended ("with Active Status").
        // A title that already ends with the plural label, such as a count of statuses, is used as
        // is.
        if (StateButtonTitle != "Status")
            sb.Append(StateButtonTitle.EndsWith(AppResources.Statuses) ? $" with {StateButtonTitle}" : $" with {StateButtonTitle} {AppResources.Status}");
        if (TypeButtonTitle != "Type")
            sb.Append(TypeButtonTitle.EndsWith(AppResources.Types) ? $" of {TypeButtonTitle}" : $" of {TypeButtonTitle} {AppResources.Type}");

        return sb.ToString();
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Saves only after the first view creation and the first load, when saving is enabled, and
        // never for a transient parameter.
        if (!initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter.IsTransientScreenParameter) return;

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // SidebarId and filters are stored as sync ids. RestoreFiltersFromParameterAsync reads
            // the same five keys back into local ids.
            ScreenParameter.SidebarId = await GetSelectedDeviceSyncId(dc, SelectedEntityId, ct);
            ScreenParameter.Filters = new Dictionary<string, ISet<long>>
            {
                { "Contract", (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, ContractIds, ct)).ToHashSet() },
                { "Location", (await IdToSyncIdConverter.GetSyncIds<Location>(dc, locationIds, ct)).ToHashSet() },
                { "Status", (await IdToSyncIdConverter.GetSyncIds<DeviceState>(dc, stateIds, ct)).ToHashSet() },
                { "Type", (await IdToSyncIdConverter.GetSyncIds<DeviceType>(dc, typeIds, ct)).ToHashSet() },
                { "System", (await IdToSyncIdConverter.GetSyncIds<Device>(dc, systemIds, ct)).ToHashSet() }
            };
        }, ct);

        // Persists the state only after the asynchronous conversion has finished.
        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
        // Uses the same keys as the saved filters but keeps local ids without conversion. The
        // dictionary holds references to the current sets, not copies of them.
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>
        {
            { "Contract", ContractIds },
            { "Location", locationIds },
            { "Status", stateIds },
            { "Type", typeIds },
            { "System", systemIds }
        };
    }

    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Order matters: the production cell filter and the restored filters must be in place
        // before SetupScreen and the first page-0 query use them.
        await base.InitializeViewModelAsync(dc, ct);
        await UpdateProductionCellFilter(dc, null, ct);
        await RestoreFiltersFromParameterAsync(dc, ct);
        SetupScreen();
        await DoFilterListAsync(dc, 0, ct);
    }

    /// <summary>
    /// Loads one page and replaces the whole list. It also sets summary, location name, favorite
    /// state, Loaded and the empty-list text.
    /// </summary>
    private async Task DoFilterListAsync(DataContext dc, int page, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Only page 0 starts a new generation. For example, with scopeGeneration at 4, a page-0
        // call uses 5, while another page keeps 4.
        var generation = page == 0 ? ++scopeGeneration : scopeGeneration;
        // Cancels the previous filter load so only this request keeps running.
        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);

        var model = await LoadDeviceListAsync(dc, page, null, generation, cts.Token);

        // A newer reload has started, so the list and summary are left for it to set.
        if (generation != scopeGeneration) return;

        SummaryBarModel = model.SummaryBarModel;
        devices.Set(model.Models);
        var location = string.IsNullOrWhiteSpace(LocationButtonTitle) ? "Location" : LocationButtonTitle;
        locationName = await PickerTitleResolver.GetHierarchicalEntityName<Location>(dc, locationIds, location, cts.Token);

        // The favorite check runs on every load after the first one, but not on the initial load.
        if (Loaded) ToggleFavoriteIfNeeded();

        Loaded = true;

        // An empty list with a summary shows the plain message when nothing is hidden by filters.
        // When some items are hidden, a hint to change filters is added.
        HasNoDevices = !devices.Items.Any();
        NoDevicesText = HasNoDevices && SummaryBarModel != null
            ? model.SummaryBarModel.HiddenByFiltersItemsCount == 0
                ? AppResources.NoDevicesMatchFilteringCriteria
                : $"{AppResources.NoDevicesMatchFilteringCriteria}. {AppResources.UpdateFiltersToViewMore}"
            : string.Empty;
    }

    /// <summary>
    /// Refreshes without any replacement ids.
    /// </summary>
    private async Task RefreshLoadedDeviceListPreservingOrderAsync(DataContext dc, CancellationToken ct = default)
    {
        await RefreshLoadedDeviceListPreservingOrderAsync(dc, null, ct);
    }

    /// <summary>
    /// Re-reads every currently loaded page instead of just page 0, so scroll depth and row order
    /// survive a sync. It does not change scopeGeneration. Ids in replacementIds are passed to
    /// SetPreservingCurrentOrder along with the new models.
    /// </summary>
    private async Task RefreshLoadedDeviceListPreservingOrderAsync(DataContext dc, ISet<long> replacementIds, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var loadedItemCount = devices.Items.Count();
        // With nothing loaded there is no order to keep, so it falls back to a normal page-0 load.
        if (loadedItemCount == 0)
        {
            await DoFilterListAsync(dc, 0, ct);
            return;
        }

        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);

        // A null model means a page load returned nothing, and the list is left as it was.
        var model = await LoadLoadedDevicePagesAsync(dc, loadedItemCount, cts.Token);
        if (model == null)
            return;

        // Fetches by id any replacement devices that GetMissingReplacementIds reports are absent
        // from the reloaded pages, and adds them to the model before the merge.
        await AddMissingReplacementDevicesAsync(dc, model, replacementIds, cts.Token);

        SummaryBarModel = model.SummaryBarModel;
        devices.SetPreservingCurrentOrder(model.Models ?? [], replacementIds);
        var location = string.IsNullOrWhiteSpace(LocationButtonTitle) ? "Location" : LocationButtonTitle;
        locationName = await PickerTitleResolver.GetHierarchicalEntityName<Location>(dc, locationIds, location, cts.Token);

        if (Loaded) ToggleFavoriteIfNeeded();

        Loaded = true;

        HasNoDevices = !devices.Items.Any();
        NoDevicesText = HasNoDevices && SummaryBarModel != null
            ? model.SummaryBarModel.HiddenByFiltersItemsCount == 0
                ? AppResources.NoDevicesMatchFilteringCriteria
                : $"{AppResources.NoDevicesMatchFilteringCriteria}. {AppResources.UpdateFiltersToViewMore}"
            : string.Empty;
    }

    private async Task<DeviceListDataModel> LoadLoadedDevicePagesAsync(
        DataContext dc,
        int loadedItemCount,
        CancellationToken ct)
    {
        // Pages to re-read: the larger of currentPage + 1 and ceil(loaded / 100), with a minimum
        // of 1. For example, 250 loaded rows with currentPage 2 gives max(3, 3) = 3, so pages 0 to
        // 2 are read. 50 rows with currentPage 0 gives 1 page.
        var pageCount = Math.Max(currentPage + 1, Math.Max(1, (int)Math.Ceiling(loadedItemCount / (double)PageSize)));
        var programModels = new List<DeviceListModel>();
        DeviceListDataModel summaryModel = null;
        ICollection<long> exportableIds = ArraySegment<long>.Empty;
        var hasTotalDevices = false;

        for (var page = 0; page < pageCount; page++)
        {
            // No generation is passed here, so each page updates currentPage and CanLoadMore, and
            // page 0 resets the selectable ids.
            var model = await LoadDeviceListAsync(dc, page, ct: ct);
            if (model == null)
                return null;

            if (summaryModel == null)
                summaryModel = model;

            // The DeviceIds from the last page that has them win. HasTotalDevices becomes true if
            // any page reports it.
            exportableIds = model.DeviceIds ?? exportableIds;
            hasTotalDevices |= model.HasTotalDevices;
            programModels.AddRange(model.Models ?? []);

            // A short page means no further rows exist, so later pages are skipped.
            if ((model.Models?.Count ?? 0) < PageSize)
                break;
        }

        if (summaryModel == null)
            return null;

        // Summary and exportable models come from the first page. The rows are the pages
        // concatenated in order.
        return new DeviceListDataModel
        {
            SummaryBarModel = summaryModel.SummaryBarModel,
            DeviceIds = exportableIds,
            HasTotalDevices = hasTotalDevices,
            Models = programModels,
            ExportableModels = summaryModel.ExportableModels ?? []
        };
    }

    private async Task AddMissingReplacementDevicesAsync(DataContext dc, DeviceListDataModel model, ISet<long> replacementIds, CancellationToken ct)
    {
        // Returns right away when the helper reports no replacement ids to add.
        var missingReplacementIds = devices.GetMissingReplacementIds(model.Models ?? [], replacementIds);
        if (missingReplacementIds.Count == 0) return;

        var replacementModels = await LoadDeviceListModelsByIdsAsync(dc, missingReplacementIds, ct);
        if (replacementModels.Count == 0) return;
        // Only models whose ids were requested are added to the merged list.
        model.Models.AddRange(replacementModels.Where(replacementModel => missingReplacementIds.Contains(replacementModel.Id)));
    }

    private async Task<ICollection<DeviceListModel>> LoadDeviceListModelsByIdsAsync(
        DataContext dc,
        ISet<long> deviceIds,
        CancellationToken ct)
    {
        // Page -1 with explicit ids loads those devices without touching paging state or
        // selectable ids.
        var model = await CreateDeviceListModelsAction(-1, null, deviceIds).Execute(dc, ct);
        return model?.Models ?? [];
    }

    /// <summary>
    /// Core loader used by every list load. It sets IsLoadingMore, runs the query, and updates
    /// paging state only when the result is still current.
    /// </summary>
    private async Task<DeviceListDataModel> LoadDeviceListAsync(
        DataContext dc,
        int page,
        ExportConfiguration config,
        int? generation,
        CancellationToken ct)
    {
        IsLoadingMore = true;

        try
        {
            var model = await CreateDeviceListModelsAction(page, config).Execute(dc, ct);

            // A stale generation still returns the model to the caller, but leaves the paging
            // state and selectable ids to the newer load.
            if (generation.HasValue && generation.Value != scopeGeneration) return model;

            // Page -1 (export or by-id loads) leaves the paging state and the selectable ids alone.
            if (page == -1) return model;

            currentPage = page;
            // CanLoadMore is true only when a full page came back. If exactly 100 rows exist, the
            // next load-more returns 0 rows and sets it to false.
            CanLoadMore = model.Models.Count == PageSize;

            // Only page 0 replaces the selectable ids, using the full DeviceIds set from the query
            // instead of just the loaded rows.
            if (page == 0) ((IIsSelectable)this).UpdateAllSelectableIds(model.DeviceIds);

            return model;
        }
        finally
        {
            // A stale load does not clear IsLoadingMore, because a newer load still owns that
            // flag.
            if (!generation.HasValue || generation.Value == scopeGeneration)
                IsLoadingMore = false;
        }
    }

    /// <summary>
    /// Public overload with no generation check, used by export and by the order-preserving
    /// refresh.
    /// </summary>
    public async Task<DeviceListDataModel> LoadDeviceListAsync(
        DataContext dc,
        int page,
        ExportConfiguration config = null,
        CancellationToken ct = default)
    {
        return await LoadDeviceListAsync(dc, page, config, null, ct);
    }

    /// <summary>
    /// Explicit deviceIds win. Otherwise a CSV device-list export limited to selected items uses
    /// the current selection, and any other case passes an empty list. An empty contract set falls
    /// back to DefaultContractIds, and a container without SystemId sends 0.
    /// </summary>
    private GetDeviceListModelsAction CreateDeviceListModelsAction(int page, ExportConfiguration config, ICollection<long> deviceIds = null)
        => new()
        {
            DeviceId = ScreenParameter.DeviceContainer.SystemId ?? 0,
            DeviceIds = deviceIds?.ToList() ?? (config is CsvExportDeviceListConfiguration { OnlySelectedItems: true } ? ObjectSelectionManager.GetSelected(SelectedObjectType).ToList() : []),
            ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,
            LocationIds = locationIds,
            ContractIds = ContractIds.Count == 0 ? DefaultContractIds : ContractIds,
            StateIds = stateIds,
            TypeIds = typeIds,
            SystemIds = systemIds,
            Page = page,
            PageSize = PageSize,
            UserId = hasUserSession.UserSession.UserId,
            NameSearchQuery = FilterTextToSearchQuery(nameFilterText),
            TypeSearchQuery = FilterTextToSearchQuery(typeFilterText),
            StatusSearchQuery = FilterTextToSearchQuery(statusFilterText),
            TopSystemSearchQuery = FilterTextToSearchQuery(topSystemFilterText),
            ExportConfig = config,
            HasUserSession = hasUserSession
        };

    /// <summary>
    /// Text of 1 or 2 characters becomes empty, so no column search is applied. Null, empty or 3+
    /// characters pass unchanged. For example, "ab" becomes "" and "abc" stays "abc".
    /// </summary>
    private static string FilterTextToSearchQuery(string filterText)
    {
        if (!string.IsNullOrEmpty(filterText) && filterText.Length <= 2) return string.Empty;
        return filterText;
    }

    /// <summary>
    /// Does nothing on a phone. Otherwise it either redisplays saved go-to options, reopens the
    /// details of the selected device if that device is in the loaded rows, or closes the right
    /// frame and hides the sidebar.
    /// </summary>
    private async Task RefreshDeviceDetailsAsync(CancellationToken ct)
    {
        if (AppDeviceIdiom.IsPhone) return;

        if (hasUserSession.UserSession.Store.ContainsKey("ShowGoToDetails") &&
            Navigator.ViewPresenter.FindRecoverableBackStackHeadParameterByTag<DeviceGoToContainerViewModel.Parameter>("RightFrame", out var parameter))
            ((IHasGoToOptions)this).DisplayGoToOptions(Navigator, parameter, ImmutableStack<ViewModelBackStackEntry>.Empty);
        else if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0 && devices.Items.Any(it => it.Id == SelectedEntityId))
            ShowDeviceDetailsAsync(SelectedEntityId, ct).RunAndForget();
        else
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            EventBus.Post(new DisplaySideBarEvent(false)).RunAndForget();
        }
    }

    private async Task ShowDeviceDetailsAsync(long deviceId, CancellationToken ct = default)
    {
        // The selection and the sidebar event are set before the duplicate check, so reselecting
        // the shown device still updates them.
        SelectedEntityId = deviceId;
        EventBus.Post(new DisplaySideBarEvent(true)).RunAndForget();

        // After initialization, navigation is skipped when the right frame already shows this same
        // device.
        if (initialized &&
            Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DeviceDetailsContainerViewModel.Parameter>("RightFrame", out var parameter) &&
            parameter.EntityId == deviceId)
            return;

        var newParameter = new DeviceDetailsContainerViewModel.Parameter
        {
            EntityId = deviceId,
            ParentDeviceContainer = ScreenParameter.DeviceContainer,
            BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : [],
            OnDeviceSynchronized = OnDeviceSynchronized
        };

        await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(newParameter, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    /// <summary>
    /// Clears the selectable ids and paging first. It then restores the default contracts, empties
    /// the other four filter sets, refreshes the button titles and the production cell filter, and
    /// reloads page 0.
    /// </summary>
    private async Task DoResetFiltersToDefaultAsync(CancellationToken ct = default)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            currentPage = 0;
            ContractIds = DefaultContractIds;
            locationIds = [];
            stateIds = [];
            typeIds = [];
            systemIds = [];

            await UpdateAllButtonsAsync(dc, ct);
            await UpdateProductionCellFilter(dc, null, ct);
            await DoFilterListAsync(dc, currentPage, ct);
        }, ct);
    }

    private async Task DoShowBulkUpdate(CancellationToken ct)
    {
        // The analytics event is awaited before navigation, with the selected device ids passed as
        // the bulk targets.
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceListViewModelShowBulkUpdate", nameof(DoShowBulkUpdate));
        await Navigator.Navigate<BulkActionViewModel, BulkActionViewModel.Parameter>(new BulkActionViewModel.Parameter
        {
            Entity = BulkActionEntity.Device,
            Ids = ObjectSelectionManager.GetSelected(SelectedObjectType.Device),
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
        }, ViewPresenterOptionsProvider.GetOptions(), ct);
    }

    private async Task DoShowCaseCreate(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "DeviceListViewModelShowCaseCreate", nameof(DoShowCaseCreate));
        var caseDeviceIds = ObjectSelectionManager.GetSelected(SelectedObjectType.Device);

        // CanCreateCases decides from the count of selected devices whether navigation goes ahead.
        if (!await CaseUpdateViewModel.CanCreateCases(messagePresenter, caseDeviceIds.Count, ct))
            return;

        // ReturnExisting reuses an open case editor instead of opening a duplicate.
        await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter
        {
            CaseDeviceIds = caseDeviceIds,
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : [],
        }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting), ct).AwaitInitialization<CaseUpdateViewModel>();
    }

    /// <summary>
    /// Loads page -1 with the export config and returns only the exportable models.
    /// </summary>
    private async Task<ICollection<DeviceExportableItemModel>> GetExportableDevicesAsync(DataContext dc, ExportConfiguration config, CancellationToken ct)
    {
        return (await LoadDeviceListAsync(dc, -1, config, ct: ct)).ExportableModels;
    }

    private void OnDeviceSynchronized(long deviceId)
    {
        // Queues a refresh that keeps this device as a replacement id.
        QueueSynchronizedDeviceRefresh(new HashSet<long> { deviceId });
    }

    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        // With saved filters, all five sets are rebuilt from sync ids. Without them, only
        // contracts are reset to default, so a location set earlier by SetParameter is kept.
        if (ScreenParameter.Filters.Any())
        {
            ContractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, "Contract", ct);
            locationIds = await ScreenParameter.GetIdsForKey<Location>(dc, "Location", ct);
            stateIds = await ScreenParameter.GetIdsForKey<DeviceState>(dc, "Status", ct);
            typeIds = await ScreenParameter.GetIdsForKey<DeviceType>(dc, "Type", ct);
            systemIds = await ScreenParameter.GetIdsForKey<Device>(dc, "System", ct);
        }
        else
        {
            ContractIds = DefaultContractIds;
        }

        // The saved sidebar sync id is turned back into a local selected id before the titles are
        // refreshed.
        SelectedEntityId = await GetSelectedEntityId<Device>(dc, ScreenParameter.SidebarId, ct);

        await UpdateAllButtonsAsync(dc, ct);
    }

    /// <summary>
    /// Returns false when both old and new texts are empty or shorter than 3. Otherwise returns
    /// true on any change. For example, "abc" to "ab" reloads, because the search is dropped, while
    /// "a" to "ab" does not.
    /// </summary>
    private static bool GetShouldUpdateList(string oldFilterText, string newFilterText)
    {
        if (string.IsNullOrEmpty(oldFilterText) || oldFilterText.Length < 3)
            if (string.IsNullOrEmpty(newFilterText) || newFilterText.Length < 3)
                return false;

        return oldFilterText != newFilterText;
    }

    private void CancelAndDisposeFilterToken()
    {
        // A null or already-cancelled source is left as it is. Otherwise the source is cancelled,
        // disposed and the field cleared.
        if (filterCancellationTokenSource == null || filterCancellationTokenSource.IsCancellationRequested) return;

        filterCancellationTokenSource.Cancel();
        filterCancellationTokenSource.Dispose();
        filterCancellationTokenSource = null;
    }

    #region Filters

    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;

        DataActionExecutor.Run(
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            DisposeToken
        );
    }

    [Subscribe]
    private void OnWorkActivityDisplay(WorkActivityDisplayEvent @event)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;

        DataActionExecutor.Run(
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            DisposeToken
        );
    }

    [Subscribe]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        // Only device sync events are handled here. The selected device is kept as a replacement
        // id.
        if (@event.ActionObject != UpdateActionObject.Device) return;

        QueueSynchronizedDeviceRefresh(GetSelectedEntityIdReplacementSet());
    }

    [Subscribe]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event)
    {
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;

        DataActionExecutor.Run(
            async (dc, ct) =>
            {
                await UpdateProductionCellFilter(dc, @event.Model, ct);
                await DoFilterListAsync(dc, 0, ct);
            },
            DisposeToken
        );
    }

    private ISet<long> GetSelectedEntityIdReplacementSet()
    {
        // Returns null when no device is selected, so no replacement id is queued.
        return SelectedEntityId > 0 ? new HashSet<long> { SelectedEntityId } : null;
    }

    /// <summary>
    /// Merges the ids into the pending set and marks a refresh as pending. A new processor starts
    /// only when none is running, and the flag is checked and set under the lock, so two processors
    /// never run at once.
    /// </summary>
    private void QueueSynchronizedDeviceRefresh(ISet<long> replacementIds)
    {
        var shouldStartProcessing = false;

        lock (synchronizedDeviceRefreshLock)
        {
            hasPendingSynchronizedRefresh = true;

            if (replacementIds != null)
                pendingSynchronizedRefreshReplacementIds.UnionWith(replacementIds);

            if (isProcessingSynchronizedRefresh)
                return;

            isProcessingSynchronizedRefresh = true;
            shouldStartProcessing = true;
        }

        if (shouldStartProcessing)
            ProcessQueuedSynchronizedDeviceRefreshesAsync().RunAndForget();
    }

    /// <summary>
    /// Waits 50 ms, takes all pending ids under the lock, runs one order-preserving refresh, and
    /// loops until nothing is pending. For example, three sync events within 50 ms produce one
    /// refresh with the union of their ids.
    /// </summary>
    private async Task ProcessQueuedSynchronizedDeviceRefreshesAsync()
    {
        HashSet<long> replacementIds = null;

        try
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(50), DisposeToken);

                lock (synchronizedDeviceRefreshLock)
                {
                    // Clearing the processing flag under the same lock lets the next queue call
                    // start a new processor.
                    if (!hasPendingSynchronizedRefresh)
                    {
                        isProcessingSynchronizedRefresh = false;
                        return;
                    }

                    hasPendingSynchronizedRefresh = false;
                    // An empty pending set becomes null, meaning a refresh with no replacement
                    // ids.
                    replacementIds = pendingSynchronizedRefreshReplacementIds.Count == 0
                        ? null
                        : [.. pendingSynchronizedRefreshReplacementIds];
                    pendingSynchronizedRefreshReplacementIds.Clear();
                }

                await DataActionExecutor.Run(
                    (dc, ct) => RefreshLoadedDeviceListPreservingOrderAsync(dc, replacementIds, ct),
                    DisposeToken
                );
            }
        }
        catch (OperationCanceledException) when (DisposeToken.IsCancellationRequested)
        {
            // Disposal drops every queued refresh and resets the queue state.
            lock (synchronizedDeviceRefreshLock)
            {
                hasPendingSynchronizedRefresh = false;
                isProcessingSynchronizedRefresh = false;
                pendingSynchronizedRefreshReplacementIds.Clear();
            }
        }
        catch
        {
            // Any other failure releases the processing flag before rethrowing. The pending flag
            // may stay set, so a later queue call starts a new processor.
            lock (synchronizedDeviceRefreshLock)
                isProcessingSynchronizedRefresh = false;

            throw;
        }
    }

    #region Filter Methods Overrides

    /// <summary>
    /// Supplies the contract list used by the base contract filter and the contract picker.
    /// </summary>
    protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
        => DeviceContractQueries.GetContractsAsync(dc, ct);

    /// <summary>
    /// Status options are limited to the contracts passed in.
    /// </summary>
    private static Task<List<FilterIdNameListModel>> GetDeviceStatesAsync(DataContext dc, ICollection<long> selectedContractIds, CancellationToken ct)
        => DeviceListFilterQueries.GetDeviceStatesAsync(dc, selectedContractIds, ct);

    private Task<List<FilterIdNameListModel>> GetDeviceTypesAsync(DataContext dc, ICollection<long> selectedContractIds, CancellationToken ct)
        => DeviceListFilterQueries.GetDeviceTypesAsync(dc, selectedContractIds, ct);

    /// <summary>
    /// Runs after a picker selection and resets the selectable ids and paging before the page-0
    /// reload.
    /// </summary>
    private void OnFilterInputChanged()
    {
        ((IIsSelectable)this).UpdateAllSelectableIds(ArraySegment<long>.Empty);
        CanLoadMore = false;
    }

    /// <summary>
    /// Contract picker sorted by name with duplicates removed. An empty contract list logs a
    /// warning and shows no items. DefaultContractIds is passed as the picker's default ids.
    /// </summary>
    private Task DoShowContractPickerAsync(CancellationToken ct)
        => this.ShowPickerWithDbQueryAsync<Contract>(
            "DeviceListViewShowContractPicker",
            "Contract",
            AppResources.Contracts,
            AppConstants.DeviceListContractFilterButtonIdentifier,
            ContractIds,
            async (_, ct) =>
            {
                var contracts = await DoGetContractsAsync(ct);
                if (contracts.Count == 0)
                {
                    Logger.LogWarning("Contracts not found");
                    return [];
                }

                return contracts
                    .OrderBy(it => it.Name)
                    .Distinct()
                    .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                    .ToList();
            },
            ids => ContractIds = ids,
            title => ContractButtonTitle = title,
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            postSelectionAction: OnFilterInputChanged,
            defaultIds: DefaultContractIds,
            ct: ct
        );

    /// <summary>
    /// Location picker limited to the Service category. Its setter calls OnFilterInputChanged
    /// itself instead of using a post-selection action.
    /// </summary>
    private Task DoShowLocationPickerAsync(CancellationToken ct)
        => this.ShowHierarchicalPickerAsync<LocationPickerViewModel, Location>(
            "DeviceListViewShowLocationPicker",
            "Location",
            AppResources.Locations,
            AppConstants.DeviceListLocationFilterButtonIdentifier,
            locationIds,
            new LocationPickerContext
            {
                Category = LocationCategory.Service
            },
            ids =>
            {
                locationIds = ids;
                OnFilterInputChanged();
            },
            title => LocationButtonTitle = title,
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            ct: ct
        );

    /// <summary>
    /// Status options come from the current ContractIds and carry each state's color.
    /// </summary>
    private Task DoShowStatePickerAsync(CancellationToken ct)
        => this.ShowPickerWithDbQueryAsync<DeviceState>(
            "DeviceListViewShowStatePicker",
            "Status",
            AppResources.Statuses,
            AppConstants.DeviceListStateFilterButtonIdentifier,
            stateIds,
            async (dc, ct) => ItemPickerListViewModel.PickerItem.From<FilterIdNameListModel>(await GetDeviceStatesAsync(dc, ContractIds, ct), item => item.Id, item => item.Name, item => item.StatusArgbColor),
            ids => stateIds = ids,
            title => StateButtonTitle = title,
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            postSelectionAction: OnFilterInputChanged,
            ct: ct
        );

    /// <summary>
    /// Type options come from the current ContractIds.
    /// </summary>
    private Task DoShowTypePickerAsync(CancellationToken ct)
        => this.ShowPickerWithDbQueryAsync<DeviceType>(
            "DeviceListViewShowTypePicker",
            "Type",
            AppResources.Types,
            AppConstants.DeviceListTypeFilterButtonIdentifier,
            typeIds,
            async (dc, ct) => ItemPickerListViewModel.PickerItem.From<FilterIdNameListModel>(await GetDeviceTypesAsync(dc, ContractIds, ct), item => item.Id, item => item.Name),
            ids => typeIds = ids,
            title => TypeButtonTitle = title,
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            postSelectionAction: OnFilterInputChanged,
            ct: ct
        );

    /// <summary>
    /// Hierarchical system picker with no context. Like the location picker, it resets paging from
    /// its own setter.
    /// </summary>
    private Task DoShowSystemPickerAsync(CancellationToken ct)
        => this.ShowHierarchicalPickerAsync<SystemPickerViewModel, Device>(
            "DeviceListViewShowSystemPicker",
            "System",
            AppResources.Systems,
            AppConstants.DeviceListSystemFilterButtonIdentifier,
            systemIds,
            null,
            ids =>
            {
                systemIds = ids;
                OnFilterInputChanged();
            },
            title => SystemButtonTitle = title,
            (dc, ct) => DoFilterListAsync(dc, 0, ct),
            ct: ct
        );

    /// <summary>
    /// Each title is resolved from the current ids and falls back to the default label, which
    /// GenerateScreenName compares against.
    /// </summary>
    private async Task UpdateAllButtonsAsync(DataContext dc, CancellationToken ct = default)
    {
        ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, "Contract", AppResources.Contracts, ct: ct);
        LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, locationIds, "Location", AppResources.Locations, ct: ct);
        StateButtonTitle = await PickerTitleResolver.GetButtonTitle<DeviceState>(dc, stateIds, "Status", AppResources.Statuses, ct: ct);
        TypeButtonTitle = await PickerTitleResolver.GetButtonTitle<DeviceType>(dc, typeIds, "Type", AppResources.Types, ct: ct);
        SystemButtonTitle = await PickerTitleResolver.GetButtonTitle<Device>(dc, systemIds, "System", AppResources.Systems, ct: ct);
    }

    #endregion

    #endregion
}
