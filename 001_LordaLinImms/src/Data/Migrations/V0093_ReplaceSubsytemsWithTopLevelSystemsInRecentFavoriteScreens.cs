/*
 * Points saved screens at the top-level system of their device instead of a subsystem.
 * ProvideScript opens RecentScreens and FavoriteScreens under ScreenSettings beside the SQLite
 * database, and ProcessPath visits each screen's DeviceContainer, both at the top level and inside
 * DeviceListParameter. ProcessObject replaces SystemSyncId with the result of
 * GetTopLevelSystemSyncId. When that changes the id, SystemName is cut to its first segment by
 * GetTopLevelSystemName, and the same name may be applied to Name and ShortName. A file is written
 * back unless parsing or a cast in ProcessPath fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DbUp.Engine;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Linq;
// ReSharper disable InconsistentNaming

namespace LordaLin.Imms.Data.Migrations;

public class V0093_ReplaceSubsytemsWithTopLevelSystemsInRecentFavoriteScreens : IScript
{
    const string SystemSyncIdKey = "SystemSyncId";
    const string IsValidDrawingKey = "IsValidDrawing";
    const string SystemNameKey = "SystemName";
    const string NameKey = "Name";
    const string ShortNameKey = "ShortName";
    const string DeviceContainerKey = "DeviceContainer";
    const string DeviceListParameterKey = "DeviceListParameter";
    protected const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";
    protected const string MaterializedPathColumn = "MaterializedPath_Path";
    private readonly ILogger logger = Logging.GetLogger<V0093_ReplaceSubsytemsWithTopLevelSystemsInRecentFavoriteScreens>();
    private Dictionary<long, long> systemIdsDictionary = new Dictionary<long, long>();
    private Dictionary<long, long> drawingIdsDictionary = new Dictionary<long, long>();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        using var dbCommand = dbCommandFactory();
        var workingDirectory =
            Path.GetDirectoryName(((SqliteConnection)dbCommand.Connection).DataSource);
        var watch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);
        if (!Directory.Exists(workingDirectory))
            return string.Empty;
        var path = Path.Combine(workingDirectory, "ScreenSettings");
        foreach (var key in new[] { "RecentScreens", "FavoriteScreens" })
        {
            var filePath = Path.Combine(path, key);
            if (File.Exists(filePath))
                ProcessPath(filePath, dbCommandFactory);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, watch.Elapsed);
        return string.Empty;
    }

    private void ProcessPath(string path, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        try
        {
            var json = JArray.Parse(File.ReadAllText(path));
            foreach (var obj in json.Cast<JObject>())
            {
                // A screen without a DeviceContainer object is skipped.
                var device = (obj.GetValue(DeviceContainerKey));
                if (device != null)
                    ProcessObject((JObject)device, dbCommandFactory);
                // The same container can also sit inside a DeviceListParameter object, so that
                // nested one is handled too; both are optional.
                var list = (JObject)obj.GetValue(DeviceListParameterKey);
                if (list != null)
                {
                    var device2 = (list.GetValue(DeviceContainerKey));
                    if (device2 != null)
                        ProcessObject((JObject)device2, dbCommandFactory);
                }
            }
            File.WriteAllText(path, json.ToString());
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    private void ProcessObject(JObject obj, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // Only a SystemSyncId that parses as a number above 0 is replaced; anything else leaves
        // the container untouched.
        if (long.TryParse((obj.GetValue(SystemSyncIdKey))?.ToString() ?? string.Empty, out long systemSyncId) && systemSyncId > 0L)
        {
            // Errors here are swallowed for each container, so one failed lookup or rename does
            // not stop the rest of the file from being processed and saved.
            try
            {
                var newSystemSyncId = GetTopLevelSystemSyncId(dbCommandFactory, "Device", systemSyncId);
                obj.Remove(SystemSyncIdKey);
                obj.Add(SystemSyncIdKey, newSystemSyncId);
                // If the device is already its own top-level system, the names are kept.
                if (newSystemSyncId == systemSyncId) { return; }
                var systemName = obj.GetValue(SystemNameKey);
                if (systemName == null) { return; }
                var newSystemName = GetTopLevelSystemName(systemName.ToString());
                obj.Remove(SystemNameKey);
                obj.Add(SystemNameKey, newSystemName);
                // When IsValidDrawing parses as true, Name and ShortName are kept; a missing or
                // false value lets them be rewritten.
                if (bool.TryParse((string)obj.GetValue(IsValidDrawingKey), out bool isValidDrawing) && isValidDrawing) { return; }
                // Name and ShortName are collapsed to the top-level name only when they already
                // begin with it.
                if ((obj.GetValue(NameKey))?.ToString().StartsWith(newSystemName) ?? false)
                {
                    obj.Remove(NameKey);
                    obj.Add(NameKey, newSystemName);
                }
                if ((obj.GetValue(ShortNameKey))?.ToString().StartsWith(newSystemName) ?? false)
                {
                    obj.Remove(ShortNameKey);
                    obj.Add(ShortNameKey, newSystemName);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
            }
        }
    }

    private static long GetTopLevelSystemSyncId(Func<System.Data.IDbCommand> readCommandFactory, string table, long id)
    {
        using var dbCommand = readCommandFactory();
        // Joins each Device row whose MaterializedPath_Path is a prefix of the given device's
        // path, which includes the device itself. A prefix sorts before any longer path, so
        // ExecuteScalar reads the shortest one. For paths A, A/B and A/B/C, with the given device
        // at A/B/C, the SyncId of A comes back.
        dbCommand.CommandText = $@"SELECT I.SyncId
FROM Device I
         INNER JOIN (SELECT K.MaterializedPath_Path
                     FROM Device K
                     WHERE K.SyncId = @0) E
                    ON E.MaterializedPath_Path LIKE I.MaterializedPath_Path || '%'
ORDER BY I.MaterializedPath_Path";
        var parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@0";
        parameter.Value = id;
        dbCommand.Parameters.Add(parameter);
        return dbCommand.ExecuteScalar() is { } value ? (long)value : 0L;
    }
    /// <summary>
    /// Keeps the text before the first '&gt;' without trailing spaces, so "Pump &gt; Motor" becomes
    /// "Pump"; a name without '&gt;' only loses its trailing spaces.
    /// </summary>
    private static string GetTopLevelSystemName(string systemName)
    {
        var result = systemName.Split('>').FirstOrDefault();
        return result?.TrimEnd();
    }
}
