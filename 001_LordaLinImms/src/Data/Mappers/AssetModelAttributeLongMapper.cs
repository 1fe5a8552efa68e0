/*
 * Maps long-valued asset model attributes between DTO and entity in both directions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeLongMapper
{
    internal static Entities.AssetModelAttributeLong Map(Client.AssetModelAttributeLong_DTO input, Entities.AssetModelAttributeLong output, IMapper mapper)
    {
        // EavLongMapper handles the common value fields before the IMapper converts and attaches
        // the AssetModel reference.
        Mappers.EavLongMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeLong_DTO Map(Entities.AssetModelAttributeLong input, Client.AssetModelAttributeLong_DTO output, IMapper mapper)
    {
        Mappers.EavLongMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
