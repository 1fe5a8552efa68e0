/*
 * A DbUp script that changes only per-session settings, not the database. For every ProductionCell
 * session whose store lacks IsSuggestCasesFromRecentEnabled, it sets that flag to true. Sessions
 * of other loader types are left as they are. So are sessions that already hold the key, whatever
 * its value. Both return paths give an empty SQL string.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations;

/// <summary>
/// Production DLT Users get the new user setting by default, the Sustainment DLT will get it disabled
/// </summary>
public class V0113_ProductionCellUsersEnableRecentCases : DbUp.Engine.IScript
{
    private readonly IHasUserSession hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<V0113_ProductionCellUsersEnableRecentCases>();

    public V0113_ProductionCellUsersEnableRecentCases(IHasUserSession hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        var stopWatch = Stopwatch.StartNew();

        logger.LogInformation("Executing {Type} ...", GetType().Name);

        // Without a session provider or session list the script does nothing, and the completion
        // log is skipped.
        if (hasUserSession?.UserProfile?.Sessions == null) return string.Empty;

        var userSessions = hasUserSession.UserProfile.Sessions.Where(userSession =>
            userSession.DataLoaderType == Utilities.DataLoader.DataLoaderType.ProductionCell);
        // Sets only missing keys, so running the script again, or running it after a user has
        // changed the setting, leaves existing values alone.
        foreach (var userSession in userSessions)
        {
            // Sustainment release - this is a session parameter.
            if (!userSession.Store.ContainsKey("IsSuggestCasesFromRecentEnabled"))
                userSession.Store.Set("IsSuggestCasesFromRecentEnabled", true);
        }
        
        logger.LogInformation("{Type} completed. Elapsed: {TotalElapsedTime}", GetType().Name, stopWatch.Elapsed);
        return string.Empty;
    }
}
