/*
 * Filters SR assignees to those whose SR is still open, judged by the state kinds listed in
 * SRState.NotOpenStateLogicalSet.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class SRAssigneeQueryableExtensions
{
    public static IQueryable<SRAssignee> WhereWorkPackageIsOpen(this IQueryable<SRAssignee> query, DataContext dc)
    {
        var closedStateIds = dc.Set<SRLogicalState>()
            .Where(l => SRState.NotOpenStateLogicalSet.Contains(l.Kind))
            .Select(l => l.StateId)
            .Distinct();
        
        // An SR with no state counts as open; closedStateIds is never enumerated separately, so
        // both parts run as one database query.
        return query.Where(it => !it.Sr.StateId.HasValue || !closedStateIds.Contains(it.Sr.StateId));
    }
}
