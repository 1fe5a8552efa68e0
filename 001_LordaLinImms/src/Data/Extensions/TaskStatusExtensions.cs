/*
 * Answers, for a nullable task status, which workflow actions are allowed, which broad group the
 * status falls in, and which color and localized name to show. Every check is a plain pattern or
 * equality test, so a null status matches none of the listed values: it fails each permission
 * check and each group check except IsStarted. The group checks build on one another, with IsOpen
 * extending IsIncomplete and IsEditable extending IsOpen.
 */
using System;
using System.Drawing;


namespace LordaLin.Imms.Data.Extensions;

using Color = System.Drawing.Color;

public static class TaskStatusExtensions
{
    public static bool CanInProgress(this TaskStatus? status)
    {
        return status == TaskStatus.Open;
    }

    public static bool CanPause(this TaskStatus? status)
    {
        return status == TaskStatus.InProgress;
    }

    public static bool CanResume(this TaskStatus? status)
    {
        return status == TaskStatus.Paused;
    }

    public static bool CanComplete(this TaskStatus? status)
    {
        return status is TaskStatus.Open or TaskStatus.InProgress or TaskStatus.Paused;
    }
    
    public static bool CanUnableToPerform(this TaskStatus? status)
    {
        return status is TaskStatus.Open or TaskStatus.Paused;
    }

    public static bool CanReset(this TaskStatus? status)
    {
        return status switch
        {
            TaskStatus.Paused or TaskStatus.InProgress or TaskStatus.Completed or TaskStatus.UnableToPerform => true,
            _ => false
        };
    }

    /// <summary>
    /// Null counts as started here, because a null status is not equal to Open.
    /// </summary>
    public static bool IsStarted(this TaskStatus? status)
    {
        return status != TaskStatus.Open;
    }

    public static bool IsWorkable(this TaskStatus? status)
    {
        return status is TaskStatus.Open or TaskStatus.Paused;
    }

    public static bool IsIncomplete(this TaskStatus? status)
    {
        return status is TaskStatus.Open or TaskStatus.Paused or TaskStatus.InProgress;
    }
    
    /// <summary>
    /// A task that is Open in the App's eyes but possibly in other ways. Tasks that are actionable for the end-user.
    /// </summary>
    public static bool IsOpen(this TaskStatus? status)
    {
        // Adds PendingApproval to the incomplete statuses, so a task waiting for approval still
        // counts as open even though CanComplete is false for it.
        return IsIncomplete(status) || status == TaskStatus.PendingApproval;
    }

    public static bool IsEditable(this TaskStatus? status)
    {
        return IsOpen(status) || status == TaskStatus.Rejected;
    }

    public static bool IsInProgress(this TaskStatus? status)
    {
        return status is TaskStatus.InProgress or TaskStatus.PendingApproval or TaskStatus.Paused;
    }
    
    public static bool IsCompleted(this TaskStatus? status)
    {
        return status is TaskStatus.Completed or TaskStatus.Approved or TaskStatus.UnableToPerform;
    }

    /// <summary>
    /// The cast between the two enum types goes by underlying numeric value, not by member name, so
    /// each Client status gets the color of the status with the same number.
    /// </summary>
    public static int GetStatusArgbColor(this Client.TaskStatus taskStatus)
    {
      return ((TaskStatus?)taskStatus).GetStatusArgbColor();
    }

    public static int GetStatusArgbColor(this TaskStatus? taskStatus)
    {
        // Only Open, InProgress and Completed get their own colors; every other status, and null,
        // falls back to gray.
        return taskStatus switch
        {
            TaskStatus.Open => Color.Red.ToArgb(),
            TaskStatus.InProgress => Color.Purple.ToArgb(),
            TaskStatus.Completed => Color.Blue.ToArgb(),
            _ => Color.Gray.ToArgb()
        };
    }

    public static string? GetStatusName(this TaskStatus? taskStatus)
    {
        // Null gives a null name, while a value outside the eight named statuses throws
        // ArgumentOutOfRangeException.
        return taskStatus.HasValue ? taskStatus.Value switch
        {
            TaskStatus.Open => AppResources.Open,
            TaskStatus.InProgress => AppResources.InProgress,
            TaskStatus.PendingApproval => AppResources.PendingApproval,
            TaskStatus.Completed => AppResources.Completed,
            TaskStatus.Approved => AppResources.Approved,
            TaskStatus.Rejected => AppResources.Rejected,
            TaskStatus.UnableToPerform => AppResources.UnableToPerform,
            TaskStatus.Paused => AppResources.Paused,
            _ => throw new ArgumentOutOfRangeException()
        } : null;
    }
}
