/*
 * Shows one case as a set of tabs: details, time and material, work tickets, tasks and updates,
 * each backed by an attached child view model. SetParameter passes the case id and a shared back
 * stack to every child. RefreshModelAsync then works out from local data and the user's
 * permissions which tabs are visible and how they are titled. RefreshViewModelAsync either
 * registers the visible children for deferred initialization on the first pass, or refreshes all
 * five children on later passes. Server refreshes go through serverRefreshLifecycle: they skip
 * cases with queued local updates, import the case and then its open PMTask rows, and delete the
 * local case when the server reports it missing. Bus events about local or server updates trigger
 * local reloads.
 */
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseDetailsTabContainerViewModel : CaseContainerViewModel<CaseDetailsTabContainerViewModel.Parameter>, ITabContainerWithTitleViewModel, ISearchableDetailsViewModel, IHasEditViewModel, ICreateCaseViewModel, IHasEmailActionViewModel, IHasCopyLinkViewModel
{
    private readonly IHasUserSession hasUserSession;
    private readonly IActivityActionDataProvider activityActionDataProvider;
    private readonly IClipboard clipboard;
    private readonly ILocalSettingManager localSettingManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    /// <summary>
    /// Shared enable gate passed to every lockable command. It starts as true and is the only gate
    /// for RefreshCommand and ShowMoreSearchResultsCommand.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    private readonly INetworkActionExecutor networkActionExecutor;
    /// <summary>
    /// Coordinates server refreshes by generation, busy gate, timeout and progress display. Its
    /// callback starts a manual refresh for a given generation. It is reset in SetParameter and
    /// disposed in Dispose.
    /// </summary>
    private readonly CaseDetailsServerRefreshCoordinator serverRefreshLifecycle;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    /// <summary>
    /// Shared with callers outside the class. An automatic case refresh returns without importing
    /// when the effective refresh time is less than this long ago. For example, with a last refresh
    /// at 10:00, a check at 10:03 is skipped and one at 10:06 proceeds. PMTask rows refreshed
    /// within the same window are left out of the PM task refresh.
    /// </summary>
    internal static readonly TimeSpan AutomaticRefreshGracePeriod = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Passed to serverRefreshLifecycle.RunAsync as the limit for one case details refresh.
    /// </summary>
    private static readonly TimeSpan CaseDetailsRefreshTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Applied through a linked token source inside RefreshPmTasksForCaseAsync. A catch filter then
    /// tells this timeout apart from the caller cancelling.
    /// </summary>
    private static readonly TimeSpan PmTaskDetailsRefreshTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Taken from the parameter in SetParameter. When it is set, ExecuteInitialRefreshAsync runs
    /// the base initial refresh through it instead of directly.
    /// </summary>
    private CaseDetailsInitialRefreshCoordinator? initialRefreshCoordinator;
    /// <summary>
    /// Set to true by every SetParameter call. The first RefreshViewModelAsync that finds a case
    /// registers the deferred children and clears this flag. Later passes refresh the children
    /// directly.
    /// </summary>
    private bool shouldShowInitialLoadingOverlay = true;

    /// <summary>
    /// Navigation parameter for this view. Members marked with IgnoreDataMember and JsonIgnore are
    /// left out of both DataContract and System.Text.Json serialization.
    /// </summary>
    public sealed class Parameter : SearchableViewModelBackStackParameter
    {
        /// <summary>
        /// Changed in place by UpdateCurrentTabPosition, so the stored request keeps the tab the
        /// user last selected.
        /// </summary>
        public int TabPosition { get; set; }

        /// <summary>
        /// Handed over by the opener and copied into initialRefreshCoordinator in SetParameter.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        internal CaseDetailsInitialRefreshCoordinator? InitialRefreshCoordinator { get; init; }

        /// <summary>
        /// Called with DrawingObjectType.Case and the case id by ZoomHere, and only on non-phone
        /// idioms.
        /// </summary>
        public Action<DrawingObjectType, long>? OnZoomHere { get; init; }

        /// <summary>
        /// Called from GoBackCore before base navigation runs.
        /// </summary>
        public Action? OnClose { get; init; }

        /// <summary>
        /// Given to the details container child. SetParameter replaces a null value with an empty
        /// stack.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public IImmutableStack<ViewModelBackStackEntry> SourceCaseListBackStack { get; set; } = ImmutableStack<ViewModelBackStackEntry>.Empty;
    }

    /// <summary>
    /// Tab titles follow the pattern "label (count)". They are set to an empty string while the
    /// matching tab is hidden.
    /// </summary>
    [Reactive]
    private string? workTicketTabTitle;

    [Reactive]
    private string? timeAndMaterialTabTitle;

    [Reactive]
    private string? taskTabTitle;

    [Reactive]
    private string? updatesTabTitle;

    /// <summary>
    /// The four ShouldShow flags control tab visibility. They also decide which children
    /// SetDeferredViewModels registers; the details container child is registered regardless.
    /// </summary>
    [Reactive]
    private bool shouldShowTimeAndMaterials;

    [Reactive]
    private bool shouldShowTasks;

    [Reactive]
    private bool shouldShowWorkTickets;

    [Reactive]
    private bool shouldShowUpdates;

    /// <summary>
    /// True when at least one of the four optional tabs is visible.
    /// </summary>
    [Reactive]
    private bool hasTabs;

    /// <summary>
    /// True only when the parameter carried more than one search result.
    /// </summary>
    [Reactive]
    private bool hasShowMoreSearchResults;

    /// <summary>
    /// Also feeds EditCommand's canExecute, so a hidden menu item cannot be run.
    /// </summary>
    [Reactive]
    private bool shouldDisplayEditMenuItem;

    /// <summary>
    /// Also feeds CreateCaseCommand's canExecute. It is only assigned when the case's category
    /// passes GetSrCategoryAsync; otherwise it keeps its previous value.
    /// </summary>
    [Reactive]
    private bool shouldDisplayCreateCaseMenuItem;

    /// <summary>
    /// Set from the filtered category when RefreshModelAsync resolves one.
    /// </summary>
    [Reactive]
    private MaintenanceCategoryType? categoryType;

    private Action<DrawingObjectType, long>? OnZoomHere { get; set; }

    private Action? OnClose { get; set; }

    /// <summary>
    /// Offered only on non-phone idioms and only when the opener supplied a zoom callback.
    /// </summary>
    public bool HasZoomMenu => AppDeviceIdiom.IsNotPhone && OnZoomHere is not null;

    public string? SearchQuery { get; private set; }

    public IList<BaseSearchListModel>? SearchResults { get; private set; }

    /// <summary>
    /// The five children are null when the internal constructor is called with
    /// initializeAttachedViewModels set to false. Every path that uses RequireAttachedViewModel
    /// then throws InvalidOperationException.
    /// </summary>
    public CaseDetailsContainerViewModel? CaseDetailsContainerViewModel { get; }

    public CaseDetailsTimeAndMaterialViewModel? CaseDetailsTimeAndMaterialViewModel { get; }

    public CaseWorkTicketListViewModel? CaseWorkTicketListViewModel { get; }

    public CaseTaskListViewModel? CaseTaskListViewModel { get; }

    public CaseUpdateListViewModel? CaseUpdateListViewModel { get; }

    /// <summary>
    /// Kept in step with Parameter.TabPosition by UpdateCurrentTabPosition. SetParameter assigns it
    /// directly.
    /// </summary>
    public int CurrentTabPosition { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> EditCommand { get; }

    public ReactiveCommand<Unit, Unit> EmailCommand { get; }

    public ReactiveCommand<Unit, Unit> CopyLinkCommand { get; }

    public ReactiveCommand<Unit, Unit> ZoomHereCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowMoreSearchResultsCommand { get; }

    public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }

    /// <summary>
    /// Used by dependency injection. It always creates the attached child view models.
    /// </summary>
    public CaseDetailsTabContainerViewModel(IDataActionExecutor dataActionExecutor, INetworkActionExecutor networkActionExecutor, IServerUpdateQueueService serverUpdateQueueService, IViewModelNavigator navigator, IEventBus eventBus, IHasUserSession hasUserSession, IActivityActionDataProvider activityActionDataProvider, INetworkActionMonitor networkActionMonitor, IClipboard clipboard, ILocalSettingManager localSettingManager, INetworkStatusMonitor networkStatusMonitor)
        : this(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, eventBus, hasUserSession, activityActionDataProvider, networkActionMonitor, clipboard, localSettingManager, networkStatusMonitor, true)
    {
    }

    /// <summary>
    /// The extra flag lets a caller build the view model without its five children. Each null check
    /// below throws ArgumentNullException. networkActionMonitor and eventBus go to the base
    /// constructor unchecked here.
    /// </summary>
    internal CaseDetailsTabContainerViewModel(IDataActionExecutor dataActionExecutor, INetworkActionExecutor networkActionExecutor, IServerUpdateQueueService serverUpdateQueueService, IViewModelNavigator navigator, IEventBus eventBus, IHasUserSession hasUserSession, IActivityActionDataProvider activityActionDataProvider, INetworkActionMonitor networkActionMonitor, IClipboard clipboard, ILocalSettingManager localSettingManager, INetworkStatusMonitor networkStatusMonitor, bool initializeAttachedViewModels)
        : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.activityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));
        this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        // The lifecycle receives a callback that starts a manual refresh for the generation it
        // supplies. The refresh is fire-and-forget and bound to DisposeToken, so it stops when the
        // view model is disposed.
        serverRefreshLifecycle = new(networkActionMonitor, refreshGeneration =>
        {
            RefreshCaseDetailsFromServerAsync(DetailsRefreshMode.Manual, DisposeToken, refreshGeneration).RunAndForget();
        });
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));

        // Children are attached to this view model through NewAttached.
        if (initializeAttachedViewModels)
        {
            CaseDetailsContainerViewModel = this.NewAttached<CaseDetailsContainerViewModel>();
            CaseDetailsTimeAndMaterialViewModel = this.NewAttached<CaseDetailsTimeAndMaterialViewModel>();
            CaseWorkTicketListViewModel = this.NewAttached<CaseWorkTicketListViewModel>();
            CaseTaskListViewModel = this.NewAttached<CaseTaskListViewModel>();
            CaseUpdateListViewModel = this.NewAttached<CaseUpdateListViewModel>();
        }
        else
        {
            CaseDetailsContainerViewModel = null;
            CaseDetailsTimeAndMaterialViewModel = null;
            CaseWorkTicketListViewModel = null;
            CaseTaskListViewModel = null;
            CaseUpdateListViewModel = null;
        }

        // RefreshCommand goes through RefreshCaseAsync, so analytics are posted before the manual
        // server refresh. The edit and create commands also follow their visibility flags,
        // observed on the main thread scheduler. The email, copy-link and zoom commands have no
        // gate.
        RefreshCommand = LockableReactiveCommand.CreateFromLockableTask(RefreshCaseAsync, canExecuteCommands);
        EditCommand = LockableReactiveCommand.CreateFromLockableTask(DoEditCaseAsync, canExecuteCommands, this.WhenAnyValue(vm => vm.ShouldDisplayEditMenuItem).ObserveOn(RxApp.MainThreadScheduler));
        EmailCommand = ReactiveCommand.CreateFromTask(DoEmailAsync);
        CopyLinkCommand = ReactiveCommand.CreateFromTask(DoCopyLinkAsync);
        ZoomHereCommand = ReactiveCommand.Create(ZoomHere);
        ShowMoreSearchResultsCommand = LockableReactiveCommand.CreateFromTask(ShowMoreSearchResultsAsync, canExecuteCommands);
        CreateCaseCommand = LockableReactiveCommand.CreateFromLockableTask(CreateCaseAsync, canExecuteCommands, this.WhenAnyValue(vm => vm.ShouldDisplayCreateCaseMenuItem).ObserveOn(RxApp.MainThreadScheduler));
        IsTitleCopyable = true;
    }

    /// <summary>
    /// The refresh menu entry runs the same manual path as RefreshCommand, without awaiting it.
    /// </summary>
    protected override void RefreshEntity() => RefreshCaseAsync().RunAndForget();

    /// <summary>
    /// Applies a new case to this view and all its children. The RequireAttachedViewModel calls run
    /// before the case id or any child is changed. As a result, a view model built without children
    /// throws here after the first few fields are set.
    /// </summary>
    public override void SetParameter(CaseDetailsTabContainerViewModel.Parameter parameter)
    {
        base.SetParameter(parameter);
        initialRefreshCoordinator = parameter.InitialRefreshCoordinator;
        // Hidden until RefreshModelAsync decides from the category whether a server refresh is
        // possible.
        ShouldDisplayRefreshEntityMenuItem = false;
        var attachedCaseDetailsContainerViewModel = RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel));
        var attachedCaseDetailsTimeAndMaterialViewModel = RequireAttachedViewModel(CaseDetailsTimeAndMaterialViewModel, nameof(CaseDetailsTimeAndMaterialViewModel));
        var attachedCaseWorkTicketListViewModel = RequireAttachedViewModel(CaseWorkTicketListViewModel, nameof(CaseWorkTicketListViewModel));
        var attachedCaseTaskListViewModel = RequireAttachedViewModel(CaseTaskListViewModel, nameof(CaseTaskListViewModel));
        var attachedCaseUpdateListViewModel = RequireAttachedViewModel(CaseUpdateListViewModel, nameof(CaseUpdateListViewModel));
        SetCaseId(parameter.EntityId);
        OnZoomHere = parameter.OnZoomHere;
        OnClose = parameter.OnClose;
        CurrentTabPosition = parameter.TabPosition;
        // For example, a single result gives false, three results give true, and null gives false.
        HasShowMoreSearchResults = parameter.SearchResults is not null && parameter.SearchResults.Count > 1;
        SearchQuery = parameter.SearchQuery;
        SearchResults = parameter.SearchResults ?? [];
        // The refresh coordinator and the initial-overlay flag are both re-armed for each newly
        // applied case.
        serverRefreshLifecycle.Reset();
        shouldShowInitialLoadingOverlay = true;
        // One back stack is computed here and shared by every child. Each child's navigation
        // therefore returns to this view.
        var backStack = ToBackStack();
        var sourceCaseListBackStack = parameter.SourceCaseListBackStack ?? ImmutableStack<ViewModelBackStackEntry>.Empty;

        attachedCaseDetailsContainerViewModel.CaseId = parameter.EntityId;
        attachedCaseDetailsContainerViewModel.BackStack = backStack;
        attachedCaseDetailsContainerViewModel.SourceCaseListBackStack = sourceCaseListBackStack;
        attachedCaseDetailsTimeAndMaterialViewModel.CaseId = parameter.EntityId;
        attachedCaseDetailsTimeAndMaterialViewModel.BackStack = backStack;
        attachedCaseWorkTicketListViewModel.CaseId = parameter.EntityId;
        attachedCaseWorkTicketListViewModel.BackStack = backStack;
        // The task list takes its own Parameter object, while the other children get properties
        // assigned one by one.
        attachedCaseTaskListViewModel.SetParameter(new BaseTaskListViewModel.Parameter { CaseId = parameter.EntityId, BackStack = backStack });
        attachedCaseUpdateListViewModel.EntityId = parameter.EntityId;
        attachedCaseUpdateListViewModel.BackStack = backStack;
    }

    /// <summary>
    /// The close callback runs before the base navigation, whether or not a callback was supplied.
    /// </summary>
    protected override Task GoBackCore(CancellationToken ct = default)
    {
        OnClose?.Invoke();
        return base.GoBackCore(ct);
    }

    /// <summary>
    /// Writes the position into the current request's parameter as well. The cast throws
    /// InvalidCastException if that parameter is of another type.
    /// </summary>
    public void UpdateCurrentTabPosition(int position)
    {
        CurrentTabPosition = position;
        ((Parameter)ViewModelRequest.Parameter).TabPosition = position;
    }

    /// <summary>
    /// Reloads the model, then initializes or refreshes the children, then updates tab titles and
    /// refresh status, and finally may start one automatic server refresh. When there is no active
    /// session, it only clears the refresh status, if the details child exists.
    /// </summary>
    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        if (!hasUserSession.HasActiveUserSession(Logger))
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        // RefreshModelAsync closes the view when the case is gone. The null check below then ends
        // this pass.
        await RefreshModelAsync(dc, ct);

        // Checked again after the await, because the session can end while the model loads.
        if (hasUserSession.UserSession is null)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        if (Case is null)
        {
            return;
        }

        // The first pass hands the children over for deferred initialization. The else branch
        // refreshes each child in the current data context.
        if (shouldShowInitialLoadingOverlay)
        {
            SetDeferredViewModels();
            shouldShowInitialLoadingOverlay = false;
            await RefreshHelper.RefreshViewModels(ct);
        }
        else
        {
            await RefreshAttachedViewModelsAsync(dc, ct);
        }

        // Titles are recomputed here using a freshly loaded user for the contract.
        await SetUpdateTabsTitle(dc, ct);
        await UpdateRefreshStatusAsync(dc, ct);
        StartAutomaticRefreshIfNeeded();
    }

    /// <summary>
    /// Falls back to the base initial refresh when no coordinator was supplied.
    /// </summary>
    protected override Task ExecuteInitialRefreshAsync(CancellationToken ct)
        => initialRefreshCoordinator?.RunAsync(base.ExecuteInitialRefreshAsync, ct)
            ?? base.ExecuteInitialRefreshAsync(ct);

    /// <summary>
    /// Reloads the case through the base class, then derives tab visibility, tab titles and menu
    /// flags. The early returns for a missing contract, session or user leave those values as they
    /// were.
    /// </summary>
    protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        await base.RefreshModelAsync(dc, ct);

        if (Case is null)
        {
            // The case no longer exists locally, for example after the not-found path deleted it,
            // so the view closes itself.
            await Navigator.Close(this, ct: ct);
            return;
        }

        if (Case.Contract is null)
        {
            Logger.LogError("Contract not found. Case ID: '{CaseId}'", Case.Id);
            return;
        }

        if (hasUserSession.UserSession is not { } userSession)
        {
            return;
        }

        var userSyncId = userSession.UserId;
        var updateFilterOptions = GetCaseUpdateListFilterOption(userSession);

        var userWithPermissions = await dc.GetUserForSyncIdContractAsync(userSyncId, Case.Contract.Id, ct);
        if (userWithPermissions is null)
        {
            return;
        }

        var taskCount = await dc.GetCaseTaskCountAsync(CaseId, ct);
        // The tab needs read permission, at least one task and a Pm or Task category. For example,
        // a Pm case with 3 tasks gets the title "Tasks (3)".
        ShouldShowTasks = userWithPermissions.CanReadPmTask(Case) && taskCount > 0 && Case.Category?.Type is MaintenanceCategoryType.Pm or MaintenanceCategoryType.Task;
        TaskTabTitle = ShouldShowTasks ? $"{AppResources.Tasks} ({taskCount})" : string.Empty;

        var workTicketCount = await dc.GetCaseWorkTicketCountAsync(CaseId, ct);
        // The tab can appear with a zero count when the user may create work tickets for this
        // case, giving a title like "Work tickets (0)".
        ShouldShowWorkTickets = workTicketCount > 0 || (userWithPermissions.CanCreateWorkTicket(Case) && Case.CanCreateWorkTicket());
        WorkTicketTabTitle = ShouldShowWorkTickets ? $"{AppResources.WorkTickets} ({workTicketCount})" : string.Empty;

        var timeAndMaterialsCount = await GetTimeAndMaterialsCountAsync(dc, ct);
        // Visibility comes from permissions and existing records rather than from the count. This
        // call also stores the permissions on the time and material child.
        ShouldShowTimeAndMaterials = await GetShouldShowTimeAndMaterialsAsync(dc, userSyncId, ct);
        TimeAndMaterialTabTitle = ShouldShowTimeAndMaterials ? $"{AppResources.TimeAndMaterials} ({timeAndMaterialsCount})" : string.Empty;

        await DoSetUpdateTabsTitle(dc, userWithPermissions, updateFilterOptions, ct);

        HasTabs = ShouldShowTasks || ShouldShowWorkTickets || ShouldShowTimeAndMaterials || ShouldShowUpdates;

        // Only a Task category hides the refresh entry. A case with no category keeps it.
        ShouldDisplayRefreshEntityMenuItem = CanRefreshDetailsFromServer(Case.Category?.Type);
        ShouldDisplayEditMenuItem = ResolveShouldDisplayEditMenuItem(userWithPermissions);

        // GetSrCategoryAsync returns null for categories that are not manually created, have no
        // type, or are Pm or Task. In those cases this block is skipped and the create flag keeps
        // its previous value.
        if (Case.CategoryId is not null &&
            await GetSrCategoryAsync(dc, Case.CategoryId.Value, ct) is { } srCategory)
        {
            // Creating a case needs four things: the case must be a machine case, the user must
            // have create permission on the contract, and the category must not be Pm or Task.
            // Finally, either the category has no permission record, or its entity and mode are
            // both set and the user holds that permission on the contract.
            ShouldDisplayCreateCaseMenuItem = await CaseAction.IsCaseMachineAsync(dc, Case, ct) &&
                                              userWithPermissions.CanCreateCase(Case.Contract.Id) &&
                                              srCategory.Type is not (MaintenanceCategoryType.Pm or MaintenanceCategoryType.Task) &&
                                              ((srCategory.Permission is null)
                                                  ? true
                                                  : srCategory.Permission is { Entity: not null, Mode: not null } &&
                                                    userWithPermissions.HasPermission(srCategory.Permission.Entity, srCategory.Permission.Mode, Case.Contract.Id));
            CategoryType = srCategory.Type;
        }

        // Registering here as well keeps the deferred list in line with the flags just computed.
        SetDeferredViewModels();
    }

    /// <summary>
    /// Builds the list that RefreshHelper initializes lazily. The details container is always
    /// first, followed by only the children whose tabs are visible.
    /// </summary>
    private void SetDeferredViewModels()
    {
        var attachedCaseDetailsContainerViewModel = RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel));
        List<IDeferredInitializationViewModel> deferredViewModels = [attachedCaseDetailsContainerViewModel];
        if (ShouldShowWorkTickets)
        {
            deferredViewModels.Add(RequireAttachedViewModel(CaseWorkTicketListViewModel, nameof(CaseWorkTicketListViewModel)));
        }

        if (ShouldShowTasks)
        {
            deferredViewModels.Add(RequireAttachedViewModel(CaseTaskListViewModel, nameof(CaseTaskListViewModel)));
        }

        if (ShouldShowTimeAndMaterials)
        {
            deferredViewModels.Add(RequireAttachedViewModel(CaseDetailsTimeAndMaterialViewModel, nameof(CaseDetailsTimeAndMaterialViewModel)));
        }

        if (ShouldShowUpdates)
        {
            deferredViewModels.Add(RequireAttachedViewModel(CaseUpdateListViewModel, nameof(CaseUpdateListViewModel)));
        }

        RefreshHelper.DeferredInitializationViewModels = deferredViewModels;
    }

    /// <summary>
    /// Refreshes all five children one after another in the same data context, including children
    /// whose tabs are hidden. Any missing child throws before any refresh starts.
    /// </summary>
    private async Task RefreshAttachedViewModelsAsync(DataContext dc, CancellationToken ct)
    {
        List<IRefreshableViewModel> refreshableViewModels =
        [
            RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel)),
            RequireAttachedViewModel(CaseWorkTicketListViewModel, nameof(CaseWorkTicketListViewModel)),
            RequireAttachedViewModel(CaseTaskListViewModel, nameof(CaseTaskListViewModel)),
            RequireAttachedViewModel(CaseDetailsTimeAndMaterialViewModel, nameof(CaseDetailsTimeAndMaterialViewModel)),
            RequireAttachedViewModel(CaseUpdateListViewModel, nameof(CaseUpdateListViewModel))
        ];

        // Runs in sequence on purpose, so the children do not use the shared data context at the
        // same time.
        foreach (var refreshableViewModel in refreshableViewModels)
        {
            await refreshableViewModel.RefreshAsync(dc, ct);
        }
    }

    /// <summary>
    /// Starts at most one automatic server refresh per lifecycle reset. For Task categories it
    /// marks the check as done without refreshing. Otherwise the check is only marked inside the
    /// refresh, after the server connection is ready. This lets a later pass try again while
    /// offline.
    /// </summary>
    private void StartAutomaticRefreshIfNeeded()
    {
        if (serverRefreshLifecycle.AutomaticRefreshChecked)
        {
            return;
        }

        if (hasUserSession.UserSession is null)
        {
            return;
        }

        if (!IsAutomaticRefreshEnabled())
        {
            return;
        }

        if (!CanRefreshDetailsFromServer(Case?.Category?.Type))
        {
            serverRefreshLifecycle.MarkAutomaticRefreshChecked(serverRefreshLifecycle.CaptureGeneration());
            return;
        }

        RefreshCaseDetailsFromServerAsync(DetailsRefreshMode.Automatic, DisposeToken).RunAndForget();
    }

    private async Task ShowMoreSearchResultsAsync(CancellationToken ct)
    {
        // The SyncId is sent as the analytics id, and it may be null.
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewShowMoreSearchResults", nameof(ShowMoreSearchResultsAsync), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"));

        // Calls the ISearchableDetailsViewModel implementation through the interface type rather
        // than this private method of the same name.
        await ((ISearchableDetailsViewModel)this).ShowMoreSearchResultsAsync(Navigator, EventBus, ct);
    }

    /// <summary>
    /// Opens the case update screen with this case as a template. A back stack is passed only on
    /// Android phones. ReturnExisting reuses a screen that is already open.
    /// </summary>
    private async Task CreateCaseAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewCreateCase", nameof(CreateCaseAsync), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"));

        await Navigator
            .Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new()
            {
                TemplateId = CaseId,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.ReturnExisting), ct)
            .AwaitInitialization();
    }

    /// <summary>
    /// Posts analytics, then runs a manual refresh that waits behind any refresh already running.
    /// </summary>
    private async Task RefreshCaseAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewRefresh", nameof(RefreshCaseAsync), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"));

        await RefreshCaseDetailsFromServerAsync(DetailsRefreshMode.Manual, ct);
    }

    /// <summary>
    /// Opens the same update screen in edit mode for this case, using the same back stack and
    /// duplicate rules as CreateCaseAsync.
    /// </summary>
    private async Task DoEditCaseAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewEdit", nameof(DoEditCaseAsync), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"));

        await Navigator
            .Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new()
            {
                EntityId = CaseId,
                IsEdit = true,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.ReturnExisting), ct)
            .AwaitInitialization();
    }

    /// <summary>
    /// The analytics event is posted even when the case has no SyncId and nothing else happens.
    /// </summary>
    private async Task DoEmailAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewEmail", nameof(DoEmailAsync));
        if (Case?.SyncId is null)
        {
            return;
        }

        // The subject is the category name and case number joined by a space; a null category
        // gives a leading space. The body is two blank lines followed by the entity details link.
        var emailMessage = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage(Case.Category?.Name + " " + Case.Number, "\n\n" + UrlHelper.EntityDetailsUrl(hasUserSession, "SR", Case.SyncId.Value));
        await EmailUtils.OpenClientAsync(Navigator, emailMessage, ct: ct);
    }

    /// <summary>
    /// Copies the details link, or an empty string when UrlHelper returns null, and then shows a
    /// confirmation message.
    /// </summary>
    private async Task DoCopyLinkAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsTabContainerViewCopyLink", nameof(DoCopyLinkAsync), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"));
        if (Case is null || Case.SyncId is null)
        {
            return;
        }

        await clipboard.SetTextAsync(UrlHelper.EntityDetailsUrl(hasUserSession, "SR", Case.SyncId.Value) ?? "");
        await Navigator.NavigateMessage(AppResources.CopiedLinkToClipboard, ct: ct);
    }

    /// <summary>
    /// Has a side effect: the permissions found here are stored on the time and material child. The
    /// tab is shown when any record exists, or when the user may add activities, or may add
    /// material or miscellaneous usage that the case tracks.
    /// </summary>
    private async Task<bool> GetShouldShowTimeAndMaterialsAsync(DataContext dc, long userId, CancellationToken ct)
    {
        var action = new GetTimeAndMaterialPermissionsAction(activityActionDataProvider)
        {
            UserId = userId,
            CaseId = CaseId
        };
        var permissions = await action.Execute(dc, ct);
        RequireAttachedViewModel(CaseDetailsTimeAndMaterialViewModel, nameof(CaseDetailsTimeAndMaterialViewModel)).Permissions = permissions;
        return permissions.CanCreateActivity
               || permissions.HasActivityRecords
               || permissions.HasBillableActivityRecords
               || (permissions.TracksMaterialUsage && permissions.CanUpdateMaterialUsage)
               || permissions.HasMaterialUsageRecords
               || (permissions.TracksMiscellaneousExpenses && permissions.CanUpdateMiscellaneousExpenses)
               || permissions.HasMiscellaneousUsageRecords;
    }

    /// <summary>
    /// Resolves the session and user again so the updates tab can be retitled on its own, after a
    /// view refresh or when the list filter changes. Each missing piece returns without changing
    /// anything.
    /// </summary>
    private async Task SetUpdateTabsTitle(DataContext dc, CancellationToken ct)
    {
        if (Case?.Contract is null)
        {
            return;
        }

        if (hasUserSession.UserSession is not { } userSession)
        {
            return;
        }

        var updateFilterOptions = GetCaseUpdateListFilterOption(userSession);

        var user = await dc.GetUserForSyncIdContractAsync(userSession.UserId, Case.Contract.Id, ct);
        if (user is null)
        {
            return;
        }
        await DoSetUpdateTabsTitle(dc, user, updateFilterOptions, ct);
    }

    /// <summary>
    /// The count follows the user's chosen filter, but visibility depends on edit rights or on any
    /// visible update. So the tab can show a count of zero.
    /// </summary>
    private async Task DoSetUpdateTabsTitle(DataContext dc, User user, UpdateFilterOptions updateFilterOptions, CancellationToken ct)
    {
        var updatesCount = await DoGetUpdatesCountAsync(dc, updateFilterOptions, ct);
        ShouldShowUpdates = user.CanUpdateCase(Case) || await dc.Set<ImmsEntityUpdate>()
            .Where(it => it.SrId == CaseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null))
            .GetVisibleCaseOrWorkTicketUpdates()
            .AnyAsync(ct);
        UpdatesTabTitle = ShouldShowUpdates ? $"{AppResources.Updates} ({updatesCount})" : string.Empty;
    }

    /// <summary>
    /// Each branch counts this case's updates whose state update was not undone, narrowed by the
    /// filter-specific query. A filter value outside the four handled ones throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private async Task<int> DoGetUpdatesCountAsync(DataContext dc, UpdateFilterOptions updateFilterOptions, CancellationToken ct)
    {
        return updateFilterOptions switch
        {
            UpdateFilterOptions.CaseUpdates => await dc.Set<ImmsEntityUpdate>()
                .Where(it => it.SrId == CaseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null))
                .GetSrUpdates()
                .CountAsync(ct),
            UpdateFilterOptions.AllWorkTicketUpdates => await dc.Set<ImmsEntityUpdate>()
                .Where(it => it.SrId == CaseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null))
                .GetWtUpdates()
                .CountAsync(ct),
            UpdateFilterOptions.AllWorkTicketComments => await dc.Set<ImmsEntityUpdate>()
                .Where(it => it.SrId == CaseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null))
                .GetWtComments()
                .CountAsync(ct),
            UpdateFilterOptions.AllUpdates => await dc.Set<ImmsEntityUpdate>()
                .Where(it => it.SrId == CaseId && (it.StateUpdate == null || it.StateUpdate.UndoneRecord == null))
                .GetAllSrOrAllWtUpdates()
                .CountAsync(ct),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Reads the filter saved in the session store as a long and casts it to the enum. When the key
    /// is missing, it falls back to case updates.
    /// </summary>
    private static UpdateFilterOptions GetCaseUpdateListFilterOption(UserSession userSession)
    {
        ArgumentNullException.ThrowIfNull(userSession);

        if (!userSession.Store.ContainsKey("CaseUpdateListFilterOption"))
        {
            return UpdateFilterOptions.CaseUpdates;
        }

        return (UpdateFilterOptions)userSession.Store.Get<long>("CaseUpdateListFilterOption", 0);
    }

    /// <summary>
    /// The Include loads Permission, which the create-case check in RefreshModelAsync reads.
    /// </summary>
    private static Task<SRCategory?> GetSrCategoryAsync(DbContext dc, long id, CancellationToken ct)
        => dc.Set<SRCategory>()
            .Include(it => it.Permission)
            .FirstOrDefaultAsync(it => it.Id == id && it.CreatedManually && it.Type != null && it.Type != MaintenanceCategoryType.Pm && it.Type != MaintenanceCategoryType.Task, ct);

    /// <summary>
    /// Adds two counts. The first is material and miscellaneous usage rows on the case's SRUpdate
    /// or WTUpdate updates, plus enabled activities. The second is activities linked to an enabled
    /// billable labor row. A billable activity is therefore counted twice. For example, 2
    /// materials, 1 miscellaneous and 3 activities, 2 of them billable, give 6 + 2 = 8.
    /// </summary>
    private async Task<int> GetTimeAndMaterialsCountAsync(DbContext dc, CancellationToken ct)
    {
        // Concat keeps duplicate ids, because material, miscellaneous and activity ids share one set.
        // So equal ids from different tables are each counted, and the total matches the sum of
        // rows.
        var materialUsageCount = await dc.Set<ImmsEntityUpdate>()
            .Where(it => (it.GetType() == typeof(SRUpdate) || it.GetType() == typeof(WTUpdate)) && it.SrId == CaseId)
            .Join(dc.Set<MaterialUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (@_, usage) => usage.Id)
            .Concat(dc.Set<ImmsEntityUpdate>()
                .Where(it => (it.GetType() == typeof(SRUpdate) || it.GetType() == typeof(WTUpdate)) && it.SrId == CaseId)
                .Join(dc.Set<MiscellaneousUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (@_, usage) => usage.Id))
            .Concat(dc.Set<Activity>()
                .Where(it => it.SrId == CaseId && !it.Disabled)
                .Select(it => it.Id))
            .CountAsync(ct);

        // Only activities with a BillableLaborId that joins to an enabled BillableLabor row count
        // here. Disabled activities are not filtered out in this query.
        var billableLaborCount = await dc.Set<Activity>()
            .Where(it => it.SrId == CaseId && it.BillableLaborId.HasValue)
            .Join(dc.Set<BillableLabor>().Where(it => !it.Disabled), activity => activity.BillableLaborId, billableLabor => billableLabor.Id, (activity, @_) => activity.Id)
            .CountAsync(ct);

        return materialUsageCount + billableLaborCount;
    }

    /// <summary>
    /// The edit permission is checked first. After that, Pm and Task cases are editable without
    /// further checks. For other cases, the state's device and location requirements must be met.
    /// For example, when the state requires a device and the case has two devices, both disabled,
    /// editing is hidden.
    /// </summary>
    private bool ResolveShouldDisplayEditMenuItem(User user)
    {
        if (!user.CanEditCase(Case))
        {
            return false;
        }

        if (Case.Category?.Type is MaintenanceCategoryType.Pm or MaintenanceCategoryType.Task)
        {
            return true;
        }

        if (Case.State.RequiresDevice && (Case.Devices.Count == 0 ||
            Case.Devices.All(device => device.Disabled)))
        {
            return false;
        }

        if (Case.State.RequiresLocation && !Case.LocationId.HasValue)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Analytics are posted without awaiting. On a phone, the device idiom check returns before the
    /// callback runs.
    /// </summary>
    private void ZoomHere()
    {
        EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsContainerViewZoomHere", nameof(ZoomHere), AnalyticsEventProperties.WithId(Case?.SyncId, "SyncId"))
            .RunAndForget();
        if (App.Essentials.Get<Microsoft.Maui.Devices.IDeviceInfo>().Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
        {
            return;
        }

        OnZoomHere?.Invoke(DrawingObjectType.Case, CaseId);
    }

    /// <summary>
    /// Entry point for manual and automatic server refreshes. It checks the session and the
    /// automatic-refresh rules, resolves a refresh context, and then runs the import through the
    /// lifecycle. Inside, it abandons the import when local updates are queued, or when an
    /// automatic refresh falls within the grace period.
    /// </summary>
    private async Task RefreshCaseDetailsFromServerAsync(DetailsRefreshMode refreshMode, CancellationToken ct, int? expectedRefreshGeneration = null)
    {
        // The lifecycle callback passes its own generation. Direct callers capture the current
        // one, and RunAsync uses it to tell stale refreshes apart.
        var refreshGeneration = expectedRefreshGeneration ?? serverRefreshLifecycle.CaptureGeneration();
        AppRunDiagnosticsRecorder.RecordActivity(
            "CaseDetails",
            "CaseDetailsTabContainerViewModel.RefreshFromServerStart",
            AnalyticsEventProperties.WithId(CaseId, nameof(CaseId)).WithProperty("RefreshMode", refreshMode.ToString()),
            AppRunActivityPersistence.Immediate);

        // Unlike the branch below, this return leaves the refresh status as it is.
        if (!hasUserSession.HasActiveUserSession(Logger))
        {
            return;
        }

        if (hasUserSession.UserSession is not { } userSession)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        // The one-time automatic check is marked only after the connection is ready. An offline
        // attempt therefore does not use up the check.
        if (refreshMode == DetailsRefreshMode.Automatic)
        {
            if (!IsAutomaticRefreshEnabled())
            {
                ClearRefreshStatus();
                return;
            }

            if (!networkStatusMonitor.IsServerConnectionReady())
            {
                return;
            }

            serverRefreshLifecycle.MarkAutomaticRefreshChecked(refreshGeneration);
        }

        // A case without a SyncId has never been synchronized, so there is nothing to refresh from
        // the server.
        var refreshContext = await DataActionExecutor.Run(ResolveCaseRefreshContextAsync, ct);
        if (refreshContext is null || refreshContext.CaseSyncId is null)
        {
            ClearRefreshStatus();
            return;
        }

        AppRunDiagnosticsRecorder.RecordActivity(
            "CaseDetails",
            "CaseDetailsTabContainerViewModel.RefreshContextResolved",
            AnalyticsEventProperties.WithId(refreshContext.CaseId, nameof(refreshContext.CaseId)).WithId(refreshContext.CaseSyncId, "SyncId")
                .WithProperty("RefreshMode", refreshMode.ToString()),
            AppRunActivityPersistence.Immediate);

        if (!CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            ClearRefreshStatus();
            return;
        }

        // Manual refreshes wait for a running refresh, while automatic ones are skipped when the
        // gate is busy. The progress delegate opens a progress display. The last delegate
        // recomputes the refresh status with CancellationToken.None, so that call is not bound to
        // the refresh tokens.
        await serverRefreshLifecycle.RunAsync(
            refreshGeneration,
            refreshMode,
            ct,
            DisposeToken,
            CaseDetailsRefreshTimeout,
            refreshMode == DetailsRefreshMode.Manual ? DetailsRefreshGateBehavior.Wait : DetailsRefreshGateBehavior.SkipIfBusy,
            progressCt => Navigator.DisplayProgressAsync(null, progressCt),
            async (progressController, progressCancellationToken, refreshCt, refreshStartedAt) =>
            {
                await DataActionExecutor.Run(async (dc, dataCt) =>
                {
                    // Result may contain deleted cases. Need to check for pending updates. Which prevents overwriting existing updates.
                    var pendingWorkTicketIds = await dc.Set<WT>()
                        .Where(it => it.SrId == refreshContext.CaseId)
                        .Select(it => it.Id)
                        .ToListAsync(dataCt);

                    // A queued update on the case or on any of its WT rows stops the import. Only
                    // a manual refresh tells the user why; an automatic one returns quietly,
                    // having already marked its check.
                    if (ResolvePendingRefreshEntity(serverUpdateQueueService, refreshContext.CaseId, pendingWorkTicketIds) != PendingRefreshEntity.None)
                    {
                        if (refreshMode == DetailsRefreshMode.Manual)
                        {
                            await EventBus.PostAnalyticsEvent(GetType(), "DisplayCaseHasPendingUpdates", nameof(RefreshCaseDetailsFromServerAsync), AnalyticsEventProperties.WithId(refreshContext.CaseSyncId, "SyncId"));
                            await Navigator.NavigateMessage(AppResources.CaseHasPendingUpdates, ct: dataCt);
                        }

                        return;
                    }

                    if (hasUserSession.UserSession is not { } userSession)
                    {
                        ClearRefreshStatusIfAttached();
                        return;
                    }

                    // This is the latest of the contract sync time, the case's Updated value and
                    // the stored refresh time. It is also sent as UpdatedAfter on the network
                    // action.
                    var effectiveRefreshAt = await ResolveEffectiveRefreshAtAsync(dc, refreshContext, userSession, dataCt);
                    // For example, if the case was refreshed 2 minutes ago, an automatic refresh
                    // stops here, while a manual one continues.
                    if (refreshMode == DetailsRefreshMode.Automatic &&
                        null != effectiveRefreshAt &&
                        DateTime.Now - effectiveRefreshAt.Value < AutomaticRefreshGracePeriod)
                    {
                        return;
                    }

                    // Shows the status as refreshing before the network call starts.
                    if (IsAutomaticRefreshEnabled())
                    {
                        RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel))
                            .CaseDetailsViewModel.UpdateRefreshStatus(effectiveRefreshAt, true);
                    }
                    await RefreshCaseDetailsFromServerAsync(refreshContext, effectiveRefreshAt, refreshMode, progressController, progressCancellationToken, refreshCt, refreshStartedAt);
                }, refreshCt);
            },
            () => DataActionExecutor.Run(UpdateRefreshStatusAsync, CancellationToken.None),
            Logger,
            "Case",
            CaseId);
    }

    /// <summary>
    /// Runs the network import for a resolved context and reloads the view on success. It also
    /// chains a PM task refresh, deletes the local case on not found, and passes other failures to
    /// HandleCaseRefreshExceptionAsync. It checks the session and automatic-mode rules again
    /// because it is reachable from outside this class.
    /// </summary>
    internal async Task RefreshCaseDetailsFromServerAsync(CaseRefreshContext refreshContext, DateTime? effectiveRefreshAt, DetailsRefreshMode refreshMode, ProgressContext? progressController, CancellationToken progressCancellationToken, CancellationToken ct, DateTime? refreshStartedAt = null)
    {
        if (hasUserSession.UserSession is not { } userSession)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        if (refreshMode == DetailsRefreshMode.Automatic && !IsAutomaticRefreshEnabled())
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        // Throws InvalidOperationException for an unsynchronized case, since the network action
        // needs the sync id.
        var caseSyncId = refreshContext.CaseSyncId ?? throw new InvalidOperationException("Case refresh requires a synchronized case.");
        if (!CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            return;
        }

        await DetailsRefreshExceptionHandler.RunRefreshAsync(async () =>
        {
            // Progress is reported only for manual refreshes, so automatic ones stay silent.
            var action = new SrDetailsRefreshNetworkAction(hasUserSession)
            {
                LocalCaseId = refreshContext.CaseId,
                CaseSyncId = caseSyncId,
                UpdatedAfter = effectiveRefreshAt,
                RefreshMode = refreshMode,
                RefreshStartedAt = refreshStartedAt,
                Progress = refreshMode == DetailsRefreshMode.Manual ? progressController?.ViewModel.Progress : null
            };
            await networkActionExecutor.Run(action, ct);
            // When nothing was imported, no timestamps are stored and the view is not reloaded.
            if (!action.ImportedData)
            {
                return;
            }

            // One time value is stored for the case and for every work ticket the action
            // refreshed. This keeps their grace periods aligned.
            var refreshedAt = DateTime.Now;
            StoreCaseRefreshTimestamp(userSession, caseSyncId, refreshedAt);
            WorkTicketDetailsTabContainerViewModel.StoreWorkTicketRefreshTimestamps(
                userSession,
                action.RefreshedWorkTicketSyncIds,
                refreshedAt);
            // The view is reloaded once after the case import, and a second time only when the PM
            // task refresh imported rows.
            await RefreshCurrentCaseDetailsAndPostSynchronizedEventAsync(refreshContext, caseSyncId);

            // The PM task refresh can be cancelled by disposal or by the manual progress token,
            // but not by the case refresh token.
            using var pmTaskRefreshCancellationTokenSource = CreatePmTaskRefreshCancellationTokenSource(progressCancellationToken);
            if (await RefreshPmTasksForCaseAsync(refreshContext, userSession, refreshMode, pmTaskRefreshCancellationTokenSource.Token))
            {
                await RefreshCurrentCaseDetailsAndPostSynchronizedEventAsync(refreshContext, caseSyncId);
            }
        }, async () =>
        {
            // Discard the updated SR
            Logger.LogInformation("Deleting local case after case details refresh returned not found. Source={Source}, CaseLocalId={CaseLocalId}, CaseSyncId={CaseSyncId}", "CaseDetailsRefresh404", refreshContext.CaseId, caseSyncId);
            Logger.LogInformation("No access or does not exist Case details for sync id {CaseSyncId}", caseSyncId);
            // The stored timestamp is dropped first. The deletion marker is then tracked and the
            // case is deleted in one transaction, so the marker and the delete are committed
            // together.
            RemoveCaseRefreshTimestamp(userSession, caseSyncId);
            await DataActionExecutor.Run(async (dc, ct2) =>
            {
                var deletionMarkerContext = await dc.GetCaseDeletionMarkerContextAsync(caseSyncId, ct2);
                await using var transaction = await dc.BeginTransactionAsync(ct2);
                await LocalDeletedCaseMarker.TrackAsync(dc, "CaseDetailsRefresh404", deletionMarkerContext?.Number, deletionMarkerContext?.ContractId, ct2);
                await dc.BatchDeleteObjectsBySyncIdsAsync<SR>(new List<long> { caseSyncId }, false, ct2);
                await transaction.CommitAsync(ct2);
                RefreshSessionMemoryCacheInvalidator.InvalidateCalendarProjectionCaches();
                // Reloading when this view still shows the deleted case makes RefreshModelAsync
                // find no case and close the view.
                if (!DisposeToken.IsCancellationRequested && CaseId == refreshContext.CaseId)
                {
                    await RefreshViewModelAsync(dc, ct2);
                }
            }, CancellationToken.None);
            // Do not refresh tabs. This would trigger a cyclic loop.
            EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Case, caseSyncId)).RunAndForget();
        }, exceptionContext => HandleCaseRefreshExceptionAsync(
            exceptionContext,
            caseSyncId,
            refreshMode,
            Navigator,
            Logger,
            progressCancellationToken,
            DisposeToken));
    }

    /// <summary>
    /// The reload is skipped when the view was disposed, or when SetParameter has since switched it
    /// to another case. The synchronized event is posted either way.
    /// </summary>
    private async Task RefreshCurrentCaseDetailsAndPostSynchronizedEventAsync(CaseRefreshContext refreshContext, long caseSyncId)
    {
        var disposeToken = DisposeToken;
        if (!disposeToken.IsCancellationRequested && CaseId == refreshContext.CaseId)
        {
            await DataActionExecutor.Run(RefreshViewModelAsync, CancellationToken.None);
        }

        await EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.Case, caseSyncId));
    }

    /// <summary>
    /// A default token cannot be cancelled, so only DisposeToken is linked in that case.
    /// </summary>
    private CancellationTokenSource CreatePmTaskRefreshCancellationTokenSource(CancellationToken manualCancellationToken)
        => manualCancellationToken.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(DisposeToken, manualCancellationToken)
            : CancellationTokenSource.CreateLinkedTokenSource(DisposeToken);

    /// <summary>
    /// Static adapter that gives the shared handler the "Case" label and the case refresh failure
    /// message. It can be called without an instance.
    /// </summary>
    internal static Task<DetailsRefreshExceptionHandlingResult> HandleCaseRefreshExceptionAsync(
        Exception ex,
        long caseSyncId,
        DetailsRefreshMode refreshMode,
        IViewModelNavigator navigator,
        ILogger logger,
        CancellationToken progressCancellationToken,
        CancellationToken disposeToken)
        => DetailsRefreshExceptionHandler.HandleRefreshExceptionAsync(
            ex,
            caseSyncId,
            "Case",
            AppResources.CaseRefreshFailed,
            refreshMode,
            navigator,
            logger,
            progressCancellationToken,
            disposeToken);

    /// <summary>
    /// Only Task categories are excluded. For example, Pm or a null category gives true, and Task
    /// gives false.
    /// </summary>
    internal static bool CanRefreshDetailsFromServer(MaintenanceCategoryType? categoryType)
        => categoryType is not MaintenanceCategoryType.Task;

    /// <summary>
    /// Recomputes the effective refresh time and shows it on the details child, along with whether
    /// the lifecycle is currently refreshing. A missing or unsynchronized case or a Task category
    /// clears the status instead.
    /// </summary>
    private async Task UpdateRefreshStatusAsync(DataContext dc, CancellationToken ct = default)
    {
        if (hasUserSession.UserSession is not { } userSession)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        if (!IsAutomaticRefreshEnabled())
        {
            ClearRefreshStatus();
            return;
        }

        var refreshContext = await ResolveCaseRefreshContextAsync(dc, ct);
        if (refreshContext is null || refreshContext.CaseSyncId is null || !CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            ClearRefreshStatus();
            return;
        }

        var effectiveRefreshAt = await ResolveEffectiveRefreshAtAsync(dc, refreshContext, userSession, ct);
        RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel))
            .CaseDetailsViewModel.UpdateRefreshStatus(effectiveRefreshAt, serverRefreshLifecycle.IsRefreshing);
    }

    /// <summary>
    /// Turns a missing child into an InvalidOperationException that names the property, instead of
    /// a NullReferenceException.
    /// </summary>
    private static TViewModel RequireAttachedViewModel<TViewModel>(TViewModel? viewModel, string propertyName)
        where TViewModel : class
        => viewModel ?? throw new InvalidOperationException($"{propertyName} was not initialized.");

    /// <summary>
    /// Projects only the fields the refresh needs. It returns null when no local case has this id,
    /// which callers treat as a case that cannot be refreshed.
    /// </summary>
    private Task<CaseRefreshContext?> ResolveCaseRefreshContextAsync(DataContext dc, CancellationToken ct)
        => dc.Set<SR>()
            .Where(it => it.Id == CaseId)
            .Select(it => new CaseRefreshContext(
                it.Id,
                it.SyncId,
                it.Contract != null ? it.Contract.SyncId : null,
                it.Updated,
                it.Category != null ? it.Category.Type : null))
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// Throws when the details child is missing. Paths reachable without children use
    /// ClearRefreshStatusIfAttached instead.
    /// </summary>
    private void ClearRefreshStatus()
    {
        RequireAttachedViewModel(CaseDetailsContainerViewModel, nameof(CaseDetailsContainerViewModel))
            .CaseDetailsViewModel.UpdateRefreshStatus(null, false);
    }

    private void ClearRefreshStatusIfAttached()
    {
        CaseDetailsContainerViewModel?.CaseDetailsViewModel.UpdateRefreshStatus(null, false);
    }

    /// <summary>
    /// Returns true. Every automatic-refresh gate in this class goes through this one method.
    /// </summary>
    private static bool IsAutomaticRefreshEnabled()
        => true;

    /// <summary>
    /// Combines three candidate times. The first is the latest sync date among the session's loader
    /// models for the case's contract. If there is none, the local last-sync or initial preload
    /// time is used instead. These are combined with the case's Updated value and the stored
    /// refresh time. Throws for a case without a SyncId.
    /// </summary>
    private async Task<DateTime?> ResolveEffectiveRefreshAtAsync(DataContext dc, CaseRefreshContext refreshContext, UserSession userSession, CancellationToken ct)
    {
        if (refreshContext.CaseSyncId is not { } caseSyncId)
        {
            throw new InvalidOperationException("Case refresh status requires a synchronized case.");
        }

        DateTime? baselineSyncAt = null;
        if (refreshContext.ContractSyncId is { } contractSyncId)
        {
            // With no matching models, DefaultIfEmpty makes Max return null, so the fallback below
            // runs.
            baselineSyncAt = userSession.GetDataLoaderTypeLoadModels()
                .Where(model => model.ContractSyncId == refreshContext.ContractSyncId.Value)
                .Select(model => (DateTime?)model.LastSynchronizationDate)
                .DefaultIfEmpty(null)
                .Max();
        }

        if (baselineSyncAt is null)
        {
            baselineSyncAt = await localSettingManager.GetLastSyncOrInitialPreload(dc, ct);
        }

        // A stored timestamp equal to default(DateTime) is treated as absent.
        return ResolveEffectiveRefreshAt(
            baselineSyncAt,
            refreshContext.Updated,
            userSession.CaseDetailsRefreshTimestamps.GetValueOrDefault(caseSyncId) == default
                ? null
                : userSession.CaseDetailsRefreshTimestamps.GetValueOrDefault(caseSyncId));
    }

    /// <summary>
    /// Returns the latest non-null value, or null when all three are null. For example, a baseline
    /// of 09:00, Updated of 09:30 and no stored value give 09:30.
    /// </summary>
    internal static DateTime? ResolveEffectiveRefreshAt(DateTime? baselineSyncAt, DateTime? updatedAt, DateTime? storedRefreshAt)
        => new DateTime?[]
            {
                baselineSyncAt,
                updatedAt,
                storedRefreshAt
            }
            .Where(value => value.HasValue)
            .OrderByDescending(value => value!.Value)
            .FirstOrDefault();

    private static void StoreCaseRefreshTimestamp(UserSession userSession, long caseSyncId, DateTime refreshedAt)
        => DetailsRefreshTimestampStore.StoreCaseRefreshTimestamp(userSession, caseSyncId, refreshedAt);

    /// <summary>
    /// Builds a changed copy and assigns it back, so the session's dictionary is replaced rather
    /// than edited in place. When the key is absent, the session is left untouched.
    /// </summary>
    private static void RemoveCaseRefreshTimestamp(UserSession userSession, long caseSyncId)
    {
        var timestamps = new Dictionary<long, DateTime>(userSession.CaseDetailsRefreshTimestamps);
        if (!timestamps.Remove(caseSyncId))
        {
            return;
        }

        userSession.CaseDetailsRefreshTimestamps = timestamps;
    }

    /// <summary>
    /// Which queued update stopped a refresh. The case is checked before its work tickets.
    /// </summary>
    internal enum PendingRefreshEntity
    {
        None,
        Case,
        WorkTicket
    }

    /// <summary>
    /// Takes one snapshot of the queue and checks the case first, then each positive work ticket
    /// id. A null or empty list gives None. A non-positive case id throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static PendingRefreshEntity ResolvePendingRefreshEntity(IServerUpdateQueueService queueService, long caseId, IReadOnlyCollection<long> workTicketIds)
    {
        ArgumentNullException.ThrowIfNull(queueService);
        if (caseId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(caseId));
        }

        var pendingUpdates = new DetailsRefreshPendingUpdateSnapshot(queueService);
        if (pendingUpdates.HasPendingUpdate(typeof(SR), caseId))
        {
            return PendingRefreshEntity.Case;
        }

        return workTicketIds?.Any(it => it > 0 && pendingUpdates.HasPendingUpdate(typeof(WT), it)) == true
            ? PendingRefreshEntity.WorkTicket
            : PendingRefreshEntity.None;
    }

    /// <summary>
    /// Runs only for Pm cases, when the branch setting allows it and the server connection is
    /// ready. It returns true only when rows were imported and at least one task was refreshed.
    /// Errors are logged and reported as false.
    /// </summary>
    private async Task<bool> RefreshPmTasksForCaseAsync(CaseRefreshContext refreshContext, UserSession userSession, DetailsRefreshMode refreshMode, CancellationToken ct)
    {
        if (refreshContext.CategoryType != MaintenanceCategoryType.Pm ||
            !IsPmTaskAutoRefreshAllowed() ||
            !networkStatusMonitor.IsServerConnectionReady())
        {
            return false;
        }

        ISet<long> pmTaskSyncIds;
        try
        {
            // Manual refreshes allow up to 100 open tasks, automatic ones up to 20.
            var maximumOpenPmTasksToRefresh = ResolveMaximumOpenPmTasksToRefresh(refreshMode);
            pmTaskSyncIds = await DataActionExecutor.Run(
                (dc, ct2) => ResolvePmTaskSyncIdsForRefreshAsync(
                    dc,
                    serverUpdateQueueService,
                    hasUserSession,
                    refreshContext.CaseId,
                    DateTime.Now,
                    maximumOpenPmTasksToRefresh,
                    ct2),
                ct);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogWarning(ex, "PM task refresh cancelled while resolving task ids for case id {CaseId}", refreshContext.CaseId);
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Unable to resolve PM tasks for refresh for case id {CaseId}", refreshContext.CaseId);
            return false;
        }

        if (pmTaskSyncIds.Count == 0)
        {
            return false;
        }

        // Subscribers are told these tasks are refreshing. The finally block posts the matching
        // stop event with the same ids.
        await EventBus.Post(new PmTaskDetailsRefreshStatusEvent(pmTaskSyncIds, true));

        try
        {
            var action = new PmTaskDetailsRefreshNetworkAction
            {
                PmTaskSyncIds = pmTaskSyncIds
            };
            using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCancellationTokenSource.CancelAfter(PmTaskDetailsRefreshTimeout);
            await networkActionExecutor.Run(action, timeoutCancellationTokenSource.Token);
            if (!action.ImportedData)
            {
                return false;
            }

            // Stores the refresh time for the tasks the action reports, which the grace check in
            // ResolvePmTaskSyncIdsForRefreshAsync reads.
            DetailsRefreshTimestampStore.StorePmTaskRefreshTimestamps(userSession, action.RefreshedPmTaskSyncIds, DateTime.Now);
            return action.RefreshedPmTaskSyncIds.Count > 0;
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // The caller's token was not cancelled, so the cancellation came from the timeout.
            Logger.LogWarning(ex, "PM task refresh timed out after {Timeout} for case id {CaseId}", PmTaskDetailsRefreshTimeout, refreshContext.CaseId);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogWarning(ex, "PM task refresh cancelled for case id {CaseId}", refreshContext.CaseId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "PM task refresh failed for case id {CaseId}", refreshContext.CaseId);
        }
        finally
        {
            await EventBus.Post(new PmTaskDetailsRefreshStatusEvent(pmTaskSyncIds, false));
        }

        return false;
    }

    /// <summary>
    /// Picks the open or in-progress PMTask rows to refresh. When there are none, or as many as the
    /// limit or more, it returns an empty set rather than a partial one. For example, 20 open tasks
    /// in automatic mode give no refresh, while 19 do. Tasks without a SyncId, with queued updates,
    /// or refreshed within the grace period are left out.
    /// </summary>
    internal static async Task<ISet<long>> ResolvePmTaskSyncIdsForRefreshAsync(
        DataContext dc,
        IServerUpdateQueueService queueService,
        IHasUserSession hasUserSession,
        long caseId,
        DateTime now,
        int maximumOpenPmTasksToRefresh,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(hasUserSession);
        if (caseId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(caseId));
        }

        if (maximumOpenPmTasksToRefresh <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumOpenPmTasksToRefresh));
        }

        // A missing SyncId becomes 0 here and is then dropped by the SyncId filter below.
        var tasks = await dc.Set<PMTask>()
            .Where(it => it.SrId == caseId && (it.Status == TaskStatus.Open || it.Status == TaskStatus.InProgress))
            .Select(it => new PmTaskAutoRefreshCandidate(it.Id, it.SyncId ?? 0))
            .ToListAsync(ct);

        if (tasks.Count == 0 || tasks.Count >= maximumOpenPmTasksToRefresh)
        {
            return new HashSet<long>();
        }

        // Assumes an active session. A null UserSession throws here.
        var timestamps = hasUserSession.UserSession!.PmTaskDetailsRefreshTimestamps;
        var pendingUpdates = new DetailsRefreshPendingUpdateSnapshot(queueService);
        return tasks
            .Where(it => it.SyncId > 0)
            .Where(it => !pendingUpdates.HasPendingUpdate(typeof(PMTask), it.Id))
            .Where(it => !timestamps.TryGetValue(it.SyncId, out var refreshedAt) || refreshedAt == default || now - refreshedAt >= AutomaticRefreshGracePeriod)
            .Select(it => it.SyncId)
            .Distinct()
            .ToHashSet();
    }

    /// <summary>
    /// For example, a manual refresh allows up to 99 open tasks, given the &gt;= check in
    /// ResolvePmTaskSyncIdsForRefreshAsync.
    /// </summary>
    private static int ResolveMaximumOpenPmTasksToRefresh(DetailsRefreshMode refreshMode)
        => refreshMode == DetailsRefreshMode.Manual ? 100 : 20;

    [Subscribe]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        // Forwarded to the lifecycle, which owns the refresh in progress.
        serverRefreshLifecycle.OnReAuthenticationCanceled();
    }

    /// <summary>
    /// Only the first matching branch runs. Local changes to this case, or to material or
    /// miscellaneous usage, reload the whole view. A server create of this case reloads only the
    /// model. Changes to devices, work tickets, form tasks or device tasks reload only when the
    /// case is linked to the changed ids.
    /// </summary>
    [Subscribe]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, CaseId, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Device, actionKind: UpdateActionKind.Local))
        {
            RefreshIfCaseHasDevices(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.Device), DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, CaseId, [UpdateActionType.Create], actionKind: UpdateActionKind.Server))
        {
            DataActionExecutor.Run(RefreshModelAsync, DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, actionKind: UpdateActionKind.Local) ||
                 @event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, actionKind: UpdateActionKind.Server))
        {
            RefreshIfCaseHasWorkTickets(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.WorkTicket), DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.CaseFormTask, actionKind: UpdateActionKind.Local))
        {
            RefreshIfCaseHasFormTasks(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.CaseFormTask), DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.DeviceTask, actionKind: UpdateActionKind.Local))
        {
            RefreshIfCaseHasTasks(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask), DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.MaterialUsage, actionKind: UpdateActionKind.Local) ||
                 @event.UpdateActionData.ContainsActionData(UpdateActionObject.MaterialUsage, actionKind: UpdateActionKind.Local) ||
                 @event.UpdateActionData.ContainsActionData(UpdateActionObject.MiscellaneousUsage, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
    }

    /// <summary>
    /// Read from the branch behavior settings on each call.
    /// </summary>
    private static bool IsPmTaskAutoRefreshAllowed()
        => BranchBehaviors.IsPmTaskAutoRefreshEnabled;

    [Subscribe]
    private void OnUpdateListFilterChangeEvent(UpdateListFilterChangeEvent @event)
    {
        // Only the updates tab title depends on the filter, so only it is recomputed.
        DataActionExecutor.Run(SetUpdateTabsTitle, DisposeToken).RunAndForget();
    }

    public override void Dispose()
    {
        // The lifecycle is disposed before the base class tears down the rest.
        serverRefreshLifecycle.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Local id, sync ids, Updated time and category type read once by
    /// ResolveCaseRefreshContextAsync. The same record is then passed through the whole refresh.
    /// </summary>
    internal sealed record CaseRefreshContext(long CaseId, long? CaseSyncId, long? ContractSyncId, DateTime? Updated, MaintenanceCategoryType? CategoryType);

    /// <summary>
    /// Local id, used for the queued-update check, paired with the sync id sent to the server.
    /// </summary>
    private sealed record PmTaskAutoRefreshCandidate(long Id, long SyncId);
}
