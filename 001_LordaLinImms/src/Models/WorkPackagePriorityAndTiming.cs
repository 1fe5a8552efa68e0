/*
 * Work package priority and timing buckets, stored as long, with All last at seven.
 */
namespace LordaLin.Imms.Models
{
    public enum WorkPackagePriorityAndTiming : long
    {
        PastDue = 0,
        DueToday = 1,
        DueSoon = 2,
        InProgress = 3,
        ShouldBeInProgress = 4,
        Closeout = 5,
        Unscheduled = 6,
        All = 7
    }
}
