/*
 * Copies a PowerDBDeviceGuid record both ways between DTO and entity. Apart from the base id
 * fields handled by EntityWithIdMapper and the CreatedBy user converted through the IMapper, every
 * field is a straight value copy.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PowerDBDeviceGuidMapper
{
    internal static Entities.PowerDBDeviceGuid Map(Client.PowerDBDeviceGuid_DTO input, Entities.PowerDBDeviceGuid output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetDeleteAttempt = input.AssetDeleteAttempt;
        output.AssetDeletedSuccessfully = input.AssetDeletedSuccessfully;
        output.Completed = input.Completed;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.DeviceGuid = input.DeviceGuid;
        output.FormGuid = input.FormGuid;
        // The DTO and the entity spell the prefix differently (PowerDBAssetGuid on the DTO,
        // PowerDbAssetGuid on the entity), so these two GUIDs are paired by hand. Renaming either
        // side means updating both methods.
        output.PowerDbAssetGuid = input.PowerDBAssetGuid;
        output.PowerDbResultGuid = input.PowerDBResultGuid;
        output.ResultDeleteAttempt = input.ResultDeleteAttempt;
        output.ResultDeletedSuccessfully = input.ResultDeletedSuccessfully;
        return output;
    }

    internal static Client.PowerDBDeviceGuid_DTO Map(Entities.PowerDBDeviceGuid input, Client.PowerDBDeviceGuid_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetDeleteAttempt = input.AssetDeleteAttempt;
        output.AssetDeletedSuccessfully = input.AssetDeletedSuccessfully;
        output.Completed = input.Completed;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.DeviceGuid = input.DeviceGuid;
        output.FormGuid = input.FormGuid;
        // The same casing bridge applies in the reverse direction, from the entity's PowerDb names
        // to the DTO's PowerDB names.
        output.PowerDBAssetGuid = input.PowerDbAssetGuid;
        output.PowerDBResultGuid = input.PowerDbResultGuid;
        output.ResultDeleteAttempt = input.ResultDeleteAttempt;
        output.ResultDeletedSuccessfully = input.ResultDeletedSuccessfully;
        return output;
    }
}
