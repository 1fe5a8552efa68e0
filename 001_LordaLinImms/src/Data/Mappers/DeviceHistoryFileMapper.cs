/*
 * Fills a file field history entity from its DTO. EavFileMapper sets the generic value first, then
 * History is requested from the shared IMapper as a DeviceHistory.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryFileMapper
{
    internal static DeviceHistoryFile Map(DeviceHistoryFile_DTO input, DeviceHistoryFile output, IMapper mapper)
    {
       EavFileMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
