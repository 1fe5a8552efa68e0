/*
 * Base for work ticket screens. It loads the ticket whose id was set through SetWorkTicketId,
 * attaches the ticket category's state machine links for its contract, and sets and caches the
 * title. If the ticket no longer exists it closes itself; otherwise it starts refreshing its child
 * view models through RefreshHelper. SetWorkTicketId has to run before Initialize, because the
 * refresh that Initialize starts queries by WorkTicketId.
 */
namespace LordaLin.Imms.ViewModels;

public abstract partial class WorkTicketContainerViewModel<TParameter>(
    IDataActionExecutor dataActionExecutor,
    INetworkActionExecutor networkActionExecutor,
    IServerUpdateQueueService serverUpdateQueueService,
    IViewModelNavigator navigator,
    IEventBus eventBus,
    INetworkActionMonitor networkActionMonitor)
    : CaseRefreshableContainerViewModel<TParameter>(dataActionExecutor, networkActionExecutor, serverUpdateQueueService, navigator, networkActionMonitor, eventBus), ITitleViewModel
    where TParameter : IHasViewModelBackStack
{
    /// <summary>
    /// RefreshViewModelAsync starts this helper's child refresh without awaiting it.
    /// </summary>
    protected readonly ContainerViewModelRefreshHelper RefreshHelper = new(dataActionExecutor);

    [Reactive]
    private string title;

    public long WorkTicketId { get; protected set; }

    /// <summary>
    /// This is a detached, no-tracking snapshot. It is null when no row matches WorkTicketId.
    /// </summary>
    protected WT WorkTicket { get; private set; }

    public Action SidebarWidthChanged { get; set; }

    protected void SetWorkTicketId(long workTicketId)
    {
        WorkTicketId = workTicketId;
        // A title stored earlier for this id is shown at once, before the database query runs.
        // RefreshModelAsync later replaces it.
        TitleCache.Apply<WT>(workTicketId, cachedTitle => Title = cachedTitle);
    }

    protected override void RefreshEntity()
    {
        // Without a loaded ticket that has an Sr, there is no case id to refresh, so nothing is
        // run.
        if (WorkTicket?.Sr is null)
        {
            return;
        }

        DataActionExecutor.Run(async (dc, ct) => await RefreshCaseAsync(dc, WorkTicket.Sr.Id, false, ct));
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);

        // The refresh is not awaited, so Initialize returns after base initialization and does not
        // wait for the query.
        DataActionExecutor
            .Run(RefreshViewModelAsync, ct)
            .RunAndForget();
    }

    protected virtual async Task RefreshModelAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        WorkTicket = await dc.Set<WT>()
            .GetDetails()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == WorkTicketId, ct);

        // A missing ticket or category returns before the title is set, so any cached title stays
        // on screen.
        if (WorkTicket?.Category is null)
        {
            return;
        }

        var workTicketCategory = WorkTicket.Category;
        // The links are fetched separately by category and contract ids and stored on the detached
        // category object.
        workTicketCategory.WtMachines = await Data.Queries.WTStateMachineLinkQueries.GetWtStateMachineLinks(dc, WorkTicket.Category.Id, WorkTicket.Contract.Id, ct);

        // A null Number falls back to the localized not-available text, and that value is also
        // cached for SetWorkTicketId.
        Title = WorkTicket.Number ?? AppResources.NotAvailable;
        TitleCache.Store<WT>(WorkTicketId, Title);
    }

    protected override async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        await RefreshModelAsync(dc, ct);

        // handle edge cases like multiple devices attempting to delete the work ticket entity
        if (WorkTicket is null)
        {
            await Navigator.Close(this, null, ct);
            return;
        }

        RefreshHelper.RefreshViewModels(ct)
            .RunAndForget(false);
    }

    protected Task RefreshIfWorkTicketHasFormTasks(IEnumerable<long> formTaskIds, CancellationToken ct = default)
    {
        // This refreshes only when the ticket owns one of the given form tasks. For example, ids
        // {5, 9} against a ticket holding task 9 refresh it; an empty collection never does.
        return DataActionExecutor.Run(async (dc, ct2) =>
        {
            // query only to determine whether it's worth refreshing
            var any = await dc.Set<WT>()
                .Include(it => it.FormTasks)
                .AnyAsync(it => it.Id == WorkTicketId && it.FormTasks.Any(formTask => formTaskIds.Contains(formTask.Id)), ct2);
            if (any)
            {
                await RefreshViewModelAsync(dc, ct2);
            }
        }, ct);
    }

    /// <summary>
    /// Sidebar width events are relayed on the main thread to whatever callback the view has set.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    void OnSidebarWidthUpdatedEvent(SidebarWidthUpdatedEvent _)
    {
        SidebarWidthChanged?.Invoke();
    }
}
