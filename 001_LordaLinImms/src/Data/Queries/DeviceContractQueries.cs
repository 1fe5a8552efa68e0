/*
 * Looks up the contracts linked to devices through DeviceContract rows. Every cached method
 * narrows its result to the ids from ContractQueries.GetVisibleContractIdsAsync.
 * GetContractIdsForDeviceIdsAsync neither caches nor applies that filter. The cached methods do
 * their querying inside the factory lambda passed to SessionMemoryCache.Default.GetOrCreateAsync,
 * and the private key helpers at the end decide which stored result a call can reuse. Each method
 * splits its id set with Chunk, runs one query per chunk, merges the results in memory and checks
 * cancellation before each chunk.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public static class DeviceContractQueries
{
    /// <summary>
    /// Returns each visible contract that has at least one DeviceContract row, sorted by name. The
    /// cache key takes no arguments, so every caller of this overload gets the same stored list.
    /// </summary>
    public static Task<List<Contract>> GetContractsAsync(this DbContext dc, CancellationToken ct)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetContractsCacheKey(),
            async entry =>
            {
                // This overload marks its entry with WithProlongedExpiration. The two per-system
                // overloads leave their entries as created.
                entry.WithProlongedExpiration();

                HashSet<long> contractIds =
                    await ContractQueries.GetVisibleContractIdsAsync(dc, ct);

                // With no visible contracts the method returns an empty list and sends no query.
                if (contractIds.Count == 0)
                {
                    return [];
                }

                Dictionary<long, Contract> contractsById = [];

                // EF Core translates Contains over a chunk into an IN list, so each query carries
                // only that chunk's ids.
                foreach (HashSet<long> contractIdChunk in contractIds.Chunk())
                {
                    ct.ThrowIfCancellationRequested();

                    foreach (Contract contract in
                             await dc.Set<DeviceContract>()
                                .Where(it => contractIdChunk.Contains(it.ContractId))
                                .Select(it => it.Contract)
                                .Distinct()
                                .AsNoTracking()
                                .ToListAsync(ct))
                    {
                        // Distinct drops repeats within one query, and TryAdd keeps the first
                        // instance per Id, so each contract is listed once.
                        contractsById.TryAdd(contract.Id, contract);
                    }
                }

                // Per-chunk results come back in no set order, so sorting by Name happens once,
                // after all chunks are merged.
                return contractsById.Values
                    .OrderBy(it => it.Name)
                    .ToList();
            });
    }

    /// <summary>
    /// Returns the visible contract ids linked to the row whose DeviceId equals systemId. The
    /// result is cached separately for each systemId.
    /// </summary>
    public static Task<HashSet<long>> GetContractIdsAsync(
        this DbContext dc,
        long systemId,
        CancellationToken ct = default)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetContractIdsCacheKey(systemId),
            async _ =>
            {
                HashSet<long> contractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);

                if (contractIds.Count == 0)
                {
                    return [];
                }

                HashSet<long> matchingContractIds = [];

                foreach (HashSet<long> contractIdChunk in contractIds.Chunk())
                {
                    ct.ThrowIfCancellationRequested();

                    // UnionWith folds each chunk's ids into one set, so the result has no
                    // duplicates whatever order the chunks arrive in.
                    matchingContractIds.UnionWith(
                        await dc.Set<DeviceContract>()
                            .Where(it => it.DeviceId == systemId)
                            .Select(it => it.Contract)
                            .Where(it => contractIdChunk.Contains(it.Id))
                            .Select(it => it.Id)
                            .ToHashSetAsync(ct));
                }

                return matchingContractIds;
            });
    }

    /// <summary>
    /// Returns every ContractId linked to any of deviceIds, with no visibility filter and no cache.
    /// Empty input returns an empty set without a query, and repeated device ids add nothing.
    /// </summary>
    public static async Task<HashSet<long>> GetContractIdsForDeviceIdsAsync(
        this DbContext dc,
        ICollection<long> deviceIds,
        CancellationToken ct = default)
    {
        if (deviceIds.Count == 0)
        {
            return [];
        }

        HashSet<long> contractIds = [];

        foreach (HashSet<long> deviceIdChunk in deviceIds.Chunk())
        {
            ct.ThrowIfCancellationRequested();

            contractIds.UnionWith(
                await dc.Set<DeviceContract>()
                    .Where(it => deviceIdChunk.Contains(it.DeviceId))
                    .Select(it => it.ContractId)
                    .Distinct()
                    .ToListAsync(ct));
        }

        return contractIds;
    }

    /// <summary>
    /// Returns the visible Contract entities, with DefaultCategory loaded and untracked, for the
    /// given DeviceId, in database order. Without Distinct, each matching DeviceContract row yields
    /// one list entry.
    /// </summary>
    public static Task<List<Contract>> GetContractsAsync(
        this DbContext dc,
        long systemId,
        CancellationToken ct = default)
    {
        return SessionMemoryCache.Default.GetOrCreateAsync(
            GetContractsCacheKey(systemId),
            async _ =>
            {
                HashSet<long> contractIds = await ContractQueries.GetVisibleContractIdsAsync(dc, ct);

                if (contractIds.Count == 0)
                {
                    return [];
                }

                List<Contract> contracts = [];

                foreach (HashSet<long> contractIdChunk in contractIds.Chunk())
                {
                    ct.ThrowIfCancellationRequested();

                    contracts.AddRange(
                        await dc.Set<DeviceContract>()
                            .Where(it => it.DeviceId == systemId)
                            .Join(
                                dc.Set<Contract>()
                                    .Include(it => it.DefaultCategory),
                                deviceContract => deviceContract.ContractId,
                                contract => contract.Id,
                                (_, contract) => contract)
                            .Where(contract => contractIdChunk.Contains(contract.Id))
                            .AsNoTracking()
                            .ToListAsync(ct));
                }

                return contracts;
            });
    }

    /// <summary>
    /// The key includes systemId, so device 7 and device 8 get separate entries.
    /// </summary>
    private static string GetContractIdsCacheKey(long systemId)
    {
        return CacheKey.For(typeof(DeviceContractQueries), nameof(GetContractIdsAsync), systemId);
    }

    private static string GetContractsCacheKey(long systemId)
    {
        return CacheKey.For(typeof(DeviceContractQueries), nameof(GetContractsAsync), systemId);
    }

    /// <summary>
    /// Uses the same method name as the per-system key and differs only in passing no systemId.
    /// </summary>
    private static string GetContractsCacheKey()
    {
        return CacheKey.For(typeof(DeviceContractQueries), nameof(GetContractsAsync));
    }
}
