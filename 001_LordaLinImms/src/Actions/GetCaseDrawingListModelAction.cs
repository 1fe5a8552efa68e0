/*
 * Lists the drawings linked to one case's devices. The case is loaded with its category behaviors
 * and devices. Several gates return an empty model early: a missing case, a category that is
 * neither PM nor LOTO, a hidden device field, or no enabled devices. Otherwise drawing assemblies
 * are queried per chunk of device ids and joined to drawings. The results are deduplicated by
 * drawing id and sorted by name, and every exit logs through LogCompleted.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetCaseDrawingListModelAction(long caseId) : IDataAction<CaseDrawingListModel>
{
    private const string TypeName = nameof(GetCaseDrawingListModelAction);

    private long caseId = caseId;
    private readonly ILogger logger = Logging.GetLogger<GetCaseDrawingListModelAction>();

    public async Task<CaseDrawingListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var startTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} for case {CaseId} ...", TypeName, caseId);

        // The includes load Category and each Device, because the gates below read Category and
        // Device.Disabled; the query stays read-only.
        var sr = await dc
            .Set<SR>()
            .Include(entity => entity.Category!.DefaultBehaviors)
            .Include(entity => entity.Devices)
                .ThenInclude(deviceIssue => deviceIssue.Device)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == caseId, ct);

        if (sr is null)
        {
            return LogCompleted(CaseDrawingListModel.Empty, startTimestamp);
        }

        // Ordering by Id makes the chosen setting deterministic; it may be null, and is passed on
        // as such.
        var instanceSetting = await dc
            .Set<InstanceSetting>()
            .AsNoTracking()
            .OrderBy(setting => setting.Id)
            .FirstOrDefaultAsync(ct);

        if (!ShouldCalculateDrawings(sr.Category, instanceSetting))
        {
            return LogCompleted(CaseDrawingListModel.Empty, startTimestamp);
        }

        var visibilityModel = new SRFieldBehaviorListModel(
            sr.Category,
            SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviors(dc, sr),
            false);

        if (!SRFieldBehaviorUtils.IsVisibleBehavior(visibilityModel, SRField.Device))
        {
            return LogCompleted(CaseDrawingListModel.Empty, startTimestamp);
        }

        // A device issue counts only if it and its Device are both enabled; a null Device fails
        // the pattern. Distinct queries a device linked twice only once.
        var visibleDeviceIds = sr.Devices
            .Where(deviceIssue => !deviceIssue.Disabled && deviceIssue.Device is { Disabled: false })
            .Select(deviceIssue => deviceIssue.DeviceId)
            .Distinct()
            .ToList();

        if (visibleDeviceIds.Count == 0)
        {
            return LogCompleted(CaseDrawingListModel.Empty, startTimestamp);
        }

        var rows = new List<DrawingRow>();
        // Each chunk of ids runs as its own query, and their rows are appended in chunk order.
        foreach (var visibleDeviceIdChunk in SqliteParameterChunker.Chunk(visibleDeviceIds, 0))
        {
            var chunkRows = await dc.Set<DrawingAssembly>()
                .AsNoTracking()
                .Where(assembly => assembly.DrawingId.HasValue &&
                    assembly.DeviceId.HasValue &&
                    visibleDeviceIdChunk.Contains(assembly.DeviceId.Value))
                .Join(
                    dc.Set<Drawing>().AsNoTracking(),
                    assembly => assembly.DrawingId!.Value,
                    drawing => drawing.Id,
                    (assembly, drawing) => new DrawingRow(drawing.Id, drawing.SyncId, drawing.Name))
                .ToListAsync(ct);

            rows.AddRange(chunkRows);
        }

        // A drawing reached through several devices yields several rows. For example, devices 5
        // and 7 both assembled into drawing 12 give two rows but one item.
        var drawings = rows
            .GroupBy(row => row.DrawingId)
            .Select(group => group.First())
            .OrderBy(row => row.Name)
            .Select(row => new CaseDrawingListItemModel
            {
                DrawingId = row.DrawingId,
                DrawingSyncId = row.SyncId,
                Name = row.Name
            })
            .ToList();

        return LogCompleted(new CaseDrawingListModel(drawings), startTimestamp);
    }

    /// <summary>
    /// A PM category qualifies whatever the settings say. A null category yields null, is not Pm,
    /// and falls to the LOTO check.
    /// </summary>
    private static bool ShouldCalculateDrawings(SRCategory? category, InstanceSetting? instanceSetting) =>
        category?.Type is MaintenanceCategoryType.Pm ||
        LotoCategoryResolver.IsLotoCategory(category, instanceSetting);

    /// <summary>
    /// Returns the model unchanged so each exit can log and return in one expression.
    /// </summary>
    private CaseDrawingListModel LogCompleted(CaseDrawingListModel model, long startTimestamp)
    {
        logger.LogInformation(
            "{TypeName} completed for case {CaseId}. Drawings: {DrawingCount}. Elapsed: {Elapsed}",
            TypeName,
            caseId,
            model.Drawings.Count,
            StopwatchUtils.GetElapsedTime(startTimestamp));

        return model;
    }

    /// <summary>
    /// Projecting to this row avoids materializing full drawing entities.
    /// </summary>
    private sealed record DrawingRow(long DrawingId, long? SyncId, string Name);
}
