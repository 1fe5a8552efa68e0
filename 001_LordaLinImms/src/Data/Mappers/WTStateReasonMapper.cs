/*
 * Maps WTStateReason to and from its DTO. StateReasonMapper copies the shared reason fields, and
 * Subscriptions is then rebuilt: as an ObservableHashSet for the entity and as an array for the
 * DTO. A null Subscriptions collection stays null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTStateReasonMapper
{
    internal static WTStateReason Map(WTStateReason_DTO input, WTStateReason output, IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);

        output.Subscriptions = input.Subscriptions?.Map<SRSubscriptionWTStateReason>(mapper).ToObservableHashSet();

        return output;
    }

    internal static WTStateReason_DTO Map(WTStateReason input, WTStateReason_DTO output, IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);

        output.Subscriptions = input.Subscriptions?.Map<SRSubscriptionWTStateReason_DTO>(mapper).ToArray();

        return output;
    }

}
