/*
 * Turns task entities into display models and adds status filters to task queries. ToTaskModel
 * gets the display name from GetName and the row kind from GetTaskType, then picks the date text
 * and status text from the task's status. The two query helpers only add a Where clause to an
 * IQueryable, so the filter runs wherever that query is later executed.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Data.Extensions;

public static class TaskExtensions
{
    public static string GetName(this Entities.Task task)
    {
        // Falls back in order: the task's own name, then its template's name, then its form's
        // name, then the not-available text. A missing template or form is skipped rather than
        // throwing.
        return task.Name ?? task.TaskTemplate?.Name ?? task.Form?.Name ?? AppResources.NotAvailable;
    }

    public static TaskStatus GetStatusToResetTask(this Entities.Task task)
    {
        // An unfinished task, or one marked unable to perform, resets to Open; every other
        // completed task resets to InProgress. For example, a completed task with status Completed
        // gives InProgress.
        return !task.IsCompleted || task.Status == TaskStatus.UnableToPerform
            ? TaskStatus.Open
            : TaskStatus.InProgress;
    }

    public static TaskModel ToTaskModel(this Entities.Task task, bool isActive = true,
        bool calculateDueDate = false)
    {
        // The due date is read only when calculateDueDate is true and the task is a DeviceTask.
        // Otherwise it stays null, and an Open task then shows neither date nor status text.
        DateTime? dueDate = (calculateDueDate ? task as DeviceTask : null)?.DueDate;

        // The date format follows the status: Open shows the due date as "M/dd" (5 March gives
        // "3/05"), while later statuses show the updated or completed date as "MM/dd/yy". A
        // StatusColor of null or 0 becomes 255.
        TaskModel model = new()
        {
            Id = task.Id, Name = task.GetName(),

            Date = task.Status switch
            {
                TaskStatus.Open => dueDate is null ? null : AppResources.Due + ": " + dueDate.Value.ToString("M/dd"),
                TaskStatus.InProgress or TaskStatus.Paused => task.Updated?.ToString("MM/dd/yy"),
                TaskStatus.Completed or TaskStatus.UnableToPerform => task.Completed?.ToString("MM/dd/yy"),
                _ => null,
            },

            Status = task.Status switch
            {
                TaskStatus.Open when dueDate is null => null,
                TaskStatus.Open => task.StatusName,
                TaskStatus.InProgress or TaskStatus.Paused => task.StatusName,
                TaskStatus.Completed or TaskStatus.UnableToPerform => task.CompletedBy?.ShortName,
                _ => null,
            },

            ShouldShowStatus = task.Status == TaskStatus.Completed,
            IsActive = isActive,
            StatusColor = task.Color is null or 0 ? 255 : task.Color.Value,
            HasCustomFields = task.HasCustomFields(),
            FormType = task.FormRevision?.FormType() ?? WorkFormType.None,
            FormImage = task.FormImage, Type = GetTaskType(task),
        };

        return model;
    }

    public static int GetStatusArgbColor(this Entities.Task task)
    {
        if (task is null)
        {
            throw new NullReferenceException(nameof(task));
        }
        return task.Status.GetStatusArgbColor();
    }

    public static IQueryable<T> GetOpenTasks<T>(this IQueryable<T> query) where T : Entities.Task
    {
        // Open here means any unfinished state: Open, InProgress or Paused. Completed and
        // UnableToPerform rows are left out.
        return query.Where(it => it.Status == TaskStatus.Open
                                 || it.Status == TaskStatus.InProgress || it.Status == TaskStatus.Paused);
    }

    public static IQueryable<T> GetInProgressTasks<T>(this IQueryable<T> query) where T : Entities.Task
    {
        return query.Where(it => it.Status == TaskStatus.InProgress);
    }

    private static TaskModel.TaskType GetTaskType(this Entities.Task task)
    {
        // Only these four subclasses map to a type; any other Task makes ToTaskModel throw
        // ArgumentOutOfRangeException.
        return task switch
        {
            DeviceTask => TaskModel.TaskType.Device,
            PMTask => TaskModel.TaskType.Pm,
            SRFormTask => TaskModel.TaskType.SrForm,
            WTFormTask => TaskModel.TaskType.WtForm,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
