/*
 * Rewrites the saved recent and favorite screen lists that sit beside the database, so each device
 * container in them also records the SyncId of its system row and its drawing row. ProvideScript
 * finds the ScreenSettings folder from the connection's data source and hands each existing file
 * to ProcessPath. ProcessPath parses the JSON array and passes two containers from each entry to
 * ProcessObject: the top-level DeviceContainer and the one nested in DeviceListParameter. It then
 * writes the array back. ProcessObject reads SyncIds through GetSyncId and keeps them in two
 * dictionaries that are shared across both files while the instance lives. No SQL is returned; all
 * the work happens on the files.
 */
using System.Diagnostics;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Data.Migrations;

public class V0076_FavoritesAddSystemSyncIdAndDrawingSyncId : IScript
{
    private const string SystemIdKey = "SystemId";
    private const string SystemSyncIdKey = "SystemSyncId";
    private const string DrawingIdKey = "DrawingId";
    private const string DrawingSyncIdKey = "DrawingSyncId";
    private const string DeviceContainerKey = "DeviceContainer";
    private const string DeviceListParameterKey = "DeviceListParameter";
    private const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";

    private readonly ILogger logger = Logging.GetLogger<V0076_FavoritesAddSystemSyncIdAndDrawingSyncId>();

    /// <summary>
    /// Maps a Device row Id to the first SyncId read for it. TryAdd keeps that first value, so
    /// every container that names the same system receives the same number.
    /// </summary>
    private Dictionary<long, long> systemIdsDictionary = new();
    /// <summary>
    /// Same as the system map, but keyed by Drawing row Id.
    /// </summary>
    private Dictionary<long, long> drawingIdsDictionary = new();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // The command serves only to reach the SQLite connection, whose DataSource file path gives
        // the session folder. The command is disposed when the method returns.
        using var command = dbCommandFactory();
        var connection = (SqliteConnection)command.Connection;
        var sessionPath = Path.GetDirectoryName(connection.DataSource);
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // A missing folder, or a null path, ends the script with nothing changed and without the
        // completion log.
        if (!Directory.Exists(sessionPath))
        {
            return string.Empty;
        }

        var screenSettingsPath = Path.Combine(sessionPath, "ScreenSettings");
        foreach (var path in (ReadOnlySpan<string>)["RecentScreens", "FavoriteScreens"])
        {
            var filePath = Path.Combine(screenSettingsPath, path);
            if (File.Exists(filePath))
            {
                ProcessPath(filePath, dbCommandFactory);
            }
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);

        return string.Empty;
    }

    private void ProcessPath(string path, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        try
        {
            // Any failure in this block lands in the catch below, for example invalid JSON or an
            // array element that isn't an object. The file is then left as it was, because the
            // write is never reached.
            var jsonArray = JArray.Parse(File.ReadAllText(path));

            //iterate over json array
            foreach (JObject obj in jsonArray)
            {
                var container = obj.GetValue(DeviceContainerKey);
                ProcessObject((JObject?)container, dbCommandFactory);

                var param = (JObject?)obj.GetValue(DeviceListParameterKey);
                if (param != default)
                {
                    container = param.GetValue(DeviceContainerKey);
                    ProcessObject((JObject?)container, dbCommandFactory);
                }
            }

            // The whole array is written back, including containers that gained no keys.
            File.WriteAllText(path, jsonArray.ToString());
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
        }
    }

    private void ProcessObject(JObject? obj, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        if (obj == default)
        {
            return;
        }

        var systemIdString = obj.GetValue(SystemIdKey)?.ToString() ?? string.Empty;

        // An Id that is missing, not a number, zero or negative adds nothing. For example, "57"
        // parses to 57 and is looked up, while "0" is skipped.
        if (long.TryParse(systemIdString, out var systemId) && systemId > 0)
        {
            // Containers that already carry SystemSyncId are left untouched, so a second run over
            // the same file adds nothing.
            if (obj.GetValue(SystemSyncIdKey) == default)
            {
                try
                {
                    // If the query throws, no key is added and processing moves on. A missing row
                    // stores and writes 0.
                    systemIdsDictionary.TryAdd(systemId, GetSyncId(dbCommandFactory, "Device", systemId));
                    obj.Add(SystemSyncIdKey, systemIdsDictionary[systemId]);
                }
                catch (Exception e)
                {
                    ExceptionHandler.OnIgnoredException(e);
                }
            }
        }

        var drawingSyncId = obj.GetValue(DrawingSyncIdKey);

        // Here the existing-key test comes before DrawingId is parsed, the reverse of the system
        // check, with the same outcome.
        if (drawingSyncId == default)
        {
            var drawingIdString = obj.GetValue(DrawingIdKey)?.ToString() ?? string.Empty;

            if (long.TryParse(drawingIdString, out var drawingId) && drawingId > 0)
            {
                try
                {
                    drawingIdsDictionary.TryAdd(drawingId, GetSyncId(dbCommandFactory, "Drawing", drawingId));
                    obj.Add(DrawingSyncIdKey, drawingIdsDictionary[drawingId]);
                }
                catch (Exception e)
                {
                    ExceptionHandler.OnIgnoredException(e);
                }
            }
        }
    }

    private long GetSyncId(Func<System.Data.IDbCommand> readCommandFactory, string table, long id)
    {
        using var readCommand = readCommandFactory();
        readCommand.CommandText = $"SELECT {SyncIdColumn} FROM {table} WHERE {IdColumn} = @0";
        var parameter = readCommand.CreateParameter();
        parameter.ParameterName = "@0";
        parameter.Value = id;
        readCommand.Parameters.Add(parameter);
        var syncIdObj = readCommand.ExecuteScalar();
        // When no row matches, ExecuteScalar returns null and the method gives 0. Any other result
        // must be a boxed long for the cast to succeed.
        return syncIdObj != default ? (long)syncIdObj : 0L;
    }
}
