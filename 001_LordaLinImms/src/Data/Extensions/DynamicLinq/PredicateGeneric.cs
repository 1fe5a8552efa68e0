using System.Linq.Expressions;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.DynamicLinq;

/// <summary>
/// Query predicates over tree entities, built as expressions so that EF Core translates them to SQL.
/// </summary>
public static class PredicateGeneric<T> where T : HierarchicalObject<T>
{
    /// <summary>
    /// Every entity below <paramref name="parent"/> in the tree (its materialized path starts with the parent's), the parent itself left out.
    /// </summary>
    public static Expression<Func<T, bool>> AreChildrenOf(T parent)
    {
        var parentPath = parent.MaterializedPath?.Path
            ?? throw new ArgumentException("The parent has no materialized path.", nameof(parent));
        var parentId = parent.Id;
        return it => it.Id != parentId && it.MaterializedPath!.Path!.StartsWith(parentPath);
    }
}
