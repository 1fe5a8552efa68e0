/*
 * Backs a work package list screen. The list is filtered by priority and timing, assignee, WBS
 * system, status, contract and whether unscheduled items are shown, and it loads 100 rows per
 * page. The picker commands and the reset command change the filter fields, refresh the matching
 * button titles, then call DoFilterListAsync, which reloads page zero through
 * LoadWorkPackageListAsync. LoadMoreAsync appends later pages. Filters come back from the screen
 * parameter on initialization: local ids are tried first, then sync ids, then defaults.
 * UpdateRecentScreenDataAsync writes them back as sync ids and local ids. Resolved WBS system ids
 * are cached until a WBS or parameter change clears the cache.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Text;
using DynamicData;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Screen for listing work packages with grouping and filtering options.
/// Supports pagination and favorite support.
/// </summary>
public sealed partial class WorkPackageListViewModel : ScreenViewModelWithContractFilter<WorkPackageListViewModel.Parameter>, IInfiniteScrollLoader
{
    /// <summary>
    /// Kept for the current user lookup in InitializeViewModelAsync and handed to each
    /// GetWorkPackageListModelsAction query.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Sentinel assignee id for the "All Users" picker item; it is never a real user row and is
    /// stripped before assignee ids are turned into sync ids.
    /// </summary>
    private const long AllUsersId = 0;
    /// <summary>
    /// Full name of the single selected assignee, or null; refreshed before titles and screen names
    /// are built and read by GenerateScreenName.
    /// </summary>
    private string? currentFilterUserName;

    /// <summary>
    /// Holds the loaded rows; DoFilterListAsync replaces its contents and LoadMoreAsync appends to
    /// them.
    /// </summary>
    private readonly SourceList<WorkPackageListModel> workPackages = new();
    public int SelectedIndex => GetSelectedIndex(WorkPackages.Items);
    public IObservableList<WorkPackageListModel> WorkPackages => this.workPackages;
    private WorkPackagePriorityAndTiming priorityAndTiming = WorkPackagePriorityAndTiming.All;
    /// <summary>
    /// Local database ids; may hold only AllUsersId to mean every user, and after initialization or
    /// reset it is normally non-empty.
    /// </summary>
    private HashSet<long> assigneeIds = [];
    /// <summary>
    /// Selected WBS ids as returned by ResolveScopedSystemIdsAsync in the WBS picker; the query
    /// receives the cached effective set derived from them, not these directly.
    /// </summary>
    private HashSet<long> wbsIds = [];
    private HashSet<long> statusIds = [];
    private HashSet<long> contractIds = [];
    private bool includeUnscheduled = true;
    /// <summary>
    /// Local id of the signed-in user, looked up once and reused as the fallback assignee by
    /// initialization, reset and the assignee picker.
    /// </summary>
    private long? currentUserId;
    public const string PriorityAndTimingKey = "Priority & Timing";
    public const string StatusKey = "Status";
    public const string AssigneeKey = "Assignee";
    public const string WbsKey = "WBS";
    public const string ContractKey = "Contract";
    /// <summary>
    /// Passed straight to the list query on every load.
    /// </summary>
    private const bool DefaultToCurrentUserOnEmptyFilter = true;
    [Reactive] private string priorityAndTimingButtonTitle = "Priority & Timing";
    [Reactive] private string assigneeButtonTitle = "Assignee";
    [Reactive] private string wbsButtonTitle = "WBS";
    [Reactive] private string statusButtonTitle = "Status";
    [Reactive] private string contractButtonTitle = "Contract";
    [Reactive] private string unscheduledButtonTitle = AppResources.ScheduledPlusUnscheduled;
    /// <summary>
    /// Set at the end of the first OnViewCreated; later calls return early, and recent screen
    /// saving and the sidebar duplicate check both wait for it.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Owned by DoFilterListAsync so that starting a new filter pass cancels the pass still
    /// running.
    /// </summary>
    private CancellationTokenSource? filterCancellationTokenSource;
    /// <summary>
    /// Copy-protected cache of the resolved system ids; hasCachedEffectiveSystemIds tells an empty
    /// cached result apart from no cache.
    /// </summary>
    private HashSet<long> cachedEffectiveSystemIds = [];
    private bool hasCachedEffectiveSystemIds;
    /// <summary>
    /// A page that comes back with exactly this many rows is taken to mean more rows may follow.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Zero-based index of the last page loaded; LoadMoreAsync asks for the next one.
    /// </summary>
    private int currentPage;
    [Reactive] private EntityListSummaryBarModel summaryBarModel = null!;
    [Reactive] private bool hasNoWorkPackages;
    [Reactive] private string noWorkPackagesText = null!;

    public ReactiveCommand<Unit, Unit> ShowPriorityAndTimingPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowStatusPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowAssigneesPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowWbsPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleUnscheduledCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowContractsPickerCommand { get; }

    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    public ReactiveCommand<long, Unit> ShowWorkPackageDetailsCommand { get; }

    public WorkPackageListViewModel(IViewModelNavigator navigator, IRecentScreenManager recentScreenManager, IDataActionExecutor dataActionExecutor, IEventBus eventBus, IFavoriteScreenManager favoriteScreenManager, IHasUserSession hasUserSession) : base(navigator, recentScreenManager, dataActionExecutor, eventBus, favoriteScreenManager, hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        ShowPriorityAndTimingPickerCommand = ReactiveCommand.CreateFromTask(DoShowPriorityAndTimingPickerAsync);
        ShowStatusPickerCommand = ReactiveCommand.CreateFromTask(DoShowStatusPickerAsync);
        ShowAssigneesPickerCommand = ReactiveCommand.CreateFromTask(DoShowAssigneesPickerAsync);
        ShowWbsPickerCommand = ReactiveCommand.CreateFromTask(DoShowWbsPickerAsync);
        ToggleUnscheduledCommand = ReactiveCommand.Create(DoToggleUnscheduled);
        ShowContractsPickerCommand = ReactiveCommand.CreateFromTask(DoShowContractPickerAsync);
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(DoResetFiltersAsync);
        ShowWorkPackageDetailsCommand = ReactiveCommand.CreateFromTask<long>(ShowWorkPackageDetailsAsync);
    }

    /// <summary>
    /// True only for the set {0}; a set holding 0 together with real ids does not count.
    /// </summary>
    private bool IsAllUsersOnlySelected() => assigneeIds.Count == 1 && assigneeIds.Contains(AllUsersId);

    /// <summary>
    /// Updates AssigneeButtonTitle based on current selection.
    /// Handles "All Users" special case and delegates to standard picker logic otherwise.
    /// </summary>
    private async Task UpdateAssigneeButtonTitleAsync(DataContext dc, CancellationToken ct)
    {
        // Looked up first so the stored name matches the current selection before any title or
        // screen name is built from it.
        currentFilterUserName = await GetSingleAssigneeFullNameAsync(dc, ct);
        if (IsAllUsersOnlySelected())
        {
            // Special case: only "All Users" selected
            AssigneeButtonTitle = AppResources.AllUsers;
        }
        else if (GetSingleAssigneeId() is not null)
        {
            // The name is null when no user row has that id, so the generic key text is shown
            // instead of a blank title.
            AssigneeButtonTitle = string.IsNullOrWhiteSpace(currentFilterUserName)
                ? AssigneeKey
                : currentFilterUserName;
        }
        else
        {
            // Standard case: delegate to shared resolver
            AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(
                dc,
                assigneeIds,
                AssigneeKey,
                AppResources.Assignees,
                ct: ct);
        }
    }

    /// <summary>
    /// Returns an id only when exactly one real user is chosen; an empty set, several ids, or the
    /// lone sentinel all give null.
    /// </summary>
    private long? GetSingleAssigneeId()
    {
        if (assigneeIds.Count != 1 || IsAllUsersOnlySelected())
        {
            return null;
        }

        return assigneeIds.First();
    }

    private async Task<string?> GetSingleAssigneeFullNameAsync(DataContext dc, CancellationToken ct)
    {
        var assigneeId = GetSingleAssigneeId();
        if (assigneeId is null)
        {
            return null;
        }

        // Queries by local id; a missing row yields null from FirstOrDefaultAsync.
        return await dc.Set<User>()
            .Where(it => it.Id == assigneeId.Value)
            .Select(it => it.FullName)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Updates WbsButtonTitle.
    /// </summary>
    private async Task UpdateWbsButtonTitleAsync(DataContext dc, CancellationToken ct)
    {
        // The key is passed for both title arguments, so WBS uses the same word whether one or
        // several items are chosen.
        WbsButtonTitle = await PickerTitleResolver.GetHierarchicalButtonTitle<Device>(
            dc,
            wbsIds,
            WbsKey,
            WbsKey,
            ct);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);
        // The subscription lives only while the view is active and is disposed with the
        // activation's disposables.
        EventBus.Subscribe(this)
            .DisposeWith(disposables);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        // Guards against running the navigation event and sidebar refresh a second time when the
        // view is recreated.
        if (this.initialized)
        {
            return;
        }
        base.OnViewCreated(flags);
        // Fire-and-forget: view creation does not wait for the navigation point event to be
        // handled.
        EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.WorkPackages)).RunAndForget();
        if (CanUpdateEntityDetails())
        {
            RefreshWorkPackageDetailsAsync(DisposeToken).RunAndForget();
        }
        this.initialized = true;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        // A new parameter may carry a different device container, so system ids resolved under the
        // old one must not be reused.
        InvalidateEffectiveSystemIdsCache();
        Logger.LogInformation("SetParameter called: AssignedUserId={AssignedUserId}, LocalFilters={LocalFiltersCount}, assigneeIds BEFORE={AssigneeIdsBefore}",
            parameter.AssignedUserId, parameter.LocalFilters?.Count ?? 0, string.Join(",", assigneeIds));

        // If AssignedUserId is set (e.g., from favorite), use it as the initial assignee filter
        if (parameter.AssignedUserId is not null && (!parameter.LocalFilters?.Any() ?? true))
        {
            assigneeIds = [parameter.AssignedUserId.Value];
            Logger.LogInformation("SetParameter: Set assigneeIds from AssignedUserId to [{AssignedUserId}]", parameter.AssignedUserId.Value);
        }
        else
        {
            Logger.LogInformation("SetParameter: Skipped setting assigneeIds (LocalFilters exists)");
        }
        
        Logger.LogInformation("SetParameter: assigneeIds AFTER={AssigneeIdsAfter}", string.Join(",", assigneeIds));

        // A null priority keeps the current selection and title; only an explicit value overrides
        // them.
        if (parameter.WorkPackagePriorityAndTiming is null)
        {
            return;
        }
        priorityAndTiming = parameter.WorkPackagePriorityAndTiming.Value;
        PriorityAndTimingButtonTitle = priorityAndTiming.ToReadableString(PriorityAndTimingKey);
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // Runs the async initializer through the data executor, which supplies the DataContext.
        return DataActionExecutor.Run(this.InitializeViewModelAsync, ct);
    }

    /// <summary>
    /// Loads next page of work package results and appends to the current result set.
    /// </summary>
    public override async Task LoadMoreAsync(CancellationToken ct = default)
    {
        // Skips when the last page was short or a load is already running; IsLoadingMore is set
        // inside LoadWorkPackageListAsync.
        if (CanLoadMore && !IsLoadingMore)
        {
            // Linked so that either the caller's token or disposal of the screen cancels the page
            // fetch.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
            // Page index is currentPage + 1, for example 0 to 1 after the first load;
            // LoadWorkPackageListAsync then records the new page.
            var model = await DataActionExecutor.Run(
                async (dc, ct) => await LoadWorkPackageListAsync(dc, this.currentPage + 1, ct),
                cts.Token);
            // Appended rather than replaced, so earlier pages stay in the list.
            this.workPackages.Edit(it => it.AddRange(model.Models));
        }
    }

    protected override async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        await base.InitializeViewModelAsync(dc, ct);
        // Filters must be restored before the assignee default and the titles below, since both
        // read the restored sets.
        await RestoreFiltersFromParameterAsync(dc, ct);

        // Cache current user ID
        if (currentUserId is null)
        {
            // Matches the session's user id against SyncId to find the local User row; if none
            // matches, currentUserId stays null and the defaulting below is skipped.
            var currentUser = await dc.Set<User>()
                .FirstOrDefaultAsync(u => u.SyncId == hasUserSession.UserSession.UserId, ct);

            currentUserId = currentUser?.Id;
        }
        
        // If assigneeIds is empty, default to current user
        if (currentUserId is not null && assigneeIds.Count == 0)
        {
            // Runs when restored filters had no assignees, for example local filters that lack the
            // assignee key.
            assigneeIds.Add(currentUserId.Value);
        }
        
        // Ensure assignee button title is updated based on current filters
        if (assigneeIds.Count > 0)
        {
            await UpdateAssigneeButtonTitleAsync(dc, ct);
        }

        // The load itself comes last, after every filter field and title has been settled.
        SetupScreen();
        await UpdateWbsButtonTitleAsync(dc, ct);
        UpdateUnscheduledButtonTitle();
        PriorityAndTimingButtonTitle = priorityAndTiming.ToReadableString(PriorityAndTimingKey);
        await DoFilterListAsync(dc, ct);
    }

    protected override Task<List<Contract>> GetContractsAsync(DbContext dc, CancellationToken ct)
    {
        return ContractQueries.GetVisibleNonReferenceContractsAsync(dc, ct);
    }

    /// <summary>
    /// Full reload from page zero; any earlier filter pass still running is cancelled first so a
    /// stale result cannot overwrite a newer one.
    /// </summary>
    private async Task DoFilterListAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        CancelAndDisposeFilterToken();
        this.filterCancellationTokenSource = new CancellationTokenSource();
        // Linked with the caller's token so either source cancels this load; the new source is
        // kept in a field for the next call to cancel.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, this.filterCancellationTokenSource.Token);
        var model = await LoadWorkPackageListAsync(dc, 0, cts.Token);
        SummaryBarModel = model.SummaryBarModel;
        // Set replaces the whole list, unlike the AddRange used for later pages.
        this.workPackages.Set(model.Models);
        HasNoWorkPackages = this.workPackages.Count == 0;
        // LoadWorkPackageListAsync already sets this; resetting it here keeps later paging
        // starting from page one.
        this.currentPage = 0;
        // Friendly message when no work packages are shown; if some are hidden by filters, suggest updating filters
        NoWorkPackagesText = (HasNoWorkPackages && SummaryBarModel is not null)
            ? (model.SummaryBarModel.HiddenByFiltersItemsCount == 0
                ? AppResources.NoWorkPackagesMatchFilteringCriteria
                : AppResources.NoWorkPackagesMatchFilteringCriteria + ". " + AppResources.UpdateFiltersToViewMore)
            : string.Empty;
        // The first completed load only marks the screen as loaded; every later reload calls
        // ToggleFavoriteIfNeeded.
        if (Loaded)
        {
            ToggleFavoriteIfNeeded();
        }
        Loaded = true;
    }

    private async Task<WorkPackageDataModel> LoadWorkPackageListAsync(DataContext dc, int page, CancellationToken ct)
    {
        // Cleared in finally, so a failed or cancelled query still lets LoadMoreAsync run again.
        this.IsLoadingMore = true;
        try
        {
            // Reuses the cached system ids when present, so paging does not resolve the hierarchy
            // again.
            var effectiveSystemIds = await ResolveEffectiveSystemIdsAsync(dc, ct);
            
            var query = new GetWorkPackageListModelsAction(hasUserSession)
            {
                PriorityAndTiming = priorityAndTiming,
                AssigneeIds = assigneeIds,
                StatusIds = statusIds,
                IncludeUnscheduled = includeUnscheduled,
                ContractIds = contractIds,
                SystemIds = effectiveSystemIds,
                DefaultToCurrentUserOnEmptyFilter = DefaultToCurrentUserOnEmptyFilter,
                Page = page,
                PageSize = PageSize,
            };
            // The current filter sets are passed to the action by reference, not copied.
            var models = await query.Execute(dc, ct);

            this.currentPage = page;
            // Example: 100 rows gives true and another page may be asked for; 37 rows gives false.
            // A total that is an exact multiple of 100 costs one extra fetch that returns no rows.
            CanLoadMore = models.Models.Count == PageSize;
            return models;
        }
        finally
        {
            this.IsLoadingMore = false;
        }
    }

    private void DoToggleUnscheduled()
    {
        // The reload below is not awaited, so the command completes before the list refreshes.
        includeUnscheduled = !includeUnscheduled;
        UpdateUnscheduledButtonTitle();
        DataActionExecutor.Run(this.DoFilterListAsync, DisposeToken).RunAndForget();
    }

    private async Task DoResetFiltersAsync(CancellationToken ct)
    {
        priorityAndTiming = WorkPackagePriorityAndTiming.All;
        statusIds = [];
        contractIds = [];
        wbsIds = [];
        InvalidateEffectiveSystemIdsCache();
        includeUnscheduled = true;
        // Cleared in place, not replaced with a new set like the other filters.
        assigneeIds.Clear();
        
        // Restore default to current user instead of clearing all users
        if (currentUserId is not null)
        {
            assigneeIds.Add(currentUserId.Value);
        }
        else
        {
            // With no known current user, reset falls back to the all-users sentinel so the
            // assignee set is never left empty.
            assigneeIds.Add(AllUsersId);
        }
        
        PriorityAndTimingButtonTitle = PriorityAndTimingKey;
        WbsButtonTitle = WbsKey;
        StatusButtonTitle = StatusKey;
        ContractButtonTitle = ContractKey;
        UpdateUnscheduledButtonTitle();
        // The assignee title needs a database lookup, so it is refreshed in the same executor run
        // that reloads the list.
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            await UpdateAssigneeButtonTitleAsync(dc, ct);
            await DoFilterListAsync(dc, ct);
        }, ct);
    }

    private async Task ShowWorkPackageDetailsAsync(long workPackageId, CancellationToken ct)
    {
        // Checks that the work package row still exists; if it does not, the selection is cleared
        // and no navigation happens.
        var workPackageExists = await DataActionExecutor.Run(
            (dc, ct) => dc.Set<SR>().AnyAsync(it => it.Id == workPackageId, ct),
            ct);
        if (!workPackageExists)
        {
            SelectedEntityId = 0;
            return;
        }
        SelectedEntityId = workPackageId;
        // Opens the sidebar before the duplicate check, so it is shown even when the right frame
        // already holds this item.
        await EventBus.Post(new DisplaySideBarEvent(true));
        // Skips navigation when the right frame's current parameter already points at this work
        // package; before the first view creation this check is not made.
        if (this.initialized &&
            Navigator.ViewPresenter.FindBackStackHeadParameterByTag<WorkPackageDetailsContainerViewModel.Parameter>("RightFrame", out var workPackageDetails) &&
            workPackageDetails.WorkPackageId == workPackageId)
        {
            return;
        }

        // On phones the current back stack is passed so back navigation returns here; on larger
        // devices the details open with an empty stack.
        await Navigator.Navigate<WorkPackageDetailsContainerViewModel, WorkPackageDetailsContainerViewModel.Parameter>(
            new WorkPackageDetailsContainerViewModel.Parameter
            {
                WorkPackageId = workPackageId,
                BackStack = AppDeviceIdiom.IsPhone
                    ? ToBackStack()
                    : ImmutableStack<ViewModelBackStackEntry>.Empty,
            },
            ct: ct);
    }

    /// <summary>
    /// Generates a custom screen name that includes work package-specific filters.
    /// </summary>
    protected override string GenerateScreenName()
    {
        // Builds the name from AppResources.WorkPackages, then " - " and the priority text unless
        // it is All, then " - ", AppResources.AssignedTo, ": " and the assignee name when one
        // applies.
        var screenName = new StringBuilder();
        screenName.Append(AppResources.WorkPackages);

        if (priorityAndTiming != WorkPackagePriorityAndTiming.All)
        {
            screenName.Append(" - ");
            screenName.Append(priorityAndTiming.ToReadableString());
        }

        string? assigneeName = null;
        if (IsAllUsersOnlySelected())
        {
            assigneeName = AppResources.AllUsers;
        }
        else if (GetSingleAssigneeId() is not null && !string.IsNullOrWhiteSpace(currentFilterUserName))
        {
            assigneeName = currentFilterUserName;
        }

        if (assigneeName is null)
        {
            return screenName.ToString();
        }

        screenName.Append(" - ");
        screenName.Append(AppResources.AssignedTo);
        screenName.Append(": ");
        screenName.Append(assigneeName);
        return screenName.ToString();
    }

    protected override async Task UpdateRecentScreenDataAsync(CancellationToken ct)
    {
        // Saves nothing until the view has been created and a load has completed, and never for
        // transient parameters.
        if (!this.initialized || !Loaded || !ShouldUpdateRecentScreenData || ScreenParameter.IsTransientScreenParameter)
        {
            return;
        }

        Logger.LogInformation("UpdateRecentScreenDataAsync: assigneeIds={AssigneeIds}, IsAllUsersOnlySelected={IsAllUsers}", 
            string.Join(",", assigneeIds), IsAllUsersOnlySelected());

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // The sidebar selection is stored by sync id, which RestoreFiltersFromParameterAsync
            // turns back into a local id through GetSelectedEntityId.
            ScreenParameter.SidebarId = await GetSelectedCaseSyncId(dc, SelectedEntityId, ct);
            ScreenParameter.WorkPackagePriorityAndTiming = priorityAndTiming;
            // Stores 0 for all users, else the first id; FirstOrDefault on an empty set also gives
            // 0, the same as the sentinel.
            ScreenParameter.AssignedUserId = IsAllUsersOnlySelected() ? AllUsersId : assigneeIds.FirstOrDefault();

            // Refreshed here because GenerateScreenName below reads it.
            currentFilterUserName = await GetSingleAssigneeFullNameAsync(dc, ct);

            // Persist assignee IDs without the All-Users sentinel.
            var nonZeroAssigneeIds = assigneeIds.Where(id => id != AllUsersId).ToHashSet();

            // A name that is already set is kept; only a blank one is generated.
            if (string.IsNullOrWhiteSpace(ScreenParameter.Name))
            {
                ScreenParameter.Name = GenerateScreenName();
            }
            // Ids are turned into sync ids for storage; priority is stored as its numeric value
            // and the unscheduled flag as 1 or 0, the same shape RestoreFiltersFromParameterAsync
            // reads.
            ScreenParameter.Filters = new Dictionary<string, ISet<long>>()
            {
                { AssigneeKey, (await IdToSyncIdConverter.GetSyncIds<User>(dc, nonZeroAssigneeIds, ct)).ToHashSet() },
                { WbsKey, (await IdToSyncIdConverter.GetSyncIds<Device>(dc, wbsIds, ct)).ToHashSet() },
                { StatusKey, (await IdToSyncIdConverter.GetSyncIds<SRState>(dc, statusIds, ct)).ToHashSet() },
                { ContractKey, (await IdToSyncIdConverter.GetSyncIds<Contract>(dc, contractIds, ct)).ToHashSet() },
                { PriorityAndTimingKey, new HashSet<long> { (long)priorityAndTiming } },
                { "includeUnscheduled", new HashSet<long> { includeUnscheduled ? 1 : 0 } },
            };
            Logger.LogInformation("UpdateRecentScreenDataAsync: Set AssignedUserId={AssignedUserId}", ScreenParameter.AssignedUserId);
        }, ct);
        // Local ids are written after the sync ids so that a later restore prefers these without a
        // database lookup.
        UpdateFilterLocalIds();
        Logger.LogInformation("UpdateRecentScreenDataAsync: After UpdateFilterLocalIds, LocalFilters[AssigneeKey]={LocalFilterAssignees}",
            ScreenParameter.LocalFilters?.GetOrDefault(AssigneeKey, _ => new HashSet<long>()).Count ?? 0);
        // Persists the parameter only after both filter dictionaries are filled.
        SaveScreenState();
    }

    protected override void UpdateFilterLocalIds()
    {
        // The filter sets are stored by reference, not copied, so later in-place changes to them
        // show up here too.
        ScreenParameter.LocalFilters = new Dictionary<string, ISet<long>>()
        {
            { AssigneeKey, assigneeIds },
            { WbsKey, wbsIds },
            { StatusKey, statusIds },
            { ContractKey, contractIds },
            { PriorityAndTimingKey, new HashSet<long> { (long)priorityAndTiming } },
            { "includeUnscheduled", new HashSet<long> { includeUnscheduled ? 1 : 0 } }
        };
    }
    
    private void CancelAndDisposeFilterToken()
    {
        // A source that is already cancelled is not cancelled or disposed again; DoFilterListAsync
        // then replaces the field with a new one.
        if (this.filterCancellationTokenSource is null || this.filterCancellationTokenSource.IsCancellationRequested)
        {
            return;
        }
        this.filterCancellationTokenSource.Cancel();
        this.filterCancellationTokenSource.Dispose();
        this.filterCancellationTokenSource = null;
    }

    private void UpdateUnscheduledButtonTitle()
    {
        UnscheduledButtonTitle = includeUnscheduled
            ? AppResources.ScheduledPlusUnscheduled
            : AppResources.ScheduledOnly;
    }

    private async Task RefreshWorkPackageDetailsAsync(CancellationToken ct)
    {
        // Phones show no right-hand details frame, so nothing is opened or closed there.
        if (AppDeviceIdiom.IsPhone)
        {
            return;
        }
        // Opens details only when the parameter asks for the sidebar and a work package is
        // selected; otherwise closes the right frame and hides the sidebar.
        if (ScreenParameter.ShouldOpenSidebar && SelectedEntityId > 0)
        {
            await ShowWorkPackageDetailsAsync(SelectedEntityId, ct);
        }
        else
        {
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            await EventBus.Post(new DisplaySideBarEvent(false));
        }
    }

    private async Task RestoreFiltersFromParameterAsync(DataContext dc, CancellationToken ct)
    {
        // Restored WBS ids may differ from those behind the cached system ids.
        InvalidateEffectiveSystemIdsCache();
        var emptyDict = new Dictionary<string, ISet<long>>();
        // Missing dictionaries are treated as empty so the branches below need no null checks.
        var localFilters = ScreenParameter.LocalFilters ?? emptyDict;
        var filters = ScreenParameter.Filters ?? emptyDict;
        
        Logger.LogInformation("RestoreFiltersFromParameterAsync: LocalFilters count={LocalCount}, Filters count={FilterCount}", 
            localFilters.Count, filters.Count);
        if (localFilters.TryGetValue(AssigneeKey, out var localAssignees))
        {
            Logger.LogInformation("RestoreFiltersFromParameterAsync: LocalFilters[AssigneeKey]={LocalAssignees}", string.Join(",", localAssignees));
        }

        // Order of precedence: local ids, then sync ids resolved against the database, then
        // defaults. A key missing from the chosen dictionary leaves that filter empty.
        if (localFilters.Any())
        {
            // Use local IDs directly if available
            assigneeIds = localFilters.GetOrDefault(AssigneeKey, _ => new HashSet<long>()).ToHashSet();
            wbsIds = localFilters.GetOrDefault(WbsKey, _ => new HashSet<long>()).ToHashSet();
            statusIds = localFilters.GetOrDefault(StatusKey, _ => new HashSet<long>()).ToHashSet();
            contractIds = localFilters.GetOrDefault(ContractKey, _ => new HashSet<long>()).ToHashSet();
            Logger.LogInformation("RestoreFiltersFromParameterAsync: Restored from LocalFilters, assigneeIds={AssigneeIds}", string.Join(",", assigneeIds));
        }
        else if (filters.Any())
        {
            // Resolve from sync IDs if local IDs not available (initial render)
            assigneeIds = await ScreenParameter.GetIdsForKey<User>(dc, AssigneeKey, ct);
            wbsIds = await ScreenParameter.GetIdsForKey<Device>(dc, WbsKey, ct);
            statusIds = await ScreenParameter.GetIdsForKey<SRState>(dc, StatusKey, ct);
            contractIds = await ScreenParameter.GetIdsForKey<Contract>(dc, ContractKey, ct);
            Logger.LogInformation("RestoreFiltersFromParameterAsync: Restored from Filters (SyncIds), assigneeIds={AssigneeIds}", string.Join(",", assigneeIds));
        }
        else
        {
            // Default contracts apply only when the screen was not opened from the home screen.
            contractIds = ScreenParameter.NavigatedFromHomeScreen ? [] : DefaultContractIds;
            Logger.LogInformation("RestoreFiltersFromParameterAsync: No filters to restore");
        }
        
        // The selected row is always resolved from the stored sidebar sync id, whichever filter
        // source was used.
        SelectedEntityId = await GetSelectedEntityId<SR>(dc, ScreenParameter.SidebarId, ct);

        // Priority and the unscheduled flag are read from the same dictionary the id filters came
        // from.
        var filterSource = localFilters.Any() ? localFilters : filters;
        var priorityAndTimingIds = filterSource.GetOrDefault(PriorityAndTimingKey, _ => new HashSet<long>());
        if (priorityAndTimingIds.Any())
        {
            var firstId = priorityAndTimingIds.First();
            // A stored number that IsDefined rejects falls back to All; when the key is missing
            // the current value is kept.
            if (Enum.IsDefined(typeof(WorkPackagePriorityAndTiming), firstId))
            {
                priorityAndTiming = (WorkPackagePriorityAndTiming)firstId;
            }
            else
            {
                priorityAndTiming = WorkPackagePriorityAndTiming.All;
            }
        }

        var includeUnscheduledIds = filterSource.GetOrDefault("includeUnscheduled", _ => new HashSet<long>());
        if (includeUnscheduledIds.Any())
        {
            // Any nonzero stored value counts as true; 0 means scheduled only.
            includeUnscheduled = includeUnscheduledIds.First() != 0;
        }
    }

    private async Task<HashSet<long>> ResolveEffectiveSystemIdsAsync(DataContext dc, CancellationToken ct)
    {
        // Returns a copy so callers cannot change the cached set.
        if (this.hasCachedEffectiveSystemIds)
        {
            return this.cachedEffectiveSystemIds.ToHashSet();
        }

        // Resolves the selected WBS ids within the container's system; when the selection is not
        // valid, the resolver is told to fall back to the container.
        var resolvedSystemIds = await WorkPackageAction.ResolveScopedSystemIdsAsync(
            dc,
            wbsIds,
            ScreenParameter.DeviceContainer.SystemId,
            ct,
            fallbackToContainerWhenSelectionInvalid: true);

        this.cachedEffectiveSystemIds = resolvedSystemIds;
        this.hasCachedEffectiveSystemIds = true;
        return this.cachedEffectiveSystemIds.ToHashSet();
    }

    /// <summary>
    /// Resets both the set and the flag, so the next load resolves again even if the cached result
    /// was empty.
    /// </summary>
    private void InvalidateEffectiveSystemIdsCache()
    {
        this.cachedEffectiveSystemIds = [];
        this.hasCachedEffectiveSystemIds = false;
    }

    /// <summary>
    /// Show priority and timing picker for work package grouping options.
    /// </summary>
    private async Task DoShowPriorityAndTimingPickerAsync(CancellationToken ct)
    {
        // Analytics event is posted before the picker opens.
        await EventBus.PostAnalyticsEvent(GetType(), "WorkPackageListViewShowGroupingPicker");
        // Picker ids 0 to 7 are cast straight back to the enum below, so each id must equal the
        // numeric value of the option it labels.
        var items = new List<ItemPickerListViewModel.PickerItem>(capacity: 8)
        {
            new(0, WorkPackagePriorityAndTiming.PastDue.ToReadableString()),
            new(1, WorkPackagePriorityAndTiming.DueToday.ToReadableString()),
            new(2, WorkPackagePriorityAndTiming.DueSoon.ToReadableString()),
            new(3, WorkPackagePriorityAndTiming.InProgress.ToReadableString()),
            new(4, WorkPackagePriorityAndTiming.ShouldBeInProgress.ToReadableString()),
            new(5, WorkPackagePriorityAndTiming.Closeout.ToReadableString()),
            new(6, WorkPackagePriorityAndTiming.Unscheduled.ToReadableString()),
            new(7, WorkPackagePriorityAndTiming.All.ToReadableString()),
        };

        // Single-value picker seeded with the numeric value of the current selection.
        var ids = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = PriorityAndTimingKey,
            SelectedIds = [(long)priorityAndTiming],
            Items = items,
            IsSingleValue = true,
            AccessibilityIdentifier = AppConstants.WorkPackageListGroupingFilterButtonIdentifier,
        }, ct);

        // An empty selection maps to id 7, the id given to the All item above.
        if (ids.Count == 0)
        {
            ids = [7];
        }

        priorityAndTiming = (WorkPackagePriorityAndTiming)ids.First();
        PriorityAndTimingButtonTitle = priorityAndTiming.ToReadableString(PriorityAndTimingKey);

        // Reload is fire-and-forget under the screen's DisposeToken, not the command's token.
        DataActionExecutor.Run(this.DoFilterListAsync, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Show assignee picker.
    /// </summary>
    private async Task DoShowAssigneesPickerAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowAssigneePicker");
        // Offers only users returned by the assigned work package user query, with the all-users
        // item inserted at the top.
        var assignees = ItemPickerListViewModel.PickerItem.From(await DataActionExecutor.Run(
            (dc, ct) => WorkPackageListFilterQueries.GetAssignedWorkPackageUsersAsync(dc, ct),
            ct), item => item.Id, item => item.Name);
        assignees.Insert(0, new ItemPickerListViewModel.PickerItem(AllUsersId, AppResources.AllUsers));
        var ids = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = AssigneeKey,
            SelectedIds = assigneeIds,
            Items = assignees,
            IsSingleValue = true,
            AccessibilityIdentifier = AppConstants.WorkPackageListAssigneeFilterButtonIdentifier,
        }, ct);
        // The picker's returned set replaces the old one instead of being merged into it.
        assigneeIds = ids;
        // All-users cannot be combined with real users; the user is told, and the sentinel is
        // dropped while the real ids stay.
        if (assigneeIds.Count > 1 && assigneeIds.Contains(AllUsersId))
        {
            await Navigator.NavigateMessage(AppResources.AllUsersCannotBeSelectedWithOtherUsers, AppResources.Dismiss, ct: ct);
            assigneeIds.Remove(AllUsersId);
        }

        // Don't allow zero users - if no assignees selected, default to current user
        if (assigneeIds.Count == 0 && currentUserId is not null)
        {
            assigneeIds.Add(currentUserId.Value);
        }

        // Update title and refresh
        DataActionExecutor.Run(async (dc, ct) =>
        {
            await UpdateAssigneeButtonTitleAsync(dc, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Show hierarchical system picker for WBS selection.
    /// </summary>
    private async Task DoShowWbsPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkPackageListViewShowSystemPicker");

        // SelectOnClose is set, and the previous selection is passed in as the starting state.
        var parameter = new ItemHierarchicalPickerListViewModel.Parameter
        {
            Title = WbsKey,
            SelectedIds = wbsIds,
            SelectOnClose = true
        };

        var options = ViewPresenterOptionsProvider.GetOptions(
            tag: null,
            accessibilityIdentifier: AppConstants.WorkPackageListWbsFilterButtonIdentifier);

        var modal = await Navigator.Navigate<SystemPickerViewModel, ItemHierarchicalPickerListViewModel.Parameter>(
            parameter, options, ct);

        // A null modal or a null result, such as a cancelled picker, leaves the WBS filter
        // unchanged.
        if (modal is null)
        {
            return;
        }

        var result = await modal.Result;
        if (result is null)
        {
            return;
        }

        // Resolve hierarchy for selected WBS items using shared resolver
        wbsIds = await DataActionExecutor.Run(async (dc, ct) =>
            await WorkPackageAction.ResolveScopedSystemIdsAsync(
                dc,
                result,
                ScreenParameter.DeviceContainer.SystemId,
                ct,
                fallbackToContainerWhenSelectionInvalid: true),
            ct);

        // Must follow the wbsIds change so the next load resolves system ids again.
        InvalidateEffectiveSystemIdsCache();
        DataActionExecutor.Run(async (dc, ct) =>
        {
            await UpdateWbsButtonTitleAsync(dc, ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Show status picker for work package status filter.
    /// </summary>
    private async Task DoShowStatusPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkPackageListViewShowStatusPicker");
        // Status items carry their ARGB color as well as id and name.
        var items = ItemPickerListViewModel.PickerItem.From(await DataActionExecutor.Run(
            (dc, ct) => WorkPackageListFilterQueries.GetWorkPackageStatusesAsync(dc, ct),
            ct), item => item.Id, item => item.Name, item => item.StatusArgbColor);

        // Multi-select: unlike the assignee and priority pickers, IsSingleValue is not set.
        var ids = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = StatusKey,
            SelectedIds = statusIds,
            Items = items,
            AccessibilityIdentifier = AppConstants.WorkPackageListStatusFilterButtonIdentifier,
        }, ct);
        // An empty selection is kept as is, with no fallback.
        statusIds = ids;

        DataActionExecutor.Run(async (dc, ct) =>
        {
            StatusButtonTitle = await PickerTitleResolver.GetButtonTitle<SRState>(
                dc,
                statusIds,
                StatusKey,
                AppResources.Statuses,
                ct: ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    /// <summary>
    /// Show contract picker for work package contract filter.
    /// </summary>
    private async Task DoShowContractPickerAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkPackageListViewShowContractPicker");
        var contracts = ItemPickerListViewModel.PickerItem.From(await DataActionExecutor.Run(
            (dc, ct) => WorkPackageListFilterQueries.GetWorkPackageContractsForFilterAsync(dc, ct),
            ct), item => item.Id, item => item.Name);

        var ids = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new()
        {
            Title = ContractKey,
            SelectedIds = contractIds,
            Items = contracts,
            AccessibilityIdentifier = AppConstants.WorkPackageListContractFilterButtonIdentifier,
        }, ct);
        // Replaces the contract set, which may also have come from DefaultContractIds during
        // restore.
        contractIds = ids;

        DataActionExecutor.Run(async (dc, ct) =>
        {
            ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(
                dc,
                contractIds,
                ContractKey,
                AppResources.Contracts,
                ct: ct);
            await DoFilterListAsync(dc, ct);
        }, DisposeToken).RunAndForget();
    }

    // Parameter type for WorkPackageListViewModel screen
    public sealed class Parameter : BaseScreenParameter
    {
        // Work package-specific filters
        public long? AssignedUserId { get; set; }
        /// <summary>
        /// Null means no priority override; SetParameter then keeps the screen's current value.
        /// </summary>
        public WorkPackagePriorityAndTiming? WorkPackagePriorityAndTiming { get; set; }

        /// <inheritdoc />
        public override void ResetToDefault()
        {
            // Clears the two work package fields after the base fields are reset.
            base.ResetToDefault();
            AssignedUserId = null;
            WorkPackagePriorityAndTiming = null;
        }

        public override bool IsEqual(BaseScreenParameter? other, bool includeFilters = true, bool useLocalFilters = false)
        {
            // The base comparison runs first, so its includeFilters and useLocalFilters choices
            // still apply; these two fields are always compared.
            if (!base.IsEqual(other, includeFilters, useLocalFilters))
            {
                return false;
            }
            if (other is not Parameter parameter)
            {
                return false;
            }
            return AssignedUserId == parameter.AssignedUserId &&
                WorkPackagePriorityAndTiming == parameter.WorkPackagePriorityAndTiming;
        }

        public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            // Accessible when the system is accessible or the container holds no valid system; an
            // inaccessible parameter is left untouched.
            IsAccessible = systemAccessible || !DeviceContainer.IsValidSystem;
            if (!IsAccessible)
            {
                return;
            }
            // A stored sidebar selection whose row no longer exists by sync id is cleared, so
            // restore does not select a missing work package.
            var caseExists = await EntityExistsBySyncIdAsync<SR>(dc, SidebarId, ct);
            if (!caseExists)
            {
                SidebarId = null;
            }
        }
    }
}
