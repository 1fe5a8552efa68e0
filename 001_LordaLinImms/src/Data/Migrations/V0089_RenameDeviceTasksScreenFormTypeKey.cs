/*
 * Renames the "Forms" filter to "All Tasks" in saved device task list screens. ProvideScript
 * locates the RecentScreens and FavoriteScreens files under ScreenSettings next to the SQLite
 * database. ProcessPath keeps only the array objects whose $type contains DeviceTaskListViewModel,
 * and ProcessObject moves the Forms value to the new key inside that object's Filters. Each file
 * is rewritten as a whole after all its objects are handled.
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

public class V0089_RenameDeviceTasksScreenFormTypeKey : IScript
{
    const string ScreenTypeKey = "$type";
    const string FiltersKey = "Filters";
    const string OldFormTypeKey = "Forms";
    const string NewFormTypeKey = "All Tasks";
    private const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";
    private readonly ILogger logger = Logging.GetLogger<V0089_RenameDeviceTasksScreenFormTypeKey>();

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
        // An error anywhere in a file goes to the ignored-exception handler and skips the write,
        // so a file is either fully updated or left as it was.
        try
        {
            var json = JArray.Parse(File.ReadAllText(path));
            foreach (var obj in json.Cast<JObject>()
                         .Where(o => ((o?.GetValue(ScreenTypeKey))?.ToString() ?? string.Empty)
                             .Contains("DeviceTaskListViewModel")))
            {
                ProcessObject(obj, dbCommandFactory);
            }
            File.WriteAllText(path, json.ToString());
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    private static void ProcessObject(JObject obj, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        var filters = (JObject)obj.GetValue(FiltersKey);
        foreach (var pair in filters)
        {
            if (pair.Key != OldFormTypeKey) continue;
            // The old key is removed first and the value is added under the new name, which puts
            // it at the end of Filters; if "All Tasks" already exists, Add throws and the file is
            // not written.
            filters.Remove(OldFormTypeKey);
            filters.Add(NewFormTypeKey, pair.Value);
            // Filters has just been changed, so the loop stops here rather than continuing to
            // enumerate a modified collection.
            break;
        }
    }
}
