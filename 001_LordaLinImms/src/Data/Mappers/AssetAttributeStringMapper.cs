/*
 * Converts string-valued asset attributes between the entity and its DTO in both directions.
 * EavStringMapper fills the shared value fields first. The supplied mapper then converts the
 * owning Asset reference into the matching entity or nullable DTO type.
 */
#nullable enable

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetAttributeStringMapper
    {
        internal static AssetAttributeString Map(AssetAttributeString_DTO input, AssetAttributeString output, IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset>(input.Asset);
            return output;
        }

        internal static AssetAttributeString_DTO Map(AssetAttributeString input, AssetAttributeString_DTO output, IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);
            output.Asset = mapper.Map<Asset_DTO?>(input.Asset);
            return output;
        }
    }
}
