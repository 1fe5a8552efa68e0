/*
 * Loads the transitions of one device state machine, leaving out disabled and undo transitions,
 * and can limit them to those leaving a given state. Source and target states (with their
 * Logicals) and the permission are loaded, and the list is ordered by the target state's Order.
 * Results are cached per machine id and source state.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public static class DeviceMachineQueries
{
    /// <summary>
    /// A fromStateId of 0 means no source filter; any other value keeps only transitions whose
    /// Source.Id equals it.
    /// </summary>
    public static Task<List<DeviceMachineTransition>> GetDeviceMachineTransitionsAsync(
        this DbContext dc,
        long id,
        long fromStateId = 0,
        CancellationToken ct = default)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetDeviceMachineTransitionsCacheKey(id, fromStateId),
            entry =>
            {
                entry.WithProlongedExpiration();

                // AsNoTrackingWithIdentityResolution returns untracked entities but reuses one
                // instance per state row, so transitions sharing a target state point to the same
                // object.
                return dc.Set<DeviceMachineTransition>()
                    .Include(it => it.Source)
                        .ThenInclude(it => it.Logicals)
                    .Include(it => it.Target)
                        .ThenInclude(it => it.Logicals)
                    .Include(it => it.Permission)
                    .Where(it =>
                           (fromStateId == 0 || it.Source.Id == fromStateId)
                           && it.Machine.Id == id
                           && !it.Disabled
                           && !it.Undo)
                    .OrderBy(it => it.Target.Order)
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
            });
    }

    private static string GetDeviceMachineTransitionsCacheKey(
        long id,
        long fromStateId)
    {
        // fromStateId is part of the key, so the unfiltered list (0) and each per-state list are
        // cached separately.
        return CacheKey.For(
            typeof(DeviceMachineQueries),
            nameof(GetDeviceMachineTransitionsAsync),
            id,
            fromStateId);
    }
}
