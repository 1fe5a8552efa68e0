/*
 * Holds stored contract models and rebuilds their distinct contract sync ids on each read; these
 * ids are not serialized.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Models;

public class ProductionCellLoadStorage
{
    public ICollection<ContractStoreModel> Models { get; init; } = null!;
    
    [JsonIgnore]
    public ISet<long> ContractSyncIds => Models
        .Select(model => model.ContractSyncId)
        .ToHashSet();
}
