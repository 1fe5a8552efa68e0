/*
 * Turns a work package priority-and-timing grouping into its localized label for display.
 */
namespace LordaLin.Imms.Models;

public static class WorkPackagePriorityAndTimingExtensions
{
    public static string ToReadableString(this WorkPackagePriorityAndTiming grouping, string? allValue = null)
    {
        // Any value without its own arm falls back to the caller's allValue text, or to the All
        // resource when allValue is null.
        return grouping switch
        {
            WorkPackagePriorityAndTiming.PastDue => AppResources.PastDue,
            WorkPackagePriorityAndTiming.DueToday => AppResources.DueToday,
            WorkPackagePriorityAndTiming.DueSoon => AppResources.DueSoon,
            WorkPackagePriorityAndTiming.InProgress => AppResources.InProgress,
            WorkPackagePriorityAndTiming.ShouldBeInProgress => AppResources.ShouldBeInProgress,
            WorkPackagePriorityAndTiming.Closeout => AppResources.Closeout,
            WorkPackagePriorityAndTiming.Unscheduled => AppResources.Unscheduled,
            _ => allValue ?? AppResources.All
        };
    }
}
