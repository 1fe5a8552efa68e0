/*
 * Builds a date-time field history DTO. EavDatetimeMapper copies the generic date-time value, then
 * the owning History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryDatetimeMapper
{
    internal static DeviceHistoryDatetime_DTO Map(DeviceHistoryDatetime input, DeviceHistoryDatetime_DTO output, IMapper mapper)
    {
       EavDatetimeMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
