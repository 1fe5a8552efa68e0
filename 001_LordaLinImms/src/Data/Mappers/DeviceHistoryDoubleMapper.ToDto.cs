/*
 * Builds a double-valued field history DTO. EavDoubleMapper copies the generic numeric value, then
 * the owning History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryDoubleMapper
{
    internal static DeviceHistoryDouble_DTO Map(DeviceHistoryDouble input, DeviceHistoryDouble_DTO output, IMapper mapper)
    {
       EavDoubleMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
