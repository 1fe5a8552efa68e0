/*
 * Keeps only contracts that are active, not disabled, and have a name that is not blank or
 * whitespace.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class ContractExtensions
{
    public static IQueryable<Contract> GetVisibleContracts( this IQueryable<Contract> query )
    {
        return query.Where( c => !string.IsNullOrWhiteSpace( c.Name ) && c.Status == ContractStatus.Active && !c.Disabled );
    }
}
