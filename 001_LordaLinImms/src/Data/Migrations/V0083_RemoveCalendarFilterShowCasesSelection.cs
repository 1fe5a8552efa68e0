/*
 * Deletes the CalendarFilterShowCases entry from the store of every session in the current user
 * profile. It touches no database rows and returns no SQL.
 */
using System.Diagnostics;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations;

public class V0083_RemoveCalendarFilterShowCasesSelection : IScript
{
    private readonly IHasUserSession? hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<V0083_RemoveCalendarFilterShowCasesSelection>();

    public V0083_RemoveCalendarFilterShowCasesSelection(IHasUserSession? hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // With no session source, profile or session list there is nothing to remove, so the
        // script returns early without the completion log.
        if (hasUserSession?.UserProfile?.Sessions == default)
        {
            return string.Empty;
        }

        foreach (var session in hasUserSession.UserProfile.Sessions)
        {
            session.Store.Remove("CalendarFilterShowCases");
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);

        return string.Empty;
    }
}
