/*
 * Counts, for each requested drawing, how many distinct open LOTO cases involve any device linked
 * to that drawing. Execute first builds a map from each drawing id to a set of device ids. That
 * set holds the devices of named assembly rows and their direct children. When a drawing manager
 * is supplied, drawings with no such rows go through a fallback that loads each drawing's document
 * and either matches assemblies by drawing sync id or resolves devices from the document and root
 * device. Issue rows for open LOTO-category cases on those devices are then counted per drawing.
 * The helpers fill the shared drawing-to-device map in place, and every id-list query is split
 * through SqliteParameterChunker.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions
{
    public sealed partial class GetDrawingActiveLockCountsAction : IDataAction<IReadOnlyDictionary<long, int>>
    {
        /// <summary>
        /// Caps how many fallback drawings have their documents loaded before their devices are
        /// resolved. For example, 120 drawings are handled in batches of 50, 50 and 20.
        /// </summary>
        private const int MaxStagedFallbackDocuments = 50;
        private readonly IReadOnlyCollection<long> drawingIds;
        /// <summary>
        /// Optional. When it is null, drawings without qualifying assembly rows get no devices, so
        /// they never appear in the result.
        /// </summary>
        private readonly IDrawingManager? drawingManager;

        public GetDrawingActiveLockCountsAction(IEnumerable<long> drawingIds, IDrawingManager? drawingManager = null)
        {
            // Drops non-positive ids and duplicates and materializes the list once, so the input
            // {3, 3, 0, -1, 5} becomes {3, 5}. A null input throws instead.
            this.drawingIds = drawingIds?.Where(static id => id > 0).Distinct().ToList() ?? throw new ArgumentNullException(nameof(drawingIds));
            this.drawingManager = drawingManager;
        }

        /// <summary>
        /// The result holds only drawings with at least one active case. Unknown drawings, drawings
        /// with no devices and drawings with no cases are absent rather than mapped to zero. Each
        /// stage returns an empty dictionary early when there is nothing left to look up.
        /// </summary>
        public async Task<IReadOnlyDictionary<long, int>> Execute(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            ct.ThrowIfCancellationRequested();

            if (drawingIds.Count == 0)
            {
                return new Dictionary<long, int>();
            }

            var drawingDeviceIds = await ResolveDrawingDeviceIdsAsync(dc, ct);
            // Flattens all drawings' devices into one set, so a device shared by several drawings
            // is queried only once.
            var deviceIds = drawingDeviceIds.Values.SelectMany(static ids => ids).ToHashSet();
            if (deviceIds.Count == 0)
            {
                return new Dictionary<long, int>();
            }

            var rows = await ResolveActiveLotoCaseDeviceRowsAsync(dc, deviceIds, ct);
            if (rows.Count == 0)
            {
                return new Dictionary<long, int>();
            }

            // A device can have several issue rows for the same case, so each device's case ids
            // are kept as a set.
            var activeLotoCaseIdsByDeviceId = rows
                .GroupBy(row => row.DeviceId)
                .ToDictionary(grouping => grouping.Key, grouping => grouping.Select(row => row.CaseId).ToHashSet());

            var result = new Dictionary<long, int>();
            // The union over a drawing's devices counts a case once even when it touches several
            // of them. If device 1 is in cases 10 and 11 and device 2 is in case 11, the union is
            // {10, 11} and the count is 2.
            foreach (var (drawingId, deviceIdsOfDrawing) in drawingDeviceIds)
            {
                var activeLotoCaseIds = new HashSet<long>();
                foreach (var deviceId in deviceIdsOfDrawing)
                {
                    if (activeLotoCaseIdsByDeviceId.TryGetValue(deviceId, out var caseIds))
                    {
                        activeLotoCaseIds.UnionWith(caseIds);
                    }
                }

                if (activeLotoCaseIds.Count > 0)
                {
                    result[drawingId] = activeLotoCaseIds.Count;
                }
            }

            return result;
        }

        private async Task<Dictionary<long, HashSet<long>>> ResolveDrawingDeviceIdsAsync(DbContext dc, CancellationToken ct)
        {
            // Every requested id is seeded with an empty set, so the indexers below never miss.
            // The queries only return rows whose drawing id is in the current chunk.
            var drawingDeviceIds = drawingIds.ToDictionary(static drawingId => drawingId, static _ => new HashSet<long>());
            // Holds drawings that had at least one qualifying assembly row. Only drawings outside
            // this set are sent to the fallback.
            var resolvedDrawingIds = new HashSet<long>();

            foreach (var drawingIdChunk in SqliteParameterChunker.Chunk(drawingIds, 0))
            {
                ct.ThrowIfCancellationRequested();

                var assemblyRows = await dc.Set<DrawingAssembly>()
                    .Where(assembly => assembly.DrawingId.HasValue && assembly.DeviceId.HasValue && assembly.Name != null && drawingIdChunk.Contains(assembly.DrawingId.Value))
                    .Select(assembly => new
                    {
                        DrawingId = assembly.DrawingId!.Value,
                        DeviceId = assembly.DeviceId!.Value
                    })
                    .AsNoTracking()
                    .ToListAsync(ct);

                if (assemblyRows.Count == 0)
                {
                    continue;
                }

                foreach (var assemblyRow in assemblyRows)
                {
                    // Marks the drawing as resolved even if later steps add nothing more to it.
                    drawingDeviceIds[assemblyRow.DrawingId].Add(assemblyRow.DeviceId);
                    resolvedDrawingIds.Add(assemblyRow.DrawingId);
                }

                // Maps each device back to every drawing that uses it as an assembly. A child
                // device found once is then added to all of those drawings.
                var assemblyDeviceIds = assemblyRows.GroupBy(static row => row.DeviceId)
                    .ToDictionary(grouping => grouping.Key, grouping => grouping.Select(static row => row.DrawingId).ToHashSet());

                foreach (var parentDeviceIdChunk in SqliteParameterChunker.Chunk(assemblyDeviceIds.Keys, 0))
                {
                    ct.ThrowIfCancellationRequested();

                    // Fetches only direct children of the assembly devices, so grandchildren are
                    // not added.
                    var childRows = await dc.Set<Data.Entities.Device>()
                        .Where(device => device.ParentId.HasValue && parentDeviceIdChunk.Contains(device.ParentId.Value))
                        .Select(device => new
                        {
                            ParentDeviceId = device.ParentId!.Value,
                            ChildDeviceId = device.Id
                        })
                        .AsNoTracking()
                        .ToListAsync(ct);

                    foreach (var childRow in childRows)
                    {
                        if (assemblyDeviceIds.TryGetValue(childRow.ParentDeviceId, out var parentDrawingIds))
                        {
                            foreach (var parentDrawingId in parentDrawingIds)
                            {
                                drawingDeviceIds[parentDrawingId].Add(childRow.ChildDeviceId);
                            }
                        }
                    }
                }
            }

            // Runs after all chunks are done, so the resolved set is complete when missing
            // drawings are chosen.
            await AddFallbackDrawingDeviceIdsAsync(dc, drawingDeviceIds, resolvedDrawingIds, ct);
            return drawingDeviceIds;
        }

        private async Task AddFallbackDrawingDeviceIdsAsync(DbContext dc, Dictionary<long, HashSet<long>> drawingDeviceIds, HashSet<long> drawingIdsWithCachedDevices, CancellationToken ct)
        {
            if (drawingManager is null)
            {
                return;
            }

            // These are requested drawings that produced no assembly rows in the first pass.
            var missingDrawingIds = drawingIds.Where(drawingId => !drawingIdsWithCachedDevices.Contains(drawingId)).ToHashSet();
            if (missingDrawingIds.Count == 0)
            {
                return;
            }

            foreach (var drawingIdChunk in SqliteParameterChunker.Chunk(missingDrawingIds, 0))
            {
                ct.ThrowIfCancellationRequested();

                // Ids with no drawing row produce no record and keep their empty device set.
                // IsFloorPlan is true only when a designator exists and its Type is Type1.
                var drawings = await dc.Set<Drawing>()
                    .Where(drawing => drawingIdChunk.Contains(drawing.Id))
                    .Select(drawing => new DrawingFallbackRecord
                    {
                        Id = drawing.Id,
                        SyncId = drawing.SyncId,
                        RootDeviceId = drawing.DrawingSet != null ? drawing.DrawingSet.RootDeviceId : null,
                        IsFloorPlan = drawing.Designator != null && drawing.Designator.Type == DrawingNCSEnumsType.Type1,
                        Location = drawing.Location
                    })
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);

                foreach (var drawingBatch in drawings.Chunk(MaxStagedFallbackDocuments))
                {
                    ct.ThrowIfCancellationRequested();

                    var stagedDrawings = new List<StagedDrawingFallback>();
                    foreach (var drawing in drawingBatch)
                    {
                        // A drawing with no sync id or no drawing-set root device is skipped and
                        // keeps an empty set. The same happens when its document loads as null.
                        if (!drawing.SyncId.HasValue || drawing.RootDeviceId is null)
                        {
                            continue;
                        }

                        // Documents are loaded one at a time, and each load is awaited before the
                        // next drawing.
                        var splnxDocument = await drawingManager.LoadDocument(drawing.SyncId.Value, false, false, ct);
                        if (splnxDocument is not null)
                        {
                            stagedDrawings.Add(new StagedDrawingFallback(drawing, splnxDocument));
                        }
                    }

                    if (stagedDrawings.Count == 0)
                    {
                        continue;
                    }

                    // The sync-id assembly match runs first. The document fallback then handles
                    // only the staged drawings that this match did not resolve.
                    var resolvedAssemblyDrawingIds = await AddAssemblyDeviceIdsBySyncIdAsync(dc, stagedDrawings, drawingDeviceIds, ct);
                    await AddDocumentFallbackDeviceIdsAsync(dc, stagedDrawings, resolvedAssemblyDrawingIds, drawingDeviceIds, ct);
                }
            }
        }

        /// <summary>
        /// Matches assemblies by the drawing's sync id, so assemblies stored under any drawing row
        /// with the same sync id count for this drawing. It returns the ids of staged drawings that
        /// received at least one device.
        /// </summary>
        private static async Task<HashSet<long>> AddAssemblyDeviceIdsBySyncIdAsync(DbContext dc, List<StagedDrawingFallback> stagedDrawings, Dictionary<long, HashSet<long>> drawingDeviceIds, CancellationToken ct)
        {
            var syncIds = stagedDrawings.Select(staged => staged.Row.SyncId!.Value).ToHashSet();
            var assembliesByDrawingSyncId = new Dictionary<long, List<DrawingDeviceResolver.DeviceModel>>();
            foreach (var syncIdChunk in SqliteParameterChunker.Chunk(syncIds, 0))
            {
                ct.ThrowIfCancellationRequested();

                // The inner join drops assemblies whose device row does not exist. Each model
                // carries its device's direct child ids, which AddDeviceIds later adds.
                var assemblies = await dc.Set<DrawingAssembly>()
                    .Where(assembly => assembly.Drawing.SyncId.HasValue && syncIdChunk.Contains(assembly.Drawing.SyncId!.Value) && assembly.Name != null && assembly.DeviceId.HasValue)
                    .Join(
                        dc.Set<Data.Entities.Device>(),
                        assembly => assembly.DeviceId,
                        device => device.Id,
                        (assembly, device) => new
                        {
                            DrawingSyncId = assembly.Drawing.SyncId!.Value,
                            Model = new DrawingDeviceResolver.DeviceModel
                            {
                                Id = device.Id,
                                SyncId = device.SyncId,
                                Name = device.Name,
                                DisplayName = device.DisplayName,
                                MaterializedPath = device.MaterializedPath != null ? device.MaterializedPath.Path : null,
                                Children = device.Children.Select(child => child.Id).ToHashSet()
                            }
                        })
                    .ToListAsync(ct);

                foreach (var assembly in assemblies)
                {
                    if (!assembliesByDrawingSyncId.TryGetValue(assembly.DrawingSyncId, out var devices))
                    {
                        devices = [];
                        assembliesByDrawingSyncId[assembly.DrawingSyncId] = devices;
                    }

                    devices.Add(assembly.Model);
                }
            }

            var resolvedDrawingIds = new HashSet<long>();
            foreach (var stagedDrawing in stagedDrawings)
            {
                // Staged drawings that share a sync id all receive the same device list.
                if (assembliesByDrawingSyncId.TryGetValue(stagedDrawing.Row.SyncId!.Value, out var devices) && devices.Count > 0)
                {
                    resolvedDrawingIds.Add(stagedDrawing.Row.Id);
                    AddDeviceIds(drawingDeviceIds[stagedDrawing.Row.Id], devices);
                }
            }

            return resolvedDrawingIds;
        }

        private async Task AddDocumentFallbackDeviceIdsAsync(DbContext dc, List<StagedDrawingFallback> stagedDrawings, HashSet<long> resolvedDrawingIds, Dictionary<long, HashSet<long>> drawingDeviceIds, CancellationToken ct)
        {
            // Keeps only staged drawings the sync-id step left without devices. Each of these has
            // a document and a root device id, thanks to the staging checks.
            var missedDrawings = stagedDrawings.Where(staged => !resolvedDrawingIds.Contains(staged.Row.Id)).ToList();
            if (missedDrawings.Count == 0)
            {
                return;
            }

            // Deduplicates root ids, so drawings that share a root device load it once.
            var rootDeviceIds = missedDrawings.Select(staged => staged.Row.RootDeviceId!.Value).ToHashSet();
            var rootDevicesById = new Dictionary<long, Data.Entities.Device>();
            foreach (var rootDeviceIdChunk in SqliteParameterChunker.Chunk(rootDeviceIds, 0))
            {
                ct.ThrowIfCancellationRequested();

                // Full Device entities are loaded here rather than a projection, because each one
                // is handed to the resolver.
                var devices = await dc.Set<Data.Entities.Device>()
                    .Where(device => rootDeviceIdChunk.Contains(device.Id))
                    .ToListAsync(ct);
                foreach (var device in devices)
                {
                    rootDevicesById.TryAdd(device.Id, device);
                }
            }

            foreach (var stagedDrawing in missedDrawings)
            {
                ct.ThrowIfCancellationRequested();
                // rootDevice stays null when no device row matched, and it is passed to the
                // resolver as null.
                rootDevicesById.TryGetValue(stagedDrawing.Row.RootDeviceId!.Value, out var rootDevice);
                var fallbackDevices = await DrawingDeviceResolver.GetDocumentFallbackDevicesAsync(dc,
                    new DrawingModel
                    {
                        Id = stagedDrawing.Row.Id,
                        SyncId = stagedDrawing.Row.SyncId,
                        RootDeviceId = stagedDrawing.Row.RootDeviceId,
                        IsFloorPlan = stagedDrawing.Row.IsFloorPlan,
                        Location = stagedDrawing.Row.Location,
                        SplnxDocument = stagedDrawing.SplnxDocument
                    },
                    rootDevice,
                    ct);
                AddDeviceIds(drawingDeviceIds[stagedDrawing.Row.Id], fallbackDevices);
            }
        }

        /// <summary>
        /// Adds each device's id and its direct child ids to the drawing's set. A null Children is
        /// skipped, and the set ignores repeated ids.
        /// </summary>
        private static void AddDeviceIds(HashSet<long> drawingDeviceIds, List<DrawingDeviceResolver.DeviceModel> devices)
        {
            foreach (var device in devices)
            {
                drawingDeviceIds.Add(device.Id);
                if (device.Children is not null)
                {
                    foreach (var childId in device.Children)
                    {
                        drawingDeviceIds.Add(childId);
                    }
                }
            }
        }

        /// <summary>
        /// One row per enabled device issue of an open case in a LOTO category (named as
        /// LotoCategoryResolver names them, ignoring case and surrounding spaces) on the given
        /// devices.
        /// </summary>
        private static async Task<List<ActiveLotoCaseDeviceRow>> ResolveActiveLotoCaseDeviceRowsAsync(DbContext dc, HashSet<long> deviceIds, CancellationToken ct)
        {
            // Names are trimmed and upper-cased so they compare with
            // category.Name.Trim().ToUpper() in the query, which makes the match ignore case and
            // surrounding spaces.
            var lotoCategoryNames = LotoCategoryResolver.GetLotoCategoryNames(await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct))
                .Select(static name => name.Trim().ToUpperInvariant())
                .ToList();
            // A state counts as open when none of its logicals falls in this not-open set. A state
            // with no logicals passes the All test and so counts as open.
            var closedSrLogicalStateTypes = SRState.NotOpenStateLogicalSet;
            var rows = new List<ActiveLotoCaseDeviceRow>();

            // The category name count is passed to the chunker because that name list is also sent
            // with every chunk's query.
            foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(deviceIds, lotoCategoryNames.Count))
            {
                ct.ThrowIfCancellationRequested();

                rows.AddRange(await (
                    from deviceIssue in dc.Set<DeviceIssue>()
                    where !deviceIssue.Disabled && deviceIdChunk.Contains(deviceIssue.DeviceId)
                    join category in dc.Set<SRCategory>()
                        on deviceIssue.Sr.CategoryId equals category.Id
                    where category.Name != null && lotoCategoryNames.Contains(category.Name.Trim().ToUpper())
                    join state in dc.Set<SRState>()
                        on deviceIssue.Sr.StateId equals state.Id
                    where state.Logicals.All(l => !closedSrLogicalStateTypes.Contains(l.Kind))
                    select new ActiveLotoCaseDeviceRow(deviceIssue.DeviceId, deviceIssue.SrId))
                    .AsNoTracking()
                    .ToListAsync(ct));
            }

            return rows;
        }

        /// <summary>
        /// One row per issue. The same device and case pair can repeat, and Execute removes those
        /// repeats with sets.
        /// </summary>
        private sealed record ActiveLotoCaseDeviceRow(long DeviceId, long CaseId);

        /// <summary>
        /// Pairs a drawing's projected columns with its loaded document, so both fallback steps
        /// receive them together.
        /// </summary>
        private sealed record StagedDrawingFallback(DrawingFallbackRecord Row, SplnxDocumentModel SplnxDocument);

        /// <summary>
        /// Holds only the drawing columns the fallback needs. It is filled directly in the query
        /// projection.
        /// </summary>
        private sealed class DrawingFallbackRecord
        {
            public long Id { get; init; }
            public long? SyncId { get; init; }
            public long? RootDeviceId { get; init; }
            public bool IsFloorPlan { get; init; }
            public LordaLin.Imms.Data.Entities.Location? Location { get; init; }
        }
    }
}
