/*
 * Converts asset type attributes between entity and DTO. EavAssociationMapper fills the shared
 * association members. The related asset type is then mapped through IMapper and ValueOwner is
 * copied as is; these two are the only members added at this level.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetTypeAttributeMapper
    {
        internal static Entities.AssetTypeAttribute Map(AssetTypeAttribute_DTO input, Entities.AssetTypeAttribute output, IMapper mapper)
        {
            EavAssociationMapper.Map(input, output, mapper);
            output.AssetType = mapper.Map<Entities.AssetType>(input.AssetType);
            output.ValueOwner = input.ValueOwner;
            return output;
        }

        internal static AssetTypeAttribute_DTO Map(Entities.AssetTypeAttribute input, AssetTypeAttribute_DTO output, IMapper mapper)
        {
            EavAssociationMapper.Map(input, output, mapper);
            output.AssetType = mapper.Map<AssetType_DTO>(input.AssetType);
            output.ValueOwner = input.ValueOwner;
            return output;
        }
    }
}
