/*
 * Turns a CaseCompactCardInput into card display text relative to a given or current time. Create
 * picks the timing and activity lines based on IsOpen. Each relative duration goes through
 * GetRelativeMetric, which produces a compact minutes, hours or days figure. That figure is
 * inserted into an invariant-culture resource format.
 */
using System.Globalization;

namespace LordaLin.Imms.Models;

public static class CaseCompactCardFormatter
{
    public static CaseCompactCardDisplayModel Create(CaseCompactCardInput input, DateTime? now = null)
    {
        // A null input is treated as an empty, closed case.
        input ??= new();

        // Passing now pins the reference time; without it, local time is used.
        var effectiveNow = now ?? DateTime.Now;
        // Only open cases get due-date timing; closed cases show none.
        var (timingText, timingKind) = input.IsOpen
            ? GetOpenTiming(input.DueDate, effectiveNow)
            : (null, CaseCompactCardTimingKind.None);
        // Open cases report the later of created and updated. Closed cases use Closed and fall
        // back to that same value.
        var activityText = input.IsOpen
            ? GetUpdatedText(GetLastUpdated(input.Created, input.Updated, effectiveNow), effectiveNow)
            : GetClosedText(input.Closed ?? GetLastUpdated(input.Created, input.Updated, effectiveNow), effectiveNow);

        return new() 
        {
            Title = GetTitle(input.CategoryName, input.IssueType),
            Summary = string.IsNullOrWhiteSpace(input.Summary) ? AppResources.NotSet : input.Summary.Trim(),
            TimingText = timingText,
            TimingKind = timingKind,
            ActivityText = activityText
        };
    }

    private static string GetTitle(string categoryName, string issueType)
    {
        var category = string.IsNullOrWhiteSpace(categoryName) ? AppResources.NSlashA : categoryName.Trim();

        return string.IsNullOrWhiteSpace(issueType) ? category : $"{category} - {issueType.Trim()}";
    }

    private static (string Text, CaseCompactCardTimingKind Kind) GetOpenTiming(DateTime? dueDate, DateTime now) {
        if (!dueDate.HasValue)
        {
            return (null, CaseCompactCardTimingKind.None);
        }

        // A due date equal to now counts as due and shows 0m remaining.
        if (dueDate.Value < now)
        {
            var overdue = GetRelativeMetric(now - dueDate.Value);
            return (string.Format(CultureInfo.InvariantCulture,
                AppResources.CaseCompactCardDueAgoFormat,
                overdue), CaseCompactCardTimingKind.PastDue);
        }

        var remaining = GetRelativeMetric(dueDate.Value - now);
        return (string.Format(CultureInfo.InvariantCulture,
            AppResources.CaseCompactCardDueInFormat,
            remaining), CaseCompactCardTimingKind.Due);
    }

    private static string GetUpdatedText(DateTime updated, DateTime now)
    {
        return GetRelativeText(updated, now, AppResources.CaseCompactCardUpdatedAgoFormat);
    }

    private static string GetClosedText(DateTime closed, DateTime now)
    {
        return GetRelativeText(closed, now, AppResources.CaseCompactCardClosedAgoFormat);
    }

    private static DateTime GetLastUpdated(DateTime? created, DateTime? updated, DateTime now)
    {
        // Updated wins only when it is strictly later than created or created is missing. With
        // neither set, now is used, which gives 0m.
        if (updated.HasValue && (!created.HasValue || updated.Value > created.Value))
        {
            return updated.Value;
        }

        return created ?? now;
    }

    private static string GetRelativeText(DateTime timestamp, DateTime now, string format)
    {
        // Future timestamps are clamped to now, so an age is never negative.
        if (timestamp > now)
        {
            timestamp = now;
        }

        return string.Format(CultureInfo.InvariantCulture, format, GetRelativeMetric(now - timestamp));
    }

    private static string GetRelativeMetric(TimeSpan duration)
    {
        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        // Minutes round up, so 30 seconds shows as 1m and 59.5 minutes becomes 60 and falls
        // through to hours.
        var roundedUpMinutes = Math.Max(0, (int)Math.Ceiling(duration.TotalMinutes));
        if (roundedUpMinutes < 60)
        {
            return $"{roundedUpMinutes}m";
        }

        if (duration.TotalHours < 24)
        {
            // Hours round down with a minimum of 1, so 59.5 minutes gives 1h and 23.9 hours gives
            // 23h.
            return $"{Math.Max(1, (int)Math.Floor(duration.TotalHours))}h";
        }

        // From 24 hours on, whole days round down, so 47 hours shows as 1d.
        return $"{Math.Max(0, (int)Math.Floor(duration.TotalDays))}d";
    }
}
