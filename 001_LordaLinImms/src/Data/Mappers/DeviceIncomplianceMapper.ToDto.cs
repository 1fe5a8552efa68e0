/*
 * Copies a device incompliance onto its DTO. EntityWithIdMapper handles the identity fields,
 * Device is converted through IMapper, and Message, Type and Updated are assigned directly. The
 * formula incompliance mapper reuses this step.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceIncomplianceMapper
{
    internal static DeviceIncompliance_DTO Map(DeviceIncompliance input, DeviceIncompliance_DTO output, IMapper mapper)
    {
       EntityWithIdMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.Message = input.Message;
        output.Type = input.Type;
        output.Updated = input.Updated;

        return output;
    }
}
