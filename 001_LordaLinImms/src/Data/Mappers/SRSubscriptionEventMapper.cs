/*
 * Maps subscription options keyed on an event. After SRSubscriptionOptionMapper fills the common
 * fields, EventType is assigned directly in both directions rather than passed through the
 * IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionEventMapper
{
    internal static Entities.SRSubscriptionEvent Map(Client.SRSubscriptionEvent_DTO input,
        Entities.SRSubscriptionEvent output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.EventType = input.EventType;
        return output;
    }

    internal static Client.SRSubscriptionEvent_DTO Map(Entities.SRSubscriptionEvent input,
        Client.SRSubscriptionEvent_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);
        output.EventType = input.EventType;
        return output;
    }
}
