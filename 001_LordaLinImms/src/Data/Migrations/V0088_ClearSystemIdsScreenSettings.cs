/*
 * Empties the System filter array of every screen saved in the RecentScreens and FavoriteScreens
 * files. These files live in a ScreenSettings folder beside the SQLite database file, whose folder
 * comes from the connection's DataSource; the command is created only to reach that connection.
 * ProvideScript checks each file in turn, and ProcessPath parses it as a JSON array.
 * ProcessFilters finds the System entry in each object's Filters, and ProcessArray clears it
 * before the whole array is written back.
 */
using System;
using System.IO;
using System.Linq;
using DbUp.Engine;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
// ReSharper disable InconsistentNaming

namespace LordaLin.Imms.Data.Migrations;

public sealed class V0088_ClearSystemIdsScreenSettings : IScript
{
    const string ScreenTypeKey = "$type";
    const string FiltersKey = "Filters";
    const string SystemKey = "System";
    private readonly ILogger logger = Logging.GetLogger<V0088_ClearSystemIdsScreenSettings>();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        using var dbCommand = dbCommandFactory();
        var workingDirectory =
            Path.GetDirectoryName(((SqliteConnection)dbCommand.Connection).DataSource);
        var watch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);
        // When the database folder does not exist, no file is touched and the completion log is
        // skipped.
        if (!Directory.Exists(workingDirectory))
            return string.Empty;
        var path = Path.Combine(workingDirectory, "ScreenSettings");
        foreach (var key in new[] { "RecentScreens", "FavoriteScreens" })
        {
            var filePath = Path.Combine(path, key);
            if (File.Exists(filePath))
                ProcessPath(filePath);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, watch.Elapsed);
        return string.Empty;
    }
    private static void ProcessPath(string path)
    {
        // Any failure, such as unreadable JSON, an element that is not an object, or a screen with
        // no Filters object, goes to the ignored-exception handler before the write, so that file
        // stays unchanged while the other file is still processed.
        try
        {
            var json = JArray.Parse(File.ReadAllText(path));
            foreach (var obj in json.Cast<JObject>())
            {
                var screenType = (obj?.GetValue(ScreenTypeKey)?.ToString()) ?? string.Empty;
                ProcessObject(obj, screenType);
            }
            File.WriteAllText(path, json.ToString());
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    private static void ProcessObject(JObject obj, string screenType)
    {
        ProcessFilters(obj, screenType);
    }

    private static void ProcessFilters(JObject obj, string screenType)
    {
        foreach (var pair in (JObject)obj.GetValue(FiltersKey))
        {
            if (pair.Key == SystemKey)
                ProcessArray<Device>((JArray)pair.Value);
        }
    }

    private static void ProcessArray<TEntity>(JArray array) where TEntity : DataEntity
    {
        // An absent or empty array is left alone; otherwise all items go, but an empty array stays
        // under the System key.
        if (array == null || array.Count == 0) { return; }
        array.RemoveAll();
    }
}
