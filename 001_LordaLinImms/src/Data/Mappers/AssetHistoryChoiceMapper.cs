/*
 * Converts choice values recorded in an asset's history between the entity and its DTO.
 * EavChoiceValueMapper fills the shared value fields first. The mapper then converts the History
 * reference into the owning AssetHistory or its nullable DTO.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetHistoryChoiceMapper
    {
        internal static AssetHistoryChoice Map(AssetHistoryChoice_DTO input, AssetHistoryChoice output, IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory>(input.History);
            return output;
        }

        internal static AssetHistoryChoice_DTO Map(AssetHistoryChoice input, AssetHistoryChoice_DTO output, IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);
            output.History = mapper.Map<AssetHistory_DTO?>(input.History);
            return output;
        }
    }
}
