/*
 * Builds today's local-day bounds from DateTime.Today and checks whether an optional local time
 * falls inside them; a null time is never due.
 */
namespace LordaLin.Imms.Utilities;

public static class DateHelper
{
    public static (DateTime StartLocal, DateTime EndLocal) GetLocalTodayRange()
    {
        DateTime startLocal = DateTime.Today;
        return (startLocal, startLocal.AddDays(1));
    }

    public static DateTime TodayStartLocal => DateTime.Today;

    public static bool IsDueLocalToday(DateTime? dueLocal)
    {
        if (!dueLocal.HasValue)
            return false;

        (DateTime StartLocal, DateTime EndLocal) = GetLocalTodayRange();
        // Half-open range: next midnight belongs to tomorrow.
        return dueLocal.Value >= StartLocal && dueLocal.Value < EndLocal;
    }
}
