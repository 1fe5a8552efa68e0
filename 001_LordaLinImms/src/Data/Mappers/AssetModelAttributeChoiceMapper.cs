/*
 * Maps choice-valued asset model attributes between DTO and entity in both directions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeChoiceMapper
{
    internal static Entities.AssetModelAttributeChoice Map(Client.AssetModelAttributeChoice_DTO input, Entities.AssetModelAttributeChoice output, IMapper mapper)
    {
        // The shared choice-value fields go through EavChoiceValueMapper first; only the owning
        // AssetModel is added here, converted through the IMapper instead of being assigned
        // directly.
        Mappers.EavChoiceValueMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeChoice_DTO Map(Entities.AssetModelAttributeChoice input, Client.AssetModelAttributeChoice_DTO output, IMapper mapper)
    {
        Mappers.EavChoiceValueMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
