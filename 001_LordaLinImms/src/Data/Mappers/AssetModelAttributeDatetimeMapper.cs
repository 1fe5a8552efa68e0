/*
 * Converts datetime-valued asset model attributes between the client DTO and the entity, each way.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeDatetimeMapper
{
    internal static Entities.AssetModelAttributeDatetime Map(Client.AssetModelAttributeDatetime_DTO input, Entities.AssetModelAttributeDatetime output, IMapper mapper)
    {
        // EavDatetimeMapper copies the common datetime value fields, after which the IMapper
        // converts the owning AssetModel to the entity type.
        Mappers.EavDatetimeMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeDatetime_DTO Map(Entities.AssetModelAttributeDatetime input, Client.AssetModelAttributeDatetime_DTO output, IMapper mapper)
    {
        Mappers.EavDatetimeMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
