using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Compares the required work ticket state ids element by element, in order, so EF Core sees
/// changes made inside the collection. The snapshot is an immutable copy.
/// </summary>
public class RequiredWtStateIdsValueComparer : ValueComparer<ICollection<string>>
{
    public RequiredWtStateIdsValueComparer() : base(
        (c1, c2) => c1 == null && c2 == null || c1 != null && c2 != null && (c1.Equals(c2) || c1.SequenceEqual(c2)),
        c => c != null ? string.Join("|", c).GetHashCode() : 0,
        c => c != null ? c.ToImmutableList() : null
    )
    { }
}
