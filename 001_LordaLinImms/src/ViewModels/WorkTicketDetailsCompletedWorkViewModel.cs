/*
 * Lists a work ticket's completed form tasks. Clicking one logs an analytics event and then opens
 * that task's detail view.
 */
namespace LordaLin.Imms.ViewModels;

public sealed class WorkTicketDetailsCompletedWorkViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager) : BaseDetailsCompletedWorkViewModel(navigator, analyticsManager)
{
    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // Tasks are filtered by EntityId and Completed status and loaded detached. They are mapped
        // to TaskModel in memory after ToArrayAsync, so ToTaskModel does not become part of the
        // database query.
        Model = new BaseCompletedWorkModel()
        {
            CompletedTasks = (await dc.Set<WTFormTask>().GetDetails()
                .Where(it => it.WtId == EntityId
                    && it.Status == Client.TaskStatus.Completed)
                .AsNoTracking()
                .ToArrayAsync(ct))
            .Select(it => it.ToTaskModel(true))
            .ToList()
        };
    }

    protected override async Task HandleTaskClickedAsync((TaskModel task, System.Drawing.Point buttonCoordinates) @params, CancellationToken ct)
    {
        var metadata = new Dictionary<string, string>()
        {
            { "WorkTicketId", EntityId.ToString() },
            { "WorkTicketFormTaskId", @params.task.Id.ToString() }
        };
        // The analytics call is not awaited, so navigation is not held up by it.
        AnalyticsManager.Add(GetType(), "WorkTicketDetailsCompletedWorkTaskClicked", "HandleTaskClickedAsync", metadata)
            .RunAndForget();

        // The button position is converted from System.Drawing.Point. Only Android phones carry
        // the current back stack forward; other devices start from an empty one. Duplicates are
        // allowed, so the same detail view model type can be opened again.
        await Navigator
            .Navigate<WorkTicketFormTaskDetailsViewModel, BaseFormTaskDetailsViewModel.Parameter>(
                new BaseFormTaskDetailsViewModel.Parameter()
                {
                    EntityId = EntityId,
                    FormTaskId = @params.task.Id,
                    FormButtonLocation = new Point(@params.buttonCoordinates.X, @params.buttonCoordinates.Y),
                    BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
                },
                ViewPresenterOptionsProvider.GetOptions(null, @params.task.Id.GetTaskAccessibilityIdentifier(), DuplicateViewModelPolicy.Allow),
                ct);
    }
}
