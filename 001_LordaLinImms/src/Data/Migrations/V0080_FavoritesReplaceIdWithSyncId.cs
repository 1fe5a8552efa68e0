/*
 * Converts the row Ids stored in saved recent and favorite screens into SyncIds read from the
 * database. ProvideScript locates the ScreenSettings folder beside the database file and passes
 * each existing list file to ProcessPath, which reads each entry's $type and sends the entry
 * through ProcessObject. ProcessObject runs three steps: the sidebar selection, the filter arrays
 * and, for drawing screens, the set of drawings. Each step picks an entity class from the screen
 * type or filter name and uses that class name as the table for GetSyncId. The rewritten array
 * replaces the file, and the script returns no SQL.
 */
using System.Diagnostics;
using DbUp.Engine;
using DynamicData;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Data.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Data.Migrations;

public class V0080_FavoritesReplaceIdWithSyncId : IScript
{
    /// <summary>
    /// Holds the screen's type name as written in the JSON. The screen checks below look for the
    /// view-model names further down inside this text.
    /// </summary>
    private const string ScreenTypeKey = "$type";
    private const string SidebarIdKey = "SidebarId";
    private const string FiltersKey = "Filters";
    private const string DrawingInSetIdsKey = "DrawingInSetIds";
    private const string DrawingInSetSyncIdsKey = "DrawingInSetSyncIds";
    /// <summary>
    /// These filter keys are compared exactly, spaces and case included, against the property names
    /// inside each Filters object.
    /// </summary>
    private const string ContractKey = "Contract";
    private const string LocationKey = "Location";
    private const string StatusKey = "Status";
    private const string PriorityKey = "Priority";
    private const string CategoryKey = "Category";
    private const string NameKey = "Name";
    private const string SystemKey = "System";
    private const string AssigneeKey = "Assignee";
    private const string AssignedToKey = "Assigned To";
    private const string TypeKey = "Type";
    private const string SymptomKey = "Issue";
    private const string TemplateKey = "Task Template";
    private const string UpdatedByKey = "Updated By";
    private const string CompletedByKey = "Completed By";
    private const string ManufacturerKey = "Manufacturer";
    private const string ModelKey = "Model";
    private const string ConditionCodeKey = "Condition Code";
    private const string WorkTicketKey = "Work Ticket";

    /// <summary>
    /// Each screen fragment is found by ordinal, case-sensitive substring search in the $type text,
    /// and the first matching branch wins. None of these fragments occurs inside another's name, so
    /// each screen matches at most one branch.
    /// </summary>
    private const string AssetListKey = "AssetListViewModel";
    private const string CaseListKey = "CaseListViewModel";
    private const string PlansAndPermitsListKey = "PlansAndPermitsListViewModel";
    private const string IssueListKey = "IssuesListViewModel";
    private const string PreventiveMaintenanceListKey = "PreventiveMaintenanceListViewModel";
    private const string DeviceListKey = "DeviceListViewModel";
    private const string DrawingKey = "DrawingViewModel";
    private const string DeviceTaskListKey = "DeviceTaskListViewModel";
    private const string CaseTaskListKey = "CaseTaskListViewModel";
    private const string WorkTicketTaskListKey = "WorkTicketTaskListViewModel";
    private const string WorkTicketListKey = "WorkTicketListViewModel";

    private const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";

    private readonly ILogger logger = Logging.GetLogger<V0080_FavoritesReplaceIdWithSyncId>();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // The command serves only to reach the SQLite connection, whose DataSource path gives the
        // session folder.
        using var command = dbCommandFactory();
        var connection = (SqliteConnection)command.Connection;
        var sessionPath = Path.GetDirectoryName(connection.DataSource);
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // A missing or null folder path ends the script with nothing changed and without the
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
            // Any exception thrown while processing an entry lands in the catch below. That file
            // is then left unwritten, even if earlier entries were already converted in memory.
            var jsonArray = JArray.Parse(File.ReadAllText(path));

