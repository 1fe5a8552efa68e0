/*
 * Drives a tabbed work-ticket details screen: it loads the ticket, decides which of the tasks,
 * time-and-materials and updates tabs to show, titles each with a count, and feeds four attached
 * child view models. SetParameter must run before any refresh; it passes the ticket id and one
 * shared back stack to the children and resets the server-refresh coordinator and the first-load
 * flag. RefreshViewModelAsync calls RefreshModelAsync, hands the children to RefreshHelper for
 * deferred start on the first pass and refreshes them directly afterwards, then updates the
 * refresh status and may start one automatic server refresh. Manual and automatic server refreshes
 * both go through the coordinator, which checks for queued local changes and a five-minute grace
 * period before it runs the network action. After a refresh the class stores refresh times in the
 * user session, may also refresh open PM tasks, and reloads the screen. Event-bus handlers reload
 * the screen after local updates.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkTicketDetailsTabContainerViewModel : WorkTicketContainerViewModel<WorkTicketDetailsTabContainerViewModel.Parameter>, ITabContainerWithTitleViewModel, ISearchableDetailsViewModel, IHasEmailActionViewModel, IHasCopyLinkViewModel
{
    private readonly IHasUserSession hasUserSession;
    private readonly IActivityActionDataProvider activityActionDataProvider;
    private readonly Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard clipboard;
    private readonly ILocalSettingManager localSettingManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private readonly INetworkActionExecutor networkActionExecutor;
    private readonly IServerUpdateQueueService serverUpdateQueueService;
    /// <summary>
    /// Coordinates server refreshes for the current parameter: it holds a generation number, an
    /// "automatic refresh checked" flag and a busy flag, and runs each refresh with a gate and a
    /// timeout.
    /// </summary>
    private readonly WorkTicketDetailsServerRefreshCoordinator serverRefreshLifecycle;
    /// <summary>
    /// Gates RefreshCommand through LockableReactiveCommand; it starts true, so the command is
    /// enabled from construction.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new BehaviorSubject<bool>(true);
    /// <summary>
    /// True until the first RefreshViewModelAsync pass after SetParameter, which uses deferred
    /// initialization of the children instead of refreshing each one.
    /// </summary>
    private bool shouldShowInitialLoadingOverlay = true;

    /// <summary>
    /// Minimum age of the last known refresh before an automatic refresh runs again; it applies to
    /// work-ticket details and to PM task candidates alike.
    /// </summary>
    private static readonly TimeSpan AutomaticRefreshGracePeriod = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Timeout the coordinator applies to a work-ticket server refresh.
    /// </summary>
    private static readonly TimeSpan WorkTicketDetailsRefreshTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Applied through a linked CancellationTokenSource inside RefreshPmTasksForWorkTicketAsync,
    /// separate from the work-ticket timeout.
    /// </summary>
    private static readonly TimeSpan PmTaskDetailsRefreshTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// RefreshModelAsync sets each tab title to "Label (count)" when its tab is shown and to
    /// string.Empty when it is hidden.
    /// </summary>
    [Reactive]
    private string taskTabTitle;

    [Reactive]
    private string timeAndMaterialTabTitle;

    [Reactive]
    private string updatesTabTitle;

    [Reactive]
    private bool shouldShowTimeAndMaterials;

    [Reactive]
    private bool shouldShowTasks;

    [Reactive]
    private bool shouldShowUpdates;

    /// <summary>
    /// True when at least one of the three tabs is shown; the details container itself is present
    /// either way.
    /// </summary>
    [Reactive]
    private bool hasTabs;

    /// <summary>
    /// Set from the parameter: true only when more than one search result was passed in.
    /// </summary>
    [Reactive]
    private bool hasShowMoreSearchResults;

    public string SearchQuery { get; private set; }

    public IList<BaseSearchListModel> SearchResults { get; private set; }

    public WorkTicketDetailsContainerViewModel WorkTicketDetailsContainerViewModel { get; }

    public WorkTicketDetailsTimeAndMaterialViewModel WorkTicketDetailsTimeAndMaterialViewModel { get; }

    public WorkTicketTaskListViewModel WorkTicketTaskListViewModel { get; }

    public WorkTicketUpdateListViewModel WorkTicketUpdateListViewModel { get; }

    /// <summary>
    /// Restored from Parameter.TabPosition in SetParameter and written back to the parameter by
    /// UpdateCurrentTabPosition.
    /// </summary>
    public int CurrentTabPosition { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public ReactiveCommand<Unit, Unit> EmailCommand { get; }

    public ReactiveCommand<Unit, Unit> CopyLinkCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowMoreSearchResultsCommand { get; }

    /// <summary>
    /// Public entry point; it always builds the four attached child view models.
    /// </summary>
    public WorkTicketDetailsTabContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IActivityActionDataProvider activityActionDataProvider,
        INetworkActionMonitor networkActionMonitor,
        Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard clipboard,
        ILocalSettingManager localSettingManager,
        INetworkStatusMonitor networkStatusMonitor)
        : this(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, eventBus, hasUserSession, activityActionDataProvider, networkActionMonitor, clipboard, localSettingManager, networkStatusMonitor, true)
    {
    }

    /// <summary>
    /// With initializeAttachedViewModels false the four children stay null, and any later step that
    /// goes through RequireAttachedViewModel throws InvalidOperationException, SetParameter
    /// included.
    /// </summary>
    internal WorkTicketDetailsTabContainerViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        IServerUpdateQueueService serverUpdateQueueService,
        IViewModelNavigator navigator,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IActivityActionDataProvider activityActionDataProvider,
        INetworkActionMonitor networkActionMonitor,
        Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard clipboard,
        ILocalSettingManager localSettingManager,
        INetworkStatusMonitor networkStatusMonitor,
        bool initializeAttachedViewModels)
        : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, eventBus, networkActionMonitor)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.activityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));
        this.clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        this.localSettingManager = localSettingManager ?? throw new ArgumentNullException(nameof(localSettingManager));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        // The coordinator can start a manual refresh for a given generation through this callback;
        // the task runs fire-and-forget and is bound to the view's DisposeToken.
        serverRefreshLifecycle = new WorkTicketDetailsServerRefreshCoordinator(networkActionMonitor, refreshGeneration => RefreshWorkTicketDetailsFromServerAsync(DetailsRefreshMode.Manual, DisposeToken, refreshGeneration).RunAndForget());
        this.serverUpdateQueueService = serverUpdateQueueService ?? throw new ArgumentNullException(nameof(serverUpdateQueueService));

        if (initializeAttachedViewModels)
        {
            // Each child is created attached to this view model as its parent, so all four share
            // its lifetime.
            WorkTicketDetailsContainerViewModel = ViewModelExtensions.NewAttached<WorkTicketDetailsContainerViewModel>(this);
            WorkTicketDetailsTimeAndMaterialViewModel = ViewModelExtensions.NewAttached<WorkTicketDetailsTimeAndMaterialViewModel>(this);
            WorkTicketTaskListViewModel = ViewModelExtensions.NewAttached<WorkTicketTaskListViewModel>(this);
            WorkTicketUpdateListViewModel = ViewModelExtensions.NewAttached<WorkTicketUpdateListViewModel>(this);

        }
        else
        {
            WorkTicketDetailsContainerViewModel = null;
            WorkTicketDetailsTimeAndMaterialViewModel = null;
            WorkTicketTaskListViewModel = null;
            WorkTicketUpdateListViewModel = null;
        }

        // The refresh command runs a manual server refresh and is enabled only while
        // canExecuteCommands emits true.
        RefreshCommand = LockableReactiveCommand.CreateFromLockableTask(RefreshWorkTicketAsync, canExecuteCommands);
        EmailCommand = ReactiveCommand.CreateFromTask(DoEmailAsync);
        CopyLinkCommand = ReactiveCommand.CreateFromTask(DoCopyLinkAsync);
        ShowMoreSearchResultsCommand = ReactiveCommand.CreateFromTask(ShowMoreSearchResultsAsync);
        IsTitleCopyable = true;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        // Hidden until RefreshModelAsync decides, from the category, whether a server refresh is
        // allowed.
        ShouldDisplayRefreshEntityMenuItem = false;

        // Resolving all four children up front makes SetParameter fail early when the view model
        // was built without them.
        var detailsContainerViewModel = RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel));
        var timeAndMaterialViewModel = RequireAttachedViewModel(WorkTicketDetailsTimeAndMaterialViewModel, nameof(WorkTicketDetailsTimeAndMaterialViewModel));
        var taskListViewModel = RequireAttachedViewModel(WorkTicketTaskListViewModel, nameof(WorkTicketTaskListViewModel));
        var updateListViewModel = RequireAttachedViewModel(WorkTicketUpdateListViewModel, nameof(WorkTicketUpdateListViewModel));

        SetWorkTicketId(parameter.EntityId);
        CurrentTabPosition = parameter.TabPosition;
        // A null SearchResults gives a null comparison, so the flag is false; it is true only with
        // two or more results.
        HasShowMoreSearchResults = parameter.SearchResults?.Count > 1;
        SearchQuery = parameter.SearchQuery;
        SearchResults = parameter.SearchResults ?? new List<BaseSearchListModel>();
        // A new parameter starts a new coordinator cycle, so the automatic-refresh check and the
        // first-load deferred path happen again for the new ticket.
        serverRefreshLifecycle.Reset();
        shouldShowInitialLoadingOverlay = true;

        // All four children receive the same back stack instance built from this parameter.
        var backStack = ToBackStack();

        detailsContainerViewModel.WorkTicketId = parameter.EntityId;
        detailsContainerViewModel.BackStack = backStack;

        timeAndMaterialViewModel.WorkTicketId = parameter.EntityId;
        timeAndMaterialViewModel.BackStack = backStack;

        // The task list takes its ticket id and back stack through its own SetParameter, unlike
        // the other three children, which take them as properties.
        taskListViewModel.SetParameter(new BaseTaskListViewModel.Parameter
        {
            WorkTicketId = parameter.EntityId,
            BackStack = backStack
        });

        updateListViewModel.EntityId = parameter.EntityId;
        updateListViewModel.BackStack = backStack;
    }

    /// <summary>
    /// The refresh menu item does the same as RefreshCommand but runs the task fire-and-forget,
    /// outside the lockable command.
    /// </summary>
    protected override void RefreshEntity()
    {
        RefreshWorkTicketAsync().RunAndForget();
    }

    /// <summary>
    /// Reloads the model and then the children: deferred initialization on the first pass after
    /// SetParameter, direct refreshes after that. It then updates the refresh status and may start
    /// the automatic server refresh.
    /// </summary>
    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        if (!hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())))
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        await RefreshModelAsync(dc, ct);

        // The session can end while RefreshModelAsync is awaited, so it is checked again before
        // any child is touched.
        if (hasUserSession.UserSession is null)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        // A missing ticket has already made RefreshModelAsync close the view, so nothing else is
        // refreshed.
        if (WorkTicket is null)
            return;

        if (shouldShowInitialLoadingOverlay)
        {
            // The deferred list depends on the Should* flags that RefreshModelAsync has just set,
            // so it is built after the model load.
            SetDeferredViewModels();
            shouldShowInitialLoadingOverlay = false;
            await RefreshHelper.RefreshViewModels(ct);
        }
        else
        {
            await RefreshAttachedViewModelsAsync(dc, ct);
        }

        await UpdateRefreshStatusAsync(dc, ct);
        StartAutomaticRefreshIfNeeded();
    }

    /// <summary>
    /// Also stores the position in the live request parameter, which must be a Parameter, so a
    /// restored request reopens on the same tab.
    /// </summary>
    public void UpdateCurrentTabPosition(int position)
    {
        CurrentTabPosition = position;
        ((Parameter)ViewModelRequest.Parameter).TabPosition = position;
    }

    /// <summary>
    /// Loads the ticket through the base class, then finds the user for the ticket's contract and
    /// computes tab visibility, tab titles and the refresh menu item. It returns early, with flags
    /// unchanged, when the contract, session or user is missing.
    /// </summary>
    protected override async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        if (hasUserSession.HasActiveUserSession(Logging.GetLogger(GetType())) is false)
        {
            return;
        }

        await base.RefreshModelAsync(dc, ct);

        // The ticket may have been deleted locally, for example after a not-found server response,
        // so the view closes itself.
        if (WorkTicket is null)
        {
            await Navigator.Close(this, ct: ct);
            return;
        }

        if (WorkTicket.ContractId is null)
        {
            Logger.LogError("Contract not found. Work Ticket ID: '{WorkTicketId}'", WorkTicket.Id);
            return;
        }

        if (hasUserSession.UserSession is not { } userSession)
            return;

        var userId = userSession.UserId;

        // Permissions are checked against the user record tied to both the session user id and
        // this ticket's contract.
        var user = await UserQueries.GetUserForSyncIdContractAsync(dc, userId, WorkTicket.ContractId.Value, ct);

        if (user is null)
        {
            Logger.LogError("User not found. Contract ID: '{ContractId}'", WorkTicket.ContractId.Value);
            return;
        }

        // Tasks marked as reference-only sync data are left out of the count.
        var tasksCount = await dc.Set<TaskWT>().CountAsync(it => it.WtId == WorkTicketId &&
                    !(it.Task.SyncStatus.HasFlag(DataSyncStatus.IsReference)), ct);

        // Example: a Pm ticket with 3 non-reference tasks and read permission gives
        // ShouldShowTasks true and the title "Tasks (3)". The same ticket with category
        // Corrective, or with 0 tasks, hides the tab.
        ShouldShowTasks = user.CanReadPmTask(WorkTicket) && tasksCount > 0 &&
                          WorkTicket.Category?.Type is MaintenanceCategoryType.Pm or MaintenanceCategoryType.Recurring;

        TaskTabTitle = ShouldShowTasks ? $"{AppResources.Tasks} ({tasksCount})" : string.Empty;

        var timeAndMaterialCount = await GetTimeAndMaterialsCountAsync(dc, ct);

        // Besides deciding visibility, this call stores the computed permissions on the
        // time-and-materials child.
        ShouldShowTimeAndMaterials = await GetShouldShowTimeAndMaterialsAsync(dc, userId, ct);

        TimeAndMaterialTabTitle = ShouldShowTimeAndMaterials ? $"{AppResources.TimeAndMaterials} ({timeAndMaterialCount})" : string.Empty;

        var updatesCount = await GetUpdatesCountAsync(dc, ct);

        // Users who can update the ticket always see the tab, even with zero updates, so they can
        // add the first one.
        ShouldShowUpdates = user.CanUpdateWorkTicket(WorkTicket) || updatesCount > 0;

        UpdatesTabTitle = ShouldShowUpdates ? $"{AppResources.Updates} ({updatesCount})" : string.Empty;

        HasTabs = ShouldShowTasks || ShouldShowTimeAndMaterials || ShouldShowUpdates;
        // Task-category tickets never show the server refresh menu item; a null category allows
        // it.
        ShouldDisplayRefreshEntityMenuItem = CanRefreshDetailsFromServer(WorkTicket.Category?.Type);
        // Rebuilds the deferred list with the current flags, so a tab that became visible is
        // included in the next deferred initialization.
        SetDeferredViewModels();
    }

    private async Task<int> GetTimeAndMaterialsCountAsync(DbContext dc, CancellationToken ct)
    {
        // This counts material, miscellaneous and active activity records together through
        // Concat, so records from different tables are each counted even when their ids match.
        // Billable labor activities are added on top, as the billable list shows them again.
        var updateCount = await dc
            .Set<ImmsEntityUpdate>().Where(it => (it.GetType() == typeof(SRUpdate) || it.GetType() == typeof(WTUpdate)) && it.WtId == WorkTicketId)
            .Join(dc.Set<MaterialUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (_, usage) => usage.Id)
            .Concat(dc.Set<ImmsEntityUpdate>().Where(it => (it.GetType() == typeof(SRUpdate) || it.GetType() == typeof(WTUpdate)) && it.WtId == WorkTicketId)
                .Join(dc.Set<MiscellaneousUsage>().Where(it => !it.Disabled), update => update.Id, usage => usage.UpdateId, (_, usage) => usage.Id))
            .Concat(dc.Set<Activity>().Where(it => it.WtId == WorkTicketId && !it.Disabled).Select(it => it.Id))
            .CountAsync(ct);

        // Only activities whose linked billable labor row is not disabled are counted here.
        var activityCount = await dc.Set<Activity>().Where(it => it.WtId == WorkTicketId && it.BillableLaborId.HasValue)
            .Join(dc.Set<BillableLabor>().Where(it => !it.Disabled), activity => activity.BillableLaborId, billableLabor => billableLabor.Id, (activity, _) => activity.Id)
            .CountAsync(ct);

        return updateCount + activityCount;
    }

    /// <summary>
    /// The details container is always in the list; the other three children are added only when
    /// their tab is shown, so hidden tabs are not initialized.
    /// </summary>
    private void SetDeferredViewModels()
    {
        var viewModels = new List<IDeferredInitializationViewModel>
        {
            RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel))
        };

        if (ShouldShowTasks)
        {
            viewModels.Add(RequireAttachedViewModel(WorkTicketTaskListViewModel, nameof(WorkTicketTaskListViewModel)));
        }

        if (ShouldShowTimeAndMaterials)
        {
            viewModels.Add(RequireAttachedViewModel(WorkTicketDetailsTimeAndMaterialViewModel, nameof(WorkTicketDetailsTimeAndMaterialViewModel)));
        }

        if (ShouldShowUpdates)
        {
            viewModels.Add(RequireAttachedViewModel(WorkTicketUpdateListViewModel, nameof(WorkTicketUpdateListViewModel)));
        }

        RefreshHelper.DeferredInitializationViewModels = viewModels;
    }

    private async Task RefreshAttachedViewModelsAsync(DataContext dc, CancellationToken ct)
    {
        // Unlike the deferred path, every child is refreshed here whether its tab is shown or not,
        // one after another on the same DataContext.
        var viewModels = new List<IRefreshableViewModel>
        {
            RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel)),
            RequireAttachedViewModel(WorkTicketTaskListViewModel, nameof(WorkTicketTaskListViewModel)),
            RequireAttachedViewModel(WorkTicketDetailsTimeAndMaterialViewModel, nameof(WorkTicketDetailsTimeAndMaterialViewModel)),
            RequireAttachedViewModel(WorkTicketUpdateListViewModel, nameof(WorkTicketUpdateListViewModel))
        };

        foreach (var viewModel in viewModels)
        {
            await viewModel.RefreshAsync(dc, ct);
        }
    }

    /// <summary>
    /// Starts at most one automatic server refresh per coordinator generation. It is skipped when
    /// the check is already done or there is no session, and Task-category tickets are marked
    /// checked without a network call.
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

        if (!CanRefreshDetailsFromServer(WorkTicket?.Category?.Type))
        {
            serverRefreshLifecycle.MarkAutomaticRefreshChecked(serverRefreshLifecycle.CaptureGeneration());
            return;
        }

        // No generation is passed, so the refresh captures the coordinator's current generation
        // when it starts.
        RefreshWorkTicketDetailsFromServerAsync(DetailsRefreshMode.Automatic, DisposeToken).RunAndForget();
    }

    private async Task RefreshWorkTicketAsync(CancellationToken ct = default)
    {
        // Analytics are posted before the refresh; a ticket that has not loaded yet gives a null
        // id.
        await EventBus.PostAnalyticsEvent(GetType(), "RefreshWorkTicket", nameof(RefreshWorkTicketAsync), AnalyticsEventProperties.WithId(WorkTicket?.SyncId));

        await RefreshWorkTicketDetailsFromServerAsync(DetailsRefreshMode.Manual, ct);
    }

    private async Task DoEmailAsync(CancellationToken ct)
    {
        // Requires WorkTicket to be loaded; without a sync id no message is composed after the
        // analytics event.
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketDetailsTabContainerViewEmail", nameof(DoEmailAsync), AnalyticsEventProperties.WithId(WorkTicket.SyncId));

        if (WorkTicket.SyncId is null)
        {
            return;
        }

        // The body is two blank lines followed by the ticket's details link, built with the "WT"
        // entity code and the ticket sync id.
        var email = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage(AppResources.WorkTicket + " " + WorkTicket.Number, "\n\n" + UrlHelper.EntityDetailsUrl(hasUserSession, "WT", WorkTicket.SyncId.Value));
        await EmailUtils.OpenClientAsync(Navigator, email, ct: ct);
    }

    private async Task DoCopyLinkAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "WorkTicketDetailsTabContainerViewCopyLink", nameof(DoCopyLinkAsync), AnalyticsEventProperties.WithId(WorkTicket.SyncId));

        if (WorkTicket.SyncId is null)
        {
            return;
        }

        // The same details URL as the email body is copied, and a confirmation message is shown
        // afterwards.
        await clipboard.SetTextAsync(UrlHelper.EntityDetailsUrl(hasUserSession, "WT", WorkTicket.SyncId.Value) ?? "");
        await Navigator.NavigateMessage(AppResources.CopiedLinkToClipboard, ct: ct);
    }

    private async Task<bool> GetShouldShowTimeAndMaterialsAsync(DataContext dc, long userId, CancellationToken ct)
    {
        var permissions = await new GetTimeAndMaterialPermissionsAction(activityActionDataProvider)
        {
            UserId = userId,
            WorkTicketId = WorkTicketId
        }.Execute(dc, ct);

        RequireAttachedViewModel(WorkTicketDetailsTimeAndMaterialViewModel, nameof(WorkTicketDetailsTimeAndMaterialViewModel)).Permissions = permissions;

        // Example: a user who cannot create activities, on a ticket with no records, still sees
        // the tab when the contract tracks material usage and the user can update it. Tracking
        // without the update permission does not count.
        return permissions.CanCreateActivity ||
               permissions.HasActivityRecords ||
               permissions.HasBillableActivityRecords ||
               (permissions.TracksMaterialUsage && permissions.CanUpdateMaterialUsage) ||
               permissions.HasMaterialUsageRecords ||
               (permissions.TracksMiscellaneousExpenses && permissions.CanUpdateMiscellaneousExpenses) ||
               permissions.HasMiscellaneousUsageRecords;
    }

    private Task<int> GetUpdatesCountAsync(DbContext dc, CancellationToken ct)
    {
        // Counts the work-ticket updates that the GetUpdatesWhere extension selects for this
        // ticket.
        return dc.Set<WTUpdate>().GetUpdatesWhere(WorkTicketId).CountAsync(ct);
    }

    /// <summary>
    /// Entry point for manual and automatic server refreshes. It checks the session and, for
    /// automatic mode, the server connection, loads the refresh context and category, then hands
    /// the work to the coordinator.
    /// </summary>
    private async Task RefreshWorkTicketDetailsFromServerAsync(DetailsRefreshMode refreshMode, CancellationToken ct, int? expectedRefreshGeneration = null)
    {
        // The generation is fixed here, so the automatic-refresh mark and the coordinator run both
        // refer to the cycle in which this call started.
        var refreshGeneration = expectedRefreshGeneration ?? serverRefreshLifecycle.CaptureGeneration();
        if (!hasUserSession.HasActiveUserSession(Logger))
        {
            return;
        }

        var userSession = hasUserSession.UserSession;
        if (userSession is null)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        if (refreshMode is DetailsRefreshMode.Automatic)
        {
            if (!IsAutomaticRefreshEnabled())
            {
                ClearRefreshStatus();
                return;
            }

            // With no server connection an automatic refresh returns without marking the check
            // done, so a later RefreshViewModelAsync can try again.
            if (!networkStatusMonitor.IsServerConnectionReady())
            {
                return;
            }

            // Marked before any network work, so other passes in the same generation do not start
            // a second automatic refresh.
            serverRefreshLifecycle.MarkAutomaticRefreshChecked(refreshGeneration);
        }

        var refreshContext = await DataActionExecutor.Run(ResolveWorkTicketRefreshContextAsync, ct);
        // Both sync ids are needed for the server request; a ticket or parent case that has never
        // been synchronized clears the status instead.
        if (refreshContext is not { WorkTicketSyncId: not null, CaseSyncId: not null })
        {
            ClearRefreshStatus();
            return;
        }

        if (!CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            ClearRefreshStatus();
            return;
        }

        // A manual refresh waits for a running refresh to finish; an automatic one is dropped when
        // the coordinator is busy. After the work, the status is recomputed through
        // UpdateRefreshStatusAsync.
        await serverRefreshLifecycle.RunAsync(
            refreshGeneration,
            refreshMode,
            ct,
            DisposeToken,
            WorkTicketDetailsRefreshTimeout,
            refreshMode is DetailsRefreshMode.Manual ? DetailsRefreshGateBehavior.Wait : DetailsRefreshGateBehavior.SkipIfBusy,
            progressCt => Navigator.DisplayProgressAsync(ct: progressCt),
            async (progressController, progressCancellationToken, refreshCt, refreshStartedAt) => await DataActionExecutor.Run(async (dc, dataCt) =>
            {
                // Queued local changes for the ticket, or for its parent case, block the refresh
                // so server data does not overwrite them; only a manual refresh tells the user
                // why.
                var pendingEntity = ResolvePendingRefreshEntity(serverUpdateQueueService, refreshContext.WorkTicketId, refreshContext.CaseId);
                if (pendingEntity is not PendingRefreshEntity.None)
                {
                    if (refreshMode is DetailsRefreshMode.Manual)
                    {
                        await Navigator.NavigateMessage(
                            pendingEntity is PendingRefreshEntity.WorkTicket
                                ? AppResources.WorkTicketHasPendingUpdates
                                : AppResources.CaseHasPendingUpdates,
                            ct: dataCt);
                    }

                    return;
                }

                // Read again inside the data action, because the session can end while the refresh
                // waits at the gate.
                userSession = hasUserSession.UserSession;
                if (userSession is null)
                {
                    ClearRefreshStatusIfAttached();
                    return;
                }

                // Example: baseline sync 09:00, ticket updated 10:30, no stored refresh time gives
                // 10:30. An automatic run at 10:33 is 3 minutes in and stops here; at 10:35 or
                // later it proceeds.
                var effectiveRefreshAt = await ResolveEffectiveRefreshAtAsync(dc, refreshContext, userSession, dataCt);
                if (refreshMode is DetailsRefreshMode.Automatic
                    && effectiveRefreshAt is not null
                    && DateTime.Now - effectiveRefreshAt.Value < AutomaticRefreshGracePeriod)
                {
                    return;
                }

                // Shows the refreshing state with the last effective time while the network call
                // runs.
                if (IsAutomaticRefreshEnabled())
                {
                    RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel))
                        .WorkTicketDetailsViewModel
                        .UpdateRefreshStatus(effectiveRefreshAt, isRefreshing: true);
                }

                await RefreshWorkTicketDetailsFromServerAsync(
                    refreshContext,
                    effectiveRefreshAt,
                    refreshMode,
                    progressController,
                    progressCancellationToken,
                    refreshCt,
                    refreshStartedAt,
                    refreshGeneration);
            }, refreshCt),
            () => DataActionExecutor.Run(UpdateRefreshStatusAsync),
            Logger,
            "Work ticket",
            WorkTicketId);
    }

    /// <summary>
    /// Runs the server request for one ticket and handles the three outcomes: data imported, ticket
    /// not found or inaccessible, and exception. Callers that pass the context directly must supply
    /// both sync ids or it throws.
    /// </summary>
    internal async Task RefreshWorkTicketDetailsFromServerAsync(
        WorkTicketRefreshContext refreshContext,
        DateTime? effectiveRefreshAt,
        DetailsRefreshMode refreshMode,
        ProgressContext progressController,
        CancellationToken progressCancellationToken,
        CancellationToken ct,
        DateTime? refreshStartedAt = null,
        int? expectedRefreshGeneration = null)
    {
        // Marks the generation checked even when this method is entered directly, so an automatic
        // refresh does not follow a manual one in the same generation.
        serverRefreshLifecycle.MarkAutomaticRefreshChecked(expectedRefreshGeneration ?? serverRefreshLifecycle.CaptureGeneration());
        var userSession = hasUserSession.UserSession;
        if (userSession is null || (refreshMode is DetailsRefreshMode.Automatic && !IsAutomaticRefreshEnabled()))
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        var caseSyncId = refreshContext.CaseSyncId
            ?? throw new InvalidOperationException("Work ticket refresh requires a synchronized parent case.");
        var workTicketSyncId = refreshContext.WorkTicketSyncId
            ?? throw new InvalidOperationException("Work ticket refresh requires a synchronized work ticket.");
        if (!CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            return;
        }

        {
            // RunRefreshAsync is given a success action, a not-found action and an exception
            // handler, in that order.
            await DetailsRefreshExceptionHandler.RunRefreshAsync(
                async () =>
                {
                    var action = new SrDetailsRefreshNetworkAction(hasUserSession)
                    {
                        CaseSyncId = caseSyncId,
                        LocalWorkTicketId = refreshContext.WorkTicketId,
                        WorkTicketSyncId = workTicketSyncId,
                        UpdatedAfter = effectiveRefreshAt,
                        Progress = refreshMode is DetailsRefreshMode.Manual ? progressController?.ViewModel.Progress : null,
                        RefreshMode = refreshMode,
                        RefreshStartedAt = refreshStartedAt
                    };

                    await networkActionExecutor.Run(action, ct);
                    // Refresh times are stored only when data was imported. Every ticket the
                    // action refreshed gets the same timestamp, so their own automatic refreshes
                    // wait out the grace period too.
                    if (action.ImportedData)
                    {
                        var now = DateTime.Now;
                        StoreWorkTicketRefreshTimestamp(userSession, workTicketSyncId, now);
                        StoreWorkTicketRefreshTimestamps(userSession, action.RefreshedWorkTicketSyncIds, now);
                        await RefreshCurrentWorkTicketDetailsAndPostSynchronizedEventAsync(refreshContext, workTicketSyncId);

                        // Disposed at the end of this block; it cancels PM task work when the view
                        // is disposed or, for a cancellable progress token, when the user cancels
                        // progress.
                        using var pmTaskRefreshCancellationTokenSource = CreatePmTaskRefreshCancellationTokenSource(progressCancellationToken);
                        // The screen is reloaded a second time only when PM tasks were actually
                        // refreshed, so the task tab shows the new data.
                        if (await RefreshPmTasksForWorkTicketAsync(
                            refreshContext,
                            userSession,
                            refreshMode,
                            pmTaskRefreshCancellationTokenSource.Token))
                        {
                            await RefreshCurrentWorkTicketDetailsAndPostSynchronizedEventAsync(refreshContext, workTicketSyncId);
                        }
                    }
                },
                async () =>
                {
                    // The server reports the ticket as missing or not accessible: its refresh time
                    // is dropped, the local copy is deleted by sync id, and calendar projection
                    // caches are invalidated.
                    Logger.LogInformation("No access or does not exist Work Ticket details for sync id {WorkTicketSyncId}", refreshContext.WorkTicketSyncId);
                    RemoveWorkTicketRefreshTimestamp(userSession, workTicketSyncId);

                    await DataActionExecutor.Run(async (dc, ct2) =>
                    {
                        await dc.BatchDeleteObjectsBySyncIdsAsync<WT>(new List<long> { refreshContext.WorkTicketSyncId.Value }, ct: ct2);

                        RefreshSessionMemoryCacheInvalidator.InvalidateCalendarProjectionCaches();

                        // Skips the reload when the view has been disposed or now shows another
                        // ticket. Otherwise the reload runs RefreshModelAsync, which closes the
                        // view if the ticket is no longer found.
                        if (DisposeToken.IsCancellationRequested || WorkTicketId != refreshContext.WorkTicketId)
                        {
                            return;
                        }

                        await RefreshViewModelAsync(dc, ct2);
                    });

                    // The synchronized event is posted without waiting for subscribers.
                    EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.WorkTicket, workTicketSyncId)).RunAndForget();
                },
                ex => HandleWorkTicketRefreshExceptionAsync(
                    ex,
                    workTicketSyncId,
                    refreshMode,
                    Navigator,
                    Logger,
                    progressCancellationToken,
                    DisposeToken));

            return;
        }
    }

    private async Task RefreshCurrentWorkTicketDetailsAndPostSynchronizedEventAsync(WorkTicketRefreshContext refreshContext, long workTicketSyncId)
    {
        // Reloads only while the view still shows the ticket that was refreshed; the synchronized
        // event is posted either way.
        if (!DisposeToken.IsCancellationRequested && WorkTicketId == refreshContext.WorkTicketId)
        {
            await DataActionExecutor.Run(RefreshViewModelAsync);
        }

        await EventBus.Post(new EntitySynchronizedEvent(UpdateActionObject.WorkTicket, workTicketSyncId));
    }

    private CancellationTokenSource CreatePmTaskRefreshCancellationTokenSource(CancellationToken manualCancellationToken)
    {
        // A default token cannot be cancelled, so in that case only DisposeToken is linked.
        return !manualCancellationToken.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(DisposeToken)
            : CancellationTokenSource.CreateLinkedTokenSource(DisposeToken, manualCancellationToken);
    }

    /// <summary>
    /// Delegates to the shared refresh exception handler with the "Work ticket" label and the
    /// work-ticket failure message.
    /// </summary>
    internal static Task<DetailsRefreshExceptionHandlingResult> HandleWorkTicketRefreshExceptionAsync(
        Exception ex,
        long workTicketSyncId,
        DetailsRefreshMode refreshMode,
        IViewModelNavigator navigator,
        Microsoft.Extensions.Logging.ILogger logger,
        CancellationToken progressCancellationToken,
        CancellationToken disposeToken)
    {
        return DetailsRefreshExceptionHandler.HandleRefreshExceptionAsync(
            ex,
            workTicketSyncId,
            "Work ticket",
            AppResources.WorkTicketRefreshFailed,
            refreshMode,
            navigator,
            logger,
            progressCancellationToken,
            disposeToken);
    }

    internal static bool CanRefreshDetailsFromServer(MaintenanceCategoryType? categoryType)
    {
        // Only the Task category is excluded; a null category counts as refreshable.
        return categoryType is not MaintenanceCategoryType.Task;
    }

    /// <summary>
    /// Shows the effective last refresh time together with the coordinator's busy flag. It clears
    /// the status when there is no session, or when the ticket cannot be refreshed from the server.
    /// </summary>
    private async Task UpdateRefreshStatusAsync(DataContext dc, CancellationToken ct = default)
    {
        var userSession = hasUserSession.UserSession;
        if (userSession is null)
        {
            ClearRefreshStatusIfAttached();
            return;
        }

        if (!IsAutomaticRefreshEnabled())
        {
            ClearRefreshStatus();
            return;
        }

        var refreshContext = await ResolveWorkTicketRefreshContextAsync(dc, ct);
        if (refreshContext is not { WorkTicketSyncId: not null, CaseSyncId: not null }
            || !CanRefreshDetailsFromServer(refreshContext.CategoryType))
        {
            ClearRefreshStatus();
            return;
        }

        var effectiveRefreshAt = await ResolveEffectiveRefreshAtAsync(dc, refreshContext, userSession, ct);

        RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel))
            .WorkTicketDetailsViewModel
            .UpdateRefreshStatus(effectiveRefreshAt, serverRefreshLifecycle.IsRefreshing);
    }

    /// <summary>
    /// Throws InvalidOperationException naming the property when the child view model was not
    /// created.
    /// </summary>
    private static TViewModel RequireAttachedViewModel<TViewModel>(TViewModel viewModel, string propertyName)
        where TViewModel : class
    {
        return viewModel ?? throw new InvalidOperationException(propertyName + " was not initialized.");
    }

    /// <summary>
    /// Projects only the fields a refresh needs; FirstOrDefaultAsync returns null when no ticket
    /// has the current id.
    /// </summary>
    private Task<WorkTicketRefreshContext> ResolveWorkTicketRefreshContextAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<WT>()
            .Where(it => it.Id == WorkTicketId)
            .Select(it => new WorkTicketRefreshContext(
                it.Id,
                it.SyncId,
                it.SrId,
                it.Sr != null ? it.Sr.SyncId : null,
                it.Contract != null ? it.Contract.SyncId : null,
                it.Updated,
                it.Category != null ? it.Category.Type : null))
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Snapshot of a ticket's local and server ids, its parent case and contract sync ids, its
    /// Updated time and its category, taken before a refresh.
    /// </summary>
    internal sealed record WorkTicketRefreshContext(
        long WorkTicketId,
        long? WorkTicketSyncId,
        long? CaseId,
        long? CaseSyncId,
        long? ContractSyncId,
        DateTime? Updated,
        MaintenanceCategoryType? CategoryType);

    /// <summary>
    /// Throws when the details child is missing; ClearRefreshStatusIfAttached is the variant that
    /// does nothing in that case.
    /// </summary>
    private void ClearRefreshStatus()
    {
        RequireAttachedViewModel(WorkTicketDetailsContainerViewModel, nameof(WorkTicketDetailsContainerViewModel))
            .WorkTicketDetailsViewModel
            .UpdateRefreshStatus(null, isRefreshing: false);
    }

    private void ClearRefreshStatusIfAttached()
    {
        WorkTicketDetailsContainerViewModel?.WorkTicketDetailsViewModel.UpdateRefreshStatus(null, isRefreshing: false);
    }

    /// <summary>
    /// Returns true unconditionally; every automatic-refresh check in the class goes through this
    /// method.
    /// </summary>
    private static bool IsAutomaticRefreshEnabled()
    {
        return true;
    }

    /// <summary>
    /// The baseline is the latest LastSynchronizationDate among the session's data-loader models
    /// for the ticket's contract. Max over an empty sequence of nullable dates gives null, and the
    /// local last-sync-or-preload setting is used instead.
    /// </summary>
    private async Task<DateTime?> ResolveEffectiveRefreshAtAsync(
        DataContext dc,
        WorkTicketRefreshContext refreshContext,
        UserSession userSession,
        CancellationToken ct)
    {
        var workTicketSyncId = refreshContext.WorkTicketSyncId
            ?? throw new InvalidOperationException("Work ticket refresh status requires a synchronized work ticket.");
        var contractDataLoaderSyncTime = refreshContext.ContractSyncId is { } contractSyncId
            ? userSession.GetDataLoaderTypeLoadModels()
                .Where(model => model.ContractSyncId == contractSyncId)
                .Select(model => (DateTime?)model.LastSynchronizationDate)
                .Max()
            : null;
        var baselineSyncAt = contractDataLoaderSyncTime ?? await localSettingManager.GetLastSyncOrInitialPreload(dc, ct);
        // A missing key leaves storedRefreshAt at default, which the next line turns into null.
        userSession.WorkTicketDetailsRefreshTimestamps.TryGetValue(workTicketSyncId, out var storedRefreshAt);

        return ResolveEffectiveRefreshAt(baselineSyncAt, refreshContext.Updated, storedRefreshAt == default ? null : storedRefreshAt);
    }

    private static void StoreWorkTicketRefreshTimestamp(UserSession userSession, long workTicketSyncId, DateTime refreshedAt)
    {
        DetailsRefreshTimestampStore.StoreWorkTicketRefreshTimestamp(userSession, workTicketSyncId, refreshedAt);
    }

    private static void RemoveWorkTicketRefreshTimestamp(UserSession userSession, long workTicketSyncId)
    {
        // Works on a copy and assigns the session property only when the key was present;
        // otherwise the session's dictionary is left as it is.
        var timestamps = new Dictionary<long, DateTime>(userSession.WorkTicketDetailsRefreshTimestamps);
        if (!timestamps.Remove(workTicketSyncId))
        {
            return;
        }

        userSession.WorkTicketDetailsRefreshTimestamps = timestamps;
    }

    /// <summary>
    /// Overload that receives the session through IHasUserSession.
    /// </summary>
    internal static void StoreWorkTicketRefreshTimestamps(
        IHasUserSession hasUserSession,
        IEnumerable<long> workTicketSyncIds,
        DateTime refreshedAt)
    {
        DetailsRefreshTimestampStore.StoreWorkTicketRefreshTimestamps(hasUserSession, workTicketSyncIds, refreshedAt);
    }

    internal static void StoreWorkTicketRefreshTimestamps(
        UserSession userSession,
        IEnumerable<long> workTicketSyncIds,
        DateTime refreshedAt)
    {
        DetailsRefreshTimestampStore.StoreWorkTicketRefreshTimestamps(userSession, workTicketSyncIds, refreshedAt);
    }

    /// <summary>
    /// Returns the latest non-null date of the three. When all three are null, FirstOrDefault on
    /// the nullable sequence returns null.
    /// </summary>
    internal static DateTime? ResolveEffectiveRefreshAt(DateTime? baselineSyncAt, DateTime? updatedAt, DateTime? storedRefreshAt)
    {
        return new[] { baselineSyncAt, updatedAt, storedRefreshAt }
            .Where(value => value is not null)
            .OrderByDescending(value => value!.Value)
            .FirstOrDefault();
    }

    /// <summary>
    /// The ticket is checked first, so pending changes on both ticket and case report WorkTicket.
    /// The case is checked only for a positive caseId; a null caseId gives None unless the ticket
    /// itself has pending changes.
    /// </summary>
    internal static PendingRefreshEntity ResolvePendingRefreshEntity(
        IServerUpdateQueueService queueService,
        long workTicketId,
        long? caseId)
    {
        ArgumentNullException.ThrowIfNull(queueService);

        if (workTicketId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(workTicketId));
        }

        // One snapshot of the update queue serves both lookups.
        var pendingUpdates = new DetailsRefreshPendingUpdateSnapshot(queueService);
        if (pendingUpdates.HasPendingUpdate(typeof(WT), workTicketId))
        {
            return PendingRefreshEntity.WorkTicket;
        }

        return caseId is > 0
               && pendingUpdates.HasPendingUpdate(typeof(SR), caseId.Value)
            ? PendingRefreshEntity.Case
            : PendingRefreshEntity.None;
    }

    /// <summary>
    /// Which entity, if any, has queued local changes that block a server refresh.
    /// </summary>
    internal enum PendingRefreshEntity
    {
        None,
        WorkTicket,
        Case
    }

    /// <summary>
    /// Returns true only when the PM task refresh imported data for at least one task. It runs only
    /// for Pm-category tickets (Recurring ones are left out), with PM auto-refresh enabled and a
    /// ready server connection. Failures while resolving ids or during the network call are logged
    /// as warnings and give false.
    /// </summary>
    private async Task<bool> RefreshPmTasksForWorkTicketAsync(
        WorkTicketRefreshContext refreshContext,
        UserSession userSession,
        DetailsRefreshMode refreshMode,
        CancellationToken ct)
    {
        if (refreshContext.CategoryType is not MaintenanceCategoryType.Pm)
        {
            return false;
        }

        if (!IsPmTaskAutoRefreshAllowed())
        {
            return false;
        }

        if (!networkStatusMonitor.IsServerConnectionReady())
        {
            return false;
        }

        ISet<long> pmTaskSyncIds;
        try
        {
            // The cap depends on the mode: 100 for manual and 20 for automatic refreshes.
            var maximumOpenPmTasksToRefresh = ResolveMaximumOpenPmTasksToRefresh(refreshMode);
            pmTaskSyncIds = await DataActionExecutor.Run(
                (dc, ct2) => ResolvePmTaskSyncIdsForRefreshAsync(
                    dc,
                    serverUpdateQueueService,
                    hasUserSession,
                    refreshContext.WorkTicketId,
                    DateTime.Now,
                    maximumOpenPmTasksToRefresh,
                    ct2),
                ct);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogWarning(ex, "PM task refresh cancelled while resolving task ids for work ticket id {WorkTicketId}", refreshContext.WorkTicketId);
            return false;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Unable to resolve PM tasks for refresh for work ticket id {WorkTicketId}", refreshContext.WorkTicketId);
            return false;
        }

        // No candidates means no status events and no network call.
        if (pmTaskSyncIds.Count == 0)
        {
            return false;
        }

        // The refreshing status for these tasks is raised here, and the finally block always
        // lowers it, whatever the outcome.
        await EventBus.Post(new PmTaskDetailsRefreshStatusEvent(pmTaskSyncIds, isRefreshing: true));
        try
        {
            var action = new PmTaskDetailsRefreshNetworkAction
            {
                PmTaskSyncIds = pmTaskSyncIds
            };

            // Linked to the caller's token, so either the 10-second timeout or the caller can
            // cancel the request.
            using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeoutCancellationTokenSource.CancelAfter(PmTaskDetailsRefreshTimeout);

            await networkActionExecutor.Run(action, timeoutCancellationTokenSource.Token);
            if (!action.ImportedData)
            {
                return false;
            }

            // Every task the action refreshed gets the same timestamp, so it is left out of
            // candidates for the next five minutes.
            DetailsRefreshTimestampStore.StorePmTaskRefreshTimestamps(
                userSession,
                action.RefreshedPmTaskSyncIds,
                DateTime.Now);

            return action.RefreshedPmTaskSyncIds.Count > 0;
        }
        catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
        {
            Logger.LogWarning(ex, "PM task refresh timed out after {Timeout} for work ticket id {WorkTicketId}", PmTaskDetailsRefreshTimeout, refreshContext.WorkTicketId);
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogWarning(ex, "PM task refresh cancelled for work ticket id {WorkTicketId}", refreshContext.WorkTicketId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "PM task refresh failed for work ticket id {WorkTicketId}", refreshContext.WorkTicketId);
        }
        finally
        {
            await EventBus.Post(new PmTaskDetailsRefreshStatusEvent(pmTaskSyncIds, isRefreshing: false));
        }

        return false;
    }

    /// <summary>
    /// Chooses which open or in-progress PM tasks linked to the ticket to refresh. It leaves out
    /// tasks with no sync id, with queued local changes, or refreshed within the grace period. It
    /// returns an empty set when there are no linked tasks or when their count reaches the cap.
    /// </summary>
    internal static async Task<ISet<long>> ResolvePmTaskSyncIdsForRefreshAsync(
        DataContext dc,
        IServerUpdateQueueService queueService,
        IHasUserSession hasUserSession,
        long workTicketId,
        DateTime now,
        int maximumOpenPmTasksToRefresh,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(queueService);
        ArgumentNullException.ThrowIfNull(hasUserSession);

        if (workTicketId <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(workTicketId));
        }

        if (maximumOpenPmTasksToRefresh <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumOpenPmTasksToRefresh));
        }

        var linkedPmTasks = await dc.Set<TaskWT>()
            .Where(taskWt => taskWt.WtId == workTicketId && taskWt.TaskId != null)
            .Join(
                dc.Set<PMTask>(),
                taskWt => taskWt.TaskId,
                pmTask => pmTask.Id,
                (taskWt, pmTask) => new
                {
                    taskWt.WtId,
                    pmTask.Id,
                    pmTask.SyncId,
                    Status = pmTask.Status
                })
            .Where(it => it.WtId == workTicketId &&
                         (it.Status == LordaLin.Imms.Client.TaskStatus.Open ||
                          it.Status == LordaLin.Imms.Client.TaskStatus.InProgress))
            .Select(it => new PmTaskAutoRefreshCandidate(it.Id, it.SyncId ?? 0))
            .ToListAsync(ct);

        // The cap is exclusive: with the automatic cap of 20, a ticket with 19 open tasks is
        // considered and one with 20 returns an empty set.
        if (linkedPmTasks.Count == 0 || linkedPmTasks.Count >= maximumOpenPmTasksToRefresh)
        {
            return new HashSet<long>();
        }

        // The null-forgiving operator assumes the session is present; callers check it before this
        // runs.
        var timestamps = hasUserSession.UserSession!.PmTaskDetailsRefreshTimestamps;
        var pendingUpdates = new DetailsRefreshPendingUpdateSnapshot(queueService);
        return linkedPmTasks
            .Where(it => it.SyncId > 0)
            .Where(it => !pendingUpdates.HasPendingUpdate(typeof(PMTask), it.Id))
            .Where(it => !timestamps.TryGetValue(it.SyncId, out var refreshedAt)
                         || refreshedAt == default
                         || now - refreshedAt >= AutomaticRefreshGracePeriod)
            .Select(it => it.SyncId)
            .Distinct()
            .ToHashSet();
    }

    private sealed record PmTaskAutoRefreshCandidate(long Id, long SyncId);

    private static int ResolveMaximumOpenPmTasksToRefresh(DetailsRefreshMode refreshMode)
    {
        return refreshMode is DetailsRefreshMode.Manual ? 100 : 20;
    }

    private async Task ShowMoreSearchResultsAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "ShowMoreSearchResults", nameof(ShowMoreSearchResultsAsync), AnalyticsEventProperties.WithId(WorkTicket.SyncId));
        // The cast calls the interface's three-argument member rather than this private method of
        // the same name.
        await ((ISearchableDetailsViewModel)this).ShowMoreSearchResultsAsync(Navigator, EventBus, ct);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnReAuthenticationCanceled(ReAuthenticationCanceledEvent @event)
    {
        // Lets the coordinator react when re-authentication is cancelled during a refresh.
        serverRefreshLifecycle.OnReAuthenticationCanceled();
    }

    /// <summary>
    /// Only the first matching branch runs. A local change to this ticket, or any local Case,
    /// WorkTicket or Activity change, reloads the whole screen. A server case creation matching the
    /// id reloads only the model, and local form-task changes are passed on to
    /// RefreshIfWorkTicketHasFormTasks with their ids.
    /// </summary>
    [Subscribe(EventHandlerType.Default)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, WorkTicketId, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, WorkTicketId, [UpdateActionType.Create], actionKind: UpdateActionKind.Server))
        {
            DataActionExecutor.Run(RefreshModelAsync, DisposeToken).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicketFormTask, null, actionKind: UpdateActionKind.Local))
        {
            RefreshIfWorkTicketHasFormTasks(@event.UpdateActionData.GetActionDataIds(UpdateActionObject.WorkTicketFormTask)).RunAndForget();
        }
        else if (@event.UpdateActionData.ContainsActionData(UpdateActionObject.Case, null, actionKind: UpdateActionKind.Local) ||
                 @event.UpdateActionData.ContainsActionData(UpdateActionObject.WorkTicket, null, actionKind: UpdateActionKind.Local) ||
                 @event.UpdateActionData.ContainsActionData(UpdateActionObject.Activity, null, actionKind: UpdateActionKind.Local))
        {
            DataActionExecutor.Run(RefreshViewModelAsync, DisposeToken).RunAndForget();
        }
    }

    private static bool IsPmTaskAutoRefreshAllowed()
    {
        return BranchBehaviors.IsPmTaskAutoRefreshEnabled;
    }

    public override void Dispose()
    {
        // The coordinator is disposed before the base class.
        serverRefreshLifecycle.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Navigation parameter that also carries the selected tab, so the screen reopens on the tab
    /// the user last chose.
    /// </summary>
    public sealed class Parameter : SearchableViewModelBackStackParameter
    {
        public int TabPosition { get; set; }
    }
}
