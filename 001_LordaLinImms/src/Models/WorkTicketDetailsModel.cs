/*
 * Turns one work ticket entity into ready-to-display values for a details view. The constructor
 * reads everything it needs from the ticket once: the category, priority and state objects, the
 * colours, the dates, the lead technician, the assignees and the symptoms. The UI-facing
 * properties then format those stored values on each read. The time zone offset is passed in by
 * the caller rather than worked out here. Task progress is not taken from the ticket and stays
 * null unless the creator sets it through its init accessor.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class WorkTicketDetailsModel : BaseShouldReloadModel
{
    private readonly SRCategory? category;
    private readonly Priority? priority;
    private readonly WTState? state;
    private readonly int stateColor;
    private readonly int priorityColor;

    public (int Completed, int Total)? TasksProgress { get; init; }
    public string Description { get; }
    public string? LeadTechString { get; }
    public string AssigneeString { get; }
    public DateTime? Scheduled { get; }
    public bool IsScheduledPastDue { get; }
    public int? Estimated { get; }
    public DateTime? Due { get; }
    public bool IsDueDatePastDue { get; }
    public string Symptom { get; }
    public string? TimeZoneId { get; }
    public string TimeZoneOffset { get; }

    // Properties used in the UI
    public string CategoryString => (category?.Name ?? string.Empty) + " - ";
    public string PriorityString => $"{AppResources.Priority} {priority?.Name ?? string.Empty}";
    public string? StatusName => state?.Name;
    public string? ScheduledString => Scheduled?.ToString("MM/dd/yy hh:mm tt");
    /// <summary>
    /// Estimated is treated as a number of minutes, so a value of 90 becomes a 90-minute TimeSpan
    /// before it is formatted.
    /// </summary>
    public string? EstimatedString => Estimated.HasValue ? TimeSpan.FromMinutes(Estimated.Value).GetTimeSpanStringFromDuration() : null;
    public string? DueString => Due?.ToString("MM/dd/yy hh:mm tt");
    public int PriorityArgbColor => priorityColor.ToArgbColor();
    public int StatusArgbColor => stateColor.ToArgbColor();
    /// <summary>
    /// Returns null both when no progress was supplied and when Total is 0, which keeps the
    /// percentage helper from being called with a zero total.
    /// </summary>
    public string? TasksProgressString =>
        TasksProgress is {} progress && progress.Total > 0
            ? $"{progress.Completed} / {progress.Total} ({ConversionUtils.CompletionPercentage(progress.Total, progress.Completed)})"
            : null;

    public WorkTicketDetailsModel(WT wt, string timeZoneOffset)
    {
        category = wt.Category;
        priority = wt.Priority;
        state = wt.State;

        Scheduled = wt.Scheduled;
        Estimated = wt.Estimated;

        Due = wt.Due;
        // A ticket with no state falls back to a colour value of 0.
        stateColor = wt.State?.Color ?? 0;
        priorityColor = wt.PriorityColor;
        Description = wt.GetSummaryInfo();
        LeadTechString = wt.Lead?.FullName;
        // Assignees with blank or whitespace-only names are dropped before joining, so no empty
        // entries or stray commas appear in the list.
        AssigneeString = string.Join(", ",
            wt.GetAssignees()
                .Where(user => !string.IsNullOrWhiteSpace(user.FullName))
                .Select(user => user.FullName));
        IsScheduledPastDue = wt.IsPastDue(WT.PastDueType.Scheduled);
        IsDueDatePastDue = wt.IsPastDue(WT.PastDueType.Due);
        // Symptom names are filtered for blanks and also trimmed, whereas assignee names are
        // joined as they are.
        Symptom = string.Join(", ",
            (wt.GetSymptoms())
                .Where(symptom => !string.IsNullOrWhiteSpace(symptom.Name))
                .Select(symptom => symptom.Name.Trim()));
        TimeZoneId = wt.Contract?.Calendar?.TimeZoneId;
        TimeZoneOffset = timeZoneOffset;
    }
}
