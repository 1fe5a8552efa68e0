using System.Collections.Immutable;
using System.Reactive.Subjects;

using DynamicData;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

using Microsoft.EntityFrameworkCore;

using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkTicketListViewModel : ScreenViewModelWithContractFilter<WorkTicketListViewModel.Parameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader
{
    private readonly IHasUserSession hasUserSession;
    private readonly IEventBus eventBus;
    private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider;

    // CancellationTokenSource for filtering
    private CancellationTokenSource? filterCancellationTokenSource;

    // State
    public const string GroupingKey = "Grouping";
    public const string NameKey = "Name";
    public const string ContractKey = "Contract";
    public const string ScheduledDateKey = "Scheduled Date";
    public const string CategoryKey = "Category";
    public const string PriorityKey = "Priority";
    public const string DueDateKey = "Due Date";
    public const string StatusKey = "Status";
    public const string LocationKey = "Location";
    public const string AssignedToKey = "Assigned To";

    private EntityGrouping grouping;

    private const int PageSize = 100;
    private int currentPage;

    private bool initialized;

    private readonly SourceList<WorkTicketListModel> workTickets = new SourceList<WorkTicketListModel>();
    private readonly DetailSelectionRequestLifecycle workTicketDetailsRequestLifecycle = new DetailSelectionRequestLifecycle();
    private readonly BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);

    private HashSet<long> assigneeIds = [];
    private HashSet<long> srCategoryIds = [];
    private HashSet<long> locationIds = [];
    private HashSet<long> wtStateIds = [];
    private HashSet<long> priorityIds = [];
    private ScheduledDate scheduledDate = ScheduledDate.All;
    private DueDate dueDate = DueDate.All;
    private string sortItem = ScheduledDateKey;

    [Reactive]
    private bool sortAscending;

    [Reactive]
    private EntityListSummaryBarModel? summaryBarModel;

    [Reactive]
    private bool hasNoWorkTickets;

    [Reactive]
    private string noWorkTicketsText;

    public IObservableList<WorkTicketListModel> WorkTickets => workTickets;

    public int ScrollPosition => ScreenParameter.ScrollPosition;

    // SelectedIndex
    public int SelectedIndex => GetSelectedIndex(WorkTickets.Items);

    // Filters
    [Reactive]
    private string groupingButtonTitle = AppResources.My;

    [Reactive]
    private string contractButtonTitle = ContractKey;

    [Reactive]
    private string scheduledDateButtonTitle = ScheduledDateKey;

    [Reactive]
    private string assignedToButtonTitle = AssignedToKey;

    [Reactive]
    private string categoryButtonTitle = CategoryKey;

    [Reactive]
    private string locationButtonTitle = LocationKey;

    [Reactive]
    private string stateButtonTitle = StatusKey;

    [Reactive]
    private string priorityButtonTitle = PriorityKey;

    [Reactive]
    private string dueDateButtonTitle = AppResources.All;

    // Commands for the filter pickers
    public ReactiveCommand<Unit, Unit> ShowGroupingPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowContractPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowAssignedToPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowScheduledDatePicker { get; }
    public ReactiveCommand<Unit, Unit> ShowCategoryPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowLocationPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowPriorityPicker { get; }
    public ReactiveCommand<Unit, Unit> ShowStatePicker { get; }
    public ReactiveCommand<Unit, Unit> ShowDueDatePickerCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowSortPicker { get; }
    public ReactiveCommand<long, Unit> ShowEntityDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetFiltersToDefaultCommand { get; }

    public WorkTicketListViewModel(
        IHasUserSession hasUserSession,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IRecentScreenManager recentScreenManager,
        IFavoriteScreenManager favoriteScreenManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider)
        : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        this.timeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));

        // Initialize commands for filtering
        ShowGroupingPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowGroupingPickerAsync, canExecuteCommands);
        ShowContractPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowContractPickerAsync, canExecuteCommands);
        ShowAssignedToPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowAssignedToPickerAsync, canExecuteCommands);
        ShowScheduledDatePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowScheduledDatePickerAsync, canExecuteCommands);
        ShowCategoryPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowCategoryPickerAsync, canExecuteCommands);
        ShowLocationPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowLocationPickerAsync, canExecuteCommands);
        ShowPriorityPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowPriorityPickerAsync, canExecuteCommands);
        ShowStatePicker = LockableReactiveCommand.CreateFromLockableTask(DoShowStatePickerAsync, canExecuteCommands);
        ShowDueDatePickerCommand = LockableReactiveCommand.CreateFromLockableTask(DoShowDueDatePickerAsync, canExecuteCommands);
        ShowSortPicker = LockableReactiveCommand.CreateFromLockableTask(DoShowSortPickerAsync, canExecuteCommands);
        ShowEntityDetailsCommand = LockableReactiveCommand.Create<long>(entityId => ShowEntityDetailsAsync(entityId, DisposeToken).RunAndForget(), canExecuteCommands);
        ResetFiltersToDefaultCommand = LockableReactiveCommand.CreateFromLockableTask(DoResetFiltersToDefaultAsync, canExecuteCommands);

        SortAscending = true;
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // The view can be created more than once. Setup runs only the first time, so reopening it
        // does not reload the details panel.
        if (initialized)
        {
            return;
        }

        base.OnViewCreated(flags);

        if (CanUpdateEntityDetails())
        {
            RefreshWorkTicketDetailsAsync().RunAndForget();
        }

        initialized = true;
    }

    protected override void OnViewDestroyed(ViewStateFlags flags)
    {
        // Outstanding filter loads and details requests are cancelled before base teardown, so
        // they cannot write to a destroyed view.
        CancelAndDisposeFilterToken();
        workTicketDetailsRequestLifecycle.CancelActive();

        base.OnViewDestroyed(flags);
    }

    public override Task Initialize(CancellationToken ct = default)
        => DataActionExecutor.Run(InitializeViewModelAsync, ct);

    private async Task ShowEntityDetailsAsync(long entityId, CancellationToken ct = default)
    {
        // Starting a request supersedes any earlier details request, so a quick run of taps ends
        // with only the last ticket shown.
        var request = workTicketDetailsRequestLifecycle.Begin(ct, DisposeToken);
        var requestToken = request.Token;

        try
        {
            requestToken.ThrowIfCancellationRequested();
            SelectedEntityId = entityId;
            await eventBus.Post(new DisplaySideBarEvent(true));

            requestToken.ThrowIfCancellationRequested();

            var stackEntries = Navigator.ViewPresenter.FindBackStackByTag("RightFrame").ToList();

            // If the right frame already shows this ticket, and this request did not replace
            // another one, navigation is skipped to avoid stacking a duplicate view.
            if (initialized && !request.ReplacedRequest && stackEntries.Count > 0)
            {
                if (stackEntries.Last().Request.Parameter is WorkTicketDetailsTabContainerViewModel.Parameter lastParameter &&
                    lastParameter.EntityId == entityId)
                {
                    request.Complete();
                    return;
                }
            }

            var viewModel = await Navigator.Navigate(
                new(
                    typeof(WorkTicketDetailsTabContainerViewModel),
                    new WorkTicketDetailsTabContainerViewModel.Parameter
                    {
                        EntityId = entityId,
                        BackStack = AppDeviceIdiom.IsPhone
                            ? ToBackStack()
                            : ImmutableStack<ViewModelBackStackEntry>.Empty,
                    },
                    ViewPresenterOptionsProvider.GetOptions(
                        duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)),
                requestToken);

            // IsCurrent is read after the awaited navigation. A newer request may have started
            // meanwhile, and in that case the view just created is not kept.
            var isCurrentRequest = request.IsCurrent;

            // A current request keeps only its own new view and closes every other details view,
            // even ones for the same ticket. A superseded request keeps whatever shows the
            // selected ticket.
            await CloseStaleWorkTicketDetailsViewModelsAsync(
                isCurrentRequest ? entityId : SelectedEntityId,
                isCurrentRequest ? viewModel : null,
                closeMatchingEntity: isCurrentRequest);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // The request was superseded or the view was disposed.
        }
        finally
        {
            // Complete also runs on the early return above. Repeating it here ensures the request
            // always ends, even on error.
            request.Complete();
        }
    }

    private async Task DoResetFiltersToDefaultAsync(CancellationToken ct = default)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

            if (user is null)
            {
                return;
            }

            // Reset writes the default grouping back to the session as well, so a later screen
            // starts with it too.
            grouping = user.GetDefaultEntityGrouping();
            hasUserSession.SetWorkTicketListingGroupingValue(grouping);

            sortItem = ScheduledDateKey;
            SortAscending = true;

            currentPage = 0;

            ContractIds = DefaultContractIds;
            srCategoryIds = [];
            priorityIds = [];
            locationIds = [];
            assigneeIds = [];
            scheduledDate = ScheduledDate.All;
            dueDate = DueDate.All;

            // Status defaults depend on the contract set, so ContractIds must be reset first.
            await UpdateWorkTicketStateFilterAsync(dc, ct);
            await UpdateAllButtonsAsync(dc, ct);

            await UpdateProductionCellFilter(dc, ct: ct);
            await DoFilterListAsync(dc, ct);
        }, ct);
    }

    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct);

        if (user is null)
        {
            return;
        }

        await base.InitializeViewModelAsync(dc, ct);

        // Grouping stored in the session is checked for a reset first. Only after that is it read
        // back, or seeded from the user's default.
        hasUserSession.ResetEntityListingsGroupingIfNeeded(user);

        if (hasUserSession.IsWorkTicketListGroupingValueSet())
        {
            grouping = hasUserSession.GetWorkTicketListingGroupingValue();
        }
        else
        {
            grouping = user.GetDefaultEntityGrouping();
            hasUserSession.SetWorkTicketListingGroupingValue(grouping);
        }

        // The production cell filter is applied before filters are restored and the first load
        // runs, so that load already uses it.
        await UpdateProductionCellFilter(dc, ct: ct);
        await RestoreFiltersFromParameterAsync(dc, ct);

        SetupScreen();

        await DoFilterListAsync(dc, ct);
    }

    private async Task UpdateWorkTicketStateFilterAsync(DbContext dc, CancellationToken ct = default)
    {
        var wtStates = await WorkTicketQueries.GetWtStatesAsync(dc, ContractIds, ct);

        wtStateIds = GetDefaultSelectedStateIds(wtStates);
    }

    private static HashSet<long> GetDefaultSelectedStateIds(ICollection<WTState> states)
    {
        // Pending-maintenance states are the default status filter.
        var defaultSelectedStates = states.Where(it => it.IsPendingMaintenance).ToList();

        // If all states are pending maintenance, all states are selected by default, so an empty set is returned.
        // This is because the number of states must always be greater than or equal to the number of default selected states.
        return states.Count == defaultSelectedStates.Count
            ? []
            : defaultSelectedStates.GetIds().ToHashSet();
    }

    private async Task DoFilterListAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Cancel the previous token and create a new token
        CancelAndDisposeFilterToken();

        filterCancellationTokenSource = new CancellationTokenSource();

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(
            ct,
            filterCancellationTokenSource.Token);

        var model = await LoadWorkTicketListModelAsync(dc, page: 0, cts.Token);

        if (model is null)
        {
            return;
        }

        // HasNoWorkTickets must be set before NoWorkTicketsText, because the text is worked out
        // from it.
        HasNoWorkTickets = !model.Models.Any();
        SummaryBarModel = model.SummaryBarModel;

        // The longer hint is shown only when the summary reports items hidden by filters, so
        // loosening the filters could bring some back.
        NoWorkTicketsText = HasNoWorkTickets && SummaryBarModel != null
            ? SummaryBarModel.HiddenByFiltersItemsCount == 0
              ? AppResources.NoWorkTicketsMatchFilteringCriteria
              : AppResources.NoWorkTicketsMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore
            : string.Empty;

        // Set replaces the whole list, so it is called only for a fresh first-page load.
        workTickets.Set(model.Models);

        // The favorite toggle is skipped on the first load and runs only on later reloads.
        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }

        Loaded = true;
    }

    private async Task RefreshLoadedWorkTicketListPreservingOrderAsync(
        DataContext dc,
        ISet<long>? replacementIds,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var loadedItemCount = workTickets.Items.Count();

        // With nothing loaded there is no order to keep, so a plain first-page load is used.
        if (loadedItemCount == 0)
        {
            await DoFilterListAsync(dc, ct);
            return;
        }

        // Any earlier filter load is cancelled before this one starts, so only the newest load can
        // finish and write the list.
        CancelAndDisposeFilterToken();
        filterCancellationTokenSource = new CancellationTokenSource();

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(
            ct,
            filterCancellationTokenSource.Token);

        WorkTicketListDataModel? model = await LoadLoadedWorkTicketPagesAsync(dc, loadedItemCount, cts.Token);

        if (model is null)
        {
            return;
        }

        await AddMissingReplacementWorkTicketsAsync(dc, model, replacementIds, cts.Token);

        HasNoWorkTickets = !model.Models.Any();
        SummaryBarModel = model.SummaryBarModel;

        NoWorkTicketsText = HasNoWorkTickets && SummaryBarModel != null
            ? model.SummaryBarModel.HiddenByFiltersItemsCount == 0
              ? AppResources.NoWorkTicketsMatchFilteringCriteria
              : AppResources.NoWorkTicketsMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore
            : string.Empty;

        // Keeps the rows in their current on-screen order instead of reordering to the query
        // order, so the list does not jump while the user is scrolling.
        workTickets.SetPreservingCurrentOrder(model.Models, replacementIds);

        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }

        Loaded = true;
    }

    private async Task AddMissingReplacementWorkTicketsAsync(
        DataContext dc,
        WorkTicketListDataModel model,
        ISet<long>? replacementIds,
        CancellationToken ct)
    {
        // Replacement ids are the tickets to keep in view, normally the selected one. Any that the
        // reloaded pages no longer contain are fetched by id and appended, so the selection stays
        // in the list after a sync even if it drifted out of the loaded range.
        var missingReplacementIds = workTickets.GetMissingReplacementIds(model.Models, replacementIds);

        if (missingReplacementIds.Count == 0)
        {
            return;
        }

        var replacementModels = await LoadWorkTicketListModelsByIdsAsync(dc, missingReplacementIds, ct);

        if (replacementModels.Count == 0)
        {
            return;
        }

        // Only rows whose id was asked for are appended, so extra rows returned by the by-id query
        // never enter the list.
        model.Models =
        [
            .. model.Models,
            .. replacementModels.Where(replacementModel => missingReplacementIds.Contains(replacementModel.Id))
        ];
    }

    private async Task<WorkTicketListDataModel?> LoadLoadedWorkTicketPagesAsync(
        DataContext dc,
        int loadedItemCount,
        CancellationToken ct)
    {
        // Reloads every page already shown, at least one and never fewer than currentPage + 1, so
        // a refresh keeps the scroll depth. Example: 250 loaded items with PageSize 100 gives
        // Ceiling(2.5) = 3 pages, 0 through 2.
        var pageCount = Math.Max(currentPage + 1, Math.Max(1, (int)Math.Ceiling(loadedItemCount / (double)PageSize)));
        var refreshedModels = new List<WorkTicketListModel>();
        WorkTicketListDataModel? firstModel = null;

        for (var page = 0; page < pageCount; page++)
        {
            var pageModel = await LoadWorkTicketListModelAsync(dc, page, ct);

            if (pageModel is null)
            {
                // If any page fails the whole refresh is dropped, so a partial list never replaces
                // the loaded one.
                return null;
            }

            firstModel ??= pageModel;
            refreshedModels.AddRange(pageModel.Models);

            // A short page means the end was reached, so later pages would come back empty and are
            // skipped.
            if (pageModel.Models.Count < PageSize)
            {
                break;
            }
        }

        // The first page's model supplies the summary bar, and its Models are swapped for the
        // concatenation of every reloaded page.
        if (firstModel is not null)
        {
            firstModel.Models = refreshedModels;
        }

        return firstModel;
    }

    private async Task<ICollection<WorkTicketListModel>> LoadWorkTicketListModelsByIdsAsync(
        DataContext dc,
        ISet<long> workTicketIds,
        CancellationToken ct)
    {
        // Page -1 together with explicit ids asks for the given tickets rather than a page of the
        // filtered list.
        var model = await CreateWorkTicketListModelsAction(page: -1, workTicketIds).Execute(dc, ct);

        return model?.Models ?? [];
    }

    private async Task<WorkTicketListDataModel?> LoadWorkTicketListModelAsync(
        DataContext dc,
        int page,
        CancellationToken ct)
    {
        IsLoadingMore = true;

        try
        {
            var model = await CreateWorkTicketListModelsAction(page).Execute(dc, ct);

            // currentPage moves only after the query returns, so a cancelled or failed load leaves
            // the paging position unchanged.
            currentPage = page;
            // More can load only after a full page. Example: 100 rows allows another page, 37 rows
            // or a null model does not.
            CanLoadMore = (model?.Models.Count ?? 0) > 0 && model?.Models.Count == PageSize;

            return model;
        }
        finally
        {
            IsLoadingMore = false;
        }
    }

    private GetWorkTicketListModelsAction CreateWorkTicketListModelsAction(
        int page,
        ISet<long>? workTicketIds = null)
    {
        return new GetWorkTicketListModelsAction(timeZoneOffsetProvider)
        {
            ProductionCellTaskTemplateIds = ProductionCellTaskTemplateIds,

            ContractIds = ContractIds.Count == 0 ? DefaultContractIds : ContractIds,
            AssigneeIds = assigneeIds,
            SrCategoryIds = srCategoryIds,
            LocationIds = locationIds,
            WtStateIds = wtStateIds,
            PriorityIds = priorityIds,
            DueDate = dueDate,
            Grouping = grouping,
            ScheduledDate = scheduledDate,
            SortItem = sortItem,
            SortAscending = SortAscending,
            SystemId = ScreenParameter.DeviceContainer.SystemId ?? 0,

            HasUserSession = hasUserSession,
            SearchQuery = SearchQuery,

            WorkTicketIds = workTicketIds?.ToHashSet() ?? [],
            Page = page,
            PageSize = PageSize,
        };
    }

    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        // Guard against repeat scroll triggers while a page is still loading or after the last
        // page.
        if (CanLoadMore && !IsLoadingMore)
        {
            await DataActionExecutor.Run(async (dc, ct) =>
            {
                var model = await LoadWorkTicketListModelAsync(dc, page: currentPage + 1, ct);

                // Appends the next page. A null model adds nothing.
                workTickets.Edit(it => it.AddRange(model?.Models ?? []));
            }, ct);
        }
    }

    private async Task RefreshWorkTicketDetailsAsync(CancellationToken ct = default)
    {
        // The side panel is used only on non-phone layouts.
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }

        // The sidebar reopens only if it was saved open and a ticket is still selected. Otherwise
        // any right-frame view is closed and the sidebar hidden.
        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
        {
            await ShowEntityDetailsAsync(SelectedEntityId, ct);
            return;
        }

        await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
        await eventBus.Post(new DisplaySideBarEvent(false));
    }

    protected override void UpdateSearchFilter(string query)
    {
        // A query that has not changed does not trigger a reload.
        if (SearchQuery == query)
        {
            return;
        }

        base.UpdateSearchFilter(query);
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    private void CancelAndDisposeFilterToken()
    {
        // A source already cancelled is left alone and is not set to null.
        if (filterCancellationTokenSource is null || filterCancellationTokenSource.IsCancellationRequested)
        {
            return;
        }

        filterCancellationTokenSource.Cancel();
        filterCancellationTokenSource.Dispose();
        filterCancellationTokenSource = null;
    }

    private async Task CloseStaleWorkTicketDetailsViewModelsAsync(
        long entityIdToKeep,
        IViewModel? viewModelToKeep = null,
        bool closeMatchingEntity = false)
    {
        var staleViewModels = Navigator.ViewPresenter.ViewModelStore
            .OfType<IViewModelWithBackStack>()
            .Where(it => it != viewModelToKeep)
            .Where(it => it.Metadata.Presentation?.Tag == "RightFrame")
            .Where(it =>
                it.ToBackStackEntry().Request.Parameter is WorkTicketDetailsTabContainerViewModel.Parameter parameter &&
                (closeMatchingEntity || parameter.EntityId != entityIdToKeep))
            .OrderByDescending(it => it.Metadata.Id)
            .Cast<IViewModel>()
            .ToList();

        foreach (var viewModel in staleViewModels)
        {
            await Navigator.Close(viewModel);
        }
    }

    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        // The session grouping is the baseline. A saved Grouping filter below overrides it.
        grouping = hasUserSession.GetWorkTicketListingGroupingValue();

        if (ScreenParameter.Filters.Any())
        {
            var groupingIds = ScreenParameter.Filters.GetOrDefault(GroupingKey, _ => null);
            var selectedGrouping = groupingIds?.FirstOrDefault();

            if (selectedGrouping != null)
            {
                // The saved filter holds the enum value as a long. Only the first value is used
                // because grouping is single-select.
                grouping = (EntityGrouping)selectedGrouping;
            }

            ContractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, ContractKey, ct);
            srCategoryIds = await ScreenParameter.GetIdsForKey<SRCategory>(dc, CategoryKey, ct);
            wtStateIds = await ScreenParameter.GetIdsForKey<WTState>(dc, StatusKey, ct);
            priorityIds = await ScreenParameter.GetIdsForKey<Priority>(dc, PriorityKey, ct);
            locationIds = await ScreenParameter.GetIdsForKey<Location>(dc, LocationKey, ct);
            assigneeIds = await ScreenParameter.GetIdsForKey<User>(dc, AssignedToKey, ct);

            var scheduledDateSelection = ScreenParameter.Filters.GetOrDefault(ScheduledDateKey, _ => null);
            var selectedScheduledDate = scheduledDateSelection?.FirstOrDefault();

            if (selectedScheduledDate != null)
            {
                scheduledDate = (ScheduledDate)selectedScheduledDate.Value;
            }

            var dueDateSelection = ScreenParameter.Filters.GetOrDefault(DueDateKey, _ => null);
            var selectedDueDate = dueDateSelection?.FirstOrDefault();

            if (selectedDueDate != null)
            {
                dueDate = (DueDate)selectedDueDate;
            }
        }
        else
        {
            ContractIds = DefaultContractIds;

            await UpdateWorkTicketStateFilterAsync(dc, ct);
        }

        SelectedEntityId = await GetSelectedEntityId<WT>(dc, ScreenParameter.SidebarId, ct);

        if (ScreenParameter.Sorting != null)
        {
            sortItem = ScreenParameter.Sorting.Name ?? ScheduledDateKey;
            SortAscending = ScreenParameter.Sorting.Ascending;
        }

        // Button titles are set last so they show the restored values.
        await UpdateAllButtonsAsync(dc, ct);
    }

    public void UpdateScrollPosition(int scrollPosition)
    {
        if (ScreenParameter.ScrollPosition == scrollPosition)
        {
            return;
        }

        ScreenParameter.ScrollPosition = scrollPosition;
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Saves only after setup and a first load, so a half-built state is never saved to recent
        // screens.
        if (!initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            ScreenParameter.SidebarId = await GetSelectedWorkTicketSyncId(dc, SelectedEntityId, ct);
            // Local ids are stored as sync ids so the saved filters match rows again after a
            // resync. Date filters are stored as their enum values.
            ScreenParameter.Filters = new Dictionary<string, ISet<long>>()
            {
                { ContractKey, (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, ContractIds, ct)).ToHashSet() },
                { CategoryKey, (await IdToSyncIdConverter.GetSyncIds<SRCategory>(dc, srCategoryIds, ct)).ToHashSet() },
                { StatusKey, (await IdToSyncIdConverter.GetSyncIds<WTState>(dc, wtStateIds, ct)).ToHashSet() },
                { PriorityKey, (await IdToSyncIdConverter.GetSyncIds<Priority>(dc, priorityIds, ct)).ToHashSet() },
                { LocationKey, (await IdToSyncIdConverter.GetSyncIds<Location>(dc, locationIds, ct)).ToHashSet() },
                { AssignedToKey, (await IdToSyncIdConverter.GetSyncIds<User>(dc, assigneeIds, ct)).ToHashSet() },
                { ScheduledDateKey, new HashSet<long> { (long)scheduledDate } },
                { DueDateKey, new HashSet<long> { (long)dueDate } },
            };
        }, ct);

        ScreenParameter.Sorting = new() { Name = sortItem, Ascending = SortAscending };

        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>()
        {
            { ContractKey, ContractIds },
            { CategoryKey, srCategoryIds },
            { StatusKey, wtStateIds },
            { PriorityKey, priorityIds },
            { LocationKey, locationIds },
            { AssignedToKey, assigneeIds },
            { ScheduledDateKey, new HashSet<long> { (long)scheduledDate } },
            { DueDateKey, new HashSet<long> { (long)dueDate } },
        };
    }

    protected override string GenerateScreenName()
        => $"{ScreenParameter.Grouping.GroupingToReadableString()} {AppResources.WorkTickets} in {ScreenParameter.DeviceContainer.ShortName}";

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (!@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, actionKind: UpdateActionKind.Local))
        {
            return;
        }

        // The list reloads for any local work ticket change. Only a create also opens the new
        // ticket's details.
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();

        var createData = @event.UpdateActionData.GetFirstActionData(
            UpdateActionObject.WorkTicket,
            UpdateActionType.Create,
            actionKind: UpdateActionKind.Local);

        if (createData == null)
        {
            return;
        }

        ShowEntityDetailsAsync(createData.Id, DisposeToken).RunAndForget();
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnDataSynchronized(DataSynchronizedEvent @event)
    {
        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        // Case and work ticket syncs refresh the loaded pages in place and keep the selected
        // ticket, instead of resetting to page 0.
        if (@event.ActionObject is UpdateActionObject.Case or UpdateActionObject.WorkTicket)
        {
            DataActionExecutor.Run(
                (dc, ct) => RefreshLoadedWorkTicketListPreservingOrderAsync(
                    dc,
                    GetSelectedEntityIdReplacementSet(),
                    ct),
                DisposeToken)
                .RunAndForget();
        }
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnProductionCellChangedEvent(ProductionCellChangedEvent @event)
    {
        DataActionExecutor.Run(async (dc, ctk) =>
        {
            await UpdateProductionCellFilter(dc, @event.Model, ctk);
            await DoFilterListAsync(dc, ctk);
        }, DisposeToken).RunAndForget();
    }

    private ISet<long>? GetSelectedEntityIdReplacementSet()
    {
        return SelectedEntityId > 0 ? new HashSet<long> { SelectedEntityId } : null;
    }

    protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
        => WorkTicketQueries.GetContractsForWorkTicketListAsync(dc, ct);

    /// <summary>
    /// The cache key includes the sorted contract ids, so each contract set gets its own entry. A
    /// null set uses an empty key part and is not filtered by contract.
    /// </summary>
    private static Task<List<Priority>> GetPrioritiesAsync(DbContext dc, ICollection<long>? selectedContractIds, CancellationToken ct)
        => SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<WorkTicketListViewModel>(nameof(GetPrioritiesAsync), string.Join(':', selectedContractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())), async entry =>
        {
            dc.Database.SetCommandTimeout(TimeSpan.FromSeconds(30));

            return await dc
                    .Set<Priority>()
#if PRIORITY_PRODCELL_COPY // another version's production cell of a priority: neither the entity nor the model has one, and nothing reads it
                    .Include(it => it.ProdCell)
                    .Include(it => it.ProdCell.Files)
#endif
                    .Where(it => selectedContractIds == null || it.ContractId.HasValue && selectedContractIds.Contains(it.ContractId.Value))
                    .OrderBy(it => it.Name)
                    .ToListAsync(ct);
        });

    private static Task<List<ItemPickerListViewModel.PickerItem>> GetSrCategoriesAsync(DbContext dc, CancellationToken ct)
        => SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<WorkTicketListViewModel>(nameof(GetSrCategoriesAsync)), async entry =>
        {
            return await dc
                .Set<SRCategory>()
                .OrderBy(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToListAsync(ct);
        });

    private static Task<List<ItemPickerListViewModel.PickerItem>> GetUsersAsync(DbContext dc, ICollection<long>? contractIds, CancellationToken ct)
        => SessionMemoryCache.Default.GetOrCreateAsync(CacheKey.For<WorkTicketListViewModel>(nameof(GetUsersAsync), string.Join(':', contractIds?.OrderBy(it => it) ?? Enumerable.Empty<long>())), async entry =>
        {
            entry.WithProlongedExpiration();

            var users = await dc
                .Set<User>()
                .Include(it => it.Permissions)
                .ThenInclude(it => it.Contracts)
                .Where(it => it.Status == UserStatus.Enabled)
                .OrderBy(it => it.FullName)
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);

            // Permission filtering runs in memory after the load because it uses a predicate on
            // the permissions.
            return users
                .Where(it => it.Permissions
                    .Any(Data.Extensions.UserExtensions.GetHasPermissionPredicate(PermissionTypes.WtCanBeAssigned, Client.PermissionMode.Read, contractIds)))
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.FullName))
                .ToList();
        });

    private async Task DoShowGroupingPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowGroupingPicker", "DoShowGroupingPickerAsync");

        var pickerItems = new List<ItemPickerListViewModel.PickerItem>
        {
            new((long)EntityGrouping.My, AppResources.AssignedToMe),
            new((long)EntityGrouping.Initiated, AppResources.InitiatedByMe),
            new((long)EntityGrouping.All, AppResources.All),
        };

        var selectedGrouping = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = AppResources.Grouping,
            SelectedIds = [(long)grouping],
            Items = pickerItems,
            IsSingleValue = true,
            CanClearValue = false,
            AccessibilityIdentifier = AppConstants.WorkTicketListGroupingFilterButtonIdentifier,
        }, ct))
         .FirstOrDefault();

        // Watching is accepted here though the picker does not offer it. Any other value, such as
        // the 0 that FirstOrDefault returns for an empty result, throws.
        grouping = selectedGrouping switch
        {
            (long)EntityGrouping.My => EntityGrouping.My,
            (long)EntityGrouping.Initiated => EntityGrouping.Initiated,
            (long)EntityGrouping.Watching => EntityGrouping.Watching,
            (long)EntityGrouping.All => EntityGrouping.All,
            _ => throw new ArgumentOutOfRangeException(),
        };

        hasUserSession.SetWorkTicketListingGroupingValue(grouping);

        DataActionExecutor.Run(async (dc, ct) =>
        {
            await UpdateGroupingButtonTitle(dc, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task UpdateGroupingButtonTitle(DataContext dc, CancellationToken ct)
    {
        string groupingButtonTitle = grouping.GroupingToReadableString();
        GroupingButtonTitle = string.IsNullOrEmpty(groupingButtonTitle) ? GroupingButtonTitle : groupingButtonTitle;

        // "My" grouping already limits results to the current user, so any assignee filter is
        // cleared.
        if (grouping == EntityGrouping.My)
        {
            assigneeIds = [];
            AssignedToButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, assigneeIds, AssignedToKey, AppResources.Users, false, ct);
        }
    }

    private async Task DoShowContractPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowContractPicker", "DoShowContractPickerAsync");

        var contracts = await DoGetContractsAsync(ct);

        if (contracts.Count == 0)
        {
            Logger.LogWarning("Contracts not found");
            return;
        }

        var pickerItems = contracts
            .OrderBy(it => it.Name)
            .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
            .ToList();

        ContractIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = ContractKey,
            SelectedIds = ContractIds,
            DefaultIds = DefaultContractIds,
            Items = pickerItems,
            AccessibilityIdentifier = AppConstants.WorkTicketListContractFilterButtonIdentifier,
        }, ct);

        DataActionExecutor.Run(async (dc, ct) =>
        {
            ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, ContractKey, AppResources.Contracts, false, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task DoShowAssignedToPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowAssignedToPicker", "DoShowAssignedToPickerAsync");

        var pickerItems = await DataActionExecutor.Run(async (dc, ct) =>
        {
            var contractIds = await ResolveContractIdsFromFiltersAsync(dc, ct);

            return await GetUsersAsync(dc, contractIds, ct);
        }, ct);

        assigneeIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = AssignedToKey,
            SelectedIds = assigneeIds,
            Items = pickerItems,
            AccessibilityIdentifier = AppConstants.WorkTicketListAssigneeFilterButtonIdentifier,
        }, ct);

        DataActionExecutor.Run(async (dc, ct) =>
        {
            AssignedToButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, assigneeIds, AssignedToKey, AppResources.Users, false, ct);

            // Choosing assignees switches grouping to All, so the two filters do not combine.
            if (assigneeIds.Count != 0)
            {
                // filter by any assignment overrides other grouping values
                grouping = EntityGrouping.All;
                GroupingButtonTitle = AppResources.All;
            }

            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task DoShowScheduledDatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowScheduledDatePicker", "DoShowScheduledDatePickerAsync");

        var pickerItems = new List<ItemPickerListViewModel.PickerItem>
        {
            new((long)ScheduledDate.Today, AppResources.Today),
            new((long)ScheduledDate.PastDue, AppResources.PastDue),
            new((long)ScheduledDate.All, AppResources.All),
        };

        var selectedScheduledDate = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = ScheduledDateKey,
            SelectedIds = [(long)scheduledDate],
            Items = pickerItems,
            IsSingleValue = true,
            CanClearValue = false,
            AccessibilityIdentifier = AppConstants.WorkTicketListScheduledDateFilterButtonIdentifier,
        }, ct))
         .FirstOrDefault();

        scheduledDate = selectedScheduledDate switch
        {
            (long)ScheduledDate.Today => ScheduledDate.Today,
            (long)ScheduledDate.PastDue => ScheduledDate.PastDue,
            (long)ScheduledDate.All => ScheduledDate.All,
            _ => throw new ArgumentOutOfRangeException(),
        };

        ScheduledDateButtonTitle = scheduledDate.ScheduledDateToReadableString();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    private async Task DoShowCategoryPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowCategoryPicker", "DoShowCategoryPickerAsync");

        var pickerItems = await DataActionExecutor.Run(GetSrCategoriesAsync, ct);

        srCategoryIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = CategoryKey,
            SelectedIds = srCategoryIds,
            Items = pickerItems,
            AccessibilityIdentifier = AppConstants.WorkTicketListCategoryFilterButtonIdentifier,
        }, ct);

        DataActionExecutor.Run(async (dc, ct) =>
        {
            CategoryButtonTitle = await PickerTitleResolver.GetButtonTitle<SRCategory>(dc, srCategoryIds, CategoryKey, AppResources.Categories, false, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task DoShowPriorityPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowPriorityPicker", "DoShowPriorityPickerAsync");

        var items = new List<ItemPickerListViewModel.PickerItem>();
        var priorities = new List<Priority>();

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            priorities = await GetPrioritiesAsync(dc, ContractIds, ct);

            items = priorities
                .GroupBy(it => it.Name)
                .Select(it => it
                    // Using `First` here is allowed because ordering by `Id` (see below) guarantees
                    // that the selection is always based on the database insertion order. Because this
                    // sequence is deterministic (given that the `Id`s don’t change — which they won’t)
                    // the UI behavior will be not only repeatable, but also the same across operating
                    // systems.
                    .OrderBy(priority => priority.Id)
                    .First()
                )
                .OrderByDescending(it => it.PriorityNum)
                .ThenByDescending(it => it.Name)
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
                .ToList();
        }, ct);

        // Only ids still present in the picker stay preselected, so selections from other
        // contracts are dropped.
        var itemIds = items.Select(it => it.Id);

        var selectedPriorityIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = PriorityKey,
            SelectedIds = priorityIds.Where(it => itemIds.Contains(it)).ToHashSet(),
            Items = items,
            AccessibilityIdentifier = AppConstants.WorkTicketListPriorityFilterButtonIdentifier,
        }, ct);

        // Priorities with the same name are merged into one picker item. The chosen names are
        // mapped back to every priority id with that name, across all contracts.
        var selectedPriorityNames =
            items
                .Where(it => selectedPriorityIds.Contains(it.Id))
                .Select(it => it.Name)
                .ToHashSet();

        priorityIds = priorities
            .Where(it => selectedPriorityNames.Contains(it.Name))
            .Select(it => it.Id)
            .ToHashSet();

        DataActionExecutor.Run(async (dc, ct) =>
        {
            var buttonTitle = await PickerTitleResolver.GetButtonTitle<Priority>(dc, selectedPriorityIds, PriorityKey, AppResources.Priorities, false, ct);

            PriorityButtonTitle = buttonTitle;

            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task DoShowLocationPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowLocationPicker", "DoShowLocationPickerAsync");

        var parameter = new ItemHierarchicalPickerListViewModel.Parameter
        {
            Title = LocationKey,
            SelectedIds = locationIds,
            Context = new LocationPickerContext
            {
                Category = Client.LocationCategory.Service,
            },
            SelectOnClose = true,
        };

        var options = ViewPresenterOptionsProvider.GetOptions(
            accessibilityIdentifier: AppConstants.WorkTicketListLocationFilterButtonIdentifier,
            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

        var viewModel = await Navigator.Navigate<LocationPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(parameter, options, ct);

        if (viewModel is null)
        {
            return;
        }

        var selectedIds = await viewModel.Result;

        if (selectedIds is not null)
        {
            DataActionExecutor.Run(async (dc, ct) =>
            {
                locationIds = selectedIds;

                var buttonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, locationIds, LocationKey, AppResources.Locations, false, ct);
                LocationButtonTitle = buttonTitle;

                await DoFilterListAsync(dc, ct);
            }, DisposeToken).RunAndForget();
        }
    }

    private async Task DoShowStatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowStatePicker", "DoShowStatePickerAsync");

        var items = new List<ItemPickerListViewModel.PickerItem>();
        HashSet<long>? defaultIds = null;

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var wtStates = await WorkTicketQueries.GetWtStatesAsync(dc, ContractIds, ct);

            items = wtStates
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, null, it.Color.ToArgbColor()))
                .ToList();

            defaultIds = GetDefaultSelectedStateIds(wtStates);
        }, ct);

        wtStateIds = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = StatusKey,
            SelectedIds = wtStateIds,
            DefaultIds = defaultIds,
            Items = items,
            AccessibilityIdentifier = AppConstants.WorkTicketListStateFilterButtonIdentifier,
        }, ct);

        DataActionExecutor.Run(async (dc, ct) =>
        {
            var buttonTitle = await PickerTitleResolver.GetButtonTitle<WTState>(dc, wtStateIds, StatusKey, AppResources.Statuses, false, ct);

            StateButtonTitle = buttonTitle;

            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    private async Task DoShowDueDatePickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowDueDatePicker", "DoShowDueDatePickerAsync");

        var pickerItems = new List<ItemPickerListViewModel.PickerItem>
        {
            new((long)DueDate.Today, AppResources.Today),
            new((long)DueDate.PastDue, AppResources.PastDue),
            new((long)DueDate.All, AppResources.All),
        };

        var selectedDateValue = (await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = AppResources.DueDate,
            SelectedIds = [(long)dueDate],
            Items = pickerItems,
            IsSingleValue = true,
            CanClearValue = false,
            AccessibilityIdentifier = AppConstants.WorkTicketListDueDateFilterButtonIdentifier,
        }, ct))
        .FirstOrDefault();

        dueDate = selectedDateValue switch
        {
            (long)DueDate.Today => DueDate.Today,
            (long)DueDate.PastDue => DueDate.PastDue,
            (long)DueDate.All => DueDate.All,
            _ => throw new ArgumentOutOfRangeException(),
        };

        UpdateDueDateButtonTitle();

        DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
    }

    private void UpdateDueDateButtonTitle()
    {
        var selectedDueDateString = dueDate.DueDateToReadableString();

        DueDateButtonTitle = string.IsNullOrEmpty(selectedDueDateString)
            ? DueDateButtonTitle
            : selectedDueDateString;
    }

    private async Task DoShowSortPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketListViewShowSortPicker", "DoShowSortPickerAsync");

        var items = new List<ItemSortListViewModel.SortItem>
        {
            new(NameKey),
            new(StatusKey),
            new(ScheduledDateKey),
            new(PriorityKey),
            new(LocationKey),
        };

        var parameter = new ItemSortListViewModel.Parameter
        {
            SelectedItem = new(sortItem, SortAscending),
            Items = items,
        };

        var options = ViewPresenterOptionsProvider.GetOptions(
            accessibilityIdentifier: AppConstants.WorkTicketListSortButtonIdentifier,
            duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);

        var viewModel = await Navigator.Navigate<ItemSortViewModel, ItemSortListViewModel.Parameter>(parameter, options, ct);

        if (viewModel is null)
        {
            return;
        }

        var selectedSortItem = await viewModel.Result;

        if (selectedSortItem is not null && !string.IsNullOrWhiteSpace(selectedSortItem.Name))
        {
            sortItem = selectedSortItem.Name;
            SortAscending = selectedSortItem.Ascending;

            DataActionExecutor.Run(DoFilterListAsync, DisposeToken).RunAndForget();
        }
    }

    private async Task<ISet<long>> ResolveContractIdsFromFiltersAsync(DataContext dc, CancellationToken ct)
    {
        var systemId = ScreenParameter.DeviceContainer.SystemId;

        // With no system, only the chosen contracts are used for the assignee list. Otherwise the
        // device's contracts are added.
        if (systemId == 0)
        {
            return ContractIds;
        }

        var deviceContractIds = await dc.Set<DeviceContract>()
                .Where(it => it.DeviceId == systemId)
                .Select(it => it.ContractId)
                .ToHashSetAsync(ct);

        return deviceContractIds.Count == 0
            ? ContractIds
            : ContractIds.Union(deviceContractIds).ToHashSet();
    }

    private async Task UpdateAllButtonsAsync(DataContext dc, CancellationToken ct = default)
    {
        await UpdateGroupingButtonTitle(dc, ct);

        ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, ContractKey, AppResources.Contracts, false, ct);
        CategoryButtonTitle = await PickerTitleResolver.GetButtonTitle<SRCategory>(dc, srCategoryIds, CategoryKey, AppResources.Categories, false, ct);
        StateButtonTitle = await PickerTitleResolver.GetButtonTitle<WTState>(dc, wtStateIds, StatusKey, AppResources.Statuses, false, ct);
        // Priority is the only title resolved with the flag set to true.
        PriorityButtonTitle = await PickerTitleResolver.GetButtonTitle<Priority>(dc, priorityIds, PriorityKey, AppResources.Priorities, true, ct);
        LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, locationIds, LocationKey, AppResources.Locations, false, ct);
        AssignedToButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, assigneeIds, AssignedToKey, AppResources.Users, false, ct);

        DueDateButtonTitle = dueDate.DueDateToReadableString();
        ScheduledDateButtonTitle = scheduledDate.ScheduledDateToReadableString();
    }

    public sealed class Parameter : BaseScreenParameter
    {
        [DataMember]
        public EntityGrouping Grouping { get; set; }

        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            // A screen with an invalid system stays accessible.
            IsAccessible = systemAccessible || !DeviceContainer.IsValidSystem;

            if (!IsAccessible)
            {
                return;
            }

            // A saved sidebar ticket that no longer exists is cleared to 0, so the panel does not
            // open for it.
            if (!await EntityExistsBySyncIdAsync<WT>(dc, SidebarId, ct))
            {
                SidebarId = 0;
            }
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            Grouping = EntityGrouping.My;
        }
    }
}
