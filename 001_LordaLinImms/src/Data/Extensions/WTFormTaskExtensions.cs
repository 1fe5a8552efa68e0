using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Provides extension methods for querying WTFormTask entities within the application.
/// </summary>

public static class WTFormTaskExtensions
{
    /// <summary>
    /// Includes related Work Ticket details for the given form task.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <returns>An <see cref="IQueryable{WTFormTask}"/> that includes related WorkTicket details for the form task.</returns>
    public static IQueryable<WTFormTask> GetDetails(this IQueryable<WTFormTask> query)
    {
        // The Wt navigation is included twice because each ThenInclude chain starts from its own
        // Include; one Include cannot branch to both Category and Contract.
        var result = query.Include(it => it.Wt).ThenInclude(it => it.Category)
            .Include(it => it.Wt).ThenInclude(it => it.Contract)
            .Include(it => it.TaskTemplate)
            .Include(it => it.TaskSet).ThenInclude(it => it.TaskSetTemplate)
            .Include(it => it.Form).ThenInclude(it => it.Current)
            .Include(it => it.FormData).ThenInclude(it => it.Revision)
            .Include(it => it.UpdatedBy);

        // The query is returned unexecuted, so callers can still filter, page or track it before
        // materializing.
        return result;
    }
}
