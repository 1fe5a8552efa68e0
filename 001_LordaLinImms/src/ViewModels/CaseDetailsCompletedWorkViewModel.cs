/*
 * Completed-work section of a case's details screen. The base class calls InitializeModelAsync
 * with a data context, and this version fills Model with every form task of the case in EntityId
 * whose status is Completed. A click on one of those tasks records an analytics event and then
 * navigates to the task details view, passing the case, the task and where the button was on
 * screen.
 */
using System.Collections.Immutable;
using System.Drawing;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;
using Point = System.Drawing.Point;

public sealed class CaseDetailsCompletedWorkViewModel(IViewModelNavigator navigator, IAnalyticsManager analyticsManager) : BaseDetailsCompletedWorkViewModel(navigator, analyticsManager)
{
    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        // Matches tasks whose SrId equals the case id and whose status is Completed; both columns
        // are nullable.
        var results = await dc.Set<Data.Entities.SRFormTask>()
            .GetDetails()
            .Where(it =>
                it.SrId == EntityId &&
                it.Status == Client.TaskStatus.Completed)
            .AsNoTracking()
            .ToArrayAsync(ct);

        var model = new BaseCompletedWorkModel();
        // The collection expression copies the mapped tasks into the model's collection type. The
        // model is built fully before it is assigned, so Model never shows a half-filled list.
        model.CompletedTasks = [.. results.Select(it => it.ToTaskModel(true))];
        Model = model;
    }

    protected override async Task HandleTaskClickedAsync((TaskModel task, Point buttonCoordinates) @params, CancellationToken ct)
    {
        // Ids are sent as strings because the analytics properties are a string-to-string map.
        IDictionary<string, string> analyticsProperties = new Dictionary<string, string>
        {
            { "CaseId", EntityId.ToString() },
            { "CaseFormTaskId", @params.task.Id.ToString() },
        };
        AnalyticsManager.Add(
            GetType(),
            "CaseDetailsCompletedWorkTaskClicked",
            nameof(HandleTaskClickedAsync),
            analyticsProperties)
            .RunAndForget(false);

        // Only Android phones pass the current back stack on. Other devices open the details with
        // an empty stack. Allowing duplicates lets the details of another task open while one is
        // already shown.
        await Navigator.Navigate<
            CaseFormTaskDetailsViewModel,
            BaseFormTaskDetailsViewModel.Parameter
        >(
            new()
            {
                EntityId = EntityId,
                FormTaskId = @params.task.Id,
                FormButtonLocation = new(@params.buttonCoordinates.X, @params.buttonCoordinates.Y),
                BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty,
            },
            options: ViewPresenterOptionsProvider.GetOptions(
                accessibilityIdentifier: @params.task.Id.GetTaskAccessibilityIdentifier(),
                duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
            ct: ct);
    }
}
