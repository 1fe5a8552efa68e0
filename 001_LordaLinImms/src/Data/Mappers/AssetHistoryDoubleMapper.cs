/*
 * Converts double values recorded in an asset's history between the entity and its DTO.
 * EavDoubleMapper fills the shared value fields first. The mapper then converts the History
 * reference to the owning AssetHistory or its nullable DTO.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetHistoryDoubleMapper
    {
        internal static AssetHistoryDouble Map(AssetHistoryDouble_DTO input, AssetHistoryDouble output, IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetHistoryDouble_DTO Map(AssetHistoryDouble input, AssetHistoryDouble_DTO output, IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO?>(input.History);
            return output;
        }
    }
}
