/*
 * Base for case screens that hold child view models: it tracks a case id, loads the case record,
 * keeps the title in step with a title cache and refreshes children through a shared helper.
 * Initialize starts a background first refresh that stops if the caller cancels or the view model
 * is disposed. Every refresh loads the case first; if no case is found, the screen closes and
 * hides the sidebar. The RefreshIfCaseHas methods refresh only when the changed records belong to
 * this case.
 */
namespace LordaLin.Imms.ViewModels
{
    public abstract partial class CaseContainerViewModel<TParameter>: CaseRefreshableContainerViewModel<TParameter>, ITitleViewModel
        where TParameter : IHasViewModelBackStack
    {
        /// <summary>
        /// Built in the constructor from the same data executor; RefreshViewModelAsync uses it to
        /// refresh the child view models.
        /// </summary>
        protected readonly ContainerViewModelRefreshHelper RefreshHelper;

        public long CaseId { get; protected set; }

        /// <summary>
        /// Null until RefreshModelAsync runs, and null again whenever the case lookup finds
        /// nothing; RefreshViewModelAsync closes the screen in that case.
        /// </summary>
        protected SR? Case { get; private set; }

        [Reactive] string title;

        public Action SidebarWidthChanged { get; set; }

        protected CaseContainerViewModel(
            IDataActionExecutor dataActionExecutor,
            INetworkActionExecutor networkActionExecutor,
            IServerUpdateQueueService serverUpdateQueueService,
            IViewModelNavigator navigator,
            INetworkActionMonitor networkActionMonitor,
            IEventBus eventBus
        ) : base(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus)
        {
            RefreshHelper = new ContainerViewModelRefreshHelper(dataActionExecutor);
        }

        protected void SetCaseId(long caseId)
        {
            CaseId = caseId;
            // Applies any title an earlier RefreshModelAsync stored for this id before the case
            // itself is loaded.
            TitleCache.Apply<SR>(caseId, cachedTitle => this.Title = cachedTitle);
        }

        protected override void RefreshEntity()
        {
            // Fire-and-forget; the refresh downloads the case's devices too.
            _ = DataActionExecutor.Run(
                async (dc, ct) => await this.RefreshCaseAsync(dc, CaseId, downloadDevices: true, ct)
            ).RunAndForget();
        }

        public override async Task Initialize(CancellationToken ct = default)
        {
            await base.Initialize(ct);

            // The linked source cancels when either the caller's token or DisposeToken fires;
            // RunInitialRefreshAsync disposes it once the refresh ends.
            var refreshCts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);

            // Not awaited, so Initialize returns before the first load completes.
            _ = RunInitialRefreshAsync(refreshCts).RunAndForget();
        }

        protected virtual Task ExecuteInitialRefreshAsync(CancellationToken ct)
        {
            return DataActionExecutor.Run(RefreshViewModelAsync, ct);
        }

        protected virtual async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
        {
            Case = await new GetCaseContainerContextAction(CaseId).Execute(dc, ct);
            if (Case == null) 
                return;

            // A missing case number shows the not-available text. The title is cached so that
            // SetCaseId can show it the next time this case is opened.
            Title = Case.Number ?? AppResources.NSlashA;
            TitleCache.Store<SR>(CaseId, Title);
        }

        private async Task RunInitialRefreshAsync(CancellationTokenSource refreshCts)
        {
            using (refreshCts)
            {
                await ExecuteInitialRefreshAsync(refreshCts.Token);
            }
        }

        protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
        {
            await RefreshModelAsync(dc, ct);
            if (Case == null)
            {
                // No case row exists for CaseId, so this screen closes and the sidebar is hidden
                // instead of the children being refreshed.
                await Navigator.Close(this, null, ct);
                _ = EventBus.Post(new DisplaySideBarEvent(false, null)).RunAndForget();
                return;
            }

            // Not awaited, so this method returns before the children have reloaded.
            _ = RefreshHelper.RefreshViewModels(ct).RunAndForget();
        }

        protected Task RefreshIfCaseHasDevices(IEnumerable<long> deviceIds, CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                // Example: with CaseId 7 and deviceIds [3, 5], the refresh runs only if a device
                // issue has SrId 7 and DeviceId 3 or 5. An empty list never triggers a refresh.
                var caseHasDeviceIssues = await dc.Set<DeviceIssue>()
                    .AnyAsync(it => it.SrId == CaseId && deviceIds.Contains(it.DeviceId), ct);
                if (!caseHasDeviceIssues)
                    return;

                await RefreshViewModelAsync(dc, ct);
            }, ct);
        }

        /// <summary>
        /// Works like RefreshIfCaseHasDevices, but matches the ids against this case's work
        /// tickets.
        /// </summary>
        protected Task RefreshIfCaseHasWorkTickets(IEnumerable<long> workTicketIds, CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct2) =>
            {
                var caseHasWorkTicket = await dc.Set<SR>().AnyAsync(it => it.Id == this.CaseId
                        && it.WorkTickets.Any(wt => workTicketIds.Contains(wt.Id)),
                    ct2
                );
                if (!caseHasWorkTicket)
                    return;

                await RefreshViewModelAsync(dc, ct2);
            }, ct);
        }

        protected Task RefreshIfCaseHasFormTasks(IEnumerable<long> formTaskIds, CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct2) =>
            {
                var caseHasFormTask = await dc.Set<SR>().AnyAsync(it => it.Id == this.CaseId
                        && it.FormTasks.Any(formTask => formTaskIds.Contains(formTask.Id)),
                    ct2
                );
                if (!caseHasFormTask)
                    return;

                await RefreshViewModelAsync(dc, ct2);
            }, ct);
        }

        protected Task RefreshIfCaseHasTasks(IEnumerable<long> taskIds, CancellationToken ct = default)
        {
            return DataActionExecutor.Run(async (dc, ct2) =>
            {
                var caseHasTask = await dc.Set<SR>().AnyAsync(it => it.Id == this.CaseId
                        && it.Tasks.Any(task => taskIds.Contains(task.Id)),
                    ct2
                );
                if (!caseHasTask)
                    return;

                await RefreshViewModelAsync(dc, ct2);
            }, ct);
        }

        /// <summary>
        /// Runs on the main thread and forwards the event to whatever callback the view has set; if
        /// no callback is set, nothing happens.
        /// </summary>
        [Subscribe(EventHandlerType.MainThread)]
        void OnSidebarWidthUpdatedEvent(SidebarWidthUpdatedEvent _)
        {
            this.SidebarWidthChanged?.Invoke();
        }
    }
}
