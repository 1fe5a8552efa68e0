/*
 * Makes machine transition queries load the source and target states with their Logicals, plus the
 * transition's permission.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Extensions;

public static class AssetMachineTransitionExtensions
{
    public static IQueryable<AssetMachineTransition> GetTransitions( this IQueryable<AssetMachineTransition> query )
    {
        return query.Include( it => it.Source ).ThenInclude( it => it.Logicals )
                    .Include( it => it.Target ).ThenInclude( it => it.Logicals )
                    .Include( it => it.Permission );
    }
}
