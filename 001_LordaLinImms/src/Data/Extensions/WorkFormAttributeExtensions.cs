/*
 * Extends a work form attribute query to eagerly load its attribute, default values and section
 * condition data, so one query returns the graph.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class WorkFormAttributeExtensions
{
    #region Get

    public static IQueryable<WorkFormAttribute> GetFormAttributes(this IQueryable<WorkFormAttribute> query)
    {
        // Section is included twice because each ThenInclude chain follows one path; the second
        // path reaches the condition's choices.
        return query
            .Include(it => it.Attribute)
            .ThenInclude(it => it!.ChoiceValues)
            .Include(it => it.DefaultFile)
            .Include(it => it.ChoiceDefaultValue)
            .Include(it => it.Section)
            .ThenInclude(it => it!.Condition)
            .ThenInclude(it => it!.Attribute)
            .Include(it => it.Section)
            .ThenInclude(it => it!.Condition)
            .ThenInclude(it => it!.Choices)
            .ThenInclude(it => it.Choice);
    }

    #endregion
}
