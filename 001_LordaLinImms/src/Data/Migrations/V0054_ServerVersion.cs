/*
 * Moves each stored session's server version from its old plain-string entry to a
 * ServerVersionData entry holding the version and a timestamp. It works only on the user profile's
 * sessions, issues no database commands, and returns an empty script, so DbUp runs no SQL.
 */
using System.Data;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Migrations;

/// <summary>
/// Migrate the UserSession.Store[ServerVersion] old entry to ServerVersionData.
/// </summary>
public class V0054_ServerVersion : IScript
{
    private readonly IHasUserSession? hasUserSession;
    private const string ServerVersion = nameof(ServerVersion);
    private const string ServerVersionData = nameof(ServerVersionData);

    private readonly ILogger logger = Logging.GetLogger<V0054_ServerVersion>();
    
    public V0054_ServerVersion(IHasUserSession? hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing " + GetType().Name + " ...");
        
        // With no session provider, profile or session list there is nothing to migrate, so the
        // script returns before logging completion.
        if (hasUserSession?.UserProfile?.Sessions == null)
        {
            return string.Empty;
        }

        foreach (var session in hasUserSession.UserProfile!.Sessions)
        {
            // If we have a ServerVersionData key, we don't need to migrate, because the values match.
            if (session.Store.Get<ServerVersionData>(ServerVersionData, null) != null)
            {
                continue;
            }
            // Sessions whose old entry is missing, empty or whitespace are left as they are.
            var versionString = session.Store.Get<string?>(ServerVersion, null);
            if (!string.IsNullOrWhiteSpace(versionString))
            {
                // The old key is removed before the new entry is written, so afterwards the
                // session holds only the new entry.
                session.Store.Remove(ServerVersion);
                
                // LastUpdate records the local time at which this migration ran.
                session.Store.Set(ServerVersionData, new ServerVersionData
                {
                    Version = versionString,
                    LastUpdate = DateTime.Now,
                });
            }
        }
        
        logger.LogInformation($"{GetType().Name} completed. Elapsed: {stopwatch.Elapsed}");
        return string.Empty;
    }
}
