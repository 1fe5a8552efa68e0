/*
 * Records, per system id, a set of case ids excluded from synchronization, reads that set back,
 * and clears the ids given an event name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface ICaseSynchronizationExclusionManager
    {
        Task Add(long systemId, ISet<long> caseExclusionIds, CancellationToken ct = default);

        Task<ISet<long>> GetCaseExclusionIds(long systemId, CancellationToken ct = default);

        Task ClearCaseExclusionIds(string eventName, CancellationToken ct = default);
    }
}
