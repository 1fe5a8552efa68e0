/*
 * Maps device compliance jobs between the client DTO and the entity. It copies the job-state
 * fields through the shared job mapper, then converts the device reference through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

internal static class DeviceComplianceJobMapper
{
    internal static DeviceComplianceJob Map(DeviceComplianceJob_DTO input, DeviceComplianceJob output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device>(input.Device);
        return output;
    }

    internal static DeviceComplianceJob_DTO Map(DeviceComplianceJob input, DeviceComplianceJob_DTO output, IMapper mapper)
    {
        JobStateMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        return output;
    }
}
