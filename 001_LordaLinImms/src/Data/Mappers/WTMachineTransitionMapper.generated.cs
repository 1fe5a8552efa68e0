/*
 * Converts WTMachineTransition to and from its DTO. All member copying is delegated to
 * MachineTransitionMapper, and each method returns the same output instance it was given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTMachineTransitionMapper
    {
        internal static WTMachineTransition Map(WTMachineTransition_DTO input, WTMachineTransition output, IMapper mapper)
        {
            MachineTransitionMapper.Map(input, output, mapper);

            return output;
        }

        internal static WTMachineTransition_DTO Map(WTMachineTransition input, WTMachineTransition_DTO output, IMapper mapper)
        {
            MachineTransitionMapper.Map(input, output, mapper);

            return output;
        }
    }
}
