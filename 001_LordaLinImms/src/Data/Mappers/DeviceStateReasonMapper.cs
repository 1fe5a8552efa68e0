/*
 * Converts device state reasons between DTO and entity in both directions; nothing beyond what
 * StateReasonMapper copies is mapped, and each method returns the output it was given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateReasonMapper
{
    internal static DeviceStateReason Map(DeviceStateReason_DTO input, DeviceStateReason output, IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceStateReason_DTO Map(DeviceStateReason input, DeviceStateReason_DTO output, IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);
        return output;
    }
}
