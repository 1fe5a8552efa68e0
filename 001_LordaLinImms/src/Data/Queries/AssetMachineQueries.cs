/*
 * Returns a machine's transitions that are neither disabled nor undo, optionally only those
 * leaving one state. Source and target states with their logicals, plus the permission, are
 * loaded. Results are ordered by target order and cached per key.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Data.Queries;

public static class AssetMachineQueries
{
	public static Task<List<AssetMachineTransition>> GetAssetMachineTransitionsAsync(this DbContext dc, long machineId, long? fromStateId = null, CancellationToken ct = default)
	{
		// The cache key is built from machineId and fromStateId, with null keyed as 0.
		return SessionMemoryCache.Default.GetOrCreateAsync(GetAssetMachineTransitionsCacheKey(machineId, fromStateId ?? 0),
			entry =>
			{
				entry.WithProlongedExpiration();
				return dc.Set<AssetMachineTransition>()
					.Include(it => it.Source)
					.ThenInclude(it => it.Logicals)
					.Include(it => it.Target)
					.ThenInclude(it => it.Logicals)
					.Include(it => it.Permission)
					.Where(it => (fromStateId == null || it.Source.Id == fromStateId) &&
					             it.MachineId == machineId &&
					             !it.Disabled && !it.Undo)
					.OrderBy(it => it.Target.Order)
					.AsNoTrackingWithIdentityResolution()
					.ToListAsync(ct);
			});
	}

	private static string GetAssetMachineTransitionsCacheKey(long id, long fromStateId)
	{
		return CacheKey.For(
			typeof(AssetMachineQueries),
			nameof(GetAssetMachineTransitionsAsync),
			id,
			fromStateId);
	}
}
