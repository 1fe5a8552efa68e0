/*
 * Works out which local contract ids count as unavailable. A contract is included if the user
 * cannot read it. It is also included if it is neither currently loaded, going by the session's
 * loader models minus contracts being deleted, nor in the set being loaded.
 */
#nullable enable
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public static class ContractResolver
{
    /// <summary>
    /// Resolves contracts that either aren't loaded yet
    /// or user doesn't have permission to access them
    /// </summary>
    public static async Task<HashSet<long>> ResolveNoAccessOrNotLoadedContractIdsAsync(
        DataContext dc,
        Data.Entities.User user,
        IHasUserSession hasUserSession,
        ISet<long> contractIdsBeingDeleted,
        ISet<long> contractIdsBeingLoaded,
        CancellationToken ct
    )
    {
        // All contracts are pulled into memory, so the read-permission check runs on entities
        // rather than in the query.
        var contracts = await dc.Set<Data.Entities.Contract>()
            .ToHashSetAsync(ct);

        var noAccessOrNotLoadedContractIds = contracts
            .Where(contract => !user.CanReadContract(contract.Id))
            .Select(contract => contract.Id)
            .ToHashSet();

        var remainingLoadedContractIds = await ResolveRemainingLoadedContractIdsAsync(
            dc,
            hasUserSession,
            contractIdsBeingDeleted,
            ct);

        // For example, a readable contract 5 that is not in the remaining loaded set and not being
        // loaded is still added.
        noAccessOrNotLoadedContractIds.UnionWith(
            contracts
                .Where(contract => !remainingLoadedContractIds.Contains(contract.Id) && !contractIdsBeingLoaded.Contains(contract.Id))
                .Select(contract => contract.Id));

        return noAccessOrNotLoadedContractIds;
    }

    private static Task<HashSet<long>> ResolveRemainingLoadedContractIdsAsync(
        DataContext dc,
        IHasUserSession hasUserSession,
        ISet<long> contractIdsBeingDeleted,
        CancellationToken ct
    )
    {
        // The session provides sync ids. The query turns them into local ids and drops contracts
        // that have no sync id or are being deleted.
        var currentlyLoadedContractSyncIds = hasUserSession.GetDataLoaderTypeLoadModels().Select(model => model.ContractSyncId).ToHashSet();

        return dc.Set<Data.Entities.Contract>()
            .Where(contract => contract.SyncId != null && currentlyLoadedContractSyncIds.Contains(contract.SyncId.Value) && !contractIdsBeingDeleted.Contains(contract.Id))
            .Select(contract => contract.Id)
            .ToHashSetAsync(ct);
    }
}
