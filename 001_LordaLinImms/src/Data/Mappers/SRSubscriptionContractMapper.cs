/*
 * Maps subscription options that target a contract. SRSubscriptionOptionMapper fills the common
 * option fields first. The contract is then converted through the injected IMapper into the target
 * side's type, and the output passed in is returned.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionContractMapper
{
    internal static Entities.SRSubscriptionContract Map(Client.SRSubscriptionContract_DTO input,
        Entities.SRSubscriptionContract output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Entities.Contract>(input.Contract)!;
        return output;
    }

    internal static Client.SRSubscriptionContract_DTO Map(Entities.SRSubscriptionContract input,
        Client.SRSubscriptionContract_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract)!;
        return output;
    }
}
