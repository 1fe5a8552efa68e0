/*
 * Builds a choice-field history DTO. EavChoiceValueMapper copies the generic choice value, then
 * the owning History is converted to a DeviceHistory_DTO through the shared IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryChoiceMapper
{
    internal static DeviceHistoryChoice_DTO Map(DeviceHistoryChoice input, DeviceHistoryChoice_DTO output, IMapper mapper)
    {
       EavChoiceValueMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory_DTO>(input.History);

        return output;
    }
}
