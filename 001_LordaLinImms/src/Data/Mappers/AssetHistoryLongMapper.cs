/*
 * Converts long values recorded in an asset's history between the entity and its DTO.
 * EavLongMapper fills the shared value fields first. The mapper then converts the History
 * reference to the owning AssetHistory or its nullable DTO.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetHistoryLongMapper
    {
        internal static AssetHistoryLong Map(AssetHistoryLong_DTO input, AssetHistoryLong output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetHistoryLong_DTO Map(AssetHistoryLong input, AssetHistoryLong_DTO output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO?>(input.History);
            return output;
        }
    }
}
