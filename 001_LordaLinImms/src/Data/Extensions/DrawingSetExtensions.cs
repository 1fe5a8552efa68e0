/*
 * Flattens the Drawings of each drawing set whose RootDevice id appears in deviceIds into one
 * query of drawings; an empty id set yields no drawings.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class DrawingSetExtensions
{
    public static IQueryable<Drawing> GetDrawingsForRootDevices(this IQueryable<DrawingSet> query, ISet<long> deviceIds)
    {
        return query
            .Include(it => it.Drawings).ThenInclude(it => it.FileMetaData)
            .Include(it => it.RootDevice)
            .Where(it => deviceIds.Contains(it.RootDevice.Id))
            .SelectMany(it => it.Drawings);
    }
}
