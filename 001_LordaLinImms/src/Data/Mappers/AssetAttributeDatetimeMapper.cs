/*
 * Converts an asset date-time attribute value in both directions. EavDatetimeMapper copies the
 * shared value fields, then the owning Asset is converted through the mapper and set on the
 * output, which is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeDatetimeMapper
{
    internal static Entities.AssetAttributeDatetime Map(Client.AssetAttributeDatetime_DTO input, Entities.AssetAttributeDatetime output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Entities.Asset>(input.Asset);
        return output;
    }

    internal static Client.AssetAttributeDatetime_DTO Map(Entities.AssetAttributeDatetime input, Client.AssetAttributeDatetime_DTO output, IMapper mapper)
    {
        EavDatetimeMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Client.Asset_DTO>(input.Asset);
        return output;
    }
}
