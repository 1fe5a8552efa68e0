/*
 * Fills a date-time field history entity from its DTO. EavDatetimeMapper sets the generic value
 * first, then History is requested from the shared IMapper as a DeviceHistory.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryDatetimeMapper
{
    internal static DeviceHistoryDatetime Map(DeviceHistoryDatetime_DTO input, DeviceHistoryDatetime output, IMapper mapper)
    {
       EavDatetimeMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
