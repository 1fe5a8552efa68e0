/*
 * Builds a long-valued field history DTO. EavLongMapper copies the generic value, then the owning
 * History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryLongMapper
{
    internal static DeviceHistoryLong_DTO Map(DeviceHistoryLong input, DeviceHistoryLong_DTO output, IMapper mapper)
    {
       EavLongMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
