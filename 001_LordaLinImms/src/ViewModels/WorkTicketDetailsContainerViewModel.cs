/*
 * Groups the four section view models of a work ticket details screen, which are created attached
 * in the constructor. On refresh it copies WorkTicketId and BackStack into them and refreshes them
 * one at a time in list order. The loading overlay is hidden as soon as the first section
 * finishes, and a refresh that arrives while another is running is dropped.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketDetailsContainerViewModel : DeferredInitializationViewModel
{
    /// <summary>
    /// List order sets the refresh order, which differs from construction order. The first entry is
    /// the section whose completion hides the overlay.
    /// </summary>
    private readonly IEnumerable<IRefreshableViewModel> refreshableViewModels;

    public long WorkTicketId { get; set; }

    public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public WorkTicketDetailsViewModel WorkTicketDetailsViewModel { get; }

    public WorkTicketDetailsPendingWorkViewModel WorkTicketDetailsPendingWorkViewModel { get; }

    public WorkTicketDetailsCompletedWorkViewModel WorkTicketDetailsCompletedWorkViewModel { get; }

    public WorkTicketAdditionalDetailsViewModel WorkTicketAdditionalDetailsViewModel { get; }

    public WorkTicketDetailsContainerViewModel()
    {
        WorkTicketDetailsViewModel = this.NewAttached<WorkTicketDetailsViewModel>();
        WorkTicketAdditionalDetailsViewModel = this.NewAttached<WorkTicketAdditionalDetailsViewModel>();
        WorkTicketDetailsPendingWorkViewModel = this.NewAttached<WorkTicketDetailsPendingWorkViewModel>();
        WorkTicketDetailsCompletedWorkViewModel = this.NewAttached<WorkTicketDetailsCompletedWorkViewModel>();

        refreshableViewModels =
        [
            WorkTicketDetailsViewModel,
            WorkTicketDetailsPendingWorkViewModel,
            WorkTicketAdditionalDetailsViewModel,
            WorkTicketDetailsCompletedWorkViewModel
        ];
    }

    public override Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        return RefreshViewModelAsync(dc, ct);
    }

    private async Task RefreshViewModelAsync(DataContext dc, CancellationToken ct = default)
    {
        // A zero timeout means this call never waits. If another refresh holds the semaphore, this
        // one returns without refreshing instead of queueing.
        if (!await RefreshViewModelSemaphore.WaitAsync(0, ct))
        {
            return;
        }

        try
        {
            // Sections read these values during their own refresh, so they must be set before the
            // loop. WorkTicketDetailsViewModel receives no BackStack.
            WorkTicketDetailsViewModel.WorkTicketId = WorkTicketId;
            WorkTicketDetailsPendingWorkViewModel.EntityId = WorkTicketId;
            WorkTicketDetailsPendingWorkViewModel.BackStack = BackStack;
            WorkTicketDetailsCompletedWorkViewModel.EntityId = WorkTicketId;
            WorkTicketDetailsCompletedWorkViewModel.BackStack = BackStack;
            WorkTicketAdditionalDetailsViewModel.WorkTicketId = WorkTicketId;
            WorkTicketAdditionalDetailsViewModel.BackStack = BackStack;

            var primaryDetailsRefreshed = false;
            foreach (var refreshableViewModel in refreshableViewModels)
            {
                await DetailsSectionRefreshHelper.Default.RefreshAsync(refreshableViewModel, dc, ct);

                // With four sections, the overlay disappears after WorkTicketDetailsViewModel
                // finishes, while the remaining three still load.
                if (!primaryDetailsRefreshed)
                {
                    DisplayLoadingOverlay = false;
                    primaryDetailsRefreshed = true;
                }
            }
        }
        finally
        {
            // Releasing in finally means an exception or cancellation cannot block every later
            // refresh.
            RefreshViewModelSemaphore.Release();
        }
    }
}
