/*
 * Exposes an asset model's type and its asset class, which may be null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models
{
    public interface IAssetModel
    {
        AssetType Type { get; }
        AssetClass? AssetClass { get; }
    }
}
