/*
 * Turns on the IsUsePmSchedulingWindowEnabled setting in the store of every session in the current
 * user profile. It works only on those stores and returns no SQL.
 */
using System.Diagnostics;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations;

public class V0081_SetUsePmSchedulingWindow : IScript
{
    private readonly IHasUserSession? hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<V0081_SetUsePmSchedulingWindow>();


    public V0081_SetUsePmSchedulingWindow(IHasUserSession? hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // If no session source was given, or there is no profile or no session list, the script
        // does nothing and skips the completion log.
        if (hasUserSession?.UserProfile?.Sessions == default)
        {
            return string.Empty;
        }

        foreach (var session in hasUserSession.UserProfile.Sessions)
        {
            session.Store.Set<bool>("IsUsePmSchedulingWindowEnabled", true);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);

        return string.Empty;
    }
}
