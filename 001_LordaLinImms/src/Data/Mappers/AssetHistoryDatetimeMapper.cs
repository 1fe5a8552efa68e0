/*
 * Converts datetime values recorded in an asset's history between the entity and its DTO.
 * EavDatetimeMapper fills the shared value fields first. The History link is then mapped through
 * the mapper to the owning AssetHistory entity or nullable DTO.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetHistoryDatetimeMapper
    {
        internal static AssetHistoryDatetime Map(AssetHistoryDatetime_DTO input, AssetHistoryDatetime output, IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetHistoryDatetime_DTO Map(AssetHistoryDatetime input, AssetHistoryDatetime_DTO output, IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO?>(input.History);
            return output;
        }
    }
}
