/*
 * Empties the System filter array in every screen stored in the RecentScreens and FavoriteScreens
 * files kept under ScreenSettings beside the SQLite database. ProcessPath treats each array
 * element as a screen object, whatever its $type. ProcessFilters looks through that screen's
 * Filters object for the System entry, and ProcessArray removes all of that array's items, leaving
 * an empty array in place.
 */
using System;
using System.IO;
using DbUp.Engine;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
// ReSharper disable InconsistentNaming

namespace LordaLin.Imms.Data.Migrations;

public class V0094_ClearSystemIdsScreenSetting : IScript
{
    const string FiltersKey = "Filters";
    const string SystemKey = "System";
    private readonly ILogger logger = Logging.GetLogger<V0094_ClearSystemIdsScreenSetting>();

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
                ProcessPath(filePath);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, watch.Elapsed);
        return string.Empty;
    }
    private static void ProcessPath(string path)
    {
        try
        {
            var json = JArray.Parse(File.ReadAllText(path));
            // Every element is cast to JObject; a non-object element, or a screen without Filters,
            // throws, and the catch below leaves the file unwritten.
            foreach (var obj in json)
            {
                ProcessObject((JObject)obj);
            }
            File.WriteAllText(path, json.ToString());
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
    private static void ProcessObject(JObject obj)
    {
        ProcessFilters(obj);
    }
    private static void ProcessFilters(JObject obj)
    {
        foreach (var pair in (JObject)obj.GetValue(FiltersKey))
        {
            if (pair.Key == SystemKey)
                ProcessArray<Device>((JArray)pair.Value);
        }
    }


    private static void ProcessArray<TEntity>(JArray array) where TEntity : DataEntity
    {
        // A null or empty array needs no change; otherwise all items go, but the System key keeps
        // an empty array.
        if (array == null || array.Count == 0) { return; }
        array.RemoveAll();
    }
}
