/*
 * Fills a choice-field history entity from its DTO. EavChoiceValueMapper sets the generic choice
 * value, then History becomes a DeviceHistory that the shared IMapper creates by type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryChoiceMapper
{
    internal static DeviceHistoryChoice Map(DeviceHistoryChoice_DTO input, DeviceHistoryChoice output, IMapper mapper)
    {
       EavChoiceValueMapper.Map(input, output, mapper);
        output.History = mapper.Map<DeviceHistory>(input.History);

        return output;
    }
}
