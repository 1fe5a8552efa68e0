/*
 * Maps SR state-machine links between DTO and entity. The generic CategoryStateMachineLinkMapper
 * fills the fields common to category-bound links. In both directions it is closed over the SR
 * state machine and SR category entity types. This class adds only the contract, which is
 * converted through the injected IMapper for the target side.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRStateMachineLinkMapper
{
    internal static Entities.SRStateMachineLink Map(Client.SRStateMachineLink_DTO input,
        Entities.SRStateMachineLink output,
        IMapper mapper)
    {
        CategoryStateMachineLinkMapper.Map<Entities.SRStateMachine, Entities.SRCategory>(input, output, mapper);

        output.Contract = mapper.Map<Entities.Contract>(input.Contract)!;

        return output;
    }

    internal static Client.SRStateMachineLink_DTO Map(Entities.SRStateMachineLink input,
        Client.SRStateMachineLink_DTO output,
        IMapper mapper)
    {
        CategoryStateMachineLinkMapper.Map<Entities.SRStateMachine, Entities.SRCategory>(input, output, mapper);

        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract)!;

        return output;
    }
}
