/*
 * Converts long-valued asset attributes between the entity and its DTO in both directions.
 * EavLongMapper fills the shared value fields first. The mapper then converts the owning Asset
 * into the entity or nullable DTO type.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetAttributeLongMapper
    {
        internal static AssetAttributeLong Map(AssetAttributeLong_DTO input, AssetAttributeLong output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset>(input.Asset);
            return output;
        }

        internal static AssetAttributeLong_DTO Map(AssetAttributeLong input, AssetAttributeLong_DTO output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset_DTO?>(input.Asset);
            return output;
        }
    }
}
