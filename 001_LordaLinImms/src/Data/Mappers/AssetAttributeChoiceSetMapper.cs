/*
 * Converts an asset attribute choice set in both directions with no fields of its own. Everything
 * is copied by ChoiceSetMapper, and the given output is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetAttributeChoiceSetMapper
{
    internal static Entities.AssetAttributeChoiceSet Map(Client.AssetAttributeChoiceSet_DTO input, Entities.AssetAttributeChoiceSet output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input: input, output: output, mapper: mapper);
        return output;
    }
        
    internal static Client.AssetAttributeChoiceSet_DTO Map(Entities.AssetAttributeChoiceSet input, Client.AssetAttributeChoiceSet_DTO output, IMapper mapper)
    {
        ChoiceSetMapper.Map(input: input, output: output, mapper: mapper);
        return output;
    }
}
