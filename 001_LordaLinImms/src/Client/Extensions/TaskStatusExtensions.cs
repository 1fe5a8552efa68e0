/*
 * Maps each of the eight TaskStatus values to its localized AppResources text for display.
 */
using System.Runtime.InteropServices;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client.Extensions;

public static class TaskStatusExtensions
{
    public static string ToReadableString(this TaskStatus status)
    {
        // Any value outside the eight listed, such as an integer cast to TaskStatus, throws
        // ArgumentOutOfRangeException instead of returning text.
        return status switch
        {
            TaskStatus.Open => AppResources.Open,
            TaskStatus.InProgress => AppResources.InProgress,
            TaskStatus.PendingApproval => AppResources.PendingApproval,
            TaskStatus.Completed => AppResources.Completed,
            TaskStatus.Approved => AppResources.Approved,
            TaskStatus.Rejected => AppResources.Rejected,
            TaskStatus.UnableToPerform => AppResources.UnableToPerform,
            TaskStatus.Paused => AppResources.Paused,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
    }
}
