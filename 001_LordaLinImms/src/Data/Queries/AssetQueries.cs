/*
 * Asset lookups exposed as DbContext extension methods. The plain, custom-field and state-id reads
 * go through the shared SessionMemoryCache with prolonged expiration, keyed by the private helpers
 * at the bottom. The update read skips the cache. The warranty check queries only the two warranty
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries
{
    public static class AssetQueries
    {
        public static Task<Asset> GetAssetAsync(this DbContext dc, long id, CancellationToken ct = default)
        {
            return SessionMemoryCache.Default
                .GetOrCreateAsync(GetAssetCacheKey(id), async entry =>
                {
                    entry.WithProlongedExpiration();
                    // No-tracking with identity resolution lets the cached entity outlive this
                    // context while repeated references in the loaded graph still share one
                    // instance.
                    return await dc.Set<Asset>().GetAssetDetails()
                                    .AsNoTrackingWithIdentityResolution()
                                    .FirstOrDefaultAsync(it => it.Id == id, ct); ;
                });
        }

        public static Task<Asset> GetAssetWithCustomFieldsAsync(this DbContext dc, long id, CancellationToken ct = default)
        {
            return SessionMemoryCache.Default
                .GetOrCreateAsync(GetAssetWithCustomFieldsCacheKey(id), async entry =>
                {
                    entry.WithProlongedExpiration();
                    return await dc.Set<Asset>().GetAssetDetails().GetCustomFieldValues()
                                    .AsNoTrackingWithIdentityResolution()
                                    .FirstOrDefaultAsync(it => it.Id == id, ct); ;
                });
        }

        /// <summary>
        /// Not cached and without AsNoTracking, so the result follows the context's own tracking
        /// behaviour, which is what allows edits to be saved back.
        /// </summary>
        public static Task<Asset> GetAssetForUpdateWithCustomFieldsAsync(this DbContext dc, long id, CancellationToken ct = default)
            => dc.Set<Asset>().GetDetailsForUpdate().GetCustomFieldValues().FirstOrDefaultAsync(it => it.Id == id, ct);

        public static Task<List<long>> GetAssetStateIdsByTypeAsync(this DbContext dc, string kind, CancellationToken ct = default)
        {
            return SessionMemoryCache.Default
                .GetOrCreateAsync(GetAssetStateIdsByTypeKey(kind), async entry =>
                {
                    entry.WithProlongedExpiration();
                    // Only state ids are cached, as a list per kind string; an unknown kind yields
                    // an empty list.
                    return await dc.Set<InventoryLogicalState>().Where(it => it.Kind == kind).Select(it => it.State.Id).ToListAsync(ct);
                });
        }

        public static async Task<bool> IsAssetWarrantyValidAsync(this DbContext dc, long assetId, CancellationToken ct = default)
        {
            var warranty = await dc.Set<Asset>().Where(it => it.Id == assetId).Select(it => new { it.Warranty.WarrantyStart, it.Warranty.WarrantyEnd }).FirstOrDefaultAsync(ct);
            // A null projection means no asset row matched, and that counts as a valid warranty.
            if (warranty == null)
                return true;
            else if ((warranty.WarrantyStart == null) && (warranty.WarrantyEnd == null))
                return true;

            // Reached only when at least one bound is set; a missing bound leaves that side open.
            var now = DateTime.Now;
            // A missing bound leaves that side open: with start set to yesterday and end null the
            // result is true, and with start tomorrow it is false. The comparison uses local time.
            return (warranty.WarrantyStart == null || warranty.WarrantyStart <= now)
                && (warranty.WarrantyEnd == null || now <= warranty.WarrantyEnd);
        }

        /// <summary>
        /// The key includes the method name, so the plain and custom-field caches never share an
        /// entry for the same id.
        /// </summary>
        private static string GetAssetCacheKey(long id)
            => CacheKey.For(typeof(AssetQueries), nameof(GetAssetAsync), id);

        private static string GetAssetWithCustomFieldsCacheKey(long id)
            => CacheKey.For(typeof(AssetQueries), nameof(GetAssetWithCustomFieldsAsync), id);

        private static string GetAssetStateIdsByTypeKey(string kind)
            => CacheKey.For(typeof(AssetQueries), nameof(GetAssetStateIdsByTypeAsync), kind);
    }
}