            //iterate over json array
            foreach (JObject obj in jsonArray)
            {
                var screenTypeToken = obj.GetValue(ScreenTypeKey);
                // An entry without $type gets an empty screen type, which matches no screen check,
                // so only its filters are converted.
                ProcessObject(obj, screenTypeToken?.ToString() ?? string.Empty, dbCommandFactory);
            }

            File.WriteAllText(path, jsonArray.ToString());
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
        }
    }

    private void ProcessObject(JObject obj, string screenType, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // The three steps touch different keys (SidebarId, Filters and DrawingInSetIds), so their
        // order does not change the result.
        ProcessSideBarItem(obj, screenType, dbCommandFactory);
        ProcessFilters(obj, screenType, dbCommandFactory);
        ProcessDrawings(obj, screenType, dbCommandFactory);
    }

    private void ProcessSideBarItem(JObject obj, string screenType, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // A screen that matches none of these fragments keeps its SidebarId unchanged.
        if (screenType.Contains(AssetListKey))
        {
            ProcessSidebarObject<Asset>(obj, SidebarIdKey, dbCommandFactory);
        }
        else if (
            screenType.Contains(CaseListKey) ||
            screenType.Contains(PlansAndPermitsListKey) ||
            screenType.Contains(IssueListKey) ||
            screenType.Contains(PreventiveMaintenanceListKey))
        {
            ProcessSidebarObject<SR>(obj, SidebarIdKey, dbCommandFactory);
        }
        else if (screenType.Contains(DeviceListKey))
        {
            ProcessSidebarObject<Device>(obj, SidebarIdKey, dbCommandFactory);
        }
        else if (screenType.Contains(DeviceTaskListKey) ||
            screenType.Contains(WorkTicketTaskListKey) ||
            screenType.Contains(CaseTaskListKey))
        {
            ProcessSidebarObject<ImmsTask>(obj, SidebarIdKey, dbCommandFactory);
        }
        else if (screenType.Contains(WorkTicketListKey))
        {
            ProcessSidebarObject<WT>(obj, SidebarIdKey, dbCommandFactory);
        };
    }

    private void ProcessFilters(JObject obj, string screenType, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        // The Filters value must be an object. If it is missing, the null cast makes the loop
        // throw, and ProcessPath's catch then leaves the whole file unwritten. Filter names not
        // listed below pass through unchanged, and each listed value must be an array.
        var properties = (JObject)obj.GetValue(FiltersKey)!;
        foreach (var item in properties)
        {
            switch (item.Key)
            {
                case ContractKey:
                    ProcessArray<Contract>((JArray)item.Value!, dbCommandFactory);
                    break;
                case LocationKey:
                    ProcessArray<Location>((JArray)item.Value!, dbCommandFactory);
                    break;
                case StatusKey:
                    // The check ignores case, so a type name spelled "Task" or "task" is
                    // skipped.
                    if (screenType.Contains("task", StringComparison.OrdinalIgnoreCase))
                    {
                        // The continue moves straight on to the next filter, so task screens keep
                        // their original Status Ids.
                        continue;
                    }

                    ProcessArray<EntityState>((JArray)item.Value!, dbCommandFactory);
                    break;
                case PriorityKey:
                    ProcessArray<Priority>((JArray)item.Value!, dbCommandFactory);
                    break;
                case CategoryKey:
                    ProcessArray<EntityCategory>((JArray)item.Value!, dbCommandFactory);
                    break;
                case SystemKey:
                    ProcessArray<Device>((JArray)item.Value!, dbCommandFactory);
                    break;
                // Four person-related filters (Assignee, Assigned To, Updated By and Completed By)
                // all resolve against the Person table.
                case AssigneeKey:
                    ProcessArray<Person>((JArray)item.Value!, dbCommandFactory);
                    break;
                case AssignedToKey:
                    ProcessArray<Person>((JArray)item.Value!, dbCommandFactory);
                    break;
                case UpdatedByKey:
                    ProcessArray<Person>((JArray)item.Value!, dbCommandFactory);
                    break;
                case CompletedByKey:
                    ProcessArray<Person>((JArray)item.Value!, dbCommandFactory);
                    break;
                case TypeKey:
                    ProcessArray<DeviceType>((JArray)item.Value!, dbCommandFactory);
                    break;
                case SymptomKey:
                    ProcessArray<Symptom>((JArray)item.Value!, dbCommandFactory);
                    break;
                case TemplateKey:
                    ProcessArray<TaskTemplateType>((JArray)item.Value!, dbCommandFactory);
                    break;
                case ManufacturerKey:
                    ProcessArray<Organization>((JArray)item.Value!, dbCommandFactory);
                    break;
                case ModelKey:
                    ProcessArray<AssetModel>((JArray)item.Value!, dbCommandFactory);
                    break;
                case ConditionCodeKey:
                    ProcessArray<AssetConditionCode>((JArray)item.Value!, dbCommandFactory);
                    break;
                case WorkTicketKey:
                    ProcessArray<Entities.WT>((JArray)item.Value!, dbCommandFactory);
                    break;
            }
        }
    }

    private void ProcessDrawings(JObject obj, string screenType, Func<System.Data.IDbCommand> dbCommandFactory)
    {
        if (!screenType.Contains(DrawingKey))
        {
            return;
        }

        // The value read here still holds row Ids; ProcessArray turns them into SyncIds.
        var drawingSyncIdsArray = obj.GetValue(DrawingInSetIdsKey);

        if (drawingSyncIdsArray == default)
        {
            return;
        }

        // The array is detached, converted, and then re-added under DrawingInSetSyncIds. As a
        // result the old key disappears and the converted values appear under the new one.
        obj.Remove(DrawingInSetIdsKey);

        ProcessArray<Drawing>((JArray)drawingSyncIdsArray, dbCommandFactory);
        obj.Add(DrawingInSetSyncIdsKey, drawingSyncIdsArray);
    }

    private void ProcessSidebarObject<TEntity>(JObject obj, string key, Func<System.Data.IDbCommand> dbCommandFactory)
        where TEntity : DataEntity
    {
        if (obj == default)
        {
            return;
        }

        // An Id that is missing, non-numeric, zero or negative leaves the property as it is.
        var idString = obj.GetValue(key)?.ToString() ?? string.Empty;

        if (long.TryParse(idString, out var id) && id > 0)
        {
            try
            {
                // Removing first lets Add put the new value under the same name, since Add throws
                // on an existing one. If GetSyncId throws after the removal, the entry is left
                // without SidebarId.
                obj.Remove(key);
                obj.Add(key, GetSyncId(dbCommandFactory, typeof(TEntity).Name, id));
            }
            catch (Exception e)
            {
                ExceptionHandler.OnIgnoredException(e);
            }
        }
    }

    /// <summary>
    /// Replaces the elements of the array in place with SyncIds of TEntity rows. Elements are read
    /// as strings, so numbers and numeric strings both parse. Non-numeric, zero or negative entries
    /// are dropped, as are those whose lookup throws, while a missing row gives 0. For example,
    /// ["12", "x", 0, 34] becomes [SyncId of 12, SyncId of 34], with 0 in place of the first value
    /// if row 12 does not exist.
    /// </summary>
    private void ProcessArray<TEntity>(JArray array, Func<System.Data.IDbCommand> dbCommandFactory) where TEntity : DataEntity
    {
        if (array == default || array.Count == 0)
        {
            return;
        }

        var list = new List<JToken>();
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

        // Clearing and refilling the same JArray keeps it attached to its parent, so a filter
        // array stays under its key without being added again.
        array.RemoveAll();
        array.AddRange(list);
    }

    private long GetSyncId(Func<System.Data.IDbCommand> readCommandFactory, string table, long id)
    {
        using var readCommand = readCommandFactory();
        // The table name comes from the entity class name and goes into the SQL text, while the Id
        // is bound to the @0 parameter.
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
