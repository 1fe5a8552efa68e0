
/*
 * Maps each task progress status to its localized display text from AppResources.
 */
namespace LordaLin.Imms.Actions;

public static class WorkPackageTaskProgressStatusExtensions
{
    public static string ToReadableString(this WorkPackageTaskProgressStatus status)
    {
        return status switch
        {
            WorkPackageTaskProgressStatus.NotStarted => AppResources.NotStarted,
            WorkPackageTaskProgressStatus.InProgress => AppResources.InProgress,
            WorkPackageTaskProgressStatus.Completed => AppResources.Completed,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null),
        };
    }
}
