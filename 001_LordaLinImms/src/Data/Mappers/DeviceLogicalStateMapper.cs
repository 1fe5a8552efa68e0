/*
 * Converts a device logical state between DTO and entity. It adds no fields of its own, so both
 * directions only call LogicalStateMapper and return the output instance that was passed in.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceLogicalStateMapper
{
    internal static Entities.DeviceLogicalState Map(DeviceLogicalState_DTO input, Entities.DeviceLogicalState output, IMapper mapper)
    {
        LogicalStateMapper.Map(input, output, mapper);

        return output;
    }

    internal static DeviceLogicalState_DTO Map(Entities.DeviceLogicalState input, DeviceLogicalState_DTO output, IMapper mapper)
    {
        LogicalStateMapper.Map(input, output, mapper);

        return output;
    }
}
