/*
 * Fills a double-valued field history entity from its DTO. EavDoubleMapper sets the generic value
 * first, then History is requested from the shared IMapper as a DeviceHistory.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryDoubleMapper
{
    internal static DeviceHistoryDouble Map(DeviceHistoryDouble_DTO input, DeviceHistoryDouble output, IMapper mapper)
    {
       EavDoubleMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
