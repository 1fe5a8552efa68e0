/*
 * Drives the form screens for a group of tasks that share one form revision. The first task's form
 * is shown, and the status it returns decides what happens next: either the next task is shown in
 * turn, or the user picks which remaining entities receive a copy of that form's data.
 * ShowTaskFormAsync routes each task subtype to the form manager, and DisplayTaskSelectionAsync
 * runs the selection screen and returns the chosen entity ids.
 */
namespace LordaLin.Imms.Utilities;

public sealed partial class BulkActionFormManager
{
    private async Task<TaskStatus?> DisplayRevisionFormAsync(DataContext dc,
        WorkFormRevision revision,
        string infoText,
        ICollection<TaskModel> taskModels,
        bool isPmTask = false,
        FormDisplayType formDisplayType = FormDisplayType.Editable,
        bool isFirst = true,
        CancellationToken ct = default)
    {
        var taskModel = taskModels.FirstOrDefault();
        if (taskModel == null)
        {
            return null;
        }

        // The remaining tasks are those whose task Id differs from the one being shown.
        var remainingTaskModels = taskModels.Where(it => it.Task.Id != taskModel.Task.Id).ToHashSet();
        // Preloading is forced when the task is still Open or has no form data yet; isFirst is
        // passed to the form manager inverted, so only the first form in a chain gets false there.
        var status = await ShowTaskFormAsync(dc, taskModel.Task, formDisplayType, taskModel.Task.Status == TaskStatus.Open || taskModel.Task.FormData == null, isFirst, ct);
        if (status == null)
        {
            return null;
        }
        if (remainingTaskModels.Count == 0)
        {
            return status;
        }

        // An Open status leaves nothing to copy, so the next task is shown by recursion with
        // isFirst false; with tasks A, B and C, leaving A Open shows B, then C if B is also left
        // Open.
        if (status == TaskStatus.Open)
        {
            return await DisplayRevisionFormAsync(dc, revision, infoText, remainingTaskModels, isPmTask, formDisplayType, false, ct);
        }
        else
        {
            // Any other status offers the remaining tasks for selection; the returned ids are
            // entity ids, so a task is chosen through its entity, and the shown task's data is
            // copied into the chosen tasks.
            var selectedIds = await DisplayTaskSelectionAsync(infoText, remainingTaskModels, ct);
            if (selectedIds != null && selectedIds.Any())
            {
                var selectedTaskModels = remainingTaskModels.Where(it => selectedIds.Contains(it.Entity.Id)).ToList();
                await CopyFormDataAsync(dc, revision, taskModel.Task.Id, selectedTaskModels, isPmTask, ct);
            }
        }
        // The returned status is that of the last form shown, not of the copies.
        return status;
    }

    private async Task<TaskStatus?> ShowTaskFormAsync(DataContext dc, Data.Entities.Task task, FormDisplayType formDisplayType, bool forcePreload, bool isFirst, CancellationToken ct)
    {
        return task switch
        {
            PMTask it => await formManager.ShowPmTaskForm(dc, it.Id, null, formDisplayType, forcePreload, !isFirst, ct),
            DeviceTask it => await formManager.ShowDeviceTaskForm(dc, it.Id, null, formDisplayType, forcePreload, !isFirst, ct),
            SRFormTask it => await formManager.ShowCaseFormTaskForm(dc, it.Id, formDisplayType, forcePreload, !isFirst, ct),
            WTFormTask it => await formManager.ShowWorkTicketFormTaskForm(dc, it.Id, formDisplayType, forcePreload, !isFirst, ct),
            _ => throw new NotImplementedException()
        };
    }

    private async Task<ISet<long>> DisplayTaskSelectionAsync(string infoText, ICollection<TaskModel> taskModels, CancellationToken ct)
    {
        if (taskModels.Count == 0)
        {
            return ImmutableHashSet<long>.Empty;
        }
        var entityModels = taskModels
            .Select(it => it.Entity)
            .ToHashSet();

        var parameter = new BulkActionFormSelectionViewModel.Parameter
        {
            Title = taskModels.First().Task.GetName(),
            InfoText = infoText,
            EntityModels = entityModels
                .OrderBy(it => it.Name)
                .ToList(),
            BackStack = navigator.GetBackStack(factory: () => ImmutableStack<ViewModelBackStackEntry>.Empty)
        };
        // If navigation gives no view model, an empty set is returned and nothing is copied.
        if (await navigator.Navigate<BulkActionFormSelectionViewModel, BulkActionFormSelectionViewModel.Parameter>(parameter,
            ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct)
            is not { } viewModel)
        {
            return ImmutableHashSet<long>.Empty;
        }
        var result = await viewModel.Result;
        // The view is closed after its result arrives, except when AppDeviceIdiom reports Windows.
        if (!AppDeviceIdiom.IsWindows)
        {
            await navigator.Close(viewModel, ct: ct);
        }
        return result;
    }

    /// <summary>
    /// Pairs a task with the entity model used for display and selection; with no equality
    /// override, hash sets of these compare by reference.
    /// </summary>
    private class TaskModel
    {
        public Data.Entities.Task Task { get; init; }

        public BaseBulkActionModel.EntityModel Entity { get; init; }
    }
}
