/*
 * Carries the display state of one case for a details view: callers fill the plain settable
 * properties, and the read-only properties derive display strings, colors and visibility flags
 * from them on each read. Each Is...Visible flag needs both a non-blank value and a visible field
 * behavior from FieldBehaviorModel. Location is a generated reactive property, so replacing it
 * raises change notifications, which the plain auto-properties do not.
 */
namespace LordaLin.Imms.Models;

#region

using Client;
using Data.Entities;
using ReactiveUI.SourceGenerators;
using Utilities;

#endregion

/// <summary>
/// This model object represents the details of a service request.
/// </summary>
public sealed partial class CaseDetailsModel : BaseCaseDetailsModel
{
    [Reactive] private Location location;

    public long? SyncId { get; set; }

    public string Symptom { get; set; }

    public string Category { get; set; }

    public string Priority { get; set; }

    public int PriorityColor { get; set; }

    public int PriorityArgbColor => PriorityColor.ToArgbColor();

    public string Status { get; set; }

    public int StatusColor { get; set; }

    public int StatusArgbColor => StatusColor.ToArgbColor();

    public string ResolveBefore { get; set; }

    public int ResolveBeforeColor { get; set; }

    public int ResolveBeforeArgbColor => ResolveBeforeColor.ToArgbColor();

    public string Assignee { get; set; }

    public int AssigneeCount { get; set; }

    public DateTime? DueDate { get; set; }

    public DueDateType DueDateType { get; set; }

    public bool IsPastDue { get; set; }

    public string Rule { get; set; }

    public string UnitsCompleteString { get; set; }

    public string TimeZoneId { get; set; }

    public string TimeZoneOffset { get; set; }

    public Drawing Drawing { get; set; }

    public (int TasksCompleted, int TaskCount)? TasksProgress { get; set; }

    public bool IsAssigneeVisible => !string.IsNullOrWhiteSpace(Assignee) && FieldBehaviorModel.IsVisibleBehavior(SRField.Assignee);

    public bool IsDueDateVisible => DueDate is not null && FieldBehaviorModel.IsVisibleBehavior(SRField.DueDate);

    /// <summary>
    /// Tied to IsDueDateVisible, so the offset is hidden whenever DueDate is null or its field is
    /// hidden, even if TimeZoneOffset has text.
    /// </summary>
    public bool IsTimeZoneOffsetVisible => !string.IsNullOrWhiteSpace(TimeZoneOffset) && IsDueDateVisible;

    public bool IsLocationVisible => !string.IsNullOrWhiteSpace(LocationName) && FieldBehaviorModel.IsVisibleBehavior(SRField.Location);

    public bool IsSymptomVisible => !string.IsNullOrWhiteSpace(Symptom) && FieldBehaviorModel.IsVisibleBehavior(SRField.Symptom);

    public string CategoryString => Category + " - ";

    public string PriorityString => $"{AppResources.Priority} {Priority}";

    /// <summary>
    /// Prefers the full path over the plain name and yields null when Location is null, which also
    /// makes IsLocationVisible false.
    /// </summary>
    public string LocationName => Location?.FullPathName ?? Location?.Name;

    public string DrawingName => Drawing?.Name;

    public string DueDateString => DueDate?.ToString("MM/dd/yy hh:mm tt");

    /// <summary>
    /// For (3, 4) this gives "3 / 4 (" followed by the CompletionPercentage result for 3 of 4 and
    /// ")"; it is null when no progress is set.
    /// </summary>
    public string TasksProgressString => TasksProgress is null
        ? null
        : $"{TasksProgress.Value.TasksCompleted} / {TasksProgress.Value.TaskCount} ({((double)TasksProgress.Value.TaskCount).CompletionPercentage(TasksProgress.Value.TasksCompleted)})";
}
