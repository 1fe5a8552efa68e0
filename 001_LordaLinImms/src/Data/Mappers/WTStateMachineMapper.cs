/*
 * Converts WTStateMachine in both directions by handing all fields to EntityStateMachineMapper.
 * Nothing specific to this type is copied here, and the given output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTStateMachineMapper
{
    internal static WTStateMachine Map(WTStateMachine_DTO input, WTStateMachine output, IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);

        return output;
    }

    internal static WTStateMachine_DTO Map(WTStateMachine input, WTStateMachine_DTO output, IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);

        return output;
    }

}
