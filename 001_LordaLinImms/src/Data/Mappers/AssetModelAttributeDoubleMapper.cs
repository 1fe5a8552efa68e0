/*
 * Converts double-valued asset model attributes between the client DTO and the entity, each way.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeDoubleMapper
{
    internal static Entities.AssetModelAttributeDouble Map(Client.AssetModelAttributeDouble_DTO input, Entities.AssetModelAttributeDouble output, IMapper mapper)
    {
        Mappers.EavDoubleMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeDouble_DTO Map(Entities.AssetModelAttributeDouble input, Client.AssetModelAttributeDouble_DTO output, IMapper mapper)
    {
        // Outbound mirrors inbound: EavDoubleMapper copies the shared value fields, then the
        // IMapper turns the entity's AssetModel into an AssetModel_DTO.
        Mappers.EavDoubleMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
