/*
 * Converts an asset file attribute value in both directions, copying the shared file-value fields
 * through EavFileMapper and then the owning Asset reference through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeFileMapper
{
    internal static Entities.AssetAttributeFile Map(Client.AssetAttributeFile_DTO input, Entities.AssetAttributeFile output, IMapper mapper)
    {
        EavFileMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Entities.Asset>(input.Asset);
        return output;
    }

    internal static Client.AssetAttributeFile_DTO Map(Entities.AssetAttributeFile input, Client.AssetAttributeFile_DTO output, IMapper mapper)
    {
        EavFileMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Client.Asset_DTO>(input.Asset);
        return output;
    }
}
