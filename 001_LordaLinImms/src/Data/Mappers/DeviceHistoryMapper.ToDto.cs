/*
 * Converts a device history entity into its DTO. DeviceBaseMapper copies the shared device fields,
 * related objects go through IMapper, and each typed field collection is mapped element by element
 * into an array. The field mappers map their History back through the same IMapper, so the two
 * mappers call into each other. A null collection stays null on the DTO because of the
 * null-conditional operator.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceHistoryMapper
{
    internal static DeviceHistory_DTO Map(DeviceHistory input, DeviceHistory_DTO output, IMapper mapper)
    {
       DeviceBaseMapper.Map(input, output, mapper);
        output.ChoiceFields = input.ChoiceFields?.Map<DeviceHistoryChoice_DTO>(mapper).ToArray();
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.DoubleFields = input.DoubleFields?.Map<DeviceHistoryDouble_DTO>(mapper).ToArray();
        output.FileFields = input.FileFields?.Map<DeviceHistoryFile_DTO>(mapper).ToArray();
        output.Journal = mapper.Map<Journal_DTO>(input.Journal);
        output.LongFields = input.LongFields?.Map<DeviceHistoryLong_DTO>(mapper).ToArray();
        // Previous is another DeviceHistory, so earlier histories in the chain are converted by
        // the same kind of mapping.
        output.Previous = mapper.Map<DeviceHistory_DTO>(input.Previous);
        output.StringFields = input.StringFields?.Map<DeviceHistoryString_DTO>(mapper).ToArray();
        output.TimeFields = input.TimeFields?.Map<DeviceHistoryDatetime_DTO>(mapper).ToArray();

        return output;
    }
}
