/*
 * Maps a subscription's WT state-reason option both ways between DTO and entity. Both methods pass
 * the shared option fields to SRSubscriptionOptionMapper and then convert only Reason through the
 * IMapper. The returned object is the same output instance the caller passed in.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionWTStateReasonMapper
{
    internal static SRSubscriptionWTStateReason Map(
        SRSubscriptionWTStateReason_DTO input,
        SRSubscriptionWTStateReason output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Reason = mapper.Map<WTStateReason>(input.Reason);

        return output;
    }

    internal static SRSubscriptionWTStateReason_DTO Map(
        SRSubscriptionWTStateReason input,
        SRSubscriptionWTStateReason_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Reason = mapper.Map<WTStateReason_DTO>(input.Reason);

        return output;
    }
}
