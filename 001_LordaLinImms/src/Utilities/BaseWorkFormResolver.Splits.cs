/*
 * Loads entities of one type by id without change tracking, applying the caller's includes and
 * filters, and splits large id sets into several queries whose results are concatenated.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

public abstract partial class BaseWorkFormResolver {
  private static async Task<List<TEntity>> LoadEntitiesByIdsAsync<TEntity>(
      DbContext dc,
      ICollection<long> ids,
      Func<IQueryable<TEntity>, IQueryable<TEntity>> configureQuery,
      CancellationToken ct
    ) where TEntity : EntityWithId {
    // An empty id set returns an empty list without touching the database.
    if (ids.Count == 0) return [];

    var query = configureQuery(
      dc.Set<TEntity>().AsNoTrackingWithIdentityResolution()
    );

    // Each query's Contains list holds at most AppConstants.SqliteInChunkSize ids; larger sets run
    // one query per chunk, checking cancellation before each.
    if (ids.Count <= AppConstants.SqliteInChunkSize) {
      return await query.Where(it => ids.Contains(it.Id)).ToListAsync(ct);
    }

    var result = new List<TEntity>(ids.Count);
    foreach (var chunk in ids.Chunk(AppConstants.SqliteInChunkSize)) {
      ct.ThrowIfCancellationRequested();
      var chunkIds = chunk.ToHashSet();
      var items = await query.Where(it => chunkIds.Contains(it.Id)).ToListAsync(ct);
      result.AddRange(items);
    }

    return result;
  }
}
