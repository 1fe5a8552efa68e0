namespace LordaLin.Imms.Models;

/// <summary>
/// Represents task list data for display.
/// </summary>
public class TaskListDataModel
{
    public EntityListSummaryBarModel SummaryBarModel { get; set; }

    /// <summary>
    /// Tasks in list.
    /// </summary>
    public required ICollection<TaskListModel> Tasks { get; set; }

    /// <summary>
    /// Database ids of all tasks in list for availability checks.
    /// </summary>
    public required ICollection<long> TaskIds { get; init; }

    /// <summary>
    /// Whether any Tasks have devices linked.
    /// </summary>
    public bool HasTotalDevices { get; init; }

    /// <summary>
    /// Both collections are empty and read-only, so adding to them throws; assign new collections
    /// before filling. SummaryBarModel is left unset.
    /// </summary>
    public static TaskListDataModel Empty(bool hasTotalDevices = false)
    {
        return new TaskListDataModel
        {
            TaskIds = ArraySegment<long>.Empty,
            HasTotalDevices = hasTotalDevices,
            Tasks = ArraySegment<TaskListModel>.Empty
        };
    }
}
