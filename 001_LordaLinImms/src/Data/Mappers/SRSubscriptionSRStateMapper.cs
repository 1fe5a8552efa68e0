/*
 * Converts a subscription state option between DTO and entity forms, one method per direction.
 * SRSubscriptionOptionMapper fills the shared option fields first. The State reference is then
 * converted by the injected mapper, and the filled output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionSRStateMapper
{
    internal static SRSubscriptionSRState Map(
        SRSubscriptionSRState_DTO input,
        SRSubscriptionSRState output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.State = mapper.Map<SRState>(input.State);

        return output;
    }

    internal static SRSubscriptionSRState_DTO Map(
        SRSubscriptionSRState input,
        SRSubscriptionSRState_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.State = mapper.Map<SRState_DTO>(input.State);

        return output;
    }
}
