/*
 * Adds WorkTicketSyncId and CaseSyncId to saved task list screens that carry only the matching
 * WorkTicketId or CaseId. ProvideScript finds the RecentScreens and FavoriteScreens files under
 * ScreenSettings beside the SQLite database, and ProcessPath picks the array objects whose $type
 * contains BaseTaskListViewModel. ProcessObject decides which keys to add, and GetSyncId reads
 * each SyncId by Id from the WT or SR table through the same command factory. Files are rewritten
 * whole, and a failure leaves a file as it was.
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

public class V0090_FavoriteEntityTasksReplaceEntityIdsWithSyncIds : IScript
{
    const string ScreenTypeKey = "$type";
    const string WorkTicketIdKey = "WorkTicketId";
    const string WorkTicketSyncIdKey = "WorkTicketSyncId";
    const string CaseIdKey = "CaseId";
    const string CaseSyncIdKey = "CaseSyncId";
    private const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";
    private readonly ILogger logger = Logging.GetLogger<V0090_FavoriteEntityTasksReplaceEntityIdsWithSyncIds>();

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
            foreach (var obj in json.Cast<JObject>()
                         .Where(o => ((o?.GetValue(ScreenTypeKey))?.ToString() ?? string.Empty)
                             .Contains("BaseTaskListViewModel")))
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

    private void ProcessObject(JObject obj, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // A sync id is added only when that key is absent and the Id value parses as a number
        // above 0, so a second run never replaces an existing one. For example, WorkTicketId 42
        // leads to a lookup of Id 42 in WT.
        if (obj.GetValue(WorkTicketSyncIdKey) == null && long.TryParse((obj.GetValue(WorkTicketIdKey))?.ToString() ?? string.Empty, out long workTicketSyncId) && workTicketSyncId > 0L)
        {
            obj.Add(WorkTicketSyncIdKey, GetSyncId(dbCommandFactory, "WT", workTicketSyncId));
        }
        if (obj.GetValue(CaseSyncIdKey) == null && long.TryParse((obj.GetValue(CaseIdKey))?.ToString() ?? string.Empty, out long caseSyncId) && caseSyncId > 0L)
        {
            obj.Add(CaseSyncIdKey, GetSyncId(dbCommandFactory, "SR", caseSyncId));
        }
    }
    private long GetSyncId(Func<System.Data.IDbCommand> readCommandFactory, string table, long id)
    {
        using var dbCommand = readCommandFactory();
        dbCommand.CommandText = $"SELECT {SyncIdColumn} FROM {table} WHERE {IdColumn} = @0";
        var parameter = dbCommand.CreateParameter();
        parameter.ParameterName = "@0";
        parameter.Value = id;
        dbCommand.Parameters.Add(parameter);
        return dbCommand.ExecuteScalar() is { } value ? (long)value : 0L;
    }
}
