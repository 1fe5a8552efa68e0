/*
 * Sorts the caller's export items into titled tables for a drawing export. Execute validates the
 * input, then picks one grouping path. If a custom coloring option is set, it groups by coloring
 * group. Otherwise it switches on the current work activity type: all items grouped by state,
 * device state status, or task-template status. The state and task-template paths get device id
 * sets from inherited query helpers and load extra values from the database in chunks. They write
 * EffectiveTime, UnitsEstimate and UnitOfMeasure straight onto the item instances that the
 * returned tables hold.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.PdfGenerator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetDrawingExportItemTableListAction : DeviceListAction, Data.IDataAction<IList<ExportItemTable>>
{
    private const string TypeName = nameof(GetDrawingExportItemTableListAction);

    #region Fields

    private readonly ILogger logger = Logging.GetLogger<GetDrawingExportItemTableListAction>();

    #endregion

    #region Properties

    /// <summary>
    /// Required input: Execute throws when it is null. The returned tables reference these same
    /// instances, and some of their properties are overwritten while the tables are built.
    /// </summary>
    public HashSet<ExportItem>? ItemModels { get; init; }

    /// <summary>
    /// Only whether this is null is checked here. Any non-null value routes Execute to the custom
    /// coloring grouping and skips the database entirely.
    /// </summary>
    public DrawingCustomColoringOption? ColoringOption { get; init; }

    /// <summary>
    /// The first element supplies the device ids and per-device colors. The coloring group id is
    /// also used as an index into this list to find each table's name and color.
    /// </summary>
    public List<DrawingCustomColoringValueModel>? ColoringValueModels { get; init; }

    #endregion

    #region Members

    public async Task<IList<ExportItemTable>> Execute(Data.DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // A null set is a usage error, while an empty set below just yields an empty list without
        // the completion log entry.
        if (ItemModels == null) throw new InvalidOperationException("Models");

        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var itemTables = new List<ExportItemTable>();

        if (ItemModels.Count == 0) return itemTables;

        // Custom coloring takes precedence over the work activity type. The completion entry is
        // logged before the tables are built, so its elapsed time does not include that work.
        if (ColoringOption is not null)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

            return GetItemTablesForCustomColoring();
        }

        // Any work activity type not handled here throws ArgumentOutOfRangeException.
        itemTables = WorkActivity.GetWorkActivityType() switch
        {
            WorkActivity.Type.All => GetItemTablesForAll(),
            WorkActivity.Type.State => await GetItemTablesForStateAsync(dc, ct),
            WorkActivity.Type.StateTaskTemplate => await GetItemTablesForStateTaskTemplateAsync(dc, ct),
            WorkActivity.Type.TaskTemplate => await GetItemTablesForTaskTemplateAsync(dc, ct),
            _ => throw new ArgumentOutOfRangeException()
        };

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        return itemTables;
    }

    private List<ExportItemTable> GetItemTablesForAll()
    {
        var itemTables = new List<ExportItemTable>();

        // Items are grouped by their State object and the groups are ordered by that state's Order
        // value.
        var groups = ItemModels!
            .GroupBy(it => it.State)
            .OrderBy(it => it.Key?.Order);

        foreach (var group in groups)
        {
            var itemList = group.ToList();
            if (itemList.Count == 0) continue;

            itemTables.Add(new()
            {
                Title = $"{itemList.First().State?.Name} ({itemList.Count})",
                Table = itemList
            });
        }

        return itemTables;
    }

    private async Task<List<ExportItemTable>> GetItemTablesForStateAsync(DbContext dc, CancellationToken ct)
    {
        // allDeviceIds is the wider set and deviceIds is derived from it. The ready and not-ready
        // lookups take both sets, while the completed lookup takes only deviceIds.
        var allDeviceIds = await GetMachineIdsForStateAsync(dc, ct);

        var deviceIds = await GetDeviceIdsForStateAsync(dc, allDeviceIds, ct);

        var itemTables = new List<ExportItemTable>();

        var readyDeviceIds = (await GetReadyStateDeviceIdsAsync(dc, allDeviceIds, deviceIds, ct)).ToHashSet();
        var readyList = ItemModels!.Where(it => readyDeviceIds.Contains(it.Id)).ToList();
        // Tables come out in a fixed order (ready, complete, not ready), and each is added only
        // when it has at least one item.
        if (readyList.Any())
        {
            itemTables.Add(new()
            {
                Title = $"{AppResources.ReadyToStart} ({readyList.Count})",
                Table = readyList,
            });
        }

        var completedDeviceIds = (await GetCompletedStateDeviceIdsAsync(dc, deviceIds, ct)).ToHashSet();
        var completedList = ItemModels.Where(it => completedDeviceIds.Contains(it.Id)).ToList();
        if (completedList.Count > 0)
        {
            // Maps device id to its latest DeviceUpdate EffectiveTime and is filled chunk by
            // chunk, because the id set is split with SqliteParameterChunker before it is used in
            // the query.
            var dict = new Dictionary<long, DateTime?>();
            foreach (var chunk in SqliteParameterChunker.Chunk(completedDeviceIds))
            {
                ct.ThrowIfCancellationRequested();
                // A read-only, untracked query that takes, for each device, the maximum
                // EffectiveTime among its updates.
                var deviceUpdates = await dc.Set<Data.Entities.DeviceUpdate>()
                    .AsNoTracking()
                    .Where(it => it.DeviceId.HasValue && chunk.Contains(it.DeviceId.Value))
                    .GroupBy(it => it.DeviceId!.Value)
                    .Select(group => new
                    {
                        DeviceId = group.Key,
                        EffectiveTime = group.Max(update => update.EffectiveTime)
                    })
                    .ToDictionaryAsync(update => update.DeviceId, update => update.EffectiveTime, ct);

                foreach (var kv in deviceUpdates)
                {
                    dict[kv.Key] = kv.Value;
                }
            }

            completedList.ForEach(it =>
            {
                // Items with no DeviceUpdate row keep whatever EffectiveTime they already had.
                if (dict.TryGetValue(it.Id, out var effectiveTime))
                {
                    it.EffectiveTime = effectiveTime;
                }
            });
            itemTables.Add(new()
            {
                ShowCompletedColumn = true,
                Title = $"{AppResources.Complete} ({completedList.Count})",
                Table = completedList,
            });
        }

        var notReadyDeviceIds = (await GetNotReadyStateDeviceIdsAsync(dc, allDeviceIds, deviceIds, ct)).ToHashSet();
        var notReadyList = ItemModels.Where(it => notReadyDeviceIds.Contains(it.Id)).ToList();
        if (notReadyList.Count > 0)
        {
            itemTables.Add(new()
            {
                Title = $"{AppResources.NotReady} ({notReadyList.Count})",
                Table = notReadyList
            });
        }

        return itemTables;
    }

    private async Task<List<ExportItemTable>> GetItemTablesForStateTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        // Both task-template paths differ only in which task ids they start from: state-bound
        // templates here, templates without a state below.
        var taskIds = await GetStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateItemTablesAsync(dc, taskIds, ct);
    }

    private async Task<List<ExportItemTable>> GetItemTablesForTaskTemplateAsync(DbContext dc, CancellationToken ct)
    {
        var taskIds = await GetNoStateTaskTemplateTaskIdsAsync(dc, ct);

        return await GetTaskTemplateItemTablesAsync(dc, taskIds, ct);
    }

    private async Task<List<ExportItemTable>> GetTaskTemplateItemTablesAsync(DbContext dc, ICollection<long> taskIds, CancellationToken ct)
    {
        var itemTables = new List<ExportItemTable>();

        // The six status sets are queried separately, and nothing here removes overlaps. An item
        // whose id is in two sets appears in both tables.
        var readyDeviceIds = (await GetReadyStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        var inProgressDeviceIds = (await GetInProgressStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        var pausedDeviceIds = (await GetPausedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        var completedDeviceIds = (await GetCompletedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        var skippedDeviceIds = (await GetSkippedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        var notStartedDeviceIds = (await GetNotStartedStateTaskTemplateDeviceIdsAsync(dc, taskIds, ct)).ToHashSet();

        // List order fixes the order of the output tables. Only the Complete group has IsCompleted
        // set, which turns on the completed column and the completion times.
        var groups = new List<(HashSet<long> DeviceIds, string Title, bool IsCompleted)>
        {
            new(readyDeviceIds, AppResources.ReadyToStart, false),
            new(inProgressDeviceIds, AppResources.InProgress, false),
            new(pausedDeviceIds, AppResources.Paused, false),
            new(completedDeviceIds, AppResources.Complete, true),
            new(skippedDeviceIds, AppResources.Skipped, false),
            new(notStartedDeviceIds, AppResources.NotReady, false)
        };

        // Groups that match none of the export items are dropped before any task rows are loaded,
        // so an export with no matches makes no further queries.
        groups = groups
            .Where(group => ItemModels!.Any(it => group.DeviceIds.Contains(it.Id)))
            .ToList();

        if (groups.Count == 0) return itemTables;

        // The ids of all remaining groups are merged so the DeviceTask rows are loaded once and
        // then shared out per group.
        var deviceIdsToLoad = new HashSet<long>();
        foreach (var group in groups)
        {
            deviceIdsToLoad.UnionWith(group.DeviceIds);
        }

        var deviceTaskRows = new List<DeviceTaskExportRow>();
        foreach (var chunk in SqliteParameterChunker.Chunk(deviceIdsToLoad))
        {
            ct.ThrowIfCancellationRequested();
            var rows = await dc.Set<DeviceTask>()
                .AsNoTracking()
                .Where(it => it.DeviceId.HasValue &&
                             chunk.Contains(it.DeviceId.Value))
                .Select(it =>
                    new DeviceTaskExportRow(
                        it.DeviceId!.Value,
                        it.Completed,
                        it.UnitsEstimate,
                        it.UnitOfMeasure)
                )
                .ToListAsync(ct);

            deviceTaskRows.AddRange(rows);
        }

        foreach (var (deviceIds, title, isCompleted) in groups)
        {
            var itemTable = GetExportItemTable(
                deviceIds,
                title,
                isCompleted,
                deviceTaskRows.Where(row => deviceIds.Contains(row.DeviceId)).ToList()
            );
            if (itemTable != null) itemTables.Add(itemTable);
        }

        return itemTables;
    }

    private ExportItemTable? GetExportItemTable(
        HashSet<long> deviceIds,
        string title,
        bool isCompleted,
        List<DeviceTaskExportRow> deviceTaskRows)
    {
        var itemList = ItemModels!.Where(it => deviceIds.Contains(it.Id)).ToList();
        if (itemList.Count == 0) return null;

        // For completed groups, each device's EffectiveTime becomes its latest task completion
        // time. For example, tasks completed at 09:00 and 11:00 give 11:00. If all of a device's
        // Completed values are null, the result is null and overwrites the item's value.
        var effectiveTimeDict = isCompleted
            ? deviceTaskRows
                .GroupBy(row => row.DeviceId)
                .ToDictionary(group => group.Key, group => group.Max(row => row.Completed))
            : null;

        var unitsDict = GetUnitsDict(deviceTaskRows);

        itemList.ForEach(it =>
        {
            if (effectiveTimeDict is not null && effectiveTimeDict.TryGetValue(it.Id, out var effectiveTime))
            {
                it.EffectiveTime = effectiveTime;
            }

            // Items with no task rows keep their existing unit values.
            if (!unitsDict.TryGetValue(it.Id, out var unitValues))
            {
                return;
            }

            it.UnitsEstimate = unitValues.UnitsEstimate;
            it.UnitOfMeasure = unitValues.UnitOfMeasure;
        });

        // Task-template tables always show the units column, while the completed column follows
        // isCompleted.
        return new()
        {
            ShowUnitsColumn = true,
            ShowCompletedColumn = isCompleted,
            Title = $"{title} ({itemList.Count})",
            Table = itemList
        };
    }

    private List<ExportItemTable> GetItemTablesForCustomColoring()
    {
        var itemTables = new List<ExportItemTable>();
        // The first coloring value model carries the per-device color assignment used for all
        // items.
        var allModel = ColoringValueModels?.FirstOrDefault();

        if(allModel?.AllDeviceColors is not null)
        {
            // Items whose id is not in the model's DeviceIds are left out of every table. The rest
            // are grouped by their assigned GroupId in ascending order.
            var groups = ItemModels!
                .Where(it => allModel.DeviceIds.Contains(it.Id))
                .GroupBy(it => allModel.AllDeviceColors[it.Id].GroupId)
                .OrderBy(it => it.Key);

            foreach (var group in groups)
            {
                var itemList = group.ToList();
                if (itemList.Count == 0) continue;

                // GroupId is used as a position in ColoringValueModels, so group 2 takes the third
                // model. An index past the end gives null, which leaves the title with only the
                // count and no circle color.
                var coloringValueModel = ColoringValueModels!.ElementAtOrDefault(group.Key);

                itemTables.Add(new()
                {
                    Title = $"{coloringValueModel?.Name} ({itemList.Count})",
                    TitleCircleColor = coloringValueModel?.StatusArgbColor,
                    Table = itemList
                });
            }
        }

        return itemTables;
    }

    /// <summary>
    /// Keeps one (UnitsEstimate, UnitOfMeasure) pair per device: the first row in the order the
    /// query returned them. With several tasks per device, the other tasks' units are ignored.
    /// </summary>
    private static Dictionary<long, (double? UnitsEstimate, MeasureUnit? UnitOfMeasure)> GetUnitsDict(IEnumerable<DeviceTaskExportRow> deviceTaskRows)
    {
        return deviceTaskRows
            .GroupBy(row => row.DeviceId, row => (row.UnitsEstimate, row.UnitOfMeasure))
            .ToDictionary(group => group.Key, group => group.FirstOrDefault());
    }

    /// <summary>
    /// A projection of only the DeviceTask columns the export needs, so the chunked query does not
    /// load whole entities.
    /// </summary>
    private readonly record struct DeviceTaskExportRow(long DeviceId, DateTime? Completed, double? UnitsEstimate, MeasureUnit? UnitOfMeasure);

    #endregion
}
