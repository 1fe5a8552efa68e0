/*
 * SR state machines add no fields of their own here. Both directions hand the whole copy to
 * EntityStateMachineMapper and return the output that was passed in.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRStateMachineMapper
{
    internal static Entities.SRStateMachine Map(Client.SRStateMachine_DTO input,
        Entities.SRStateMachine output,
        IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);
        return output;
    }

    internal static Client.SRStateMachine_DTO Map(Entities.SRStateMachine input,
        Client.SRStateMachine_DTO output,
        IMapper mapper)
    {
        EntityStateMachineMapper.Map(input, output, mapper);
        return output;
    }
}
