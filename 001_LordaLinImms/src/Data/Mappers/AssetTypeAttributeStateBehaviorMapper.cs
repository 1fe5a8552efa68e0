/*
 * Maps asset type attribute state behaviors in both directions through the generic
 * EavStateBehaviorMapper, using AssetTypeAttribute and AssetState as its type arguments in both
 * overloads. No member is copied here directly, so the filled output is simply returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetTypeAttributeStateBehaviorMapper
    {
        internal static Entities.AssetTypeAttributeStateBehavior Map(AssetTypeAttributeStateBehavior_DTO input, Entities.AssetTypeAttributeStateBehavior output, IMapper mapper)
        {
            EavStateBehaviorMapper.Map<AssetTypeAttribute, AssetState>(input, output, mapper);
            return output;
        }

        internal static AssetTypeAttributeStateBehavior_DTO Map(Entities.AssetTypeAttributeStateBehavior input, AssetTypeAttributeStateBehavior_DTO output, IMapper mapper)
        {
            EavStateBehaviorMapper.Map<AssetTypeAttribute, AssetState>(input, output, mapper);
            return output;
        }
    }
}
