using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

/// <summary>
/// Provides extension methods for querying WTFormTaskSetTemplate entities within the application.
/// </summary>

public static class WTFormTaskSetTemplateExtensions
{
    /// <summary>
    /// Includes the related entity states and task templates for the given task set template.
    /// </summary>
    /// <param name="query">The query to filter.</param>
    /// <returns>An <see cref="IQueryable{WTFormTaskSetTemplate}"/> that includes the related entity states and task templates.</returns>
    public static IQueryable<WTFormTaskSetTemplate> GetDetails(this IQueryable<WTFormTaskSetTemplate> query)
    {
        // EntityStates is included twice so that both ScopeState and the TaskTemplates chain load;
        // a single ThenInclude path follows only one branch.
        var result = query.Include(it => it.EntityStates)
            .ThenInclude(it => it.ScopeState)
            .Include(it => it.EntityStates)
            .ThenInclude(it => it.TaskTemplates)
            .ThenInclude(it => it.TaskTemplate);

        // Nothing runs against the database until the caller enumerates the returned query.
        return result;
    }
}
