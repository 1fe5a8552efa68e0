/*
 * Presents one work package's details for display, turning its dates, progress records and device
 * issue count into ready-to-show text and visibility flags. The label and flag members are
 * computed on every read from the stored values, so they always match what the model was built
 * with. When a progress record is null, its counts and percentage fall back to zero.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public class WorkPackageDetailsModel : BaseShouldReloadModel
{
    public long Id { get; set; }
    public string WorkPackageId { get; init; } = string.Empty;
    public string? Status { get; set; }
    public int StatusColor { get; set; }
    public DateTime? PlannedStartDate { get; init; }
    public DateTime? DueDate { get; init; }
    public DueDateType DueDateType { get; init; }
    public string? P6ActivityId { get; init; }
    public bool IsUnscheduled { get; init; }
    public string Description { get; set; } = string.Empty;
    public bool ShowCloseoutPill { get; set; }
    public TaskProgressRecord TaskProgressRecord { get; init; }
    public string ScheduledText => GetScheduledText();
    public string ResponsiblePartyText { get; set; } = string.Empty;
    public UnitsProgressRecord UnitsProgressRecord { get; init; }
    public bool ShowDocLagPill { get; set; }
    public bool ShowVerifyPill { get; set; }
    public bool ShowOpenTopDrawingButton => TopDrawingId.HasValue;
    public long? TopDrawingId { get; init; }
    public string? TopDrawingName { get; set; }
    public int DevicesWithIssuesCount { get; init; }

    public bool IsScheduledPastDue
    {
        get
        {
            // Compares calendar dates only, so a package due today is not past due; this check
            // does not look at IsUnscheduled.
            if (DueDate.HasValue)
            {
                return DueDate.Value.Date < DateTime.Today;
            }

            return false;
        }
    }

    public string TaskProgressLabel
    {
        get
        {
            var totalTaskCount = TaskProgressRecord?.TotalTaskCount ?? 0;
            var completedTaskCount = TaskProgressRecord?.CompletedTasksCount ?? 0;
            // The cast truncates: 2 of 3 tasks gives 66.67 and shows as 66.
            var completionPercentage = (int)(TaskProgressRecord?.CompletedPercentage ?? 0);

            return $"{completedTaskCount}/{totalTaskCount} ({completionPercentage}% )";
        }
    }

    public string UnitsProgressLabel
    {
        get
        {
            var totalUnits = (int)(UnitsProgressRecord?.TotalUnits ?? 0);
            var completedUnits = (int)(UnitsProgressRecord?.CompletedUnits ?? 0);
            // Unlike the task label, this rounds before clamping, so 2 of 3 units shows 67; the
            // clamp keeps the shown percentage between 0 and 100.
            var completionPercentage = Math.Clamp((int)Math.Round(UnitsProgressRecord?.CompletedPercentage ?? 0), 0, 100);

            return $"{completedUnits}/{totalUnits} ({completionPercentage}%)";
        }
    }

    public bool HasDevicesWithIssues => DevicesWithIssuesCount > 0;

    public string DeviceIssuesText => !HasDevicesWithIssues
        ? string.Empty
        : string.Format(AppResources.DeviceIssuesFormat, DevicesWithIssuesCount);

    public string GetScheduledText()
    {
        // Unscheduled wins over any dates; after that the order is full range, then start only,
        // then due only, then empty.
        if (IsUnscheduled)
        {
            return string.Empty;
        }

        if (PlannedStartDate.HasValue && DueDate.HasValue)
        {
            return PlannedStartDate.Value.ToString("d") + " - " + DueDate.Value.ToString("d");
        }

        if (PlannedStartDate.HasValue)
        {
            return AppResources.Start + ": " + PlannedStartDate.Value.ToString("d");
        }

        return DueDate.HasValue
            ? AppResources.DueDate + ": " + DueDate.Value.ToString("d")
            : string.Empty;
    }
}
