/*
 * Adds eager-loading chains to Location queries: one pulls every custom-field collection, the
 * other the parent, address, type and contracts, so callers compose them onto a query before it
 * runs.
 */
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class LocationExtensions
{
    public static IQueryable<Location> GetCustomFieldValues(this IQueryable<Location> query)
    {
        // ThenInclude also loads the Value navigation of choice and file fields; without it those
        // values would stay unloaded.
        return query
            .Include(it => it.StringFields)
            .Include(it => it.LongFields)
            .Include(it => it.DoubleFields)
            .Include(it => it.TimeFields)
            .Include(it => it.ChoiceFields)!.ThenInclude(it => it.Value)
            .Include(it => it.FileFields)!.ThenInclude(it => it.Value);
    }

    public static IQueryable<Location> GetLocationDetails(this IQueryable<Location> query)
    {
        return query
            .Include(it => it.Parent)
            .Include(it => it.Address)
            .Include(it => it.Type)
            .Include(it => it.Contracts)!.ThenInclude(it => it.Contract);
    }
}
