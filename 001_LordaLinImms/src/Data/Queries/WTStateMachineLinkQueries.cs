/*
 * Provides a DbContext extension that loads the state-machine links for one category and contract.
 * Each link is inner-joined to its contract, its machine and that machine's default initial state.
 * Only the link entities are returned.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public static class WTStateMachineLinkQueries
{
    public static async Task<ICollection<WTStateMachineLink>> GetWtStateMachineLinks(
        this DbContext dc,
        long categoryId,
        long contractId,
        CancellationToken ct)
    {
        // Because these are inner joins, a link is dropped if its contract, its machine or its
        // machine's default initial state row is missing. No-tracking with identity resolution
        // keeps the results detached but reuses one instance per repeated row.
        var res = await dc
            .Set<WTStateMachineLink>()
            .Where(it => it.CategoryId == categoryId && it.ContractId == contractId)
            .Join(dc.Set<Contract>(),
                machineLink => machineLink.ContractId,
                contract => contract.Id,
                (machineLink, contract) => new { machineLink, contract })
            .Join(dc.Set<WTStateMachine>(),
                data => data.machineLink.MachineId,
                machine => machine.Id,
                (data, machine) => new
                {
                    data.machineLink,
                    data.contract,
                    machine,
                })
            .Join(dc.Set<WTState>(),
                data => data.machine.DefaultInitialStateId,
                state => state.Id,
                (data, state) => new
                {
                    data.machineLink,
                    data.contract,
                    data.machine,
                    state,
                })
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        // The projection keeps only the link entity from each joined row and returns the links as
        // an ObservableHashSet.
        return res
            .Select(wtMachineLinkRecord => wtMachineLinkRecord.machineLink)
            .ToObservableHashSet();
    }
}
