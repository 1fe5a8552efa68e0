/*
 * Converts asset categories between the entity and its DTO in both directions.
 * EntityCategoryMapper fills the common category fields first. Type is then copied as is, while
 * the Machine reference, an asset state machine, is converted through the mapper into the matching
 * entity or nullable DTO type.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetCategoryMapper
    {
        internal static AssetCategory Map(AssetCategory_DTO input, AssetCategory output, IMapper mapper)
        {
            EntityCategoryMapper.Map(input, output, mapper);

            output.Machine = mapper.Map<AssetStateMachine>(input.Machine);
            output.Type = input.Type;

            return output;
        }

        internal static AssetCategory_DTO Map(AssetCategory input, AssetCategory_DTO output, IMapper mapper)
        {
            EntityCategoryMapper.Map(input, output, mapper);

            output.Machine = mapper.Map<AssetStateMachine_DTO?>(input.Machine);
            output.Type = input.Type;

            return output;
        }
    }
}
