/*
 * Represents one row of a work package list, exposing the counts and percentages it is given as
 * formatted labels and due-date flags. Percentages are stored separately from the counts, so the
 * labels show both exactly as supplied rather than deriving one from the other.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class WorkPackageListModel : IEntityListModel
{
    public long Id { get; init; }
    public string WorkPackageId { get; set; } = string.Empty;
    public string? Status { get; set; }
    public int StatusColor { get; set; }
    public DateTime? P6PlannedStartDate { get; set; }
    public DateTime? DueDate { get; set; }
    public DueDateType DueDateType { get; set; }
    public bool IsUnscheduled { get; set; }
    public bool ShowCloseoutPill { get; set; }
    public string Description { get; set; } = string.Empty;
    public string ResponsiblePartyText { get; set; } = string.Empty;
    public double TaskPercentage { get; set; }
    public double UnitsPercentage { get; set; }
    public int TasksCompleted { get; set; }
    public int TasksTotal { get; set; }
    public int UnitsCompleted { get; set; }
    public int UnitsTotal { get; set; }
    public bool ShowDocLagPill { get; set; }
    public bool ShowVerifyPill { get; set; }
    public int DevicesWithIssuesCount { get; set; }


    /// <summary>
    /// Shows only the due date; the planned start date plays no part, and an unscheduled package
    /// shows the unscheduled resource text instead.
    /// </summary>
    public string ScheduledDate => !IsUnscheduled
        ? DueDate?.ToString("d") ?? string.Empty
        : AppResources.Unscheduled;

    /// <summary>
    /// Plain settable text, not derived from the other fields.
    /// </summary>
    public string ProgressText { get; set; } = string.Empty;

    public bool IsPastDue
    {
        get
        {
            if (IsUnscheduled)
            {
                return false;
            }

            if (DueDate.HasValue)
            {
                return DueDate.Value.Date < DateTime.Today;
            }

            return false;
        }
    }

    /// <summary>
    /// Mirrors IsPastDue for scheduled packages with a due date, so exactly one of the two is true;
    /// both are false when the package is unscheduled or has no due date.
    /// </summary>
    public bool ShowRegularDueDate
    {
        get
        {
            if (IsUnscheduled)
            {
                return false;
            }

            if (DueDate.HasValue)
            {
                return DueDate.Value.Date >= DateTime.Today;
            }

            return false;
        }
    }

    public bool ShouldColorPastDueDateText => IsPastDue;

    /// <summary>
    /// The cast truncates, so 99.9 shows as 99 and a package is never labelled 100% before it
    /// actually reaches it.
    /// </summary>
    public string TasksPercentageLabel => $"{AppResources.Tasks}: {(int)TaskPercentage}%";

    public string TaskProgressLabel => $"{TasksCompleted}/{TasksTotal} ({(int)TaskPercentage}%)";

    public string UnitsPercentageLabel => $"{AppResources.Units}: {(int)UnitsPercentage}%";

    public string UnitsProgressLabel => $"{UnitsCompleted}/{UnitsTotal} ({(int)UnitsPercentage}%)";

    public bool HasDevicesWithIssues => DevicesWithIssuesCount > 0;

    public string DeviceIssuesText => !HasDevicesWithIssues
        ? string.Empty
        : string.Format(AppResources.DeviceIssuesFormat, DevicesWithIssuesCount);
}
