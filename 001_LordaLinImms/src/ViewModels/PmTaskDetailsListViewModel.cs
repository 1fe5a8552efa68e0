/*
 * Drives the PM task details screen: GetPmTaskDetailsAsync loads a container model through
 * DataActionExecutor, and ApplyPmTaskDetailsResult stores its model, ids and, on full refreshes,
 * related-case state. Full and details-only refreshes share RefreshViewModelSemaphore with a zero
 * wait, so an overlapping full refresh is dropped, while an overlapping details-only refresh is
 * flagged and replayed after the running one releases. Event-bus handlers start refreshes after
 * local updates, parent synchronization and PDF downloads, and network and refresh-status events
 * keep the freshness banner current. The top back-stack entry supplies the context label for the
 * workflow manager and the tab the previous screen reopens on.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using ReactiveUI.SourceGenerators;
using PMTaskUpdate = LordaLin.Imms.Data.Entities.PMTaskUpdate;

namespace LordaLin.Imms.ViewModels;

public partial class PmTaskDetailsListViewModel : BaseTaskDetailsListViewModel, ISearchableDetailsViewModel
{

    /// <summary>
    /// The form action manager performs form resets, the workflow manager shows forms and selects
    /// follow-up cases, and the network monitor supplies server readiness to the freshness banner.
    /// </summary>
    private readonly IFormActionManager formActionManager;
    private readonly IPmTaskWorkflowManager pmTaskWorkflowManager;
    private readonly INetworkStatusMonitor networkStatusMonitor;

    /// <summary>
    /// Last refresh time given to UpdateRefreshStatus. A network status change reuses it to
    /// reformat the banner, and it is the fallback while a refresh runs without a stored session
    /// timestamp.
    /// </summary>
    private DateTime? lastRefreshAt;
    /// <summary>
    /// Holds 0 or 1. It is set when a details-only refresh finds the semaphore taken, and it is
    /// read and cleared only through Interlocked.Exchange, so only one caller sees the 1 and
    /// replays it.
    /// </summary>
    private int pendingTaskDetailsOnlyRefresh;
    /// <summary>
    /// Copied from the last successful load; a value of 0 makes the location and asset commands
    /// return without navigating.
    /// </summary>
    private long locationId;
    private long assetId;

    /// <summary>
    /// Command can-execute observables watch paths through this property, so assigning a new model
    /// re-evaluates reset, view-form, follow-up and create-case availability.
    /// </summary>
    [Reactive]
    private PmTaskDetailsModel model = null!;

    /// <summary>
    /// Filled by SetParameter; after that call SearchResults is never null, because it falls back
    /// to an empty list.
    /// </summary>
    public string? SearchQuery { get; private set; }
    public IList<BaseSearchListModel> SearchResults { get; private set; }

    /// <summary>
    /// True only when the incoming parameter carried more than one search result.
    /// </summary>
    [Reactive]
    private bool hasShowMoreSearchResults;

    /// <summary>
    /// Banner text built by DeviceDetailsRefreshStatusFormatter; the network handler and
    /// UpdateRefreshStatus rewrite it.
    /// </summary>
    [Reactive]
    private string refreshStatusText = null!;

    /// <summary>
    /// Mirrors the isRefreshing value last passed to UpdateRefreshStatus; the network handler
    /// reuses it when reformatting.
    /// </summary>
    [Reactive]
    private bool isCheckingForUpdates;

    public ReactiveCommand<Unit, Unit> ShowMoreSearchResultsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowRefreshInfoCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowLocationDetailsCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowAssetDetailsCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenFormCommand { get; }

    public ReactiveCommand<long, Unit> ShowPreviousFormCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowFollowUpCaseCommand { get; }

    public ReactiveCommand<Unit, Unit> CreateFollowUpCaseCommand { get; }

    public PmTaskDetailsListViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, 
        IHasUserSession hasUserSession, IFormManager formManager,
        IFileManager fileManager, IEventBus eventBus, IFormActionManager formActionManager, IPmTaskWorkflowManager pmTaskWorkflowManager, IMessagePresenter messagePresenter, INetworkActionExecutor networkActionExecutor, INetworkActionMonitor networkActionMonitor, INetworkStatusMonitor networkStatusMonitor) 
        : base(navigator, dataActionExecutor, hasUserSession, formManager, 
        fileManager, eventBus, messagePresenter, networkActionExecutor, networkActionMonitor)
    {
        // Only the three dependencies kept by this class are checked here; the rest are passed to
        // the base constructor.
        ArgumentNullException.ThrowIfNull(formActionManager);
        ArgumentNullException.ThrowIfNull(pmTaskWorkflowManager);
        ArgumentNullException.ThrowIfNull(networkStatusMonitor);

        this.formActionManager = formActionManager;
        this.pmTaskWorkflowManager = pmTaskWorkflowManager;
        this.networkStatusMonitor = networkStatusMonitor;

        // Reset and view-form are enabled only while the model reports CanBeReset or CanViewForm,
        // and those observables are moved to the main thread scheduler before ReactiveCommand
        // consumes them.
        this.ResetCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoResetAsync), this.WhenAnyValue(x => x.Model.CanBeReset).ObserveOn(RxApp.MainThreadScheduler));
        this.ViewFormCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoViewFormAsync), this.WhenAnyValue(x => x.Model.CanViewForm).ObserveOn(RxApp.MainThreadScheduler));
        this.ShowLocationDetailsCommand = ReactiveCommand.CreateFromTask(ShowLocationDetailsAsync);
        this.ShowAssetDetailsCommand = ReactiveCommand.CreateFromTask(ShowAssetDetailsAsync);
        this.OpenFormCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ShowFormAsync));
        // The long argument is the id of the task whose earlier form is shown, not this screen's
        // TaskId.
        this.ShowPreviousFormCommand = LockableReactiveCommand.CreateFromTask<long>(FuncDecorator.SynchronizedTaskNoWait<long>(ShowPreviousFormAsync));
        // Enabled only while the model has a FollowUpCaseId, which lets ShowFollowUpCaseAsync
        // dereference the model.
        this.ShowFollowUpCaseCommand = ReactiveCommand.CreateFromTask(ShowFollowUpCaseAsync, this.WhenAnyValue(x => x.Model.FollowUpCaseId).Select(x => x != null)
            .ObserveOn(RxApp.MainThreadScheduler));
        this.CreateFollowUpCaseCommand = LockableReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CreateFollowUpCaseAsync), this.WhenAnyValue(x => x.Model.CanCreateFollowUpCase).ObserveOn(RxApp.MainThreadScheduler));
        this.ShowMoreSearchResultsCommand = ReactiveCommand.CreateFromTask(ShowMoreSearchResultsAsync);
        // Shows an informational message with no confirm button, no custom texts and no options,
        // then completes with Unit.
        this.ShowRefreshInfoCommand = ReactiveCommand.CreateFromTask<Unit>(async ct =>
        {
            await MessagePresenter.Present(
                AppResources.DeviceDetailsRefreshStatusInfo,
                hasConfirmButton: false,
                confirmationText: null,
                dismissText: null,
                options: null,
                ct: ct);

            return Unit.Default;
        });
    }

    private async Task ShowMoreSearchResultsAsync(CancellationToken ct)
    {
        // Posts the analytics event and then reaches the interface's three-argument
        // ShowMoreSearchResultsAsync through a cast to ISearchableDetailsViewModel.
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewShowMoreSearchResults", nameof(ShowMoreSearchResultsAsync));
        await ((ISearchableDetailsViewModel)this).ShowMoreSearchResultsAsync(Navigator, EventBus, ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // A null list makes the lifted comparison false: null gives false, one result gives false,
        // two results give true.
        this.HasShowMoreSearchResults = parameter.SearchResults?.Count > 1;
        this.SearchQuery = parameter.SearchQuery;
        this.SearchResults = parameter.SearchResults ?? new List<BaseSearchListModel>();
    }

    protected override async Task RefreshViewModelAsync(CancellationToken ct = default)
    {
        // A zero timeout makes WaitAsync return false at once when another refresh holds the
        // semaphore; a full refresh is then skipped, not queued.
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
        {
            // A refresh is already in progress.
            return;
        }

        bool isSuccess;
        try
        {
            var result = await DataActionExecutor.Run(GetPmTaskDetailsAsync, ct);
            // True only when a model was found; related cases are rebuilt on this path.
            isSuccess = ApplyPmTaskDetailsResult(result, refreshRelatedCases: true, ct);
        }
        finally
        {
            // Released before the base refresh runs, so the base work never happens while this
            // class holds the semaphore, and the release also runs when loading throws.
            RefreshViewModelSemaphore.Release();
        }
        if (isSuccess)
        {
            // The base refresh is skipped when the task no longer exists, because
            // ApplyPmTaskDetailsResult returned false.
            await base.RefreshViewModelAsync(ct);
        }

        // Replays a details-only refresh that was requested while this refresh held the semaphore.
        await RefreshPendingTaskDetailsOnlyAsync(ct);
    }

    private async Task RefreshTaskDetailsOnlyAsync(CancellationToken ct = default)
    {
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
        {
            // A refresh is already running; queue this one until it finishes.
            QueuePendingTaskDetailsOnlyRefresh();
            return;
        }

        try
        {
            // Cleared before loading because this run already satisfies any request queued
            // earlier; a request arriving during the load sets the flag again and is picked up at
            // the end.
            Interlocked.Exchange(ref pendingTaskDetailsOnlyRefresh, 0);
            var result = await DataActionExecutor.Run(GetPmTaskDetailsAsync, ct);
            // Passes refreshRelatedCases false, so the case list and create-case button keep their
            // state.
            ApplyPmTaskDetailsResult(result, refreshRelatedCases: false, ct);
        }
        finally
        {
            RefreshViewModelSemaphore.Release();
        }

        // Each replay needs a fresh request, so the chain of replays stops once no request arrives
        // during a load.
        await RefreshPendingTaskDetailsOnlyAsync(ct);
    }

    private void QueuePendingTaskDetailsOnlyRefresh()
    {
        Interlocked.Exchange(ref pendingTaskDetailsOnlyRefresh, 1);
    }

    private async Task RefreshPendingTaskDetailsOnlyAsync(CancellationToken ct)
    {
        // Exchange returns the old flag and clears it in one step. When cancellation is requested,
        // the short-circuit skips the Exchange, so the flag stays set.
        if (ct.IsCancellationRequested || Interlocked.Exchange(ref pendingTaskDetailsOnlyRefresh, 0) == 0)
        {
            return;
        }

        await RefreshTaskDetailsOnlyAsync(ct);
    }

    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);

        // Redraws the banner from the stored session timestamp each time the view appears, then
        // starts the close check without awaiting it.
        UpdateRefreshStatusFromSession();
        CloseIfNeeded().RunAndForget(false);
    }

    protected override BaseTaskDetailsModel GetModel()
    {
        // Exposes the PM-specific model to the base class as its common base type.
        return this.Model;   
    }

    /// <summary>
    /// Updates the data-freshness banner: last successful PM task details load and refresh state.
    /// </summary>
    /// <param name="refreshedAt">Last successful refresh time (session or current sync), or null if unknown.</param>
    /// <param name="isRefreshing">True while a PM task details refetch is in progress.</param>
    public void UpdateRefreshStatus(DateTime? refreshedAt, bool isRefreshing)
    {
        // Kept so that later network changes and in-progress events can reformat the banner
        // without a timestamp.
        lastRefreshAt = refreshedAt;
        IsCheckingForUpdates = isRefreshing;
        // The formatter also receives the current server readiness and the local time, so the same
        // timestamp can render differently as time passes or connectivity changes.
        RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(
            refreshedAt,
            isRefreshing,
            networkStatusMonitor.IsServerConnectionReady(),
            DateTime.Now);
    }

    /// <summary>
    /// Example: with auto-refresh on and SyncId 42 missing from PmTaskDetailsRefreshTimestamps,
    /// GetValueOrDefault returns default(DateTime), which is passed on as null. A null model, a
    /// null SyncId or a SyncId of 0 or less all match the "is not &gt; 0" pattern.
    /// </summary>
    internal void UpdateRefreshStatusFromSession()
    {
        // Without auto-refresh or a synced task there is no refresh time to show.
        if (!IsPmTaskAutoRefreshAllowed() || Model?.SyncId is not > 0)
        {
            UpdateRefreshStatus(null, isRefreshing: false);
            return;
        }

        // The pattern check above ensures that Model and SyncId are present and positive here.
        var timestamp = HasUserSession.UserSession.PmTaskDetailsRefreshTimestamps.GetValueOrDefault(Model.SyncId!.Value);
        UpdateRefreshStatus(timestamp == default ? null : timestamp, isRefreshing: false);
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // FromEventPattern attaches the handler on subscribe and detaches it when the activation
        // disposables are disposed; ObserveOn keeps the property updates on the main thread.
        Observable
            .FromEventPattern<NetworkStatusEventArgs>(
                handler => networkStatusMonitor.StatusChanged += handler,
                handler => networkStatusMonitor.StatusChanged -= handler)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // With auto-refresh off, the session path clears the banner.
                if (!IsPmTaskAutoRefreshAllowed())
                {
                    UpdateRefreshStatusFromSession();
                    return;
                }

                // RefreshStatusText is written directly so that the cached time and checking flag
                // are kept; only server readiness is re-read.
                RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(
                    lastRefreshAt,
                    IsCheckingForUpdates,
                    networkStatusMonitor.IsServerConnectionReady(),
                    DateTime.Now);
            })
            .DisposeWith(disposables);
    }

    protected override async Task DoResetAsync(CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewReset", nameof(DoResetAsync), AnalyticsEventProperties.WithId(Model.SyncId));

        // The steps must run in order: load the form model, confirm with the user, invalidate the
        // entity cache, check CanResetFormAsync, derive the reset status from the task, reset, and
        // only on success do a full refresh. A missing form, a missing or false response, a failed
        // check or a failed reset each stop the sequence without refreshing.
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            EntityBaseFormModel? formModel = await this.FormManager.GetPmTaskFormModelAsync(dc, this.TaskId, ct: ct);

            if (formModel == null) return;

            var confirmationMessage = await formModel.BaseEntity.GetResetConfirmationMessageAsync(dc, ct);

            var responseMessage = await this.MessagePresenter.Present(confirmationMessage, true, AppResources.Reset,
                AppResources.Cancel, ct: ct);

            if (responseMessage == null || await responseMessage.Result == false) return;

            formModel.BaseEntity.InvalidateCache();

            if (await formModel.BaseEntity.CanResetFormAsync(dc, ct) == false) return;

            // The status passed to ResetFormData comes from the task's GetStatusToResetTask rather
            // than being fixed here.
            var status = (await formModel.BaseEntity.GetTaskAsync(dc, ct)).GetStatusToResetTask();

            var success = await formActionManager.ResetFormData(formModel, status, ct);

            if (success == false) return;

            await RefreshViewModelAsync(ct);

        }, ct);
    }

    protected override async Task DoViewFormAsync(CancellationToken ct = default)
    {
        // The analytics event is posted before the null-model check, so it is recorded even when
        // nothing opens.
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewViewForm", nameof(DoViewFormAsync));

        if (Model == null)
        {
            return;
        }

        // PowerDb forms go through the file-backed path; every other form type goes through the
        // workflow manager.
        if(Model.FormType == WorkFormType.PowerDb)
        {
            await ShowPowerDbFormAsync(ct);
        }
        else
        {
            await ShowFormAsync(ct);
        }
    }

    protected override async Task CloseIfNeeded(CancellationToken ct = default)
    {
        await base.CloseIfNeeded(ct);

        // Only non-phone layouts close here; on phones ApplyPmTaskDetailsResult shows the same
        // message when a load returns no model.
        if (Model == null && AppDeviceIdiom.IsNotPhone)
        {
            ShowMessageAndClose(AppResources.PmTaskNoLongerExistsOnClient, ct).RunAndForget(false);
        }
    }

    private async Task<PmTaskDetailsContainerModel> GetPmTaskDetailsAsync(DataContext dc, CancellationToken ct)
    {
        // A new action is built on each call so that it reads the current TaskId.
        var action = new GetPmTaskDetailsContainerModelAction(
            TaskId,
            HasUserSession,
            this.FileManager);

        return await action.Execute(dc, ct);
    }

    private bool ApplyPmTaskDetailsResult(PmTaskDetailsContainerModel result, bool refreshRelatedCases, CancellationToken ct)
    {
        // Assigned before the null check, so a missing task clears the displayed model.
        Model = result.Model;
        UpdateRefreshStatusFromSession();

        if (Model == null)
        {
            if (AppDeviceIdiom.IsPhone)
            {
                ShowMessageAndClose(AppResources.PmTaskNoLongerExistsOnClient, ct).RunAndForget(false);
            }
            // False tells RefreshViewModelAsync to skip the base refresh.
            return false;
        }

        locationId = result.LocationId;
        assetId = result.AssetId;

        // Related cases and the create-case button are only rebuilt on a full refresh.
        if (refreshRelatedCases)
        {
            CanCreateCase = result.CanCreateCase;
            ShowRelatedCases = result.ShowRelatedCases;

            RelatedCasesSourceList.Set(result.RelatedCases);

            // Falls back to the short add-case text when the result has no title.
            CreateCaseButtonTitle = result.CreateCaseButtonTitle ?? AppResources.AddCaseShort;
        }

        return true;
    }

    private async Task ShowLocationDetailsAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewShowLocationDetails", nameof(ShowLocationDetailsAsync));

        // An id of 0 means no location was loaded; the analytics event above is still posted.
        if (locationId == 0)
        {
            return;
        }

        // ToBackStack records this screen so that the destination can navigate back to it.
        var parameter = new LocationDetailsContainerViewModel.Parameter
        {
            EntityId = locationId,
            BackStack = ToBackStack()
        };

        await Navigator.Navigate<LocationDetailsContainerViewModel, LocationDetailsContainerViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    private async Task ShowAssetDetailsAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewShowAssetDetails", nameof(ShowAssetDetailsAsync));

        // An id of 0 means no asset was loaded.
        if (assetId == 0)
        {
            return;
        }

        var parameter = new AssetDetailsViewModel.Parameter
        {
            EntityId = assetId,
            BackStack = ToBackStack()
        };

        await Navigator.Navigate<AssetDetailsViewModel, AssetDetailsViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    private async Task ShowFormAsync(CancellationToken ct = default)
    {
        if (Model == null) return;

        // Example: a task with Completed set opens read-only even when CanBeUpdated is true; only
        // an uncompleted, updatable task opens editable.
        var displayType = Model.Completed == null && Model.CanBeUpdated
            ? FormDisplayType.Editable
            : FormDisplayType.ReadOnly;

        var result = await this.pmTaskWorkflowManager.ShowForm(this.TaskId,
            await GetPmTaskContextAsync(ct), formDisplayType: displayType, ct: ct);
        
        // Nothing further happens unless the form returned a completed result and there is a
        // screen to go back to.
        if (!result.HasValue || result.IsCompleted() == false || BackStack.IsEmpty) return;

        // When the parent case or work ticket has no open or in-progress tasks left, the previous
        // screen's parameter is set to tab 0 before going back.
        if (await EntityHasAllTasksCompleted(ct))
        {
            if (BackStack.Peek().Request.ViewModelType == typeof(CaseDetailsTabContainerViewModel))
            {
                if (BackStack.Peek().Request.Parameter is CaseDetailsTabContainerViewModel.Parameter parameter)
                {
                    var entry = BackStack.Peek();

                    // The parameter object is changed in place; UpdateLastBackStackEntry then
                    // re-pushes the entry so that the back stack stores it.
                    parameter.TabPosition = 0;

                    UpdateLastBackStackEntry(entry);
                }
            }
            else if (BackStack.Peek().Request.ViewModelType == typeof(WorkTicketDetailsTabContainerViewModel))
            {
                if (BackStack.Peek().Request.Parameter is WorkTicketDetailsTabContainerViewModel.Parameter parameter)
                {
                    var entry = BackStack.Peek();

                    parameter.TabPosition = 0;

                    UpdateLastBackStackEntry(entry);
                }
            }
        }

        // Runs for every completed form with a non-empty back stack, whether or not the tab was
        // changed.
        this.GoBackCommand.InvokeCommand();
    }

    private void UpdateLastBackStackEntry(ViewModelBackStackEntry entry)
    {
        // Pop returns the stack without its top entry, and Push returns a new stack, so the result
        // must be stored through UpdateBackStack.
        var stack = BackStack.Pop();

        stack = stack.Push(entry);

        UpdateBackStack(stack);
    }

    private async Task ShowPowerDbFormAsync(CancellationToken ct)
    {
        // Requires a form image with a SyncId and an attached file; otherwise the view-form
        // command does nothing.
        if (Model == null || Model.FormImage == null || !Model.FormImage.SyncId.HasValue || Model.FormImage.File == null) return;

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            // Re-reads the task and the file metadata by id inside the data action, and stops if
            // the task has no SyncId or the metadata row is gone.
            var entity = await dc.Set<PMTask>().FirstOrDefaultAsync(it => it.Id == Model.Id, ct);

            if (entity == null || !entity.SyncId.HasValue) return;

            var fileMetaData = await dc.Set<FileMetaData>().FirstOrDefaultAsync(it => it.Id == Model.FormImage.File.Id, ct);

            if (fileMetaData == null) return;

            await ShowPowerDbFormAsync(dc, Model.FormImage, Model, fileMetaData, ct);

        }, ct);
    }

    private async Task ShowPreviousFormAsync(long taskId, CancellationToken ct = default)
    {
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewShowPreviousForm", nameof(ShowPreviousFormAsync));

        // Always opens read-only without actions, whatever the state of the current task.
        await pmTaskWorkflowManager.ShowForm(taskId,
            await GetPmTaskContextAsync(ct), formDisplayType: FormDisplayType.ReadOnlyNoActions, ct: ct);
    }

    private async Task ShowFollowUpCaseAsync(CancellationToken ct = default)
    {
        // The Model.SyncId read relies on the command's can-execute, which requires a
        // FollowUpCaseId and therefore a loaded model.
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewShowFollowUpCase", nameof(ShowFollowUpCaseAsync), AnalyticsEventProperties.WithId(Model.SyncId));

        if (Model.FollowUpCaseId == null) return;

        var parameter = new CaseDetailsTabContainerViewModel.Parameter
        {
            EntityId = Model.FollowUpCaseId.Value,
            BackStack = ToBackStack()
        };

        await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
    }

    private async Task CreateFollowUpCaseAsync(CancellationToken ct = default)
    {
        if (Model == null) return;
        await EventBus.PostAnalyticsEvent(GetType(), "PmTaskDetailsListViewCreateFollowUpCase", nameof(CreateFollowUpCaseAsync), AnalyticsEventProperties.WithId(Model.SyncId));

        // A false result from the selection stops here without a refresh.
        if (!await pmTaskWorkflowManager.SelectFollowUpCase(this.TaskId, await GetPmTaskContextAsync(ct), ct))
            return;

        await RefreshViewModelAsync(ct);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // A local update to this PM task, or else a local update to any case, triggers a full
        // refresh; the case branch also rebuilds related cases.
        if (@event.UpdateActionData.ContainsActionData(
            UpdateActionObject.PmTask,
            id: TaskId,
            actionKind: UpdateActionKind.Local))
        {
            RefreshViewModelAsync(DisposeToken).RunAndForget(false);
        }
        else if (@event.UpdateActionData.ContainsActionData(
            UpdateActionObject.Case,
            actionKind: UpdateActionKind.Local))
        {
            RefreshViewModelAsync(DisposeToken).RunAndForget(false);
            UpdateRelatedCases(DisposeToken).RunAndForget(false);
        }

        // Checked independently of the branches above: a server-side create of this task's
        // follow-up case also refreshes. A refresh started while another still holds the semaphore
        // returns at once.
        if (Model?.FollowUpCaseId != null && @event.UpdateActionData.ContainsActionData(
            UpdateActionObject.Case,
            Model.FollowUpCaseId.Value,
            [UpdateActionType.Create],
            UpdateActionKind.Server))
        {
            RefreshViewModelAsync(DisposeToken).RunAndForget(false);
        }
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnEntitySynchronizedEvent(EntitySynchronizedEvent @event)
    {
        // Only the task details are refreshed when the parent case or work ticket was synchronized.
        if (Model == null)
        {
            return;
        }

        // Example: a Case synchronization whose EntitySyncId equals Model.CaseSyncId is relevant;
        // a WorkTicket sync is compared with WorkTicketSyncId, and any other object kind is
        // ignored.
        var parentRelevant = @event.ActionObject switch
        {
            UpdateActionObject.Case => Model.CaseSyncId == @event.EntitySyncId,
            UpdateActionObject.WorkTicket => Model.WorkTicketSyncId == @event.EntitySyncId,
            _ => false
        };

        if (!parentRelevant)
        {
            return;
        }

        // Uses the details-only path, which is queued rather than dropped when a refresh is
        // already running.
        RefreshTaskDetailsOnlyAsync(DisposeToken).RunAndForget(false);
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnPmTaskDetailsRefreshStatusEvent(PmTaskDetailsRefreshStatusEvent @event)
    {
        // With auto-refresh off, the event only clears the banner through the session path.
        if (!IsPmTaskAutoRefreshAllowed())
        {
            UpdateRefreshStatusFromSession();
            return;
        }

        if (Model?.SyncId is not > 0)
        {
            return;
        }

        var syncId = Model.SyncId.Value;
        // The event lists the sync ids it concerns, and events for other tasks are ignored.
        if (!@event.PmTaskSyncIds.Contains(syncId))
        {
            return;
        }

        // When refreshing has ended, the banner is rebuilt from the session timestamp for this
        // task.
        if (!@event.IsRefreshing)
        {
            UpdateRefreshStatusFromSession();
            return;
        }

        var refreshedAt = HasUserSession.UserSession.PmTaskDetailsRefreshTimestamps.GetValueOrDefault(syncId);
        // While refreshing, the stored session time is preferred; if none is stored (default
        // DateTime), the last time shown here is kept.
        UpdateRefreshStatus(
            refreshedAt == default ? lastRefreshAt : refreshedAt,
            isRefreshing: true);
    }

    private static bool IsPmTaskAutoRefreshAllowed()
    {
        // Reads a static branch setting on every call, so a change in the setting applies from the
        // next event onward.
        return BranchBehaviors.IsPmTaskAutoRefreshEnabled;
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnPdfDownloadEvent(PdfFormDownloadEvent @event)
    {
        // A null EntityPdfFormModel throws InvalidOperationException, with the property name as
        // the message. Only a PM task PDF for this TaskId triggers a refresh.
        if ((@event.EntityPdfFormModel ?? throw new InvalidOperationException(nameof(@event.EntityPdfFormModel))).Entity is PmTaskPdfFormEntity pmTaskPdfFormEntity
            && pmTaskPdfFormEntity.EntityId == TaskId)
        {
            // Called without DisposeToken, so this refresh uses the default token.
            RefreshViewModelAsync().RunAndForget(false);
        }
    }

    private async Task<string?> GetPmTaskContextAsync(CancellationToken ct)
    {
        // The label depends on the screen that opened this one; an empty back stack yields null.
        if (BackStack.IsEmpty)
            return null;

        var parameter = BackStack.Peek().Request.Parameter;

        if (parameter is CaseDetailsTabContainerViewModel.Parameter caseDetailsParameter)
        {
            // Reads the Number of the row whose Id is the parameter's EntityId; a missing number
            // becomes the not-available text, for example "Case" followed by that text.
            var caseNumber = await DataActionExecutor.Run(async (dc, ct) =>
                await dc.Set<SR>().Where(it => it.Id == caseDetailsParameter.EntityId).Select(it => it.Number).FirstOrDefaultAsync(ct), ct);

            return $"{AppResources.Case} {caseNumber ?? AppResources.NotAvailable}";
        }
        else if (parameter is WorkTicketDetailsTabContainerViewModel.Parameter workTicketDetailsParameter)
        {
            var workTicketNumber = await DataActionExecutor.Run(async (dc, ct) =>
                await dc.Set<WT>().Where(it => it.Id == workTicketDetailsParameter.EntityId).Select(it => it.Number).FirstOrDefaultAsync(ct), ct);

            return $"{AppResources.WorkTicket} {workTicketNumber ?? AppResources.NotAvailable}";
        }
        else if (parameter is DeviceDetailsContainerViewModel.Parameter || parameter is DeviceMaintenanceTaskListViewModel.Parameter)
        {
            // From the device screens, the label comes from the case linked to this PM task.
            return await GetPmTaskCaseContextAsync(ct);
        }

        return null;
    }

    private async Task<string?> GetPmTaskCaseContextAsync(CancellationToken ct)
    {
        // A task without a CaseId yields null instead of a label.
        if (!Model.CaseId.HasValue)
            return null;

        var caseNumber = await DataActionExecutor.Run(async (dc, ct) =>
            await dc.Set<SR>().Where(it => it.Id == Model.CaseId.Value).Select(it => it.Number).FirstOrDefaultAsync(ct), ct);

        return $"{AppResources.Case} {caseNumber ?? AppResources.NotAvailable}";
    }

    private async Task<bool> EntityHasAllTasksCompleted(CancellationToken ct)
    {
        // False for an empty back stack or any top entry other than case or work-ticket details,
        // so the tab is then left unchanged.
        if(BackStack.IsEmpty) return false;
        
        var stackHeadViewModel = BackStack.Peek().Request.Parameter;

        // True when no linked task is Open or InProgress; tasks in any other status count as done.
        // The case branch filters tasks by SrId, and the work-ticket branch goes through TaskWT
        // links by WtId.
        return stackHeadViewModel switch
        {
            CaseDetailsTabContainerViewModel.Parameter parameter
                => !await DataActionExecutor.Run(async (dc, ct)
                    => await dc.Set<ImmsTask>().AnyAsync(it =>
                    it.SrId == parameter.EntityId && (it.Status
                        == TaskStatus.Open || it.Status == TaskStatus.InProgress), ct), ct),
            WorkTicketDetailsTabContainerViewModel.Parameter parameter 
                => !await DataActionExecutor.Run(async (dc, ct) 
                    => await dc.Set<TaskWT>()
                            .AnyAsync(it => it.WtId == parameter.EntityId
                                            && (it.Task.Status == TaskStatus.Open
                                                || it.Task.Status == TaskStatus.InProgress), ct), ct),
            _ => false
        };
    }

    private Task<PMTask?> GetTaskAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<PMTask>()
            .AsNoTracking()
            .Include(it => it.Sr)
            .ThenInclude(it => it!.Contract)
            .Include(it => it.Sr)
            .ThenInclude(it => it!.State)
            .ThenInclude(it => it!.Logicals)
            .Include(it => it.Form)
            .ThenInclude(it => it!.Current)
            .Include(it => it.Form)
            .ThenInclude(it => it!.Revisions)
            .Include(it => it.Location)
            .Include(it => it.Rule)
            .ThenInclude(it => it!.Contract)
            .Include(it => it.FormData)
            .ThenInclude(it => it!.Revision)
            .Include(it => it.FormSavedBy)
            .Include(it => it.CompletedBy)
            .Include(it => it.Wts)
            .ThenInclude(it => it.Wt)
            .Include(it => it.FollowupSr)
            .Include(it => it.StatusReason)
            .FirstOrDefaultAsync(it => it.Id == TaskId, ct);
    }

    private Task<PMTaskUpdate?> GetTaskLastUpdateAsync(DbContext dc, CancellationToken ct)
    {
        return dc.Set<PMTaskUpdate>()
            .AsNoTracking()
            .OrderByDescending(it => it.EffectiveTime)
            .FirstOrDefaultAsync(it => it.Task.Id == TaskId, ct);
    }
}
