/*
 * Turns the connections between a drawing's assemblies into device-to-device connection rows and
 * writes them to the database. ProcessDrawingAssemblyConnectionsAsync loads the drawing document,
 * then, inside one transaction run by the data action executor, builds a name-to-device map,
 * resolves each connection's source and target assemblies to devices by name, and passes the rows
 * to SaveDeviceConnectionsAsync before committing. Names on both sides always go through
 * GetAssemblyDeviceLookupKey, and CreateUniqueDeviceMap drops any key that maps to more than one
 * device. Stored connections are updated or added, but none are removed.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.SplnxLoader;

namespace LordaLin.Imms.Utilities;

public sealed class DeviceConnectionsProcessor(IDataActionExecutor dataActionExecutor)
        : IDeviceConnectionsProcessor
{
    private readonly ILogger logger = Logging.GetLogger<DeviceConnectionsProcessor>();
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ??
            throw new ArgumentNullException(nameof(dataActionExecutor));

    public async Task ProcessDrawingAssemblyConnectionsAsync(long drawingSyncId,
            IDrawingManager drawingManager, CancellationToken ct = default)
    {
        // Structured logging template; its two placeholders are filled by the drawing id and the
        // elapsed time when it is logged at the end.
        const string TotalWatchTime = "Drawing {DrawingId} drawing assembly connections processed. "
                + "Time elapsed: {Elapsed}";

        // A zero sync id is rejected before any loading happens.
        if (drawingSyncId == 0)
        {
            throw new ArgumentNullException(nameof(drawingSyncId));
        }

        var totalWatch = Stopwatch.StartNew();

        var splnx = await drawingManager
                .LoadDocument(drawingSyncId, false, false, ct);

        // A drawing with no loaded document is skipped without logging or touching the database.
        if (splnx == null)
        {
            return;
        }

        // Returning here means no transaction is opened when no assembly has a non-empty
        // connection array.
        if (splnx.Assemblies.Any(assembly => assembly.Connections?.Length > 0) == false)
        {
            logger.LogDebug("Drawing {DrawingId}: no assemblies have connections", drawingSyncId);

            return;
        }

        await dataActionExecutor
                .Run(async (dc, ct2) =>
                {
                    // The transaction is disposed on exit, so if any later step throws before
                    // CommitAsync, nothing is committed.
                    await using var transaction = await dc.BeginTransactionAsync(ct2);

                    var devices = await GetDeviceNameToDeviceMappingAsync(
                            dc,
                            drawingSyncId,
                            splnx.Assemblies,
                            ct2);

                    // Connections refer to their targets by assembly Id, so ids must be unique
                    // here; ToDictionary throws if two assemblies share one.
                    var assemblyLookups = splnx.Assemblies.ToDictionary(assembly => assembly.Id);
                    var rows = new List<DeviceConnectionRow>();

                    foreach (var source in splnx.Assemblies.Where(it => it.Connections?.Length > 0))
                    {
                        // If the source assembly has no usable name or no unique device, all of
                        // its connections are skipped.
                        var sourceKey = GetAssemblyDeviceLookupKey(source.Name);
                        if (sourceKey == null ||
                                !devices.TryGetValue(sourceKey, out var sourceDeviceId))
                        {
                            continue;
                        }

                        foreach (var connection in source.Connections!)
                        {
                            // A connection whose Id matches no assembly in the document is
                            // ignored.
                            assemblyLookups.TryGetValue(connection.Id, out var target);
                            if (target == null)
                            {
                                continue;
                            }

                            var targetKey =
                                    GetAssemblyDeviceLookupKey(target.Name);
                            if (targetKey == null ||
                                    !devices.TryGetValue(targetKey, out var targetDeviceId))
                            {
                                continue;
                            }

                            // The target's device id is stored as the ConnectionId, so each row
                            // links two devices, with the connection's azimuth and altitude.
                            rows.Add(new DeviceConnectionRow(
                                    sourceDeviceId,
                                    targetDeviceId,
                                    connection.Azimuth,
                                    connection.Altitude));
                        }
                    }

                    // Saving runs on the same context and transaction, and CommitAsync runs only
                    // after it finishes.
                    await SaveDeviceConnectionsAsync(dc, rows, ct2);
                    await transaction.CommitAsync(ct2);
                }, ct);

        logger.LogDebug(TotalWatchTime, drawingSyncId, totalWatch.Elapsed);
    }

    private async Task<IDictionary<string, long>> GetDeviceNameToDeviceMappingAsync(
            DataContext dc, long drawingSyncId, Assemblies assemblies,
            CancellationToken ct)
    {
        // Build a lookup of device IDs by name: first prefer assembly device
        // links on the drawing, then fall back to matching the drawing's
        // loaded device hierarchy. Matching keys may occur multiple times, so
        // any non-unique name is deliberately excluded rather than choosing
        // arbitrarily between devices.
        var assemblyDeviceRows = await dc.Set<DrawingAssembly>()
                .Where(it => it.Drawing!.SyncId == drawingSyncId &&
                             it.Name != null &&
                             it.DeviceId.HasValue)
                .Select(it => new
                {
                    it.Name,
                    DeviceId = it.DeviceId!.Value
                })
                .ToListAsync(ct);

        // Rows come only from this drawing's assemblies that have both a name and a linked device.
        var devices = CreateUniqueDeviceMap(
                assemblyDeviceRows.Select(it => new DeviceNameDeviceId(it.Name!, it.DeviceId)));

        // The fallback runs only when no linked rows exist at all. If such rows exist but every
        // name turns out ambiguous, the empty map is returned anyway.
        if (assemblyDeviceRows.Count > 0)
        {
            return devices;
        }

        // Loading the drawing set and root device path is needed to walk the device hierarchy. A
        // missing drawing is treated as an error, not an empty result.
        var drawing = await dc.Set<Drawing>()
                .Include(it => it.DrawingSet!.RootDevice!.MaterializedPath)
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.SyncId == drawingSyncId, ct)
                ?? throw new InvalidOperationException("drawing");

        if (drawing.DrawingSet?.RootDevice?.MaterializedPath == null)
        {
            logger.LogDebug("RootDevice for Drawing {DrawingId} not in hierarchy",
                    drawingSyncId);

            return new Dictionary<string, long>();
        }

        // Only device names that match some assembly in the document are kept, which limits the
        // map to names that can actually be looked up.
        var assemblyKeys = assemblies.Select(it => GetAssemblyDeviceLookupKey(it.Name))
                .OfType<string>()
                .ToHashSet(StringComparer.Ordinal);

        var deviceRows = await dc.Set<Device>()
                .GetChildren(drawing.DrawingSet.RootDevice)
                .Where(it => it.Name != null)
                .Select(device => new DeviceNameDeviceId(device.Name!, device.Id))
                .ToListAsync(ct);

        return CreateUniqueDeviceMap(deviceRows
                .Where(device => assemblyKeys.Contains(
                        GetAssemblyDeviceLookupKey(device.Name))));
    }

    /// <summary>
    /// Grouping is done on the normalized key, so names that differ only in case or spacing fall
    /// into the same group.
    /// </summary>
    private static Dictionary<string, long> CreateUniqueDeviceMap(
            IEnumerable<DeviceNameDeviceId> deviceRows)
    {
        var devicesByName = new Dictionary<string, long>(StringComparer.Ordinal);

        // Connection names are deliberately matched case-insensitively. Once
        // normalized, a key with more than one distinct device id is
        // ambiguous and must not be used as a fallback.
        var duplicateRows = deviceRows
                .Select(row => new
                {
                    Name = GetAssemblyDeviceLookupKey(row.Name),
                    row.DeviceId
                })
                .Where(row => row.Name != null)
                .GroupBy(row => row.Name!, StringComparer.Ordinal);

        foreach (var duplicateGroup in duplicateRows)
        {
            // Example: ("Pump A", 5) and ("pump  a", 5) give the key "pump a" mapped to 5. ("Fan",
            // 7) and ("FAN", 8) give two ids for "fan", so that key is left out.
            var distinctDeviceIds = duplicateGroup.Select(row => row.DeviceId).Distinct().ToArray();
            if (distinctDeviceIds.Length == 1)
            {
                devicesByName[duplicateGroup.Key] = distinctDeviceIds[0];
            }
        }

        return devicesByName;
    }

    // Splnx is not consistent about casing or spacing between the devices,
    // assemblies, and their connections. Normalize both sides by trimming,
    // collapsing internal whitespace, and fully lowercasing before comparing.
    // Empty names remain unmatched.
    private static string? GetAssemblyDeviceLookupKey(string? name)
    {
        // Null, empty and whitespace-only names return null, and callers treat null as never
        // matching.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        var normalized = new StringBuilder(name.Length);
        var previousWasWhitespace = false;

        // Example: "  Pump   A\tB " is trimmed, each run of whitespace becomes one space, and
        // letters are lowercased, giving "pump a b".
        foreach (var character in name.Trim())
        {
            if (char.IsWhiteSpace(character))
            {
                if (!previousWasWhitespace)
                {
                    normalized.Append(' ');
                }

                previousWasWhitespace = true;
                continue;
            }

            normalized.Append(char.ToLowerInvariant(character));
            previousWasWhitespace = false;
        }

        // This check is kept in case trimming leaves nothing behind.
        return normalized.Length > 0 ? normalized.ToString() : null;
    }

    private static async Task SaveDeviceConnectionsAsync(DataContext dc,
            IReadOnlyCollection<DeviceConnectionRow> rows,
            CancellationToken ct)
    {
        // With no rows there is nothing to read or save, so SaveChangesAsync is not called.
        if (rows.Count == 0)
        {
            return;
        }

        var desiredRows = new Dictionary<DeviceConnectionKey, DeviceConnectionRow>();
        foreach (var row in rows)
        {
            // When the same device pair appears more than once, the later row replaces the earlier
            // one, so its azimuth and altitude win.
            desiredRows[new DeviceConnectionKey(row.DeviceId, row.ConnectionId)] = row;
        }

        // Read each chunk separately to keep SQLite parameter lists within the
        // app's chunk boundary.
        var existingConnections = new List<DeviceConnection>();
        // Existing connections are loaded for every source device involved, including pairs that
        // will not be touched.
        var deviceIds = desiredRows.Keys.Select(key => key.DeviceId).Distinct().ToArray();
        foreach (var deviceIdChunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            var chunkDeviceIds = deviceIdChunk.ToList();
            var chunkConnections = await dc.Set<DeviceConnection>()
                .Where(connection => chunkDeviceIds.Contains(connection.DeviceId))
                .ToListAsync(ct);

            existingConnections.AddRange(chunkConnections);
        }

        // Each stored (device, connection) pair is assumed to appear only once; a repeated pair
        // would make ToDictionary throw.
        var existingConnectionsByKey = existingConnections
                .ToDictionary(connection => new DeviceConnectionKey(
                        connection.DeviceId,
                        connection.ConnectionId));

        var newConnections = new List<DeviceConnection>();

        foreach (var row in desiredRows.Values)
        {
            if (existingConnectionsByKey.TryGetValue(
                        new DeviceConnectionKey(row.DeviceId, row.ConnectionId),
                        out var existingConnection))
            {
                // Tracked entities are changed in place, so SaveChangesAsync writes these updates
                // along with the inserts. The status is reset to Default either way.
                existingConnection.SyncStatus = DataSyncStatus.Default;
                existingConnection.Azimuth = row.Azimuth;
                existingConnection.Altitude = row.Altitude;
                continue;
            }

            newConnections.Add(new DeviceConnection
            {
                SyncStatus = DataSyncStatus.Default,
                DeviceId = row.DeviceId,
                ConnectionId = row.ConnectionId,
                Azimuth = row.Azimuth,
                Altitude = row.Altitude,
            });
        }

        // New rows are added in one batch, and one SaveChangesAsync stores both inserts and
        // updates.
        dc.Set<DeviceConnection>().AddRange(newConnections);

        await dc.SaveChangesAsync(ct);
    }

    /// <summary>
    /// A record struct has value equality, so it can serve as a dictionary key for the (device,
    /// connection) pair without extra code.
    /// </summary>
    private readonly record struct DeviceConnectionKey(long DeviceId, long ConnectionId);

    private sealed record DeviceNameDeviceId(string Name, long DeviceId);

    private sealed record DeviceConnectionRow(
            long DeviceId,
            long ConnectionId,
            double Azimuth,
            double Altitude);
}
