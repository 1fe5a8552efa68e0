using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Provides extension methods for querying and updating WTMachineTransition entities within the application.
/// </summary>
public static class WTMachineTransitionExtensions
{
    /// <summary>
    /// Filters the enabled, non-undo transitions of a machine that start at the given state.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <param name="stateId">The source state id.</param>
    /// <param name="machineId">The machine id.</param>
    /// <param name="includeAll">If true, includes all transitions from the specified machine.</param>
    /// <returns>A <see cref="IQueryable{WTMachineTransition}"/> that includes the filter options.</returns>
    public static IQueryable<WTMachineTransition> GetTransitions(this IQueryable<WTMachineTransition> query, long stateId, long machineId, bool includeAll = false)
    {
        // A machine id of zero yields an empty query instead of matching transitions, even when
        // includeAll is true.
        if (machineId == 0)
        {
            // Take(0) keeps the IQueryable shape, so callers can still compose and enumerate it
            // without a null check.
            return query.Take(0);
        }

        // With includeAll true, the source state filter is dropped, but machine, disabled and undo
        // filters still apply. Results are ordered by the target state's Order.
        return query.Include(it => it.Target).Include(it => it.Permission)
            .Where(it => (includeAll || it.Source.Id == stateId) && it.Machine.Id == machineId && !it.Disabled && !it.Undo)
            .OrderBy(it => it.Target.Order);
    }
}
