/*
 * Moves device-related fields in the saved screen lists into a nested DeviceContainer object, as a
 * DbUp script that runs no SQL. ProvideScript finds the session folder from the SQLite database
 * location and hands it to Execute. Execute rewrites the RecentScreens and FavoriteScreens files
 * when they exist. Each top-level entry, and any DeviceListParameter object inside it, is reshaped
 * by ProcessObject. If a file fails to parse or migrate, the error goes to the ignored-exception
 * handler and that file is left unwritten.
 */
using System.Data;
using System.Diagnostics;
using System.IO;

using LordaLin.Imms.Diagnostics;

using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

using DbUp.Engine;

using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Data.Migrations;

public class V0031_DeviceContainer : IScript
{
    private readonly ILogger logger = Logging.GetLogger<V0031_DeviceContainer>();

    private const string SystemIdKey = "SystemId";
    private const string SystemNameKey = "SystemName";
    private const string SystemPathKey = "SystemPath";
    private const string HasDrawingsKey = "HasDrawings";

    private const string DrawingIdKey = "DrawingId";
    private const string DrawingNameKey = "DrawingName";

    private const string NameKey = "Name";

    private const string DeviceContainerKey = "DeviceContainer";
    private const string DeviceListParameterKey = "DeviceListParameter";

    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        using var dbCommand = dbCommandFactory.Invoke();
        // The session folder is the directory holding the SQLite database file; returning an empty
        // script means DbUp runs no SQL and just records the migration.
        Execute(Path.GetDirectoryName(((SqliteConnection)dbCommand.Connection!).DataSource)!);
        return string.Empty;
    }

    private void Execute(string sessionPath)
    {
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing " + GetType().Name + " ...");

        // A missing session folder ends the run quietly, with no completion log.
        if (!Directory.Exists(sessionPath)) return;

        var screenSettingsPath = Path.Combine(sessionPath, "ScreenSettings");
        foreach (var screenSettingsFileName in new[] { "RecentScreens", "FavoriteScreens" })
        {
            var filePath = Path.Combine(screenSettingsPath, screenSettingsFileName);
            if (File.Exists(filePath))
            {
                ProcessPath(filePath);
            }
        }

        logger.LogInformation($"{GetType().Name} completed. Elapsed: {stopwatch.Elapsed}");
    }

    private void ProcessPath(string path)
    {
        try
        {
            var root = JArray.Parse(File.ReadAllText(path));

            // The cast expects every array element to be an object, so any other element throws
            // and stops the whole file from being written.
            foreach (JObject obj in root)
            {
                ProcessObject(obj);

                var pars = obj.GetValue(DeviceListParameterKey);
                if (pars is not null)
                {
                    ProcessObject((JObject)pars);
                }
            }

            // Writing happens only after all entries succeed, so a failure part way through leaves
            // the original file on disk unchanged.
            File.WriteAllText(path, root.ToString());
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
        }
    }

    private void ProcessObject(JObject obj)
    {
        var container = new JObject();
        // Every processed object gets a DeviceContainer, left empty when the checks below fail;
        // JObject.Add throws if the property already exists, so a file that was already migrated
        // is skipped through the catch.
        obj.Add(new JProperty(DeviceContainerKey, container));

        var systemId = obj.GetValue(SystemIdKey);
        var systemIdStr = systemId?.ToString() ?? string.Empty;
        var systemPath = obj.GetValue(SystemPathKey);
        var hasDrawings = obj.GetValue(HasDrawingsKey);

        // Fields move only if SystemId parses to a positive long and SystemPath and HasDrawings
        // are both present: "42" moves, but "0" or "abc" leaves the object with an empty
        // container.
        if (systemId is not null &&
            long.TryParse(systemIdStr, out var systemIdLong) && systemIdLong > 0L &&
            systemPath is not null && hasDrawings is not null)
        {
            obj.Remove(SystemIdKey);
            obj.Remove(SystemPathKey);
            obj.Remove(HasDrawingsKey);

            container.Add(SystemIdKey, systemId);
            // The old SystemPath value is stored under the SystemName key.
            container.Add(SystemNameKey, systemPath);
            container.Add(HasDrawingsKey, hasDrawings);

            var drawingId = obj.GetValue(DrawingIdKey);
            if (drawingId is not null)
            {
                obj.Remove(DrawingIdKey);
                container.Add(DrawingIdKey, drawingId);

                var name = obj.GetValue(NameKey);
                if (name is not null)
                {
                    // Name is copied rather than moved, so it stays on the outer object as well.
                    container.Add(DrawingNameKey, name);
                }
            }
        }
    }
}
