/*
 * Maps string-valued asset model attributes between DTO and entity in both directions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeStringMapper
{
    internal static Entities.AssetModelAttributeString Map(Client.AssetModelAttributeString_DTO input, Entities.AssetModelAttributeString output, IMapper mapper)
    {
        Mappers.EavStringMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeString_DTO Map(Entities.AssetModelAttributeString input, Client.AssetModelAttributeString_DTO output, IMapper mapper)
    {
        Mappers.EavStringMapper.Map(input, output, mapper);

        // The IMapper produces the AssetModel_DTO from the entity's AssetModel after
        // EavStringMapper has copied the shared string value fields.
        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
