/*
 * Converts SR machine transitions to and from their DTOs. Both directions hand all field copying
 * to MachineTransitionMapper and add nothing SR-specific. The caller's output object is filled and
 * returned for chaining.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRMachineTransitionMapper
{
    internal static SRMachineTransition Map(SRMachineTransition_DTO input, SRMachineTransition output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);

        return output;
    }

    internal static SRMachineTransition_DTO Map(SRMachineTransition input, SRMachineTransition_DTO output, IMapper mapper)
    {
        MachineTransitionMapper.Map(input, output, mapper);

        return output;
    }
}
