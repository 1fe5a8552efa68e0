/*
 * A DbUp script that edits per-session JSON screen-settings files rather than the database. For a
 * user without production permissions, it rewrites saved Drawing screens so their device
 * containers allow the default system. ProvideScript finds the session from the SQLite file's
 * folder, resolves the user's local Person id, and checks production permissions. Only when all of
 * these succeed does it pass each existing RecentScreens and FavoriteScreens file to ProcessPath,
 * which parses the file, edits it through ProcessObject, and overwrites it. Every return value is
 * an empty string, so DbUp executes no SQL for this script.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LordaLin.Imms.Data.Migrations;

public class V0100_FavoriteDrawingScreensSetAllowDefaultDeviceContainerForSustainmentUsers : DbUp.Engine.IScript
{
    /// <summary>
    /// JSON property holding the serialized type name of each saved screen. ProcessPath matches on
    /// it to find Drawing screens.
    /// </summary>
    private const string ScreenTypeKey = "$type";
    private const string DeviceContainerKey = "DeviceContainer";
    private const string DeviceListParameterKey = "DeviceListParameter";
    /// <summary>
    /// Optional. When it is null, ProvideScript returns before touching any file.
    /// </summary>
    private readonly IHasUserSession hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<V0073_ProductionUsersEnableSuggestCaseFromRecent>();

    public V0100_FavoriteDrawingScreensSetAllowDefaultDeviceContainerForSustainmentUsers(IHasUserSession hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        using (var command = dbCommandFactory())
        {
            // Casts the connection to SqliteConnection. The folder of its DataSource file is the
            // session's storage folder, which also holds the ScreenSettings files.
            var storageFolder = Path.GetDirectoryName(((SqliteConnection)command.Connection).DataSource);

            var stopWatch = Stopwatch.StartNew();

            logger.LogInformation("Executing {TypeName} ...", GetType().Name);

            // Returns before the completion log when the folder does not exist or no session list
            // is available.
            if (!Directory.Exists(storageFolder) || hasUserSession?.UserProfile?.Sessions == null) return string.Empty;

            // The last segment of the database folder path is taken as the session id. For
            // example, a database stored under root/abc yields abc.
            var sessionId = storageFolder.Split(Path.DirectorySeparatorChar).Last();
            // Takes the first session whose own path ends in a segment containing that id.
            // Contains, not equality, is used, so a longer folder name that includes the id also
            // matches.
            var userSession = hasUserSession.UserProfile.Sessions.FirstOrDefault(it => it.Path.Split(Path.DirectorySeparatorChar).Last().Contains(sessionId));
            if (userSession == null) return string.Empty;

            // Translates the session's sync id into the local Person.Id. A result of 0 means no
            // Person row matched, and the script stops.
            var userId = GetUserId(dbCommandFactory, userSession.UserId);
            if (userId == 0) return string.Empty;
            // Production users are left unchanged. Only the remaining users have their screens
            // rewritten.
            if (IsProductionUser(dbCommandFactory, userId)) return string.Empty;

            var screenSettingsFolder = Path.Combine(storageFolder, "ScreenSettings");
            // RecentScreens is processed before FavoriteScreens, and a file that does not exist is
            // skipped.
            string[] path = [Path.Combine(screenSettingsFolder, "RecentScreens"), Path.Combine(screenSettingsFolder, "FavoriteScreens")];
            foreach (var it in path)
            {
                if (File.Exists(it))
                {
                    ProcessPath(it, dbCommandFactory);
                }
            }

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopWatch.Elapsed);
        }

        return string.Empty;
    }

    /// <summary>
    /// Looks up Person.Id by SyncId with a parameterized scalar query. When no row matches,
    /// ExecuteScalar returns null, which becomes 0.
    /// </summary>
    private long GetUserId(Func<IDbCommand> dbCommandFactory, long userSyncId)
    {
        using (var command = dbCommandFactory())
        {
            command.CommandText =
                """
                SELECT Id
                FROM Person
                WHERE SyncId = @UserSyncId
                """;

            var userSyncIdParameter = command.CreateParameter();
            userSyncIdParameter.ParameterName = "@UserSyncId";
            userSyncIdParameter.DbType = DbType.Int64;
            userSyncIdParameter.Value = userSyncId;
            command.Parameters.Add(userSyncIdParameter);

            var result = command.ExecuteScalar();

            return result != null ? (long)result : 0L;
        }
    }

    /// <summary>
    /// Counts the user's global Read permissions on either production-work entity. Any count above
    /// zero marks a production user.
    /// </summary>
    private static bool IsProductionUser(Func<IDbCommand> dbCommandFactory, long userId)
    {
        using (var command = dbCommandFactory())
        {
            command.CommandText =
                """
                SELECT COUNT(*)
                FROM UserPermission up
                WHERE up.Global = @Global AND
                      (up.Entity = @EntityAllWork OR up.Entity = @EntityAssignedWork) AND
                      up.Mode = @Mode AND
                      up.UserId = @UserId
                """;

            // Avoid need to add something to EntityPermissionType
            // EntityPermissionType.Global
            var global = command.CreateParameter();
            global.ParameterName = "@Global";
            global.DbType = DbType.Boolean;
            // The boolean Global flag is passed as the integer 1.
            global.Value = 1;
            command.Parameters.Add(global);

            // PermissionType.MobileClientProductionAllWork
            var entityAllWork = command.CreateParameter();
            entityAllWork.ParameterName = "@EntityAllWork";
            entityAllWork.DbType = DbType.String;
            entityAllWork.Value = PermissionTypes.MobileClientProductionAllWork;
            command.Parameters.Add(entityAllWork);

            // PermissionType.MobileClientProductionAssignedWork
            var entityAssignedWork = command.CreateParameter();
            entityAssignedWork.ParameterName = "@EntityAssignedWork";
            entityAssignedWork.DbType = DbType.String;
            entityAssignedWork.Value = PermissionTypes.MobileClientProductionAssignedWork;
            command.Parameters.Add(entityAssignedWork);

            // PermissionMode.Read
            var mode = command.CreateParameter();
            mode.ParameterName = "@Mode";
            mode.DbType = DbType.String;
            var temp = PermissionMode.Read.GetEnumMemberAttributeValue();
            // Re-cases the enum member's serialized value to one leading capital. For example,
            // READ or read becomes Read before it is compared with Mode.
            mode.Value = char.ToUpper(temp[0]) + temp[1..].ToLower();
            command.Parameters.Add(mode);

            var userIdParameter = command.CreateParameter();
            userIdParameter.ParameterName = "@UserId";
            userIdParameter.DbType = DbType.Int64;
            userIdParameter.Value = userId;
            command.Parameters.Add(userIdParameter);

            // COUNT(*) is returned by SQLite as a 64-bit integer, which is why the cast is to
            // long.
            return (long)command.ExecuteScalar() > 0L;
        }
    }

    /// <summary>
    /// Reads the whole file, edits the parsed array in memory, and writes it back. Any exception
    /// from reading, parsing, casting or editing is reported as ignored before the write is
    /// reached, so the file keeps its old content.
    /// </summary>
    private void ProcessPath(string path, Func<IDbCommand> dbCommandFactory)
    {
        try
        {
            // Open and modify.
            var jsonArray = JArray.Parse(File.ReadAllText(path));
            // Each array element is cast to JObject. A non-object element throws, which sends
            // control to the catch and abandons the whole file.
            foreach (JObject jObject in jsonArray)
            {
                var screenType = jObject.GetValue(ScreenTypeKey)?.ToString() ?? string.Empty;
                // Substring match on the type name, so any screen type whose name contains
                // DrawingViewModel is processed.
                if (screenType.Contains("DrawingViewModel"))
                {
                    var deviceContainer = jObject.GetValue(DeviceContainerKey);
                    // If DeviceContainer is missing, the cast yields null and ProcessObject throws
                    // on its first GetValue. That exception escapes to the catch below, so the
                    // file is not rewritten.
                    ProcessObject((JObject)deviceContainer, dbCommandFactory);

                    var deviceListParameter = (JObject)jObject.GetValue(DeviceListParameterKey);
                    // The device-list parameter is optional. Its nested container is processed
                    // only when the parameter is present.
                    if (deviceListParameter != null)
                    {
                        var deviceListDeviceContainer = deviceListParameter.GetValue(DeviceContainerKey);
                        ProcessObject((JObject)deviceListDeviceContainer, dbCommandFactory);
                    }
                }
            }

            // Overwrite file
            File.WriteAllText(path, jsonArray.ToString());
        }
        catch (Exception fileException)
        {
            ExceptionHandler.OnIgnoredException(fileException);
        }
    }

    /// <summary>
    /// Keys edited inside each DeviceContainer object.
    /// </summary>
    private const string SystemIdKey = "SystemId";
    private const string AllowDefaultSystemKey = "AllowDefaultSystem";

    private void ProcessObject(JObject obj, Func<IDbCommand> dbCommandFactory)
    {
        // If the Sustainment user's Drawing Screen DeviceContainer contains an empty SystemId
        // add the default System SyncId = 0
        var systemId = obj.GetValue(SystemIdKey)?.ToString();
        // A missing, null or empty SystemId is replaced with the number 0. Remove comes before Add
        // because JObject.Add throws when the property already exists.
        if (string.IsNullOrEmpty(systemId))
        {
            try
            {
                obj.Remove(SystemIdKey);
                obj.Add(SystemIdKey, 0);
            }
            catch (Exception exception)
            {
                ExceptionHandler.OnIgnoredException(exception);
            }
        }

        try
        {
            // AllowDefaultSystem is set to true unconditionally, replacing any existing value in
            // the same Remove-then-Add way.
            obj.Remove(AllowDefaultSystemKey);
            obj.Add(AllowDefaultSystemKey, true);
        }
        catch (Exception exception)
        {
            ExceptionHandler.OnIgnoredException(exception);
        }
    }
}
