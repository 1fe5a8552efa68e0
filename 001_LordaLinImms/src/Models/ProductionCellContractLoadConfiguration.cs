/*
 * Pairs a contract sync id with its per-cell load configurations and compares them by value.
 * ShouldDeleteAndReloadContractData is left out of JSON and plays no part in equality or hashing.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Models;

public sealed class ProductionCellContractLoadConfiguration : IEquatable<ProductionCellContractLoadConfiguration>
{
    public long ContractSyncId { get; init; }

    public List<ProductionCellLoadConfiguration> LoadConfigurations { get; init; } = null!;

    [JsonIgnore]
    public bool ShouldDeleteAndReloadContractData { get; set; }

    public bool Equals(ProductionCellContractLoadConfiguration? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (ContractSyncId != other.ContractSyncId)
        {
            return false;
        }

        // Two null lists count as equal, but a null list never equals a non-null one.
        if (LoadConfigurations is null && other.LoadConfigurations is null)
        {
            return true;
        }

        if (LoadConfigurations is null || other.LoadConfigurations is null)
        {
            return false;
        }

        // The count check is only a shortcut; SequenceEqual then compares items in order, using
        // each item's own Equals.
        if (LoadConfigurations.Count != other.LoadConfigurations.Count)
        {
            return false;
        }

        return LoadConfigurations.SequenceEqual(other.LoadConfigurations);
    }

    public override bool Equals(object? obj) => Equals(obj as ProductionCellContractLoadConfiguration);

    public override int GetHashCode()
    {
        // The hash depends on order to match SequenceEqual, so [A,B] and [B,A] usually hash
        // differently. A null entry adds 0.
        var hash = 17;
        hash = hash * 23 + ContractSyncId.GetHashCode();

        if (LoadConfigurations is not null)
        {
            foreach (var config in LoadConfigurations)
            {
                hash = hash * 23 + (config?.GetHashCode() ?? 0);
            }
        }

        return hash;
    }
}
