/*
 * Extension methods on DbContext that read device data. They fall into four groups: single-row
 * projections by id, existence checks for cases and tasks, cached lookups, and bulk reads. The
 * cached lookups store their results in SessionMemoryCache under a key built from this class, the
 * method name and the arguments. The bulk reads split their id sets into chunks so that each query
 * carries a bounded number of parameters. Both last-status methods build on
 * ComposeDeviceLastStatusUpdateRows, whose sort order puts each device's newest qualifying update
 * first; callers rely on that order to pick a single row.
 */
using System.Linq.Expressions;
using System.Runtime.ExceptionServices;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Data.Queries;

using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

public static class DeviceQueries
{
    
    /// <summary>
    /// Sorts by EffectiveTime descending and then SyncId descending, so when two updates share the
    /// same time the one with the higher SyncId wins. The result is null when the device has no
    /// updates.
    /// </summary>
    public static Task<DateTime?> GetLastDeviceUpdateEffectiveTimeAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return dc.Set<DeviceUpdate>()
            .Where(it => it.DeviceId == id)
            .OrderByDescending(it => it.EffectiveTime)
            .ThenByDescending(it => it.SyncId)
            .Select(it => it.EffectiveTime)
            .FirstOrDefaultAsync(ct)!;
    }

    /// <summary>
    /// Projects only SyncId, so no Device entity is materialized. The result is null when no device
    /// has this id.
    /// </summary>
    public static Task<long?> GetDeviceSyncIdAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == id)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct)!;
    }

    /// <summary>
    /// Projects the id, SyncId and name into a DeviceRefreshContext. When no device matches, the
    /// task yields null even though its type is non-nullable.
    /// </summary>
    public static Task<DeviceRefreshContext> GetDeviceRefreshContextAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == id)
            .Select(it => new DeviceRefreshContext(it.Id, it.SyncId, it.Name))
            .FirstOrDefaultAsync(ct)!;
    }

    /// <summary>
    /// The explicit Type null check makes the asset flag false for devices that have no type,
    /// instead of dereferencing a missing navigation. As above, the result is null when the id is
    /// unknown.
    /// </summary>
    public static Task<DeviceAssetTransitionContext> GetDeviceAssetTransitionContextAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return dc.Set<Device>()
            .Where(device => device.Id == id)
            .Select(device => new DeviceAssetTransitionContext(
                device.AssetId,
                device.Type != null && device.Type.SupportsAssets))!
            .FirstOrDefaultAsync(ct)!;
    }

    /// <summary>
    /// Unlike GetDeviceAsync, this applies no cache, no no-tracking option and no includes.
    /// </summary>
    public static Task<Device?> GetContainerDeviceAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Determines whether the specified device has cases associated with it, considering both direct and container
    /// device relationships.
    /// </summary>
    /// <param name="dc">The database context.</param>
    /// <param name="deviceId">The unique identifier of the device to check for associated cases.</param>
    /// <param name="caseIds">A collection of device case identifiers to check.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A Task of boolean indicating <see langword="true"/> if at least one case is associated with the
    /// device or its container device; otherwise, <see langword="false"/>.</returns>
    public static Task<bool> DeviceHasCasesAsync(this DbContext dc, long deviceId, IEnumerable<long> caseIds, CancellationToken ct = default)
    {
        // Matches issues on the device itself and on any device whose ParentId equals deviceId.
        // caseIds becomes a single IN list, and an empty collection yields false.
        return dc.Set<DeviceIssue>()
            .AnyAsync(
                it => (it.DeviceId == deviceId || it.Device.ParentId == deviceId) &&
                      caseIds.Contains(it.SrId), ct);
    }

    /// <summary>
    /// Determines whether the specified device has tasks associated with it, considering both direct and container
    /// device relationships.
    /// </summary>
    /// <param name="dc">The database context.</param>
    /// <param name="deviceId">The unique identifier of the device to check for associated tasks.</param>
    /// <param name="deviceTaskIds">A collection of device task identifiers to check.</param>
    /// <param name="ct">A cancellation token.</param>
    /// <returns>A Task of boolean indicating <see langword="true"/> if at least one task is associated with the
    /// device or its container device; otherwise, <see langword="false"/>.</returns>
    public static Task<bool> DeviceHasTasksAsync(
        this DbContext dc, long deviceId, IEnumerable<long> deviceTaskIds, CancellationToken ct = default)
    {
        // Uses the same direct-or-child rule as DeviceHasCasesAsync, but compares the task's own
        // Id instead of a case id.
        return dc.Set<DeviceTask>()
            .AnyAsync(
                it => (it.DeviceId == deviceId || it.Device.ParentId == deviceId) &&
                      deviceTaskIds.Contains(it.Id), ct);
    }

    public static Task<Device?> GetDeviceAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        // The key covers only the id, so the first call for an id runs the query with that
        // caller's dc and ct, and later calls with the same id receive the cached device. A null
        // result for an unknown id goes through the same factory.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceQueries), nameof(GetDeviceAsync), id),
            entry =>
            {
                entry.WithProlongedExpiration();

                // AsNoTrackingWithIdentityResolution leaves the graph loaded by GetDetails
                // untracked by dc, while rows that repeat within the graph still resolve to one
                // shared instance.
                return dc.Set<Device>()
                    .GetDetails()
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.Id == id, ct);
            })!;
    }

    public static Task<DeviceLastStatusUpdateModel?> GetDeviceLastStatusUpdateAsync(
        this DbContext dc,
        long id,
        CancellationToken ct = default)
    {
        // This only builds a deferred query, so it is cheap even when the cache already holds a
        // value and the factory never runs.
        var deviceUpdates = dc.Set<DeviceUpdate>()
            .Where(it => it.DeviceId == id);

        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceQueries), nameof(GetDeviceLastStatusUpdateAsync), id),
            async entry =>
            {
                entry.WithProlongedExpiration();

                // The device filter leaves a single device, so the composed order makes the first
                // row its latest effective update, with ties going to the lowest update id. A
                // missing state name becomes AppResources.NSlashA, and the result is null when no
                // update passes the joins.
                return await ComposeDeviceLastStatusUpdateRows(dc, deviceUpdates)
                    .Select(record => new DeviceLastStatusUpdateModel
                    {
                        Id = record.UpdateId,
                        StatusName = record.StatusName ?? AppResources.NSlashA,
                        StatusColor = record.StatusColor
                    })
                    .FirstOrDefaultAsync(ct);
            });
    }

    /// <summary>
    /// This is the bulk form of GetDeviceLastStatusUpdateAsync and bypasses the cache. Devices with
    /// no qualifying update have no key in the returned dictionary.
    /// </summary>
    public static async Task<Dictionary<long, DeviceLastStatusUpdateModel>> GetDeviceLastStatusUpdatesAsync(
        this DbContext dc,
        HashSet<long> deviceIds,
        CancellationToken ct = default)
    {
        // Sizing the dictionary by the requested count avoids rehashing when most devices have a
        // status.
        var lastStatusUpdates = new Dictionary<long, DeviceLastStatusUpdateModel>(deviceIds.Count);

        // Because deviceIds is a set, each device falls in exactly one chunk, so all of its rows
        // arrive in a single query result.
        foreach (var chunk in deviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSet = chunk.ToHashSet();

            // Updates with a null DeviceId do not survive the filter once it runs as SQL, and
            // ComposeDeviceLastStatusUpdateRows drops them as well.
            foreach (var record in await ComposeDeviceLastStatusUpdateRows(dc, dc.Set<DeviceUpdate>().Where(it => chunkSet.Contains(it.DeviceId!.Value)))
                         .ToListAsync(ct))
            {
                // Rows arrive grouped by device with the newest first, so the first row per device
                // is kept and the rest are skipped. For example, if device 7 has update 5 at 12:00
                // and update 3 at 10:00, row 5 comes first and is stored, and row 3 is ignored.
                if (!lastStatusUpdates.ContainsKey(record.DeviceId))
                {
                    lastStatusUpdates[record.DeviceId] = new()
                    {
                        Id = record.UpdateId,
                        StatusName = record.StatusName ?? AppResources.NSlashA,
                        StatusColor = record.StatusColor
                    };
                }
            }
        }

        return lastStatusUpdates;
    }

    /// <summary>
    /// Updates without a device or an effective time are dropped first. State-update records are
    /// then excluded when they are flagged Undone or carry an UndoneRecordId. Inner joins through
    /// the transition to its target state drop any update whose chain is incomplete, and the final
    /// sort defines which row counts as newest.
    /// </summary>
    private static IQueryable<DeviceLastStatusUpdateRow> ComposeDeviceLastStatusUpdateRows(
        DbContext dc, IQueryable<DeviceUpdate> deviceUpdates)
    {
        return deviceUpdates
            .Where(it => it.DeviceId.HasValue && it.EffectiveTime.HasValue)
            .Join(dc.Set<DeviceStateUpdateRecord>().Where(it => !it.Undone && !it.UndoneRecordId.HasValue),
                deviceUpdate => deviceUpdate.StateUpdateId,
                stateUpdate => stateUpdate.Id,
                (deviceUpdate, stateUpdate) => new
                {
                    deviceUpdate.DeviceId,
                    UpdateId = deviceUpdate.Id,
                    deviceUpdate.EffectiveTime,
                    StateUpdateTransitionId = stateUpdate.TransitionId
                })
            .Join(dc.Set<DeviceMachineTransition>(),
                data => data.StateUpdateTransitionId,
                deviceMachineTransition => deviceMachineTransition.Id,
                (data, deviceMachineTransition) => new
                {
                    data.DeviceId,
                    data.UpdateId,
                    data.EffectiveTime,
                    DeviceMachineTransitionTargetId = deviceMachineTransition.TargetId
                })
            .Join(dc.Set<DeviceState>(),
                data => data.DeviceMachineTransitionTargetId,
                targetState => targetState.Id,
                (data, targetState) => new
                {
                    data.DeviceId,
                    data.UpdateId,
                    data.EffectiveTime,
                    targetState.Name,
                    TargetStateColor = targetState.Color
                })
            .OrderBy(record => record.DeviceId)
            .ThenByDescending(record => record.EffectiveTime)
            .ThenBy(record => record.UpdateId)
            .Select(record => new DeviceLastStatusUpdateRow(
                record.DeviceId!.Value,
                record.UpdateId,
                record.EffectiveTime!.Value,
                record.Name,
                record.TargetStateColor));
    }

    /// <summary>
    /// The cached link is the first one whose provider is this device, loaded with both endpoint
    /// devices and not tracked by dc.
    /// </summary>
    public static Task<DeviceLink?> GetDeviceTerminationAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceQueries), nameof(GetDeviceTerminationAsync), id),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<DeviceLink>()
                    .Include(it => it.From)
                    .Include(it => it.To)
                    .AsNoTrackingWithIdentityResolution()
                    .FirstOrDefaultAsync(it => it.ProviderId == id, ct);
            })!;
    }

    /// <summary>
    /// The join to enabled provider devices acts only as a filter and projects back the link. A
    /// link counts when it is not disabled, touches the device at either end, and has an enabled
    /// provider device. The count is cached per id.
    /// </summary>
    public static Task<int> GetDeviceConnectionsCountAsync(this DbContext dc, long id, CancellationToken ct = default)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceQueries), nameof(GetDeviceConnectionsCountAsync), id),
            entry =>
            {
                entry.WithProlongedExpiration();

                return dc.Set<DeviceLink>()
                    .Join(
                        dc.Set<Device>().Where(provider => !provider.Disabled),
                        device => device.ProviderId,
                        provider => provider.Id,
                        (device, provider) => device)
                    .CountAsync(it => !it.Disabled && (it.FromId == id || it.ToId == id), ct);
            })!;
    }

    /// <summary>
    /// Returns untracked devices with Type, State and Location loaded. Duplicate ids are removed
    /// before chunking, and an empty input returns an empty list without running any query.
    /// </summary>
    public static async Task<List<Device>> GetDevicesForUpdateAsync(
        this DbContext dc,
        IReadOnlyCollection<long> deviceIds,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(deviceIds);

        var requestedDeviceIds = deviceIds.ToHashSet();

        var devices = new List<Device>();

        foreach (var chunk in requestedDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSet = chunk.ToHashSet();

            devices.AddRange(
                await dc.Set<Device>()
                    .AsNoTrackingWithIdentityResolution()
                    .Include(it => it.Type)
                    .Include(it => it.State)
                    .Include(it => it.Location)
                    .Where(it => chunkSet.Contains(it.Id))
                    .ToListAsync(ct));
        }

        return devices;
    }

    public static async Task<Location?> GetFirstSelectedDeviceLocationAsync(
        this DbContext dc,
        IReadOnlyCollection<long> deviceIds,
        Contract contract,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(deviceIds);

        var requestedDeviceIds = deviceIds.ToHashSet();
        // location holds the first match found. predicateException holds any exception thrown
        // while searching, so that it can be rethrown only after every chunk has been queried.
        Location? location = null;
        ExceptionDispatchInfo? predicateException = null;

        foreach (var chunk in requestedDeviceIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();

            var chunkSet = chunk.ToHashSet();
            var devices = await dc.Set<Device>()
                .AsNoTrackingWithIdentityResolution()
                .Include(it => it.Location).ThenInclude(it => it!.Contracts)
                .Where(it => chunkSet.Contains(it.Id))
                .ToListAsync(ct);

            // Once a location has been found or an exception has been captured, later chunks are
            // still loaded but no longer searched.
            if (location is null && predicateException is null)
            {
                try
                {
                    // "First" follows the set's enumeration order and the row order within each
                    // chunk. A device qualifies only if its location lists a contract with the
                    // given contract's Id.
                    location = devices
                        .FirstOrDefault(it => it.Location != null && it.Location.Contracts.Any(contractLocation => contractLocation.ContractId == contract.Id))
                        ?.Location;
                }
                catch (Exception ex)
                {
                    // Capture keeps the original stack trace, so the later Throw reports the
                    // exception where the predicate failed.
                    predicateException = ExceptionDispatchInfo.Capture(ex);
                }
            }

            devices.Clear();
        }

        // Rethrows any captured exception only after all chunk queries have finished, so the
        // caller sees it instead of a location.
        predicateException?.Throw();

        return location;
    }

    public static Task<HashSet<long>> GetSelectedDeviceIdsInHierarchyAsync(
        this DbContext dc, ISet<long> systemIds, CancellationToken ct = default)
    {
        // Sorting the ids before joining them with colons gives every ordering of the same set one
        // cache key.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(DeviceQueries), nameof(GetSelectedDeviceIdsInHierarchyAsync),
                string.Join(":", systemIds.OrderBy(it => it))),
            async entry =>
            {
                entry.WithProlongedExpiration();

                if (systemIds.Count == 0)
                {
                    return [];
                }

                var materializedPaths = new HashSet<string>();

                // The first phase collects the materialized paths of the enabled, selected
                // devices, with the ids split into chunks by SqliteParameterChunker.
                foreach (var systemIdChunk in SqliteParameterChunker.Chunk(systemIds))
                {
                    ct.ThrowIfCancellationRequested();

                    materializedPaths.UnionWith(await dc.Set<Device>()
                        .Where(it => !it.Disabled && it.MaterializedPath != null &&
                                     systemIdChunk.Contains(it.Id))
                        .Select(it => it.MaterializedPath!.Path)
                        .ToListAsync(ct));
                }

                if (materializedPaths.Count == 0)
                {
                    return [];
                }

                var selected = new HashSet<long>();

                // The second phase uses prefix LIKE matching. If a selected device's path is P,
                // every enabled device whose path begins with P is returned, the selected device
                // included. Distinct and the set union remove duplicates within and across path
                // chunks.
                foreach (var pathChunk in SqliteParameterChunker.Chunk(materializedPaths))
                {
                    ct.ThrowIfCancellationRequested();

                    selected.UnionWith(await dc.Set<Device>()
                        .Where(it => !it.Disabled && it.MaterializedPath != null)
                        .Where(it => pathChunk.Any(path =>
                            EF.Functions.Like(it.MaterializedPath!.Path, path + "%")))
                        .Select(it => it.Id)
                        .Distinct()
                        .ToHashSetAsync(ct));
                }

                return selected;
            })!;
    }

    /// <summary>
    /// This is the shape of one joined row from ComposeDeviceLastStatusUpdateRows. StatusColor is
    /// taken from the target state's Color, and StatusName may be null until callers substitute a
    /// fallback.
    /// </summary>
    private sealed record DeviceLastStatusUpdateRow(
        long DeviceId,
        long UpdateId,
        DateTime EffectiveTime,
        string? StatusName,
        int StatusColor);
}
