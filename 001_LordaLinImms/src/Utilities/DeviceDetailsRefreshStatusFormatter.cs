using System;

namespace LordaLin.Imms.Utilities;
/// <summary>
/// Formats refresh status text for group-scoped device info.
/// </summary>
public static class DeviceDetailsRefreshStatusFormatter
{
    /// <summary>
    /// Formats refresh status text for group-scoped device info.
    /// </summary>
    /// <param name="lastRefresh">The last successful refresh time, if any.</param>
    /// <param name="isRefreshing"><see langword="true"/> when a network refresh is in progress.</param>
    /// <param name="isOnline"><see langword="true"/> when the device is online.</param>
    /// <param name="now">The current local time.</param>
    /// <returns>Status text suitable for display.</returns>
    /// <remarks>
    /// When a refresh is currently in progress, this method returns status text that indicates
    /// the network refresh is active. When no successful refresh time is available, returns
    /// <see langword="null"/> so callers can hide the status label.
    /// </remarks>
    public static string? Format(DateTime? lastRefresh, bool isRefreshing, bool isOnline, DateTime now)
    {
        // A refresh only shows as in progress while online; when offline the last-refresh text is
        // used even if a refresh is flagged.
        if (isRefreshing && isOnline)
        {
            return AppResources.CheckingForUpdates;
        }
        // No successful refresh yet means no text at all, even when offline, so callers hide the
        // label.
        if (lastRefresh == null)
        {
            return null;
        }
        string timestamp = FormatTimestamp(lastRefresh.Value, now);

        // Offline uses a separate resource so the stale time is marked as offline; both resources
        // take the timestamp as argument {0}.
        if (!isOnline)
        {
            return string.Format(AppResources.OfflineAsOfDateTime, timestamp);
        }
        return string.Format(AppResources.AsOfDateTime, timestamp);
    }

    /// <summary>
    /// Formats a timestamp for display in device-info status text.
    /// </summary>
    /// <param name="timestamp">The timestamp to format.</param>
    /// <param name="now">The current local time.</param>
    /// <returns>
    /// A short display string. Refreshes from earlier days use <c>M/dd</c>; refreshes from
    /// today use <c>hh:mm tt</c>.
    /// </returns>
    /// <remarks>
    /// When the timestamp and current time share the same date, the result uses a short
    /// time-only format. Otherwise, it emits a short date-only format.
    /// </remarks>
    public static string FormatTimestamp(DateTime timestamp, DateTime now)
    {
        // Only the calendar date is compared, so 11:59 PM yesterday against 12:01 AM today gives
        // "M/dd", for example "3/05", not a time.
        if (timestamp.Date != now.Date)
        {
            return timestamp.ToString("M/dd");
        }
        // Same-day refreshes show a 12-hour time such as "09:07 AM"; both formats use the current
        // culture.
        return timestamp.ToString("hh:mm tt");
    }
}
