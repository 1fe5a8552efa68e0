/*
 * Converts asset-model bound-values jobs between DTO and entity. JobStateMapper copies the common
 * job-state fields first, and the asset model is then converted through IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DevicesAssetModelBoundValuesJobMapper
{
    internal static Entities.DevicesAssetModelBoundValuesJob Map(Client.DevicesAssetModelBoundValuesJob_DTO input, Entities.DevicesAssetModelBoundValuesJob output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);
        // EavAttributes is assigned directly in both directions. Unlike AssetModel, it does not go
        // through IMapper.
        output.EavAttributes = input.EavAttributes;

        return output;
    }

    internal static Client.DevicesAssetModelBoundValuesJob_DTO Map(Entities.DevicesAssetModelBoundValuesJob input, Client.DevicesAssetModelBoundValuesJob_DTO output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);
        output.EavAttributes = input.EavAttributes;

        return output;
    }
}
