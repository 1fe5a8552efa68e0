/*
 * A DbUp script that rewrites a per-session setting instead of the database. Each session's
 * HomeScreenWorkPackageFilterUserId holds a local Person.Id. That key is removed and, when the id
 * resolves, HomeScreenWorkPackageFilterUserSyncId is stored with the matching Person's SyncId.
 * GetSyncIdFromLocalId does the lookup with one parameterized query per session, and the script
 * always returns an empty SQL string.
 */
using System;
using System.Data;
using System.Diagnostics;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations;

/// <summary>
/// 10.4 stores the home screen work package filter user as UserSyncId instead of UserId.
/// This migration converts any stored local user id in legacy settings,
/// drops the old setting, and stores the matching sync id.
/// </summary>
public class V0123_HomeScreenWorkPackageFilterUserIdToSyncId : DbUp.Engine.IScript
{
    private readonly IHasUserSession hasUserSession;
    private const string OldHomeScreenWorkPackageFilterUserIdKey = "HomeScreenWorkPackageFilterUserId";
    private readonly ILogger logger = Logging.GetLogger<V0123_HomeScreenWorkPackageFilterUserIdToSyncId>();

    public V0123_HomeScreenWorkPackageFilterUserIdToSyncId(IHasUserSession hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        var stopWatch = Stopwatch.StartNew();

        logger.LogInformation("Executing {Type} ...", GetType().Name);

        // With no session provider or session list, nothing is converted and the completion log is
        // skipped.
        if (hasUserSession?.UserProfile?.Sessions == null) return string.Empty;

        foreach (var userSession in hasUserSession.UserProfile.Sessions)
        {
            // Sessions without the old key are untouched. Once the key has been removed, running
            // the script again changes nothing.
            if (!userSession.Store.ContainsKey(OldHomeScreenWorkPackageFilterUserIdKey)) continue;

            // -1 is the fallback when no value can be read, so the check below then skips the
            // session.
            var userId = userSession.Store.Get(OldHomeScreenWorkPackageFilterUserIdKey, -1L);
            // The old key is removed before the id is checked, so even a non-positive or
            // unresolvable id is dropped.
            userSession.Store.Remove(OldHomeScreenWorkPackageFilterUserIdKey);

            if (userId <= 0) continue;

            // Store the matching Person.SyncId only when the local id resolves to one.
            var userSyncId = GetSyncIdFromLocalId(dbCommandFactory, userId);
            // Nothing is stored when the lookup returns null or a SyncId of 0 or less. For
            // example, local id 7 whose Person has SyncId 0 simply loses the old setting.
            if (userSyncId is > 0)
                userSession.Store.Set("HomeScreenWorkPackageFilterUserSyncId", userSyncId.Value);
        }
        
        logger.LogInformation("{Type} completed. Elapsed: {TotalElapsedTime}", GetType().Name, stopWatch.Elapsed);
        return string.Empty;
    }

    /// <summary>
    /// Returns the SyncId of the Person with the given local Id, or null when none is found.
    /// </summary>
    private static long? GetSyncIdFromLocalId(Func<IDbCommand> dbCommandFactory, long localId)
    {
        using (var command = dbCommandFactory())
        {
            command.CommandText =
                """
                SELECT SyncId
                FROM Person
                WHERE Id = @LocalId
                """;

            var localIdParameter = command.CreateParameter();
            localIdParameter.ParameterName = "@LocalId";
            localIdParameter.DbType = DbType.Int64;
            localIdParameter.Value = localId;
            command.Parameters.Add(localIdParameter);

            var result = command.ExecuteScalar();
            // ExecuteScalar gives null when no row matches and DBNull when the column is NULL.
            // Both are mapped to a null result.
            return result == null || result == DBNull.Value ? null : (long)result;
        }
    }
}
