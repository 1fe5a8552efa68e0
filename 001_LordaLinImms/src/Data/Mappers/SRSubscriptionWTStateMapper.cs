/*
 * Maps a subscription's WT state option between the DTO and the entity. After
 * SRSubscriptionOptionMapper copies the shared option fields, State is converted to WTState or
 * WTState_DTO through the IMapper. The caller's output object is returned filled.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionWTStateMapper
{
    internal static SRSubscriptionWTState Map(
        SRSubscriptionWTState_DTO input,
        SRSubscriptionWTState output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.State = mapper.Map<WTState>(input.State);

        return output;
    }

    internal static SRSubscriptionWTState_DTO Map(
        SRSubscriptionWTState input,
        SRSubscriptionWTState_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.State = mapper.Map<WTState_DTO>(input.State);

        return output;
    }
}
