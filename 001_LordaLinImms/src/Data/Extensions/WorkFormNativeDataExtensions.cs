/*
 * Extends a work form native data query to eagerly load its choice, double, file, long, string and
 * datetime value collections.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class WorkFormNativeDataExtensions
{
    #region Get

    public static IQueryable<WorkFormNativeData> GetFormFieldValues(this IQueryable<WorkFormNativeData> query)
    {
        // Choice and file values also load their referenced Value entity through ThenInclude; the
        // other value collections load on their own.
        return
            query
                .Include(it => it.ChoiceValues)
                .ThenInclude(it => it.Value)
                .Include(it => it.DoubleValues)
                .Include(it => it.FileValues)
                .ThenInclude(it => it.Value)
                .Include(it => it.LongValues)
                .Include(it => it.StringValues)
                .Include(it => it.DatetimeValues);
    }

    #endregion
}
