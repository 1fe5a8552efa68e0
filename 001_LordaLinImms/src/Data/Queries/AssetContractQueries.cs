/*
 * Loads the visible contracts that are linked to at least one asset, ordered by name, and caches
 * the result in SessionMemoryCache.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public static class AssetContractQueries
{
	public static Task<List<Contract>> GetContractsForAssetListAsync(this DbContext dc,
		CancellationToken ct = default)
	{
		// The key has no arguments besides the method name, so every call shares one cached list.
		// The dc and ct used are those of the call that creates the entry.
		return SessionMemoryCache.Default.GetOrCreateAsync(GetContractsForAssetListCacheKey(), async entry =>
		{
			entry.WithProlongedExpiration();

			var contractIds = await dc.GetVisibleContractIdsAsync(ct);
			if (contractIds.Count == 0)
				return [];

			var contractsById = new Dictionary<long, Contract>();
			// Ids are queried in chunks from SqliteParameterChunker, one query per chunk. TryAdd
			// keeps the first copy of a contract that comes back more than once.
			foreach (var contractIdChunk in SqliteParameterChunker.Chunk(contractIds))
			{
				ct.ThrowIfCancellationRequested();
				foreach (var contract in await dc.Set<AssetContract>()
					.Where(it => contractIdChunk.Contains(it.ContractId))
					.Join(dc.Set<Contract>(), assetContract => assetContract.ContractId, contract => contract.Id,
						(_, contract) => contract)
					.Distinct()
					.AsNoTracking()
					.ToListAsync(ct))
				{
					contractsById.TryAdd(contract.Id, contract);
				}
			}

			// Ordering is done in memory, after all chunks are merged.
			return contractsById.Values
				.OrderBy(it => it.Name)
				.ToList()!;
		});
	}

	private static string GetContractsForAssetListCacheKey()
	{
		return CacheKey.For(
			typeof(AssetContractQueries),
			nameof(GetContractsForAssetListAsync),
			string.Empty);
	}
}
