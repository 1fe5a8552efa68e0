/*
 * Fills a device incompliance entity from its DTO. EntityWithIdMapper sets the identity fields,
 * Device comes from IMapper, and Message, Type and Updated are assigned directly. The formula
 * variant builds on this step.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceIncomplianceMapper
{
    internal static DeviceIncompliance Map(DeviceIncompliance_DTO input, DeviceIncompliance output, IMapper mapper)
    {
       EntityWithIdMapper.Map(input, output, mapper);
        output.Device = mapper.Map<Device>(input.Device);
        output.Message = input.Message;
        output.Type = input.Type;
        output.Updated = input.Updated;

        return output;
    }
}
