/*
 * Drives a filterable, sortable asset list screen and keeps its results in a DynamicData source
 * list. Filter choices live in id sets, alongside a sort column, a sort direction and a page
 * counter. Initialization resolves the user, works out whether assets can be created, restores
 * saved filters and sorting from the screen parameter, and runs the first load. Picker results,
 * search text changes, sort changes, completed asset edit jobs, sync events and production-cell
 * changes all rerun DoFilterListAsync, which replaces the list with page 0. LoadMoreAsync then
 * appends later pages of 100. Filter state is written back to the screen parameter as sync ids,
 * and ShowAssetDetailsAsync opens the selected asset in the sidebar.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using JobState = LordaLin.Imms.Services.JobState;

namespace LordaLin.Imms.ViewModels;

public sealed partial class AssetListViewModel : ScreenViewModelWithContractFilter<AssetListViewModel.Parameter>,
    IInfiniteScrollLoader
{
    /// <summary>
    /// Used by InitializeViewModelAsync to look up the current user; if no user is found,
    /// initialization stops early.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Its JobStateChanged event is observed while the screen is active, so the list reloads after
    /// asset edit jobs complete.
    /// </summary>
    private readonly IServerUpdateQueueService serverUpdateQueueService;

    /// <summary>
    /// Each key does several jobs: it names an entry in the screen parameter's filter dictionaries,
    /// it is the default button title, and most of them are also sort item names.
    /// </summary>
    public const string AssignedToKey = "Assigned To";
    public const string StatusKey = "Status";
    public const string UsabilityKey = "Usability";
    public const string ManufacturerKey = "Manufacturer";
    public const string ModelKey = "Model";
    public const string ContractKey = "Contract";
    public const string LocationKey = "Location";
    public const string ConditionCodeKey = "Condition Code";
    public const string NameKey = "Name";
    
    /// <summary>
    /// Backing store for Assets. DoFilterListAsync replaces its contents with Set, and
    /// LoadMoreAsync appends to it with AddRange.
    /// </summary>
    private readonly SourceList<AssetListModel> assets = new();
    /// <summary>
    /// Makes OnViewCreated run only once. ShowAssetDetailsAsync and UpdateRecentScreenDataAsync
    /// also check it.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// True while a search-triggered reload runs, so UpdateRecentScreenDataAsync does not save
    /// state in the middle of a search.
    /// </summary>
    private bool isSearching;
    /// <summary>
    /// Filter selections hold local database ids. An empty set is passed on to the list action as
    /// an empty set; contracts are the only filter with a default fallback.
    /// </summary>
    private HashSet<long> userIds = [];
    private HashSet<long> statusIds = [];
    /// <summary>
    /// Holds enum values, whereas the usability picker works with 0, 1 and 2.
    /// GetSelectedUsabilityIds and SetSelectedUsabilityIds translate between the two.
    /// </summary>
    private HashSet<AssetConditionUsability> usabilityIds = [];
    private HashSet<long> manufacturerIds = [];
    private HashSet<long> modelIds = [];
    private HashSet<long> locationIds = [];
    private HashSet<long> conditionCodeIds = [];

    /// <summary>
    /// A fresh source is created for each DoFilterListAsync run. Cancelling it aborts both that run
    /// and any LoadMoreAsync page linked to it.
    /// </summary>
    private CancellationTokenSource? filterCancellationTokenSource;
    private string sortItem = NameKey;
    /// <summary>
    /// Passed as the can-execute gate to the lockable commands.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    
    /// <summary>
    /// Also the test for more data: only a page holding exactly this many items leaves CanLoadMore
    /// true.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Zero-based index of the last page loaded successfully. LoadMoreAsync asks for currentPage +
    /// 1.
    /// </summary>
    private int currentPage;

    public IObservableList<AssetListModel> Assets => assets;
    public int ScrollPosition => ScreenParameter.ScrollPosition;
    /// <summary>
    /// Worked out from the current list items each time the property is read.
    /// </summary>
    public int SelectedIndex => GetSelectedIndex(Assets.Items);

    public ReactiveCommand<Unit, Unit> ShowUserPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowStatusPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowUsabilityPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowManufacturerPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowModelPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowContractPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowLocationPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowConditionCodesPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowSortPickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowAssetCreationFormCommand { get; }
    public ReactiveCommand<long, Unit> ShowAssetDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersToDefaultCommand { get; }

    public AssetListViewModel(
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IServerUpdateQueueService serverUpdateQueueService,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager) : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        ArgumentNullException.ThrowIfNull(serverUpdateQueueService);

        this.hasUserSession = hasUserSession;
        this.serverUpdateQueueService = serverUpdateQueueService;

        // The picker, details and reset commands all share canExecuteCommands. The creation form
        // command is built without it.
        ShowUserPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowUserPickerAsync, canExecuteCommands);
        ShowStatusPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowStatusPickerAsync, canExecuteCommands);
        ShowUsabilityPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowUsabilityPickerAsync, canExecuteCommands);
        ShowManufacturerPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowManufacturerPickerAsync, canExecuteCommands);
        ShowModelPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowModelPickerAsync, canExecuteCommands);
        ShowContractPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowContractPickerAsync, canExecuteCommands);
        ShowLocationPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowLocationPickerAsync, canExecuteCommands);
        ShowConditionCodesPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowConditionCodesPickerAsync, canExecuteCommands);
        ShowSortPickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowSortPickerAsync, canExecuteCommands);
        ShowAssetCreationFormCommand = LockableReactiveCommand.CreateFromTask(DoDisplayAssetCreationForm);
        ShowAssetDetailsCommand = LockableReactiveCommand.CreateFromLockableTask<long>(ShowAssetDetailsAsync, canExecuteCommands);
        ResetFiltersToDefaultCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetFiltersToDefaultAsync, canExecuteCommands);

        // Starting sort direction. RestoreFiltersFromParameterAsync can overwrite it from saved
        // sorting.
        SortAscending = true;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        // Every subscription added below goes into disposables, so it ends when the screen
        // deactivates.
        base.OnActivated(disposables);

        // Buffer(2, 1) pairs each search value with the one before it, so the initial value alone
        // triggers nothing. Throttle then waits for 0.3 seconds of quiet: typing "a", "ab", "abc"
        // quickly gives one reload, for "abc", on the main thread.
        this.WhenAnyValue(vm => vm.SearchText)
            .Buffer(2, 1)
            .Select(b => (Old: b[0], New: b[1]))
            .Where(it => it.New != it.Old)
            .Throttle(TimeSpan.FromSeconds(0.3))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => HandleSearchRequestAsync(DisposeToken).RunAndForget())
            .DisposeWith(disposables);
        
        // The job's Type string is compared with the full name of EditAssetServerAction. Only the
        // Completed state triggers a reload, so queued or failed jobs leave the list as it is.
        Observable.FromEventPattern<JobEventArgs<ServerUpdateJob>>(
                h => serverUpdateQueueService.JobStateChanged += h,
                h => serverUpdateQueueService.JobStateChanged -= h)
            .Where(e => e.EventArgs.Job?.Type == typeof(EditAssetServerAction).GetFullName(true) &&
                        e.EventArgs.State == JobState.Completed)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget())
            .DisposeWith(disposables);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Later view creations return here, before the base call, so the sidebar refresh below
        // happens only on the first one.
        if (initialized)
        {
            return;
        }
        
        base.OnViewCreated(flags);
        
        if (CanUpdateEntityDetails())
        {        
            // Opens or closes the details sidebar to match the restored selection; the call is not
            // awaited.
            _ = RefreshAssetDetailsAsync(DisposeToken).RunAndForget();
        }

        initialized = true;
    }

    /// <summary>
    /// Runs InitializeViewModelAsync inside the executor's data context.
    /// </summary>
    public override Task Initialize(CancellationToken ct = default) => DataActionExecutor.Run(InitializeViewModelAsync, ct);

    /// <summary>
    /// The order matters. Filters must be restored before SetupScreen and DoFilterListAsync,
    /// because the load reads every filter set, the sort and ContractIds.
    /// </summary>
    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);
        // With no user, the method returns before base initialization: the list stays empty and
        // Loaded stays false.
        if (user is null)
        {
            return;
        }

        await base.InitializeViewModelAsync(dc, ct);

        var visibleContractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);
        if(visibleContractIds == null)
        {
            return;
        }

        // Creation is allowed with the global right or with the right on any visible contract. For
        // example, a user without the global right but with it on one visible contract gets true.
        CanCreateAsset = user.CanCreateGlobalAsset() || visibleContractIds.Any(contractId => user.CanCreateAsset(contractId));

        await UpdateProductionCellFilter(dc, ct: ct);
        
        await RestoreFiltersFromParameterAsync(dc, ct);
        
        SetupScreen();

        await DoFilterListAsync(dc, ct);
    }

    /// <summary>
    /// Appends the next page under the current filters. It is meant for scroll-driven loading after
    /// DoFilterListAsync has loaded page 0.
    /// </summary>
    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        // IsLoadingMore is set for the whole time LoadAssetListAsync runs, which stops overlapping
        // page requests and stops a page load during a filter reload.
        if (CanLoadMore is false || IsLoadingMore)
        {
            return;
        }
        
        AssetListDataModel model;
        // Snapshot of the token from the current filter run. If no run has created a source yet,
        // CancellationToken.None is used and only the other two tokens can cancel.
        var filterToken = filterCancellationTokenSource?.Token ?? CancellationToken.None;
        // The load is linked to DisposeToken, the current filter run and the caller's token, so
        // leaving the screen or starting a new filter cancels a pending page.
        using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken, filterToken))
        {
            model = await DataActionExecutor.Run((dc, ct2) => LoadAssetListAsync(dc, currentPage + 1, ct2), cts.Token);
        }

        // A page whose filter run was cancelled while it loaded is dropped, so rows from old
        // filters are never appended to a list already rebuilt for new ones.
        if (filterToken.IsCancellationRequested)
        {
            return;
        }
        
        assets.Edit(it => it.AddRange(model.Models));
    }

    protected override void UpdateSearchFilter(string query)
    {
        // An unchanged query does nothing, which avoids a reload.
        if (base.SearchQuery == query)
        {
            return;
        }
        
        base.UpdateSearchFilter(query);
        
        // Not awaited: the reload runs in the background, and its cancellation is tied to the
        // screen's lifetime.
        _ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }
    
    private async Task HandleSearchRequestAsync(CancellationToken ct)
    {
        // The flag covers the awaited reload, so UpdateRecentScreenDataAsync skips saving until
        // the reload has finished.
        isSearching = true;
        await DataActionExecutor.Run(DoFilterListAsync, ct);
        isSearching = false;
    }

    private async Task DoDisplayAssetCreationForm(CancellationToken ct)
    {
        // Sends the analytics event first, then opens the edit form. On Android phones the back
        // stack includes this screen; elsewhere it is empty.
        await EventBus.PostAnalyticsEvent(GetType(), "AssetListViewShowAssetCreationForm");

        var options = ViewPresenterOptionsProvider.GetOptions();
        
        await Navigator.Navigate<AssetEditViewModel, AssetEditViewModel.Parameter>(new()
        {
            BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
        }, options, ct);
    }

    private async Task RefreshAssetDetailsAsync(CancellationToken ct)
    {
        // Phones have no sidebar, so nothing happens there.
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        // When the parameter asks for the sidebar and an asset is selected (id above 0), the
        // sidebar shows it. Otherwise the right frame is closed and the sidebar is hidden.
        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
        {
            await ShowAssetDetailsAsync(SelectedEntityId, ct);
            return;
        }

        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);

        await EventBus.Post(new DisplaySideBarEvent(false));
    }

    private async Task ShowAssetDetailsAsync(long assetId, CancellationToken ct = default)
    {
        // Checks that the asset still exists locally before showing it.
        var entityExists = await DataActionExecutor.Run((dc, ct2) =>
            dc.Set<Asset>().AnyAsync(it => it.Id == assetId, ct2), ct);
        
        if (!entityExists)
        {
            // A deleted or unknown asset clears the selection to 0, and the sidebar is left as it
            // is.
            SelectedEntityId = 0;
            
            return;
        }

        SelectedEntityId = assetId;

        // The sidebar is shown before navigating, so its frame can host the details view.
        await EventBus.Post(new DisplaySideBarEvent(true));

        // After initialization, if the right frame already shows this asset, navigation is skipped
        // so the same details view is not pushed twice.
        if (initialized &&
            Navigator.ViewPresenter.FindBackStackHeadParameterByTag<AssetDetailsViewModel.Parameter>("RightFrame", out var parameter) &&
            parameter.EntityId == assetId)
        {
            return;
        }

        // Phones get a back stack back to this screen; other devices open the details with an
        // empty one.
        await Navigator.Navigate<AssetDetailsViewModel, AssetDetailsViewModel.Parameter>(new()
            {
                EntityId = assetId,
                BackStack = AppDeviceIdiom.IsPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, default, ct);
    }

    private async Task DoResetFiltersToDefaultAsync(CancellationToken ct = default)
    {
        // The whole reset runs inside one data action, so the button titles, the production-cell
        // filter and the reload all share one context.
        await DataActionExecutor.Run(async (dc, ct2) =>
        {
            sortItem = NameKey;
            SortAscending = false;
            currentPage = 0;
            // Contracts reset to the default set, not to an empty set.
            ContractIds = DefaultContractIds;

            userIds = [];
            statusIds = [];
            usabilityIds = [];
            manufacturerIds = [];
            modelIds = [];
            locationIds = [];
            conditionCodeIds = [];
            
            // Titles are rebuilt after the sets are cleared, so each button falls back to its
            // plain key.
            await UpdateAllButtonsAsync(dc, ct2);
            await UpdateProductionCellFilter(dc, ct: ct2);

            // Reloads from page 0 with the cleared filters.
            await DoFilterListAsync(dc, ct2);
        }, ct);
    }

    private async Task DoFilterListAsync(DataContext dc, CancellationToken ct)
    {
        // A cancelled caller stops here, before the previous run is cancelled.
        ct.ThrowIfCancellationRequested();

        // Cancels the previous run, then creates a new source for this one. Any in-flight page
        // load or older reload then sees cancellation.
        CancelAndDisposeFilterToken();

        filterCancellationTokenSource = new CancellationTokenSource();
        // Linked so that either the caller's cancellation or the next filter run can abort this
        // load.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, filterCancellationTokenSource.Token);
        
        var model = await LoadAssetListAsync(dc, 0, cts.Token);

        SummaryBarModel = model.SummaryBarModel;
        
        // Set replaces the whole list, so pages appended earlier by scrolling are discarded.
        assets.Set(model.Models);
        
        HasNoAssets = !assets.Items.Any();
        // The message is empty when rows exist or no summary is present. With no rows and a
        // HiddenByFiltersItemsCount of 0, only the no-match text shows; when items are hidden, the
        // hint to update filters is appended.
        NoAssetsText = HasNoAssets && SummaryBarModel != null
            ? model.SummaryBarModel.HiddenByFiltersItemsCount == 0
                ? AppResources.NoAssetsMatchFilteringCriteria
                : AppResources.NoAssetsMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore
            : string.Empty;

        // ToggleFavoriteIfNeeded runs only on reloads after the first completed load. The first
        // load only sets Loaded.
        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }

        Loaded = true;
    }

    private async Task<AssetListDataModel> LoadAssetListAsync(DataContext dc, int page, CancellationToken ct)
    {
        // The flag covers both page-0 reloads and appended pages, and is cleared in the finally
        // block even when the action throws or is cancelled.
        IsLoadingMore = true;
        
        try
        {
            // Builds the query from every filter set, the search text, the sort and the paging
            // values. An empty ContractIds falls back to DefaultContractIds, and a null SystemId
            // becomes 0.
            var action = new GetAssetListModelsAction
            {
                ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,
                UserIds = userIds,
                StatusIds = statusIds,
                UsabilityIds = usabilityIds,
                ManufacturerIds = manufacturerIds,
                ModelIds = modelIds,
                ContractIds = ContractIds.Count == 0 ? DefaultContractIds : ContractIds,
                LocationIds = locationIds,
                ConditionCodeIds = conditionCodeIds,
                SearchText = SearchText,
                SystemId = ScreenParameter.DeviceContainer.SystemId ?? 0,
                SortItem = sortItem,
                SortAscending = SortAscending,
                SearchQuery = SearchQuery,
                Page = page,
                PageSize = PageSize
            };
            var model = await action.Execute(dc, ct);
            // Updated only after a successful execute, so a failed page request leaves the next
            // LoadMoreAsync asking for the same page.
            currentPage = page;
            // For example, 100 rows sets CanLoadMore to true and 37 rows sets it to false. If the
            // total is an exact multiple of 100, one extra request returns an empty page and
            // clears the flag.
            CanLoadMore = model.Models.Count == PageSize;
            
            return model;
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    private void CancelAndDisposeFilterToken()
    {
        // A missing source, or one already cancelled, returns without touching the field.
        if (filterCancellationTokenSource is null || filterCancellationTokenSource.IsCancellationRequested)
        {
            return;
        }
        
        filterCancellationTokenSource.Cancel();
        filterCancellationTokenSource.Dispose();
        filterCancellationTokenSource = null;
    }

    /// <summary>
    /// Rebuilds every filter set from the parameter's saved Filters, through GetIdsForKey with the
    /// data context. Usability is read straight from the dictionary.
    /// </summary>
    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        if (ScreenParameter.Filters.Any())
        {
            userIds = await ScreenParameter.GetIdsForKey<User>(dc, AssignedToKey, ct);
            statusIds = await ScreenParameter.GetIdsForKey<AssetState>(dc, StatusKey, ct);
            // Usability was saved as raw enum numbers and is cast back here. A missing key gives
            // an empty set.
            usabilityIds =
                [..ScreenParameter.Filters.GetOrDefault(UsabilityKey, _ => new HashSet<long>()).Select(it => (AssetConditionUsability)it)];
            manufacturerIds = await ScreenParameter.GetIdsForKey<Organization>(dc, ManufacturerKey, ct);
            modelIds = await ScreenParameter.GetIdsForKey<AssetModel>(dc, ModelKey, ct);
            ContractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, ContractKey, ct);
            locationIds = await ScreenParameter.GetIdsForKey<Location>(dc, LocationKey, ct);
            conditionCodeIds = await ScreenParameter.GetIdsForKey<AssetConditionCode>(dc, ConditionCodeKey, ct);
        }
        else
        {
            // With no saved filters at all, only contracts get a value: the default set.
            ContractIds = DefaultContractIds;
        }
        
        // Restores the sidebar selection from the saved SidebarId.
        SelectedEntityId = await GetSelectedEntityId<Asset>(dc, ScreenParameter.SidebarId, ct);

        // Without saved sorting, the current sort stays. A saved sort with no name falls back to
        // NameKey.
        if (ScreenParameter.Sorting is not null)
        {
            sortItem = ScreenParameter.Sorting.Name ?? NameKey;
            SortAscending = ScreenParameter.Sorting.Ascending;
        }

        // Titles are rebuilt only after every set has been restored.
        await UpdateAllButtonsAsync(dc, ct);
    }

    public void UpdateScrollPosition(int scrollPosition)
    {
        // Skips writing when the position has not changed.
        if (ScreenParameter.ScrollPosition == scrollPosition)
        {
            return;
        }
        
        ScreenParameter.ScrollPosition = scrollPosition;
    }

    /// <summary>
    /// State is saved only when the screen is initialized and loaded, no search is running, saving
    /// is allowed, and the parameter is not transient.
    /// </summary>
    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        if (!initialized ||
            !Loaded ||
            isSearching ||
            !ShouldUpdateRecentScreenData ||
            ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }
        
        // Filters are converted and saved first, then sorting is written, then SaveScreenState
        // stores the result.
        await DataActionExecutor.Run(SaveFiltersToScreenParameterAsync, ct);

        ScreenParameter.Sorting = new()
        {
            Name = sortItem,
            Ascending = SortAscending
        };
        
        SaveScreenState();
    }

    private async Task SaveFiltersToScreenParameterAsync(DataContext dc, CancellationToken ct)
    {
        // The selection is saved as a sync id, to match what RestoreFiltersFromParameterAsync
        // reads back.
        ScreenParameter.SidebarId = await GetSelectedAssetSyncId(dc, SelectedEntityId, ct);

        // Every local id set is converted to sync ids for its entity type. Usability needs no
        // conversion and is stored as the enum's numeric values.
        ScreenParameter.Filters = new Dictionary<string, ISet<long>>
        {
            { AssignedToKey, (await IdToSyncIdConverter.GetSyncIds<User>(dc, userIds, ct)).ToHashSet() },
            { StatusKey, (await IdToSyncIdConverter.GetSyncIds<AssetState>(dc, statusIds, ct)).ToHashSet() },
            { UsabilityKey, usabilityIds.Select(it => (long)it).ToHashSet() },
            { ManufacturerKey, (await IdToSyncIdConverter.GetSyncIds<Organization>(dc, manufacturerIds, ct)).ToHashSet() },
            { ModelKey, (await IdToSyncIdConverter.GetSyncIds<AssetModel>(dc, modelIds, ct)).ToHashSet() },
            { ContractKey, (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, ContractIds, ct)).ToHashSet() },
            { LocationKey, (await IdToSyncIdConverter.GetSyncIds<Location>(dc, locationIds, ct)).ToHashSet() },
            { ConditionCodeKey, (await IdToSyncIdConverter.GetSyncIds<AssetConditionCode>(dc, conditionCodeIds, ct)).ToHashSet() }
        };
    }

    protected override void UpdateFilterLocalIds()
    {
        // Local ids, unlike the sync ids in Filters. The dictionary holds this view model's
        // current set objects, apart from usability, which becomes a new set of longs.
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>()
        {
            [AssignedToKey] = userIds,
            [StatusKey] = statusIds,
            [UsabilityKey] = usabilityIds.Select(it => (long)it).ToHashSet(),
            [ManufacturerKey] = manufacturerIds,
            [ModelKey] = modelIds,
            [ContractKey] = ContractIds,
            [LocationKey] = locationIds,
            [ConditionCodeKey] = conditionCodeIds
        };
    }

    /// <summary>
    /// For example, a container whose ShortName is "B2" yields the Assets resource followed by " in
    /// B2".
    /// </summary>
    protected override string GenerateScreenName() => AppResources.Assets + " in " + ScreenParameter.DeviceContainer.ShortName;

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Reacts only to local asset updates. Any other update leaves the list untouched.
        if (!@event.UpdateActionData.ContainsActionData(UpdateActionObject.Asset, actionKind: UpdateActionKind.Local))
        {
            return;
        }

        _ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
        
        // If the local update created an asset, its details are opened after the reload starts.
        var data  = @event.UpdateActionData.GetFirstActionData(UpdateActionObject.Asset, UpdateActionType.Create, UpdateActionKind.Local);
        if (data is null)
        {
            return;
        }
        _ = ShowAssetDetailsAsync(data.Id, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Any completed data sync reloads the list from page 0.
    /// </summary>
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        _ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }
    
    [Subscribe]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        // Only asset entity syncs trigger a reload.
        if (@event.ActionObject != UpdateActionObject.Asset)
        {
            return;
        }
        
        _ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    [Subscribe]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event)
    {
        // Updates the production-cell filter from the event's model, then reloads, both inside one
        // data action so the reload sees the new filter.
        _ = DataActionExecutor.Run(async (dc, ct) =>
        {
            await UpdateProductionCellFilter(dc, @event.Model, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Contracts offered on this screen come from the asset-list contract query.
    /// </summary>
    protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
        => AssetContractQueries.GetContractsForAssetListAsync(dc, ct);

    #region Pickers

    private static List<ItemPickerListViewModel.PickerItem> GetUsabilityStates()
    {
        // The ids 0, 1 and 2 must match the mapping in GetSelectedUsabilityIds and
        // SetSelectedUsabilityIds.
        return
        [
            new ItemPickerListViewModel.PickerItem(0, AssetConditionUsability.Usable.ToReadableString()),
            new ItemPickerListViewModel.PickerItem(1, AssetConditionUsability.NotUsable.ToReadableString()),
            new ItemPickerListViewModel.PickerItem(2, AssetConditionUsability.NotSet.ToReadableString())
        ];
    }
    
    /// <summary>
    /// Cached in the session memory cache under a key built for this view model, so the query runs
    /// only when that entry is absent.
    /// </summary>
    private static Task<List<ItemPickerListViewModel.PickerItem>> GetStatesAsync(DbContext dc, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<AssetListViewModel>(nameof(GetStatesAsync)), _ => dc
            .Set<AssetState>()
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToListAsync(ct));
    
    private static Task<List<ItemPickerListViewModel.PickerItem>> GetConditionCodesAsync(DbContext dc, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<AssetListViewModel>(nameof(GetConditionCodesAsync)), _ => dc
            .Set<AssetConditionCode>()
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToListAsync(ct));
    
    /// <summary>
    /// Loaded read-only with AsNoTracking and cached the same way.
    /// </summary>
    private static Task<List<ItemPickerListViewModel.PickerItem>> GetModelsAsync(DbContext dc, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<AssetModel>(nameof(GetModelsAsync)), _ => dc
            .Set<AssetModel>()
            .AsNoTracking()
            .Select(asset => new ItemPickerListViewModel.PickerItem(asset.Id, asset.Name!))
            .ToListAsync(ct));
    
    private static Task<List<ItemPickerListViewModel.PickerItem>> GetManufacturersAsync(DbContext dc, CancellationToken ct) =>
        SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<AssetListViewModel>(nameof(GetManufacturersAsync)), _ => dc
            .Set<Organization>()
            .AsNoTracking()
            .Select(asset => new ItemPickerListViewModel.PickerItem(asset.Id, asset.Name!))
            .ToListAsync(ct));

    private Task DoShowUserPickerAsync(CancellationToken ct)
    {
        // The lambdas give the shared picker helper a way to read items, store the chosen ids, set
        // the button title and rerun DoFilterListAsync.
        return this.ShowPickerWithDbQueryAsync<User>(
            analyticsEvent: "AssetListViewShowUserPicker",
            titleKey: AssignedToKey,
            pluralLabel: AppResources.Users,
            accessibilityId: AppConstants.AssetListAssignedToFilterButtonIdentifier,
            currentSelection: userIds,
            getItems: (dc, ct2) => dc.GetUsersForItemPickerListAsync(ct2),
            updateSelection: ids => userIds = ids,
            updateButtonTitle: title => UserButtonTitle = title,
            refreshList: DoFilterListAsync,
            ct: ct
        );
    }
    
    private Task DoShowStatusPickerAsync(CancellationToken ct)
    {
        return this.ShowPickerWithDbQueryAsync<AssetState>(
            analyticsEvent: "AssetListViewShowStatusPicker",
            titleKey: StatusKey,
            pluralLabel: AppResources.Statuses,
            accessibilityId: AppConstants.AssetListStatusFilterButtonIdentifier,
            currentSelection: statusIds,
            getItems: GetStatesAsync,
            updateSelection: ids => statusIds = ids,
            updateButtonTitle: title => StatusButtonTitle = title,
            refreshList: DoFilterListAsync,
            ct: ct
        );
    }
    
    private Task DoShowUsabilityPickerAsync(CancellationToken ct)
    {
        // Usability has no table behind it: the current enum selection is turned into 0 to 2 ids,
        // and the picked ids are turned back into enum values.
        return this.ShowPickerWithLocalDataAsync(
            analyticsEvent: "AssetListViewShowUsabilityPicker",
            titleKey: UsabilityKey,
            accessibilityId: AppConstants.AssetListUsabilityFilterButtonIdentifier,
            currentSelection: GetSelectedUsabilityIds(),
            getItems: GetUsabilityStates,
            updateSelection: ids => usabilityIds = SetSelectedUsabilityIds(ids),
            updateButtonTitle: DoSetUsabilityButtonTitle,
            refreshList: DoFilterListAsync,
            ct: ct);
    }
    
     private Task DoShowManufacturerPickerAsync(CancellationToken ct)
     {
         return this.ShowPickerWithDbQueryAsync<Organization>(
             analyticsEvent: "AssetListViewShowManufacturerPicker",
             titleKey: ManufacturerKey,
             pluralLabel: AppResources.Manufacturers,
             accessibilityId: AppConstants.AssetListManufacturerFilterButtonIdentifier,
             currentSelection: manufacturerIds,
             getItems: GetManufacturersAsync,
             updateSelection: ids => manufacturerIds = ids,
             updateButtonTitle: title => ManufacturerButtonTitle = title,
             refreshList: DoFilterListAsync,
             ct: ct);
    }
     
     private Task DoShowModelPickerAsync(CancellationToken ct)
     {
         return this.ShowPickerWithDbQueryAsync<AssetModel>(
             analyticsEvent: "AssetListViewShowModelPicker",
             titleKey: ModelKey,
             pluralLabel: AppResources.Models,
             accessibilityId: AppConstants.AssetListModelFilterButtonIdentifier,
             currentSelection: modelIds,
             getItems: GetModelsAsync,
             updateSelection: ids => modelIds = ids,
             updateButtonTitle: title => ModelButtonTitle = title,
             refreshList: DoFilterListAsync,
             ct: ct);
    }

     private async Task DoShowContractPickerAsync(CancellationToken ct)
     {
         // Contracts are loaded before the picker opens. If there are none, a warning is logged
         // and no picker is shown.
         var contracts = await DoGetContractsAsync(ct);
         
         if (contracts.Count == 0)
         {
             Logger.LogWarning("Contracts not found");

             return;
         }

         // Items are sorted by name, and DefaultContractIds is passed as the picker's default
         // selection.
         await this.ShowPickerWithDbQueryAsync<Contract>(
             analyticsEvent: "AssetListViewShowContractPicker",
             titleKey: ContractKey,
             pluralLabel: AppResources.Contracts,
             accessibilityId: AppConstants.AssetListContractFilterButtonIdentifier,
             currentSelection: ContractIds,
             getItems: (_, _) => Task.FromResult(contracts
                 .OrderBy(it => it.Name)
                 .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                 .ToList()),
             updateSelection: ids => ContractIds = ids,
             updateButtonTitle: title => ContractButtonTitle = title,
             refreshList: DoFilterListAsync,
             defaultIds: DefaultContractIds,
             ct: ct);
    }
     
    private Task DoShowConditionCodesPickerAsync(CancellationToken ct)
    {
        return this.ShowPickerWithDbQueryAsync<AssetConditionCode>(
           analyticsEvent: "AssetListViewShowConditionCodesPicker",
           titleKey: ConditionCodeKey,
           pluralLabel: AppResources.ConditionCodes,
           accessibilityId: AppConstants.AssetListConditionCodeFilterButtonIdentifier,
           currentSelection: conditionCodeIds,
           getItems: GetConditionCodesAsync,
           updateSelection: ids => conditionCodeIds = ids,
           updateButtonTitle: title => ConditionCodeButtonTitle = title,
           refreshList: DoFilterListAsync,
           ct: ct
       );
    }

    private Task DoShowLocationPickerAsync(CancellationToken ct)
    {
        // A hierarchical location picker whose context is limited to the warehouse category.
        return this.ShowHierarchicalPickerAsync<LocationPickerViewModel, Location>(
            analyticsEvent: "AssetListViewShowLocationPicker",
            titleKey: LocationKey,
            pluralLabel: AppResources.Locations,
            accessibilityId: AppConstants.AssetListLocationFilterButtonIdentifier,
            currentSelection: locationIds,
            pickerContext: new LocationPickerContext
            {
                Category = LocationCategory.Warehouse
            },
            updateSelection: ids => locationIds = ids,
            updateButtonTitle: title => LocationButtonTitle = title,
            refreshList: DoFilterListAsync,
            ct: ct
        );
    }

    private async Task DoShowSortPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "AssetListViewShowSortPicker");

        // Contract is the only filter key with no sort option.
        var sortItems = new List<ItemSortListViewModel.SortItem>(8)
        {
            new(NameKey),
            new(StatusKey),
            new(AssignedToKey),
            new(UsabilityKey),
            new(ManufacturerKey),
            new(ModelKey),
            new(LocationKey),
            new(ConditionCodeKey)
        };

        var sortParameter = new ItemSortListViewModel.Parameter
        {
            SelectedItem = new(sortItem, SortAscending),
            Items = sortItems
        };

        var options = ViewPresenterOptionsProvider.GetOptions(null, AppConstants.AssetListSortButtonIdentifier);
        var backdropModalViewModel = await Navigator.Navigate<ItemSortViewModel,
            ItemSortListViewModel.Parameter>(sortParameter, options, ct);

        // If navigation returns no modal, the sort stays as it is.
        if (backdropModalViewModel is null)
        {
            return;
        }
        
        var result = await backdropModalViewModel.Result;
        
        // A null result or a blank name leaves the sort unchanged. Otherwise the new column and
        // direction are stored and the list reloads from page 0.
        if (result is not null && !string.IsNullOrWhiteSpace(result.Name))
        {
            sortItem = result.Name;
            SortAscending = result.Ascending;
            _ = DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
        }
    }

    /// <summary>
    /// Turns the stored enum values into picker ids. For example, {NotUsable, NotSet} becomes {1,
    /// 2}, and any other enum value throws.
    /// </summary>
    private HashSet<long> GetSelectedUsabilityIds()
    {
        var availableUsabilityItems = new HashSet<long>();

        foreach (var usability in usabilityIds)
        {
            availableUsabilityItems.Add(usability switch
            {
                AssetConditionUsability.Usable => 0,
                AssetConditionUsability.NotUsable => 1,
                AssetConditionUsability.NotSet => 2,
                _ => throw new InvalidEnumArgumentException("usabilityIds.usability")
            });
        }
        
        return availableUsabilityItems;
    }

    /// <summary>
    /// The reverse of GetSelectedUsabilityIds. An empty input returns an empty set, and any id
    /// outside 0 to 2 throws.
    /// </summary>
    private static HashSet<AssetConditionUsability> SetSelectedUsabilityIds(ISet<long> selectedIds)
    {
        ArgumentNullException.ThrowIfNull(selectedIds);

        if (!selectedIds.Any())
        {
            return [];
        }
        
        var setSelectedUsabilityIds = new HashSet<AssetConditionUsability>();

        foreach (var selectedId in selectedIds)
        {
                        setSelectedUsabilityIds.Add(selectedId switch
            {
                0 => AssetConditionUsability.Usable,
                1 => AssetConditionUsability.NotUsable,
                2 => AssetConditionUsability.NotSet,
                _ => throw new InvalidOperationException("selectedIds.selectedId")
            });
        }
        
        return setSelectedUsabilityIds;
    }

    /// <summary>
    /// No selection shows the key, one selection shows its readable name, and more show a count.
    /// For example, two selections show "2 " followed by the UsabilityStatuses text.
    /// </summary>
    private void DoSetUsabilityButtonTitle()
    {
        if (!usabilityIds.Any())
        {
            UsabilityButtonTitle = UsabilityKey;

            return;
        }

        if (usabilityIds.Count == 1)
        {
            var selectedUsability = usabilityIds.First();
            UsabilityButtonTitle = selectedUsability.ToReadableString();

            return;
        }

        UsabilityButtonTitle = $"{usabilityIds.Count} {AppResources.UsabilityStatuses}";
    }

    /// <summary>
    /// Sets every filter button title from the current sets. Usability is the only one resolved
    /// locally, without the data context.
    /// </summary>
    private async Task UpdateAllButtonsAsync(DataContext dc, CancellationToken ct = default)
    {
        UserButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, userIds, AssignedToKey, AppResources.Users, ct: ct);
        StatusButtonTitle = await PickerTitleResolver.GetButtonTitle<AssetState>(dc, statusIds, StatusKey, AppResources.Statuses, ct: ct);
        DoSetUsabilityButtonTitle();
        ManufacturerButtonTitle =
            await PickerTitleResolver.GetButtonTitle<Organization>(dc, manufacturerIds, ManufacturerKey, AppResources.Manufacturers, ct: ct);
        ModelButtonTitle = await PickerTitleResolver.GetButtonTitle<AssetModel>(dc, modelIds, ModelKey, AppResources.Models, ct: ct);
        ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, ContractKey, AppResources.Contracts, ct: ct);
        ConditionCodeButtonTitle =
            await PickerTitleResolver.GetButtonTitle<AssetConditionCode>(dc, conditionCodeIds, ConditionCodeKey, AppResources.ConditionCodes, ct: ct);
        LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, locationIds, LocationKey, AppResources.Locations, ct: ct);
    }

    #endregion

    /// <summary>
    /// Saved state for this screen, used to rebuild filters, sorting, scroll position and the
    /// sidebar selection.
    /// </summary>
    public sealed class Parameter : BaseScreenParameter
    {
        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            // The screen is accessible when its system is accessible or the container's system is
            // not valid.
            IsAccessible = systemAccessible || !DeviceContainer.IsValidSystem;
            if (!IsAccessible)
            {
                return;
            }

            // A saved sidebar asset that no longer exists is cleared, so restoring it does not
            // point at a missing asset.
            if (!await EntityExistsBySyncIdAsync<Asset>(dc, SidebarId, ct))
            {
                SidebarId = null;
            }
        }
    }

    /// <summary>
    /// ReactiveUI source-generated backing fields; each one produces a notifying property with a
    /// matching name.
    /// </summary>
    [Reactive] private bool sortAscending;
    [Reactive] private EntityListSummaryBarModel summaryBarModel;
    [Reactive] private bool hasNoAssets;
    [Reactive] private string noAssetsText;
    [Reactive] private bool canCreateAsset;
    [Reactive] private string searchText;

    /// <summary>
    /// Button titles start as their keys and change only once filters are selected.
    /// </summary>
    [Reactive] private string userButtonTitle = AssignedToKey;
    [Reactive] private string statusButtonTitle = StatusKey;
    [Reactive] private string usabilityButtonTitle = UsabilityKey;
    [Reactive] private string manufacturerButtonTitle = ManufacturerKey;
    [Reactive] private string modelButtonTitle = ModelKey;
    [Reactive] private string contractButtonTitle = ContractKey;
    [Reactive] private string locationButtonTitle = LocationKey;
    [Reactive] private string conditionCodeButtonTitle = ConditionCodeKey;
}
