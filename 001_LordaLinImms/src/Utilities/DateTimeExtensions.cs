namespace LordaLin.Imms.Utilities;

public static class DateTimeExtensions
{
    /// <summary>
    /// Drops seconds and sub-second ticks, so 14:37:59.900 becomes 14:37:00; the Kind of the input
    /// is kept.
    /// </summary>
    public static DateTime RoundDateToMinutes(this DateTime date) => date.Date + new TimeSpan(date.TimeOfDay.Hours, date.TimeOfDay.Minutes, 0);

    /// <summary>
    ///     Converts the specified date time instance to Unix Epoch time.
    /// </summary>
    /// <param name="date">A System.DateTime object.</param>
    /// <returns>A long value corrsponding to the specified date in Unix Epoch time.</returns>
    public static long ToUnixTimeMilliseconds(this DateTime date) => new DateTimeOffset(date).ToUnixTimeMilliseconds();

    /// <summary>
    ///     Gets first day of week for a given date/time.
    /// </summary>
    /// <param name="date">DateTime date.</param>
    /// <param name="weekStart">The first day of the week - Must be a valid <see cref="DayOfWeek"/> value.</param>
    /// <returns>The first DayOfWeek of the week.</returns>
    public static DateTime FirstDayOfWeek(this DateTime date, DayOfWeek weekStart = DayOfWeek.Monday)
    {
        // MinValue is returned unchanged, because converting it to local time and subtracting days
        // could fall below the representable range.
        if (date == DateTime.MinValue)
            return date;

        // The week is computed on local time, so a UTC input can land on a different calendar day
        // before the weekday is read.
        date = date.ToLocalTime();
        int start = (int)date.DayOfWeek;
        // Wrapping by 7 keeps the offset non-negative: with a Monday start, a Sunday (0) becomes 7
        // and steps back 6 days.
        if (start < (int)weekStart)
            start += 7;

        int total = start - (int)weekStart;
        // Only whole days are subtracted, so the time of day is kept rather than reset to
        // midnight.
        return date.Subtract(TimeSpan.FromDays(total));
    }

    public static bool IsWeekend(this DateTime date) =>
        date.DayOfWeek switch
        {
            DayOfWeek.Saturday or DayOfWeek.Sunday => true,
            _ => false
        };
}
