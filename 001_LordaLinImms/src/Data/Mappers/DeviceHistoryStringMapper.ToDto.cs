/*
 * Builds a string field history DTO. EavStringMapper copies the generic text value, then the
 * owning History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryStringMapper
{
    internal static DeviceHistoryString_DTO Map(DeviceHistoryString input, DeviceHistoryString_DTO output, IMapper mapper)
    {
       EavStringMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
