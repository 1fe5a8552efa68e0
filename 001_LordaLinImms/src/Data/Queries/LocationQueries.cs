/*
 * Loads warehouse-category locations ordered by name as id, name and full-path records, and keeps
 * the list in the session memory cache.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries;

public static class LocationQueries
{
    /// <summary>
    /// Loads warehouse locations
    /// </summary>
    public static Task<List<WarehouseLocation>> GetWarehousesAsync(
        this DataContext dc,
        CancellationToken ct)
    {
        // The cache key has no arguments, so calls with any DataContext resolve to the same entry.
        return SessionMemoryCache.Default.GetOrCreateAsync(
            CacheKey.For(typeof(LocationQueries), nameof(GetWarehousesAsync)),
            entry =>
            {
                entry.WithProlongedExpiration();

                // The projection means the query reads only these three columns, and the database
                // does the sorting.
                return dc
                    .Set<Location>()
                    .Where(location => location.Category ==
                        LocationCategory.Warehouse)
                    .OrderBy(location => location.Name)
                    .Select(location => new WarehouseLocation
                    {
                        Id = location.Id,
                        Name = location.Name,
                        FullPathName = location.FullPathName
                    })
                    .ToListAsync(ct);
            });
    }
}
