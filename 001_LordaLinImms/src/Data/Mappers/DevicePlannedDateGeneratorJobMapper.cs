/*
 * Converts device planned-date generator jobs between DTO and entity. JobStateMapper copies the
 * shared job-state fields first, then the device id list is carried across.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class DevicePlannedDateGeneratorJobMapper
{
    internal static Entities.DevicePlannedDateGeneratorJob Map(Client.DevicePlannedDateGeneratorJob_DTO input, Entities.DevicePlannedDateGeneratorJob output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        // DeviceIds is assigned as is, without going through IMapper.
        output.DeviceIds = input.DeviceIds;

        return output;
    }

    internal static Client.DevicePlannedDateGeneratorJob_DTO Map(Entities.DevicePlannedDateGeneratorJob input, Client.DevicePlannedDateGeneratorJob_DTO output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.DeviceIds = input.DeviceIds;

        return output;
    }
}
