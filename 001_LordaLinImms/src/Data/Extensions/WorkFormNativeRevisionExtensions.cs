/*
 * Eager-loads, through EF Core Include chains, a native revision's form and its section structure:
 * condition attributes and choices, sub-sections, parent sections and device types.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions;

public static class WorkFormNativeRevisionExtensions
{
    public static IQueryable<WorkFormNativeRevision> GetFormStructure(this IQueryable<WorkFormNativeRevision> query)
    {
        // Sections is included again before each chain because a ThenInclude only extends the path
        // its Include began, so a new Include is needed for each branch.
        return query
            .Include(it => it.Form)
            .Include(it => it.Sections)
            .ThenInclude(it => it.Condition)
            .ThenInclude(it => it.Attribute)
            .ThenInclude(it => it.Attribute)
            .Include(it => it.Sections)
            .ThenInclude(it => it.Condition)
            .ThenInclude(it => it.Choices)
            .ThenInclude(it => it.Choice)
            .Include(it => it.Sections)
            .ThenInclude(it => it.SubSections)
            .Include(it => it.Sections)
            .ThenInclude(it => it.ParentSection)
            .Include(it => it.Sections)
            .ThenInclude(it => it.DeviceTypes)
            .ThenInclude(it => it.DeviceType);
    }
}
