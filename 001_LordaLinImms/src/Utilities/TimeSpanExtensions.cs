/*
 * Formats a duration as at most two nonzero units from days, hours, minutes and seconds, and falls
 * back to a caller-supplied text or NotSet when nothing remains to show.
 */
namespace LordaLin.Imms.Utilities;

public static class TimeSpanExtensions
{
    public static string GetTimeSpanStringFromDuration(this TimeSpan? duration, string emptyString)
    {
        if (duration is not { } v)
        {
            return emptyString;
        }

        var builder = new List<string>();

        if (v.Days > 0)
        {
            builder.Add($"{v.Days}d");
        }

        if (v.Hours > 0)
        {
            builder.Add($"{v.Hours}h");
        }

        // Days and hours are always added when positive, minutes and seconds only while fewer than
        // two parts exist. So 1d 2h 30m gives "1d 2h", 1d 0h 3m 9s gives "1d 3m", and a negative
        // span shows nothing.
        if (builder.Count < 2 && v.Minutes > 0)
        {
            builder.Add($"{v.Minutes}m");
        }

        if (builder.Count < 2 && v.Seconds > 0)
        {
            builder.Add($"{v.Seconds}s");
        }

        return builder.Any() ? string.Join(" ", builder) : emptyString;
    }

    public static string GetTimeSpanStringFromDuration(this TimeSpan timeSpan)
    {
        var builder = new List<string>();

        if (timeSpan.Days > 0)
        {
            builder.Add($"{timeSpan.Days}d");
        }

        if (timeSpan.Hours > 0)
        {
            builder.Add($"{timeSpan.Hours}h");
        }

        if (builder.Count < 2 && timeSpan.Minutes > 0)
        {
            builder.Add($"{timeSpan.Minutes}m");
        }

        if (builder.Count < 2 && timeSpan.Seconds > 0)
        {
            builder.Add($"{timeSpan.Seconds}s");
        }

        return builder.Any() ? string.Join(" ", builder) : AppResources.NotSet;
    }
}
