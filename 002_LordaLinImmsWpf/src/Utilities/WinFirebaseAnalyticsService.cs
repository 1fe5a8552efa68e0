/*
 * Satisfies the shared analytics interface on Windows by accepting every logged event and
 * discarding it.
 */
using LordaLin.Imms.Utilities;
using System.Collections.Generic;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WinFirebaseAnalyticsService : IFirebaseAnalyticsService
{
    public void LogEvent(string eventId, IDictionary<string, string>? parameters)
    {
        // No-op on Windows.
    }
}
