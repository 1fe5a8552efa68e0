/*
 * Fills a string field history entity from its DTO. EavStringMapper sets the generic value first,
 * then History is requested from the shared IMapper as a DeviceHistory.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryStringMapper
{
    internal static DeviceHistoryString Map(DeviceHistoryString_DTO input, DeviceHistoryString output, IMapper mapper)
    {
       EavStringMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
