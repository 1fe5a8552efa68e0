/*
 * Moves a subscription state-reason option between its DTO and entity forms. Each direction first
 * lets SRSubscriptionOptionMapper copy the fields that subscription options share. It then
 * converts Reason through the passed-in IMapper into the matching type, writing into the supplied
 * output and returning it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionSRStateReasonMapper
{
    internal static SRSubscriptionSRStateReason Map(
        SRSubscriptionSRStateReason_DTO input,
        SRSubscriptionSRStateReason output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Reason = mapper.Map<SRStateReason>(input.Reason);

        return output;
    }

    internal static SRSubscriptionSRStateReason_DTO Map(
        SRSubscriptionSRStateReason input,
        SRSubscriptionSRStateReason_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Reason = mapper.Map<SRStateReason_DTO>(input.Reason);

        return output;
    }
}
