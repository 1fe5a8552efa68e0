/*
 * Converts device task sets between DTO and entity; TaskSetMapper does all the copying, and each
 * method hands back the same output object it received.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceTaskSetMapper
{
    internal static DeviceTaskSet Map(DeviceTaskSet_DTO input, DeviceTaskSet output, IMapper mapper)
    {
        TaskSetMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceTaskSet_DTO Map(DeviceTaskSet input, DeviceTaskSet_DTO output, IMapper mapper)
    {
        TaskSetMapper.Map(input, output, mapper);
        return output;
    }
}
