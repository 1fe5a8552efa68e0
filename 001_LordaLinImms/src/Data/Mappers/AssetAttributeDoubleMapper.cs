/*
 * Converts an asset double attribute value in both directions. EavDoubleMapper copies the shared
 * value fields first, then the owning Asset reference is converted by the mapper and the filled
 * output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeDoubleMapper
{
    internal static Entities.AssetAttributeDouble Map(Client.AssetAttributeDouble_DTO input, Entities.AssetAttributeDouble output, IMapper mapper)
    {
        EavDoubleMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Entities.Asset>(input.Asset);
        return output;
    }

    internal static Client.AssetAttributeDouble_DTO Map(Entities.AssetAttributeDouble input, Client.AssetAttributeDouble_DTO output, IMapper mapper)
    {
        EavDoubleMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Client.Asset_DTO>(input.Asset);
        return output;
    }
}
