/*
 * Lazily walks Parent links upward, yielding each ancestor's Id from nearest parent to root; a
 * parentless object yields nothing.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class HierarchicalObjectExtensions
{
    public static IEnumerable<long> GetAncestorIds<T>(this HierarchicalObject<T> child)
        where T : HierarchicalObject<T>
    {
        while (child.Parent != null)
        {
            yield return child.Parent.Id;

            child = child.Parent;
        }
    }
}
