/*
 * Detects which contracts the user gained or lost across a data sync. GetContractIds reads the
 * visible contract sync ids from the local database and is meant to run before the sync.
 * ResolveContractChanges takes that earlier set, reads the ids again and diffs the two sets into
 * new and removed lists. Both reads go through the data action executor with a read-only query.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Resolves contract changes on the remote server.
/// </summary>
public sealed class RemoteContractResolver : IRemoteContractResolver
{
    private readonly ILogger logger;
    private readonly IDataActionExecutor dataActionExecutor;

    public RemoteContractResolver(IDataActionExecutor dataActionExecutor)
    {
        logger = Logging.GetLogger<RemoteContractResolver>();
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    }

    /// <summary>
    /// Call this before synchronizing and keep the result, because it is the baseline that
    /// ResolveContractChanges compares against.
    /// </summary>
    public async Task<ISet<long>> GetContractIds(CancellationToken ct = default)
    {
        ISet<long> contractIds = await dataActionExecutor.Run(GetContractSyncIdsAsync, ct).ConfigureAwait(false);
        logger.LogDebug("{TypeName} user has access to {Count} contracts before data synchronization ...", GetType().Name, contractIds.Count);
        return contractIds;
    }

    public async Task<RemoteContractChanges> ResolveContractChanges(ISet<long> originalContractSyncIds, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(originalContractSyncIds);

        logger.LogInformation("{TypeName} resolving contract changes ...", GetType().Name);
        // This second read must happen after the sync has finished, or the diff will miss the
        // changes it is meant to report.
        ISet<long> afterSyncContractSyncIds = await dataActionExecutor.Run(GetContractSyncIdsAsync, ct).ConfigureAwait(false);
        logger.LogDebug("{TypeName} user has access too {Count} contracts after remote resolution ...", GetType().Name, afterSyncContractSyncIds.Count);

        return GenerateRemoteContractChanges(originalContractSyncIds, afterSyncContractSyncIds);
    }

    private RemoteContractChanges GenerateRemoteContractChanges(ISet<long> originalContractSyncIds, ISet<long> afterSyncContractSyncIds)
    {
        // Set differences in both directions: with {1,2,3} before and {2,3,4} after, new is [4]
        // and removed is [1]. Equal sets give two empty lists.
        List<long> newContractSyncIds = afterSyncContractSyncIds.Except(originalContractSyncIds).ToList();
        List<long> removedContractSyncIds = originalContractSyncIds.Except(afterSyncContractSyncIds).ToList();
        // The branches below only choose what to log; the result is built the same way in every
        // case.
        if (newContractSyncIds.Count == 0 && removedContractSyncIds.Count == 0)
        {
            logger.LogInformation("{TypeName} no remote contract changes detected ...", GetType().Name);
        }
        else
        {
            if (newContractSyncIds.Count > 0)
            {
                logger.LogDebug("{TypeName} new contract sync ids {ContractSyncIds} ...", GetType().Name, string.Join(",", newContractSyncIds));
            }

            if (removedContractSyncIds.Count > 0)
            {
                logger.LogDebug("{TypeName} removed contract sync ids {ContractSyncIds} ...", GetType().Name, string.Join(",", removedContractSyncIds));
            }
        }

        return new RemoteContractChanges
        {
            NewContractSyncIds = newContractSyncIds,
            RemovedContractSyncIds = removedContractSyncIds
        };
    }

    /// <summary>
    /// Contracts without a sync id are dropped, since they cannot be matched between the two reads.
    /// The contracts are first filtered by GetVisibleContracts.
    /// </summary>
    private static Task<HashSet<long>> GetContractSyncIdsAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<Contract>()
            .AsNoTracking()
            .GetVisibleContracts()
            .Where(it => it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct);
    }
}

/// <summary>
/// Include information necessary to resolve remote contract changes.
/// </summary>
public sealed class RemoteContractChanges
{
    /// <summary>
    /// The null! initialisers only silence nullability warnings; GenerateRemoteContractChanges
    /// always assigns both lists, possibly empty.
    /// </summary>
    public ICollection<long> NewContractSyncIds { get; set; } = null!;
    public ICollection<long> RemovedContractSyncIds { get; set; } = null!;
}
