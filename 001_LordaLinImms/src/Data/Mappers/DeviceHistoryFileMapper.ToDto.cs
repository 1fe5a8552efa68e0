/*
 * Builds a file field history DTO. EavFileMapper copies the generic file value, then the owning
 * History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryFileMapper
{
    internal static DeviceHistoryFile_DTO Map(DeviceHistoryFile input, DeviceHistoryFile_DTO output, IMapper mapper)
    {
       EavFileMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
