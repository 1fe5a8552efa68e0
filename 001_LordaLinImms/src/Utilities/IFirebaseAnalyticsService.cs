namespace LordaLin.Imms.Utilities;

/// <summary>
/// Service interface for firebase analytics operations.
/// </summary>
public interface IFirebaseAnalyticsService
{
    /// <summary>
    /// Records one named event with its text parameters to the analytics service.
    /// </summary>
    void LogEvent(string eventId, IDictionary<string, string> parameters);
}
