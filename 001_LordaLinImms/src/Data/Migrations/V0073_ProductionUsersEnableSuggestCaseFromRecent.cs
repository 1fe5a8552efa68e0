/*
 * Sets the IsSuggestCasesFromRecentEnabled flag in each stored session whose user is found in the
 * local Person table. GetUserId maps the session's UserId to a Person.Id through SyncId.
 * DoShouldUpdateUserPermissionForUserSession then counts that person's global Read permissions on
 * the all-work and assigned-work production entities. The flag becomes true when any such
 * permission exists and false otherwise, replacing any earlier value, and no SQL is returned for
 * DbUp.
 */
using System.Data;
using DbUp.Engine;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Migrations
{
    /// <summary>
    /// The Mobile Client's feature regarding suggesting new cases from
    /// recently completed ones should be enabled for Production Users by default,
    /// as long as they are allowed to see this data on web.
    ///
    /// So we intend to toggle on this feature for all Production Users
    /// who have jobs:
    /// 1) All Work: read and display jobs that are unassigned or assigned to anyone.
    /// 2) Assigned Work: read and display jobs that are assigned to the user.
    /// </summary>
    public class V0073_ProductionUsersEnableSuggestCaseFromRecent : IScript
    {
        /// <summary>
        /// Optional source of the user profile; when it is null the script changes nothing.
        /// </summary>
        private readonly IHasUserSession? hasUserSession;

        private readonly ILogger logger = Logging.GetLogger<V0073_ProductionUsersEnableSuggestCaseFromRecent>();

        public V0073_ProductionUsersEnableSuggestCaseFromRecent(IHasUserSession? hasUserSession = null)
        {
            this.hasUserSession = hasUserSession;
        }

        public string ProvideScript(Func<IDbCommand> dbCommandFactory)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            logger.LogInformation("Executing {Type} ...", GetType().Name);
            
            if (hasUserSession?.UserProfile?.Sessions == null)
            {
                return string.Empty;
            }
            
            foreach (var session in hasUserSession.UserProfile!.Sessions)
            {
                var userId = GetUserId(dbCommandFactory, session.UserId);
                // 0 is GetUserId's not-found result, so sessions whose user has no Person row keep
                // their stored flag.
                if (userId == 0)
                {
                    continue;
                }

                // Written for every session that reaches this point, including false values, so an
                // earlier true is overwritten when the user lacks the permissions.
                session.Store.Set("IsSuggestCasesFromRecentEnabled",
                    DoShouldUpdateUserPermissionForUserSession(dbCommandFactory, userId));
            }

            logger.LogInformation("{Type} completed. Elapsed: {TotalElapsedTime}", GetType().Name, stopwatch.Elapsed);
            return string.Empty;
        }

        /// <summary>
        /// Looks up the local Id of the Person whose SyncId equals the session's user id.
        /// </summary>
        private long GetUserId(Func<IDbCommand> dbCommandFactory, long userSyncId)
        {
            using (var dbCommand = dbCommandFactory())
            {
                dbCommand.CommandText = @"SELECT Id
FROM Person
WHERE SyncId = @UserSyncId";

                var userSyncIdParameter = dbCommand.CreateParameter();
                userSyncIdParameter.ParameterName = "@UserSyncId";
                userSyncIdParameter.DbType = DbType.Int64;
                userSyncIdParameter.Value = userSyncId;
                dbCommand.Parameters.Add(userSyncIdParameter);

                var userId = dbCommand.ExecuteScalar();
                
                // ExecuteScalar returns null when no Person row matches, and that maps to 0. A
                // found Id is cast straight to long, relying on SQLite returning integers as
                // Int64.
                return userId != null ? (long)userId : 0;
            }
        }

        /// <summary>
        /// Returns true when at least one permission row matches.
        /// </summary>
        private static bool DoShouldUpdateUserPermissionForUserSession(Func<IDbCommand> dbCommandFactory, long userId)
        {
            using (var dbCommand = dbCommandFactory())
            {
                dbCommand.CommandText = @"SELECT COUNT(*)
FROM UserPermission up
WHERE up.Global = @Global AND
      (up.Entity = @EntityAllWork OR up.Entity = @EntityAssignedWork) AND
      up.Mode = @Mode AND
      up.UserId = @UserId";

                var globalParameter = dbCommand.CreateParameter();
                globalParameter.ParameterName = "@Global";
                globalParameter.DbType = DbType.Boolean;
                // Only global permissions count; 1 stands for true in this Boolean parameter.
                globalParameter.Value = 1;
                dbCommand.Parameters.Add(globalParameter);

                var allWorkParameter = dbCommand.CreateParameter();
                allWorkParameter.ParameterName = "@EntityAllWork";
                allWorkParameter.DbType = DbType.String;
                allWorkParameter.Value = PermissionTypes.MobileClientProductionAllWork;
                dbCommand.Parameters.Add(allWorkParameter);

                var assignedWorkParameter = dbCommand.CreateParameter();
                assignedWorkParameter.ParameterName = "@EntityAssignedWork";
                assignedWorkParameter.DbType = DbType.String;
                assignedWorkParameter.Value = PermissionTypes.MobileClientProductionAssignedWork;
                dbCommand.Parameters.Add(assignedWorkParameter);

                var mode = EnumExtensions.GetEnumMemberAttributeValue(PermissionMode.Read);
                var modeParameter = dbCommand.CreateParameter();
                modeParameter.ParameterName = "@Mode";
                modeParameter.DbType = DbType.String;
                // Normalises the attribute text to an initial capital with the rest lower case, so
                // READ or read becomes Read, and the query compares against that spelling. The
                // attribute value must have at least one character for mode[0] to exist.
                modeParameter.Value = char.ToUpper(mode[0]) + mode[1..].ToLower();
                dbCommand.Parameters.Add(modeParameter);

                var userIdParameter = dbCommand.CreateParameter();
                userIdParameter.ParameterName = "@UserId";
                userIdParameter.DbType = DbType.Int64;
                userIdParameter.Value = userId;
                dbCommand.Parameters.Add(userIdParameter);

                // COUNT(*) always yields exactly one row, an Int64 in SQLite, so the cast never
                // receives null.
                return (long)dbCommand.ExecuteScalar() > 0;
            }
        }
    }
}
