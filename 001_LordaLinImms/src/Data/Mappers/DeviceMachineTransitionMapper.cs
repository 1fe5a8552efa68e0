/*
 * Converts a device machine transition between DTO and entity in both directions.
 * MachineTransitionMapper does all the copying, and each method returns the same output object the
 * caller supplied.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceMachineTransitionMapper
{
    internal static Entities.DeviceMachineTransition Map(DeviceMachineTransition_DTO input, Entities.DeviceMachineTransition output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceMachineTransition_DTO Map(Entities.DeviceMachineTransition input, DeviceMachineTransition_DTO output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);
        return output;
    }
}
