/*
 * Builds per-status display settings for a task template type from a flat string map. A "priority"
 * entry is parsed as an integer. Each of four statuses reads a title and a color from keys made of
 * the status name plus a suffix, such as "opentitle" and "opencolor".
 */
using SkiaSharp;

namespace LordaLin.Imms.Models;
public sealed class TaskTemplateTypeDescriptionConfigModel
{
    private const string DefaultColor = "#FF0000";
    private const string PriorityKey = "priority";
    private const string OpenKey = "open";
    private const string InProgressKey = "inprogress";
    private const string CompletedKey = "completed";
    private const string PausedKey = "paused";
    private const string TitleKey = "title";
    private const string ColorKey = "color";

    public long TaskTemplateTypeId { get; }
    public int? Priority { get; }
    public TaskStatusColor? Open { get; }
    public TaskStatusColor? InProgress { get; }
    public TaskStatusColor? Completed { get; }
    public TaskStatusColor? Paused { get; }

    /// <summary>
    /// Lists the four statuses in the fixed order Open, InProgress, Completed, Paused.
    /// </summary>
    public ICollection<TaskStatusColor> AllStatusColors =>
        [Open!, InProgress!, Completed!, Paused!];

    /// <summary>
    /// A status with no title key yields null. A missing or blank color falls back to the red
    /// default, and a given color is uppercased, so "#ff8800" becomes "#FF8800". Each result
    /// carries the model's Priority plus a per-status sub-priority.
    /// </summary>
    private TaskStatusColor? GetTaskStatusColor(IDictionary<string, string> configMap, string status) =>
        !configMap.TryGetValue(status + TitleKey, out var value) ?
            null :
            new TaskStatusColor(value, configMap.TryGetValue(status + ColorKey, out var colorStr) && !string.IsNullOrWhiteSpace(colorStr) ? colorStr.ToUpperInvariant() : DefaultColor)
            {
                Priority = Priority,
                SubPriority = StatusPriority(status)
            };

    /// <summary>
    /// Completed sorts first and Paused last; any other status gets no sub-priority.
    /// </summary>
    private static int? StatusPriority(string status) => status switch
    {
        CompletedKey => 1,
        InProgressKey => 2,
        OpenKey => 3,
        PausedKey => 4,
        _ => null
    };

    public TaskTemplateTypeDescriptionConfigModel(long taskTemplateTypeId, IDictionary<string, string> config)
    {
        ArgumentNullException.ThrowIfNull(config);
        TaskTemplateTypeId = taskTemplateTypeId;

        // Priority has to be set before the status colors, because each color copies it. A missing
        // or non-numeric value leaves it null.
        Priority = config.TryGetValue(PriorityKey, out var priorityStr) && int.TryParse(priorityStr, out var value) ? value : default(int?);
        Open = GetTaskStatusColor(config, OpenKey);
        InProgress = GetTaskStatusColor(config, InProgressKey);
        Completed = GetTaskStatusColor(config, CompletedKey);
        Paused = GetTaskStatusColor(config, PausedKey);
    }
}
