/*
 * Converts an asset choice attribute value in both directions. The shared choice-value fields come
 * from EavChoiceValueMapper, and only the owning Asset reference is added here, converted through
 * the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeChoiceMapper
{
    internal static Entities.AssetAttributeChoice Map(Client.AssetAttributeChoice_DTO input, Entities.AssetAttributeChoice output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Entities.Asset>(input.Asset);
        return output;
    }

    internal static Client.AssetAttributeChoice_DTO Map(Entities.AssetAttributeChoice input, Client.AssetAttributeChoice_DTO output, IMapper mapper)
    {
        EavChoiceValueMapper.Map(input: input, output: output, mapper: mapper);
        output.Asset = mapper.Map<Client.Asset_DTO>(input.Asset);
        return output;
    }
}
