/*
 * Maps device state update records both ways: StateUpdateRecordMapper copies the shared members,
 * then the referenced device is converted through the IMapper to the matching entity or DTO type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceStateUpdateRecordMapper
{
    internal static DeviceStateUpdateRecord Map(DeviceStateUpdateRecord_DTO input, DeviceStateUpdateRecord output, IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device>(input.Device);
        return output;
    }

    internal static DeviceStateUpdateRecord_DTO Map(DeviceStateUpdateRecord input, DeviceStateUpdateRecord_DTO output, IMapper mapper)
    {
        StateUpdateRecordMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        return output;
    }
}
