/*
 * Translates between an entity's local Id and its SyncId with asynchronous Entity Framework Core
 * queries on the set of any DataEntity type, honouring the given cancellation token.
 */
using LordaLin.Imms.Data;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public static class IdToSyncIdConverter
{
    public static Task<List<long>> GetSyncIds<TEntity>(DbContext dc,
        ISet<long> ids, CancellationToken ct) where TEntity : DataEntity
    {
        // Rows without a SyncId are skipped, so the result can be shorter than ids and its order
        // does not follow the input.
        return dc.Set<TEntity>()
            .Where(it => ids.Contains(it.Id) && it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value)
            .ToListAsync(ct);
    }

    public static Task<long> GetId<TEntity>(DbContext dc,
        long syncId, CancellationToken ct) where TEntity : DataEntity
    {
        // Returns 0, the default long, when no row has that SyncId.
        return dc.Set<TEntity>()
            .Where(it => it.SyncId != null && it.SyncId == syncId)
            .Select(it => it.Id)
            .FirstOrDefaultAsync(ct);
    }

    public static Task<List<long>> GetIds<TEntity>(DbContext dc,
        ISet<long> syncIds, CancellationToken ct) where TEntity : DataEntity
    {
        return dc.Set<TEntity>()
            .Where(it => it.SyncId != null && syncIds.Contains(it.SyncId!.Value))
            .Select(it => it.Id)
            .ToListAsync(ct);
    }
}
