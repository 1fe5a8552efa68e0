/*
 * Sets a default list grouping in stored user sessions for users who hold a global read permission
 * on one of the two mobile production permission types. ProvideScript walks each session of the
 * injected profile and resolves the session's UserId to a Person.Id through GetUserId. It then
 * calls IsProductionUser once for each production type, and the two results pick the grouping. The
 * grouping is written only into list grouping keys the session store already holds. The returned
 * script text is empty, so all the work is done through these side effects and the queries issued
 * through the factory.
 */
using System;
using System.Diagnostics;
using DbUp.Engine;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations;

// ReSharper disable once InconsistentNaming
public class V0084_DefaultProductionEntityGroupingMy : IScript
{
    private readonly ILogger logger = Logging.GetLogger<V0084_DefaultProductionEntityGroupingMy>();
    private readonly IHasUserSession hasUserSession;

    public V0084_DefaultProductionEntityGroupingMy(IHasUserSession hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        var watch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);
        // Without a session source, profile or session list there is nothing to migrate; this
        // early return also skips the completion log.
        if (hasUserSession?.UserProfile?.Sessions == null) { return string.Empty; }
        foreach (UserSession userSession in hasUserSession.UserProfile.Sessions)
        {
            var userId = GetUserId(dbCommandFactory, userSession.UserId);
            // 0 means no Person row carries this session's UserId as its SyncId, so the session is
            // left as it is.
            if (userId == 0L) { continue; }
            var isProductionAllWork = IsProductionUser(dbCommandFactory, PermissionTypes.MobileClientProductionAllWork,
                userId);
            var isProductionAssignedWork = IsProductionUser(dbCommandFactory,
                PermissionTypes.MobileClientProductionAssignedWork, userId);
            if (isProductionAllWork || isProductionAssignedWork)
            {
                // All-work alone gives ByWorkLocation; any holder of assigned-work, with or
                // without all-work, gets ByJobPlanTask.
                var entityGrouping =
                    isProductionAllWork && !isProductionAssignedWork
                        ? EntityGrouping.ByWorkLocation
                        : EntityGrouping.ByJobPlanTask;
                // Each key is overwritten only if present, so a store that never saved a grouping
                // for that list gets no new entry.
                if (userSession.Store.ContainsKey("CaseListEntityGrouping"))
                    userSession.Store.Set("CaseListEntityGrouping", entityGrouping);
                if (userSession.Store.ContainsKey("IssueListEntityGrouping"))
                    userSession.Store.Set("IssueListEntityGrouping", entityGrouping);
                if (userSession.Store.ContainsKey("PlansAndPermitListEntityGrouping"))
                    userSession.Store.Set("PlansAndPermitListEntityGrouping", entityGrouping);
                if (userSession.Store.ContainsKey("PreventiveMaintenanceListEntityGrouping"))
                    userSession.Store.Set("PreventiveMaintenanceListEntityGrouping", entityGrouping);
                if (userSession.Store.ContainsKey("WorkTicketListEntityGrouping"))
                    userSession.Store.Set("WorkTicketListEntityGrouping", entityGrouping);
            }
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, watch.Elapsed);
        return string.Empty;
    }
    /// <summary>
    /// Maps a Person SyncId to its Id, returning 0 when no row matches and ExecuteScalar yields
    /// null.
    /// </summary>
    private static long GetUserId(Func<System.Data.IDbCommand> dbCommandFactory, long userSyncId)
    {
        using var dbCommand = dbCommandFactory();
        dbCommand.CommandText = @"SELECT Id
FROM Person
WHERE SyncId = @UserSyncId";
        var parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@UserSyncId";
        parameter.DbType = System.Data.DbType.Int64;
        parameter.Value = userSyncId;

        dbCommand.Parameters.Add(parameter);
        return dbCommand.ExecuteScalar() is { } value ? (long)value : 0L;
    }    
    /// <summary>
    /// Counts UserPermission rows that are global, match the given entity type and read mode, and
    /// belong to the user; any count above zero is true.
    /// </summary>
    private static bool IsProductionUser(Func<System.Data.IDbCommand> dbCommandFactory, string permissionType, long userId)
    {
        // Only the two production permission types are queried; any other string returns false
        // without creating a command.
        if (permissionType != PermissionTypes.MobileClientProductionAllWork &&
            permissionType != PermissionTypes.MobileClientProductionAssignedWork) return false;
        using var dbCommand = dbCommandFactory();
        dbCommand.CommandText = @"SELECT COUNT(*)
FROM UserPermission up
WHERE up.Global = @Global AND
      up.Entity = @EntityType AND
      up.Mode = @Mode AND
      up.UserId = @UserId";
        var parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@Global";
        parameter.DbType = System.Data.DbType.Boolean;
        parameter.Value = 1;
        dbCommand.Parameters.Add(parameter);
        parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@EntityType";
        parameter.DbType = System.Data.DbType.String;
        parameter.Value = permissionType;
        dbCommand.Parameters.Add(parameter);
        var temp = PermissionMode.Read.GetEnumMemberAttributeValue();
        parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@Mode";
        parameter.DbType = System.Data.DbType.String;
        // Normalizes the read mode's attribute text to a capital first letter and a lower-case
        // rest, so "READ" or "read" both become "Read" before being compared with the Mode column.
        parameter.Value = $"{char.ToUpper(temp[0])}{temp[1..].ToLower()}";
        dbCommand.Parameters.Add(parameter);
        parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@UserId";
        parameter.DbType = System.Data.DbType.Int64;
        parameter.Value = userId;
        dbCommand.Parameters.Add(parameter);
        return (long)dbCommand.ExecuteScalar() > 0L;
    }
}
