/*
 * Collects the sync ids of contracts linked to open work assigned to one user. Execute loads the
 * user, gathers contract ids from open SR and WT records assigned to that user, and merges them
 * into one set. It then keeps only contracts that are active, not disabled and have a sync id. An
 * unknown user gives an empty set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions
{
    public class GetContractSyncIdsByUserAssignedWorkAction : IDataAction<ISet<long>>
    {
        private readonly ILogger logger = Logging.GetLogger<GetContractSyncIdsByUserAssignedWorkAction>();
        
        private const string TypeName = nameof(GetContractSyncIdsByUserAssignedWorkAction);
        
        /// <summary>
        /// Set this before calling Execute, since it is the only input to the user lookup.
        /// </summary>
        public long UserId { get; set; }

        public async Task<ISet<long>> Execute(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc, nameof(dc));
            
            // The completion log is written before the final sync-id query, so the elapsed time
            // covers the user lookup and both contract-id queries but not that last query.
            var totalStartTimestamp = Stopwatch.GetTimestamp();
            logger.LogInformation("Executing {TypeName} ...", TypeName);
            
            var user = await UserQueries.GetUserForSyncIdAsync(dc, UserId, ct);
            // An unknown user returns early, so the completion log is skipped.
            if (user is null)
            {
                return new HashSet<long>();
            }
            
            var contractIds = await GetContractIdsForAssignedSrsAsync(dc, user, ct);
            // UnionWith merges the WT ids into the SR set, so a contract reached through both
            // appears once; for example, SR {1,2} and WT {2,3} give {1,2,3}.
            contractIds.UnionWith(await GetContractIdsForAssignedWtsAsync(dc, user, ct));
            
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            
            return await GetContractSyncIdsAsync(dc, contractIds, ct);
        }

        /// <summary>
        /// Ids with no matching active, enabled contract that has a sync id drop out, and the hash
        /// set keeps each sync id once.
        /// </summary>
        private static async Task<ISet<long>> GetContractSyncIdsAsync(DbContext dc, ISet<long> contractIds, CancellationToken ct) =>
            await dc.Set<Contract>()
                .Where(it => contractIds.Contains(it.Id)
                    && it.Status == ContractStatus.Active           // active
                    && it.Disabled == false                         // not disabled
                    && it.SyncId.HasValue)                          // exists in Autodesk
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct);


        /// <summary>
        /// Each SR is joined to its state so the state's logical kinds can be checked. An SR counts
        /// when any assignee has the user's id, none of its state's kinds is in
        /// NotOpenStateLogicalSet, and it has a contract id.
        /// </summary>
        private static async Task<ISet<long>> GetContractIdsForAssignedSrsAsync(DbContext dc, User user, CancellationToken ct) =>
            await dc.Set<SR>()
                .Join(
                    dc.Set<SRState>(),
                    it => it.StateId,
                    state => state.Id,
                    (sr, state) => new 
                    {
                        Sr = sr,
                        State = state
                    }
                )
                .Where(it => it.Sr.Assigned.Any(srAssignee => user.Id == srAssignee.UserId)
                             && !it.State.Logicals.Any(logicalState => SRState.NotOpenStateLogicalSet.Contains(logicalState.Kind)) // not in closed state
                             && it.Sr.ContractId.HasValue
                )
                .Select(it => it.Sr.ContractId!.Value)
                .ToHashSetAsync(ct);

        /// <summary>
        /// Mirrors the SR query but uses ClosedWtLogicalStateTypes; the inner join drops any WT
        /// whose StateId matches no state.
        /// </summary>
        private static async Task<ISet<long>> GetContractIdsForAssignedWtsAsync(DbContext dc, User user, CancellationToken ct) =>
            await dc.Set<WT>()
                .Join(
                    dc.Set<WTState>(),
                    wt => wt.StateId,
                    state => state.Id,
                    (wt, state) => new
                    {
                        Wt = wt,
                        State = state
                    }
                )
                .Where(it => it.Wt.Assigned.Any(srAssignee => user.Id == srAssignee.UserId)
                             && !it.State.Logicals.Any(logicalState => WTLogicalState.ClosedWtLogicalStateTypes.Contains(logicalState.Kind)) // not in closed state
                             && it.Wt.ContractId.HasValue
                )
                .Select(it => it.Wt.ContractId!.Value)
                .ToHashSetAsync(ct);
    }
}
