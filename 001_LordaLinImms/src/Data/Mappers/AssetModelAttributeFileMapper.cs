/*
 * Maps file-valued asset model attributes between DTO and entity in both directions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class AssetModelAttributeFileMapper
{
    internal static Entities.AssetModelAttributeFile Map(Client.AssetModelAttributeFile_DTO input, Entities.AssetModelAttributeFile output, IMapper mapper)
    {
        // Shared file attribute fields come from EavFileMapper; this layer only adds the owning
        // AssetModel, converted through the IMapper.
        Mappers.EavFileMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);

        return output;
    }

    internal static Client.AssetModelAttributeFile_DTO Map(Entities.AssetModelAttributeFile input, Client.AssetModelAttributeFile_DTO output, IMapper mapper)
    {
        Mappers.EavFileMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);

        return output;
    }
}
