/*
 * Converts ScheduledDate values to localized display text, throwing for unknown members, and turns
 * stored long numbers back into the enum.
 */
using System;

namespace LordaLin.Imms.Utilities;

public static class ScheduledDateExtensions
{
    public static string ScheduledDateToReadableString(
        this ScheduledDate scheduledDate) => scheduledDate switch
        {
            ScheduledDate.Today => AppResources.Today,
            ScheduledDate.PastDue => AppResources.PastDue,
            ScheduledDate.All => AppResources.All,
            _ => throw new ArgumentOutOfRangeException(nameof(scheduledDate)),
        };

    public static ScheduledDate Parse(long scheduledDateLong)
    {
        // Out-of-range numbers are clamped, not rejected: -5 becomes 0 and 7 becomes 2.
        return (ScheduledDate)Math.Clamp(scheduledDateLong, 0, 2);
    }
}
