/*
 * Fills a long-valued field history entity from its DTO. EavLongMapper sets the generic value
 * first, then History is requested from the shared IMapper as a DeviceHistory.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryLongMapper
{
    internal static DeviceHistoryLong Map(DeviceHistoryLong_DTO input, DeviceHistoryLong output, IMapper mapper)
    {
       EavLongMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
