/*
 * Converts device tasks between DTO and entity by delegating all copying to ImmsTaskMapper,
 * filling and returning the caller's output object in either direction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskMapper
{
    internal static DeviceTask Map(DeviceTask_DTO input, DeviceTask output, IMapper mapper)
    {
        ImmsTaskMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceTask_DTO Map(DeviceTask input, DeviceTask_DTO output, IMapper mapper)
    {
        ImmsTaskMapper.Map(input, output, mapper);
        return output;
    }
}
