/*
 * Picks devices tied to one device whose details may be refreshed in the background: either the
 * enabled components below it or the enabled providers of its enabled links, each with a SyncId.
 * Execute returns nothing when there is no user session, when MaxCount is not positive, or when
 * the device is of the system class. Otherwise it drops candidates that the session refreshed
 * within the grace period. SelectCandidates then fills up to MaxCount, first with devices that
 * have open tasks and then with the rest.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed record DeviceDetailsBackgroundRefreshCandidate(long DeviceId, long DeviceSyncId, bool HasOpenTasks);

public sealed partial class GetDeviceDetailsBackgroundRefreshCandidatesAction : IDataAction<IReadOnlyList<DeviceDetailsBackgroundRefreshCandidate>>
{
    private static readonly TimeSpan RefreshGracePeriod = TimeSpan.FromMinutes(5);

    public long DeviceId { get; init; }
    public IHasUserSession? HasUserSession { get; init; }
    public DeviceDetailsBackgroundRefreshTarget Target { get; init; }
    public int MaxCount { get; init; } = 20;

    public async Task<IReadOnlyList<DeviceDetailsBackgroundRefreshCandidate>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        var userSession = HasUserSession?.UserSession;
        if (userSession == null || MaxCount <= 0)
        {
            return [];
        }

        // When DeviceId matches no device, FirstOrDefaultAsync yields false, so the check passes
        // and the query below runs.
        if (await IsSystemDeviceAsync(dc, ct))
        {
            return [];
        }

        var candidates = await BuildQuery(dc).AsNoTracking().ToListAsync(ct);
        if (candidates.Count == 0)
        {
            return [];
        }

        var cutoff = DateTime.Now - RefreshGracePeriod;
        var refreshTimestamps = userSession.DeviceDetailsRefreshTimestamps;
        return SelectCandidates(candidates
            .Where(candidate =>
            {
                // A device with no stored timestamp gets default and counts as due. At 12:05 the
                // cutoff is 12:00, so a refresh at 11:58 passes and one at 12:01 is dropped.
                var lastRefreshed = refreshTimestamps.GetValueOrDefault(candidate.DeviceSyncId);
                return lastRefreshed == default || lastRefreshed < cutoff;
            }), MaxCount);
    }

    /// <summary>
    /// Components are the enabled devices below this device's path; connections are the enabled
    /// providers of the enabled links that touch this device, as the connections list shows them.
    /// Only devices with a SyncId can be refreshed from the server.
    /// </summary>
    private IQueryable<DeviceDetailsBackgroundRefreshCandidate> BuildQuery(DataContext dc)
    {
        IQueryable<Device> devices;
        if (Target == DeviceDetailsBackgroundRefreshTarget.Components)
        {
            // Appending a slash matches only paths under this device, not the device itself, nor a
            // path that merely extends its text, as a/12 would for a/1.
            var componentPathPrefixes = dc.Set<Device>()
                .Where(it => it.Id == DeviceId)
                .Select(it => it.MaterializedPath.Path + "/");
            devices = dc.Set<Device>()
                .Where(it => componentPathPrefixes.Any(prefix => it.MaterializedPath.Path.StartsWith(prefix)));
        }
        else
        {
            // A link counts when this device is at either end; the long? casts match the nullable
            // FromId and ToId columns.
            var providerIds = dc.Set<DeviceLink>()
                .Where(it => !it.Disabled && it.ProviderId.HasValue && (it.FromId == (long?)DeviceId || it.ToId == (long?)DeviceId))
                .Select(it => it.ProviderId);
            devices = dc.Set<Device>().Where(it => providerIds.Contains((long?)it.Id));
        }

        // HasOpenTasks is computed in the same query as a subquery per device, so no task rows are
        // loaded.
        return devices
            .Where(it => !it.Disabled && it.SyncId.HasValue)
            .Select(it => new DeviceDetailsBackgroundRefreshCandidate(
                it.Id,
                it.SyncId!.Value,
                dc.Set<ImmsTask>().GetOpenTasks().Any(task => task.DeviceId == it.Id)));
    }

    private Task<bool> IsSystemDeviceAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<Device>()
            .Where(it => it.Id == DeviceId)
            .Select(it => it.Type!.DeviceClass == DeviceClass.System)
            .FirstOrDefaultAsync(ct);
    }

    private static IReadOnlyList<DeviceDetailsBackgroundRefreshCandidate> SelectCandidates(
        IEnumerable<DeviceDetailsBackgroundRefreshCandidate> candidates,
        int maxCount)
    {
        // The input is materialized once because it is enumerated twice below.
        var sourceCandidates = candidates as IReadOnlyList<DeviceDetailsBackgroundRefreshCandidate> ?? [.. candidates];
        var selected = sourceCandidates
            .Where(it => it.HasOpenTasks)
            .OrderBy(it => StableRandomOrderKey(it.DeviceId))
            .Take(maxCount)
            .ToList();
        // When devices with open tasks alone fill maxCount, the other devices are not considered.
        if (selected.Count == maxCount)
        {
            return selected;
        }

        var selectedIds = selected.Select(it => it.DeviceId).ToHashSet();
        selected.AddRange(sourceCandidates
            .Where(it => !it.HasOpenTasks && !selectedIds.Contains(it.DeviceId))
            .OrderBy(it => StableRandomOrderKey(it.DeviceId))
            .Take(maxCount - selected.Count));
        return selected;
    }

    private static uint StableRandomOrderKey(long id)
    {
        // The low 32 bits of the product, xored with the id shifted right by 16, give an order
        // that looks mixed but is the same on every run. Id 1 gives 2654435761 and id 2 gives
        // 1013904226, so id 2 sorts before id 1.
        return unchecked((uint)(id * 2654435761L) ^ (uint)(id >> 16));
    }
}
