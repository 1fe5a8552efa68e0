/*
 * Describes one production cell's load settings as a sync id plus two sets of type ids. Equality
 * ignores the order of items within each set.
 */
using System.Collections.Immutable;

namespace LordaLin.Imms.Models;

public sealed class ProductionCellLoadConfiguration : IEquatable<ProductionCellLoadConfiguration>
{
    public long SyncId { get; init; }

    public ISet<long> TaskTemplateTypeIds { get; init; } = new HashSet<long>();

    public ISet<long> SystemElementTypeIds { get; init; } = new HashSet<long>();

    public bool Equals(ProductionCellLoadConfiguration? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return
            (SyncId == other.SyncId)
            && (TaskTemplateTypeIds.SetEquals(other.TaskTemplateTypeIds))
            && (SystemElementTypeIds.SetEquals(other.SystemElementTypeIds));
    }

    public override bool Equals(object? obj) => Equals(obj as ProductionCellLoadConfiguration);

    public override int GetHashCode()
    {
        // Each set is hashed by XOR over its items, so order does not affect the result, which
        // keeps the hash consistent with SetEquals. For example, {1,2} and {2,1} both give 1 ^ 2 =
        // 3.
        return ((
                (SyncId.GetHashCode() * 397)
                ^ GetSetHashCode(TaskTemplateTypeIds)
            ) * 397)
            ^ GetSetHashCode(SystemElementTypeIds);
    }

    private static int GetSetHashCode(ISet<long> set)
    {
        return set.Aggregate(0, (current, item) => current ^ item.GetHashCode());
    }
}
