/*
 * Positional record carrying raw asset list values into AssetListModel's constructor, where blank
 * names get defaults; being a record, instances compare by value.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models
{
    internal sealed record AssetListModelData(
        long Id,
        long? SyncId,
        string Uuid,
        string Name,
        AssetClass? AssetClass,
        string TypeName,
        string StateName,
        long? StateId,
        int StateColor,
        long? TypeId,
        long? ModelId,
        long? LocationId,
        string LocationFullPathName);
}
