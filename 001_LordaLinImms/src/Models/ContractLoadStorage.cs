/*
 * Wraps stored contract records; each read of ContractSyncIds builds a new set, collapsing
 * duplicate ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models
{
    public sealed class ContractLoadStorage
    {
        public ICollection<ContractStoreModel> ContractStoreModels { get; set; }

        public ISet<long> ContractSyncIds => ContractStoreModels.Select(model => model.ContractSyncId).ToHashSet();
    }
}
