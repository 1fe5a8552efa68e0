/*
 * Collects the entity ids an import touches, grouped by the entity's full CLR type name, and
 * declares an empty exception type for an import that gets rejected. Each Add call returns the
 * same instance, so a scope can be built in one chain such as
 * For<A>(1).Add<B>(2).AddRange<C>(ids).
 */
using System.Data.Common;
using System.Text.Json;
using LordaLin.Imms.Data;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using ImmsDataEntityType = LordaLin.Imms.Data.Entities.EntityType;

namespace LordaLin.Imms.Actions.Network;

internal sealed class PendingServerUpdateImportScope
{
    private readonly Dictionary<string, HashSet<long>> entityIdsByType = new(StringComparer.Ordinal);

    internal IReadOnlyDictionary<string, HashSet<long>> EntityIdsByType => entityIdsByType;

    public static PendingServerUpdateImportScope For<TEntity>(long entityId)
        where TEntity : DataEntity
    {
        return new PendingServerUpdateImportScope().Add<TEntity>(entityId);
    }

    public PendingServerUpdateImportScope Add<TEntity>(long? entityId)
        where TEntity : DataEntity
    {
        // A null or zero id is ignored. Negative ids are still stored.
        if (!entityId.HasValue || entityId.Value == 0) return this;

        // A type with no full name fails at once instead of being stored under a null key.
        var entityType = typeof(TEntity).FullName ??
                         throw new InvalidOperationException(
                             $"Entity type {typeof(TEntity).Name} has no full name."
                         );

        if (!entityIdsByType.TryGetValue(entityType, out var entityIds))
        {
            entityIds = [];
            entityIdsByType.Add(entityType, entityIds);
        }

        // The set drops duplicates, so adding id 5 twice keeps one entry.
        entityIds.Add(entityId.Value);
        return this;
    }

    public PendingServerUpdateImportScope AddRange<TEntity>(IEnumerable<long> entityIds)
        where TEntity : DataEntity
    {
        foreach (var entityId in entityIds)
            Add<TEntity>(entityId);

        return this;
    }
}

internal sealed class PendingServerUpdateImportRejectedException : Exception
{
}
