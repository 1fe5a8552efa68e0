/*
 * Converts the SelectedAssemblies list of each saved drawing screen from Device row Ids to Device
 * SyncIds. ProvideScript locates the ScreenSettings folder next to the database file and passes
 * each existing recent or favorite screen file to ProcessPath. ProcessPath sends only entries
 * whose $type names the drawing view model to ProcessObject, then writes the whole array back.
 * ProcessObject hands the list to ProcessArray, which queries each Id through GetSyncId. No SQL is
 * returned.
 */
using System.Diagnostics;
using DbUp.Engine;
using DynamicData;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Data.Migrations;

public class V0082_FavoritesReplaceSelectedAssemblyIdsWithSyncIds : IScript
{
    private const string ScreenTypeKey = "$type";
    private const string SelectedAssembliesKey = "SelectedAssemblies";

    private const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";

    private readonly ILogger logger = Logging.GetLogger<V0082_FavoritesReplaceSelectedAssemblyIdsWithSyncIds>();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // The command serves only to reach the SQLite connection, whose DataSource path gives the
        // session folder.
        using var command = dbCommandFactory();
        var connection = (SqliteConnection)command.Connection;
        var sessionPath = Path.GetDirectoryName(connection.DataSource);
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // A missing or null folder path ends the script without changes or the completion log.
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
            // Any exception thrown here goes to the catch below, and the file is then not
            // rewritten.
            var jsonArray = JArray.Parse(File.ReadAllText(path));

            //iterate over json array
            foreach (JObject obj in jsonArray)
            {
                var screenType = obj.GetValue(ScreenTypeKey)?.ToString() ?? string.Empty;

                // This is a case-sensitive substring match on the type text. Entries for other
                // screens are written back unchanged.
                if (!screenType.Contains("DrawingViewModel"))
                {
                    continue;
                }

                ProcessObject(obj, dbCommandFactory);
            }

            File.WriteAllText(path, jsonArray.ToString());
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
        }
    }

    private void ProcessObject(JObject obj, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        var selectedAssembliesSyncIdsArray = obj.GetValue(SelectedAssembliesKey);

        if (selectedAssembliesSyncIdsArray == default)
        {
            return;
        }

        // Detaching the array and re-adding it under the same name moves SelectedAssemblies to the
        // end of the object's properties. The array itself is refilled in place by ProcessArray.
        obj.Remove(SelectedAssembliesKey);

        ProcessArray<Device>((JArray)selectedAssembliesSyncIdsArray, dbCommandFactory);
        obj.Add(SelectedAssembliesKey, selectedAssembliesSyncIdsArray);
    }

    private void ProcessArray<TEntity>(JArray array, Func<System.Data.IDbCommand> dbCommandFactory) where TEntity : DataEntity
    {
        if (array == default || array.Count == 0)
        {
            return;
        }

        var list = new List<JToken>();
        // Elements are read as strings, so 15 and "15" both parse. Entries that fail to parse, are
        // zero or negative, or whose lookup throws are dropped, and a missing Device row becomes
        // 0.
        var ids = array.ToObject<string[]>();

        foreach (var item in ids!)
        {
            if (long.TryParse(item, out var id) && id > 0)
            {
                try
                {
                    list.Add(GetSyncId(dbCommandFactory, typeof(TEntity).Name, id));
                }
                catch (Exception e)
                {
                    ExceptionHandler.OnIgnoredException(e);
                }
            }
        }

        array.RemoveAll();
        array.AddRange(list);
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
        // must unbox as a long.
        return syncIdObj != default ? (long)syncIdObj : 0L;
    }
}
