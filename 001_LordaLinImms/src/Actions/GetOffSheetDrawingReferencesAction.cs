using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Loads off-sheet drawing references for devices assigned to the current drawing set.
/// </summary>
public sealed class GetOffSheetDrawingReferencesAction(long currentDrawingId, IEnumerable<long> scopeDeviceIds, OffSheetReferenceScope scope) : IDataAction<OffSheetDrawingReferenceListModel>
{
    private long currentDrawingId = currentDrawingId;
    private IEnumerable<long> scopeDeviceIds = scopeDeviceIds;
    private OffSheetReferenceScope scope = scope;

    /// <summary>
    /// Executes the query using the provided data context.
    /// </summary>
    /// <param name="dc">Fully-initialized data context scoped to the current request.</param>
    /// <param name="ct">Cancellation token for cooperative termination.</param>
    /// <returns>Task representing the asynchronous computation result.</returns>
    public async Task<OffSheetDrawingReferenceListModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        if (currentDrawingId <= 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        // Non-positive ids are dropped and duplicates merged; a null sequence is treated as empty
        // and returns the empty model, as does an empty one.
        var scopedDeviceIds = scopeDeviceIds?.Where(id => id > 0).ToHashSet() ?? [];
        if (scopedDeviceIds.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        var linkRecords = await GetDirectEndpointLinksAsync(dc, scopedDeviceIds, ct);
        if (linkRecords.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        // Links are loaded before checking which scoped devices are active, and they are filtered
        // against both active sets later.
        var activeScopeDevices = await GetActiveDevicesAsync(dc, scopedDeviceIds, ct);
        if (activeScopeDevices.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        var referencedDeviceIds = linkRecords.Select(link => link.ReferencedDeviceId).ToHashSet();
        // Only referenced devices that are still active are looked up for placements, so links to
        // disabled devices never produce rows.
        var activeReferencedDevices = await GetActiveDevicesAsync(dc, referencedDeviceIds, ct);
        if (activeReferencedDevices.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        var activeReferencedDeviceIds = activeReferencedDevices.Keys.ToHashSet();
        var placements = await GetRelatedDrawingPlacementsAsync(dc, activeReferencedDeviceIds, currentDrawingId, ct);
        if (placements.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        // Feeders are loaded only for links that have one; an empty set gives an empty dictionary,
        // and every row then reads as no feeder or unavailable.
        var feederDeviceIds = linkRecords.Where(link => link.FeederDeviceId.HasValue).Select(link => link.FeederDeviceId!.Value).ToHashSet();
        var feederDevices = await GetFeederDevicesAsync(dc, feederDeviceIds, ct);

        // A link survives only if its referenced device and its scoped device are both active and
        // its feeder is not disabled. A feeder id with no loaded record still passes, so the row
        // shows the unavailable feeder text instead of being dropped.
        var linksByReferencedDevice = linkRecords
            .Where(link => activeReferencedDeviceIds.Contains(link.ReferencedDeviceId)
                && activeScopeDevices.ContainsKey(link.CurrentDeviceId)
                && (!link.FeederDeviceId.HasValue || !feederDevices.TryGetValue(link.FeederDeviceId.Value, out var feeder) || !feeder.IsDisabled))
            .GroupBy(link => link.ReferencedDeviceId)
            .ToDictionary(
                group => group.Key,
                group => group.Select(link => new LinkReferenceRecord(
                    link.ConnectionId,
                    link.CurrentDeviceId,
                    activeScopeDevices[link.CurrentDeviceId].ResolveName,
                    link.Direction,
                    link.FeederDeviceId,
                    ResolveFeederDisplayText(link, feederDevices))).ToList());

        // One referenced device can sit on a drawing more than once, and each placement yields the
        // same rows; grouping on every identifying column and keeping the first collapses those
        // repeats to one row per link per drawing.
        var rows = placements
            .SelectMany(placement => CreateRows(placement, activeReferencedDevices, linksByReferencedDevice))
            .GroupBy(row => (row.Direction, row.DrawingId, row.CurrentDeviceId, row.ReferencedDeviceId, row.ConnectionId, row.FeederDeviceId, row.FeederDisplayText))
            .Select(group => group.First())
            .ToList();

        if (rows.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        var inputGroups = CreateDrawingGroups(rows, OffSheetReferenceDirection.Upstream);
        var outputGroups = CreateDrawingGroups(rows, OffSheetReferenceDirection.Downstream);

        if (inputGroups.Count == 0 && outputGroups.Count == 0)
        {
            return OffSheetDrawingReferenceListModel.Empty;
        }

        var drawingSetIds = inputGroups.Concat(outputGroups)
            .Select(group => group.DrawingSetId)
            .ToHashSet();

        // Sets with no matching drawings get an empty list from GetValueOrDefault. The same list
        // instance is shared by the group and all its rows.
        var setDraftingImmsIds = await GetDrawingInSetSyncIdsAsync(dc, drawingSetIds, ct);
        foreach (var group in inputGroups.Concat(outputGroups))
        {
            var ids = setDraftingImmsIds.GetValueOrDefault(group.DrawingSetId, []);
            group.DrawingInSetSyncIds = ids;
            foreach (var row in group.Rows)
            {
                row.DrawingInSetSyncIds = ids;
            }
        }

        return new OffSheetDrawingReferenceListModel(inputGroups, outputGroups, scope);
    }

    /// <summary>
    /// Build grouped rows for one transfer direction.
    /// </summary>
    /// <param name="rows">Resolved flat reference rows.</param>
    /// <param name="direction">Transfer direction to include.</param>
    /// <returns>Drawing groups ordered by drawing name with grouped rows.</returns>
    private static List<OffSheetDrawingReferenceDrawingGroupModel> CreateDrawingGroups(
        IEnumerable<OffSheetDrawingReferenceRowModel> rows,
        OffSheetReferenceDirection direction)
    {
        // Rows are grouped by drawing and sorted by drawing name; inside a drawing they are sorted
        // by the current device label, with ConnectionId breaking ties so the order is stable.
        return rows
            .Where(row => row.Direction == direction)
            .GroupBy(row => new
            {
                row.DrawingId,
                row.DrawingSetId,
                row.DrawingSyncId,
                row.DrawingName,
            })
            .OrderBy(group => group.Key.DrawingName)
            .Select(group => new OffSheetDrawingReferenceDrawingGroupModel
            {
                DrawingId = group.Key.DrawingId,
                DrawingSetId = group.Key.DrawingSetId,
                DrawingSyncId = group.Key.DrawingSyncId,
                DrawingName = group.Key.DrawingName,
                Rows = [.. group.OrderBy(row => row.CurrentDeviceName).ThenBy(row => row.ConnectionId)],
            })
            .ToList();
    }

    /// <summary>
    /// Build flat output rows for one drawing device placement.
    /// </summary>
    /// <param name="placement">Referenced drawing device placement.</param>
    /// <param name="activeReferencedDevices">Active referenced device metadata keyed by identifier.</param>
    /// <param name="linksByReferencedDevice">Feeder-resolved link references keyed by referenced device.</param>
    /// <returns>Flat rows for the supplied placement.</returns>
    private static IEnumerable<OffSheetDrawingReferenceRowModel> CreateRows(
        DrawingPlacementRecord placement,
        IReadOnlyDictionary<long, DeviceRecord> activeReferencedDevices,
        IReadOnlyDictionary<long, List<LinkReferenceRecord>> linksByReferencedDevice)
    {
        // A placement whose device has no active record or no surviving links yields nothing
        // instead of throwing.
        if (!activeReferencedDevices.TryGetValue(placement.DeviceId, out var referencedDevice))
        {
            yield break;
        }

        if (!linksByReferencedDevice.TryGetValue(placement.DeviceId, out var linkReferences))
        {
            yield break;
        }

        foreach (var linkReference in linkReferences)
        {
            yield return new OffSheetDrawingReferenceRowModel
            {
                DrawingId = placement.DrawingId,
                DrawingSetId = placement.DrawingSetId,
                DrawingSyncId = placement.DrawingSyncId,
                DrawingName = placement.DrawingName,
                ConnectionId = linkReference.ConnectionId,
                CurrentDeviceId = linkReference.CurrentDeviceId,
                CurrentDeviceName = linkReference.CurrentDeviceName,
                ReferencedDeviceId = referencedDevice.Id,
                ReferencedDeviceSyncId = referencedDevice.SyncId,
                ReferencedDeviceName = referencedDevice.ResolveName,
                FeederDeviceId = linkReference.FeederDeviceId,
                FeederDisplayText = linkReference.FeederDisplayText,
                Direction = linkReference.Direction,
            };
        }
    }

    /// <summary>
    /// Resolve feeder display text honoring non-assigned and unavailable states.
    /// </summary>
    /// <param name="link">Link record currently selected by direct endpoint query.</param>
    /// <param name="feederDevices">Resolved feeder records.</param>
    /// <returns>Display text displayed in the feeder connection column.</returns>
    private static string ResolveFeederDisplayText(LinkRecord link, IReadOnlyDictionary<long, DeviceRecord> feederDevices)
    {
        if (!link.FeederDeviceId.HasValue)
        {
            return AppResources.NoFeederAssigned;
        }

        if (!feederDevices.TryGetValue(link.FeederDeviceId.Value, out var feeder))
        {
            return AppResources.FeederUnavailable;
        }

        // A blank ResolveName occurs only when both DisplayName and Name are blank, and it is
        // shown as unavailable rather than as an empty cell.
        return string.IsNullOrWhiteSpace(feeder.ResolveName)
            ? AppResources.FeederUnavailable
            : feeder.ResolveName;
    }

    /// <summary>
    /// Load active direct links in both directions for the supplied scope of devices.
    /// </summary>
    /// <param name="dc">Data context used for queries.</param>
    /// <param name="scopedDeviceIds">Direct device endpoint identifiers.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task that returns link records oriented from the scoped device.</returns>
    private static async Task<List<LinkRecord>> GetDirectEndpointLinksAsync(DataContext dc, IReadOnlyCollection<long> scopedDeviceIds, CancellationToken ct)
    {
        var linkRecords = new List<LinkRecord>();

        // Ids are queried in chunks of AppConstants.SqliteInChunkSize so each generated IN list
        // stays below the SQLite parameter limit; results from every chunk are appended in turn.
        foreach (var chunk in scopedDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            var chunkLinks = await dc.Set<DeviceLink>()
                .AsNoTracking()
                .Where(link =>
                    !link.Disabled &&
                    link.FromId.HasValue &&
                    chunkSet.Contains(link.FromId.Value) &&
                    link.ToId.HasValue)
                .Select(link => new LinkRecord(
                    link.Id,
                    link.FromId!.Value,
                    link.ToId!.Value,
                    link.ProviderId,
                    OffSheetReferenceDirection.Downstream))
                .ToListAsync(ct);
            linkRecords.AddRange(chunkLinks);
        }

        // The second pass loads links whose target end is in scope and swaps the endpoints, so
        // CurrentDeviceId is always the scoped device and ReferencedDeviceId the far end. A link
        // joining two scoped devices appears once in each pass, once per direction.
        foreach (var chunk in scopedDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            var chunkLinks = await dc.Set<DeviceLink>()
                .AsNoTracking()
                .Where(link =>
                    !link.Disabled &&
                    link.ToId.HasValue &&
                    chunkSet.Contains(link.ToId.Value) &&
                    link.FromId.HasValue)
                .Select(link => new LinkRecord(
                    link.Id,
                    link.ToId!.Value,
                    link.FromId!.Value,
                    link.ProviderId,
                    OffSheetReferenceDirection.Upstream))
                .ToListAsync(ct);
            linkRecords.AddRange(chunkLinks);
        }

        return linkRecords;
    }

    /// <summary>
    /// Load active device endpoint metadata for the supplied device identifiers.
    /// </summary>
    /// <param name="dc">Data context used for queries.</param>
    /// <param name="deviceIds">Device identifiers to load.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task that returns normalized device records keyed by identifier.</returns>
    private static async Task<Dictionary<long, DeviceRecord>> GetActiveDevicesAsync(DataContext dc, IReadOnlyCollection<long> deviceIds, CancellationToken ct)
    {
        var devices = new List<DeviceRecord>(deviceIds.Count);

        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            var chunkDevices = await dc.Set<Device>()
                .AsNoTracking()
                .Where(device => !device.Disabled && chunkSet.Contains(device.Id))
                .Select(device => new DeviceRecord(
                    device.Id,
                    device.SyncId,
                    device.Name,
                    device.DisplayName,
                    device.Disabled))
                .ToListAsync(ct);
            devices.AddRange(chunkDevices);
        }

        // Grouping by Id and taking the first record keeps ToDictionary from throwing on a
        // duplicate key.
        return devices
            .GroupBy(device => device.Id)
            .ToDictionary(group => group.Key, group => group.First());
    }

    /// <summary>
    /// Load feeder metadata for direct-link feeder endpoints, including disabled feeders.
    /// </summary>
    /// <param name="dc">Data context used for queries.</param>
    /// <param name="deviceIds">Feeder device identifiers to resolve.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task that returns normalized feeder records keyed by identifier.</returns>
    private static async Task<Dictionary<long, DeviceRecord>> GetFeederDevicesAsync(DataContext dc, HashSet<long> deviceIds, CancellationToken ct)
    {
        var feeders = new List<DeviceRecord>(deviceIds.Count);

        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            // Unlike GetActiveDevicesAsync this query keeps disabled devices, so the caller can
            // see a feeder's IsDisabled flag and drop its links rather than reporting the feeder
            // as unavailable.
            var chunkFeeders = await dc.Set<Device>()
                .AsNoTracking()
                .Where(device => chunkSet.Contains(device.Id))
                .Select(device => new DeviceRecord(
                    device.Id,
                    device.SyncId,
                    device.Name,
                    device.DisplayName,
                    device.Disabled))
                .ToListAsync(ct);
            feeders.AddRange(chunkFeeders);
        }

        // Grouping by Id and taking the first record keeps ToDictionary from throwing on a
        // duplicate key.
        return feeders
            .GroupBy(device => device.Id)
            .ToDictionary(group => group.Key, group => group.First());
    }

    /// <summary>
    /// Load placement instances of referenced devices on drawings other than the current drawing.
    /// </summary>
    /// <param name="dc">Data context used for queries.</param>
    /// <param name="referencedDeviceIds">Referenced device identifiers.</param>
    /// <param name="currentDrawingId">Identifier of the drawing currently being displayed.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task that returns matching drawing placements.</returns>
    private static async Task<List<DrawingPlacementRecord>> GetRelatedDrawingPlacementsAsync(
        DataContext dc,
        IReadOnlyCollection<long> referencedDeviceIds,
        long currentDrawingId,
        CancellationToken ct)
    {
        var placements = new List<DrawingPlacementRecord>();

        foreach (var chunk in referencedDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            var chunkPlacements = await dc.Set<DrawingAssembly>()
                .AsNoTracking()
                .Join(
                    dc.Set<Drawing>().AsNoTracking(),
                    assembly => assembly.DrawingId,
                    drawing => (long?)drawing.Id,
                    static (assembly, drawing) => new
                    {
                        assembly,
                        drawing,
                    })
                .Where(candidate =>
                    candidate.assembly.DeviceId.HasValue &&
                    chunkSet.Contains(candidate.assembly.DeviceId!.Value) &&
                    candidate.drawing.Id != currentDrawingId &&
                    candidate.drawing.DrawingSetId != null &&
                    candidate.drawing.Designator != null &&
                    candidate.drawing.Designator.Type == DrawingNCSEnumsType.Type6)
                .Select(candidate => new DrawingPlacementRecord(
                    candidate.assembly.DeviceId!.Value,
                    candidate.drawing.Id,
                    candidate.drawing.DrawingSetId!.Value,
                    candidate.drawing.SyncId,
                    candidate.drawing.Name))
                .ToListAsync(ct);
            placements.AddRange(chunkPlacements);
        }

        return placements;
    }

    /// <summary>
    /// Load drawing sync identifiers for each drawing set identifier, ordered by drawing name.
    /// </summary>
    /// <param name="dc">Data context used for queries.</param>
    /// <param name="drawingSetIds">Drawing set identifiers.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Task that returns drawing sync identifiers keyed by drawing set identifier.</returns>
    private static async Task<Dictionary<long, List<long>>> GetDrawingInSetSyncIdsAsync(DataContext dc, IReadOnlyCollection<long> drawingSetIds, CancellationToken ct)
    {
        var records = new List<DrawingInSetRecord>();

        foreach (var chunk in drawingSetIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var chunkSet = chunk.ToHashSet();
            // The same Type6 filter as the placement query is applied, so a set's sibling list
            // holds only drawings of the kind that can appear as groups; drawings without a SyncId
            // are left out because the list carries sync ids.
            var chunkRecords = await dc.Set<Drawing>()
                .AsNoTracking()
                .Where(drawing =>
                    drawing.DrawingSetId.HasValue &&
                    chunkSet.Contains(drawing.DrawingSetId!.Value) &&
                    drawing.SyncId.HasValue &&
                    drawing.Designator != null &&
                    drawing.Designator.Type == DrawingNCSEnumsType.Type6)
                .Select(drawing => new DrawingInSetRecord(
                    drawing.DrawingSetId!.Value,
                    drawing.Name,
                    drawing.SyncId!.Value))
                .ToListAsync(ct);
            records.AddRange(chunkRecords);
        }

        return records
            .GroupBy(record => record.DrawingSetId)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(record => record.DrawingName).Select(record => record.DrawingSyncId).ToList());
    }

    /// <summary>
    /// Projects one link edge used for grouped output, preserving directional context and
    /// feeder endpoint resolution.
    /// </summary>
    /// <param name="ConnectionId">Connection row identifier.</param>
    /// <param name="CurrentDeviceId">Device in the current scope.</param>
    /// <param name="ReferencedDeviceId">The other device endpoint that may be present on other drawings.</param>
    /// <param name="FeederDeviceId">Feeder device identifier, when assigned.</param>
    /// <param name="Direction">Direction of the edge as seen from the current device.</param>
    private sealed record LinkRecord(
        long ConnectionId,
        long CurrentDeviceId,
        long ReferencedDeviceId,
        long? FeederDeviceId,
        OffSheetReferenceDirection Direction);

    /// <summary>
    /// A normalized connection edge with current device identifiers plus feeder endpoint context.
    /// </summary>
    /// <param name="ConnectionId">Unique link identifier.</param>
    /// <param name="CurrentDeviceId">Current device identifier.</param>
    /// <param name="CurrentDeviceName">Current device display label.</param>
    /// <param name="Direction">Directional context from the current device.</param>
    /// <param name="FeederDeviceId">Feeder device identifier.</param>
    /// <param name="FeederDisplayText">Display text for feeder column.</param>
    private sealed record LinkReferenceRecord(
        long ConnectionId,
        long CurrentDeviceId,
        string CurrentDeviceName,
        OffSheetReferenceDirection Direction,
        long? FeederDeviceId,
        string FeederDisplayText);

    /// <summary>
    /// Normalized device metadata used while building display rows.
    /// </summary>
    /// <param name="Id">Device identifier.</param>
    /// <param name="SyncId">Device sync identifier.</param>
    /// <param name="Name">Device name.</param>
    /// <param name="DisplayName">Device display name.</param>
    /// <param name="IsDisabled">Whether the device is disabled.</param>
    private sealed record DeviceRecord(long Id, long? SyncId, string Name, string DisplayName, bool IsDisabled)
    {
        /// <summary>
        /// Gets the preferred label for this device record.
        /// </summary>
        public string ResolveName => string.IsNullOrWhiteSpace(DisplayName) ? Name : $"{DisplayName} ({Name})";
    }

    /// <summary>
    /// Drawing placement identifiers used to find drawings where a referenced
    /// device exists.
    /// </summary>
    /// <param name="DeviceId">Referenced device identifier.</param>
    /// <param name="DrawingId">Drawing identifier.</param>
    /// <param name="DrawingSetId">Drawing set identifier.</param>
    /// <param name="DrawingSyncId">Drawing sync identifier.</param>
    /// <param name="DrawingName">Drawing display name.</param>
    private sealed record DrawingPlacementRecord(long DeviceId, long DrawingId, long DrawingSetId, long? DrawingSyncId, string DrawingName);

    /// <summary>
    /// Drawing metadata used to order the drawings of a set.
    /// </summary>
    /// <param name="DrawingSetId">Drawing set identifier.</param>
    /// <param name="DrawingName">Drawing display name.</param>
    /// <param name="DrawingSyncId">Drawing sync identifier.</param>
    private sealed record DrawingInSetRecord(long DrawingSetId, string DrawingName, long DrawingSyncId);
}
