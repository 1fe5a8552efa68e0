/*
 * Maps SR state reasons. StateReasonMapper fills the shared reason fields. The notification and
 * subscription child collections are then mapped element by element through the injected IMapper.
 * They become ObservableHashSets on the entity side and arrays on the DTO side.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRStateReasonMapper
{
    internal static Entities.SRStateReason Map(Client.SRStateReason_DTO input,
        Entities.SRStateReason output,
        IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);

        // A null collection stays null rather than becoming empty, so both sides keep the
        // difference between absent and empty.
        output.Notifications = input.Notifications?.Map<Entities.SRDefaultNotificationStateReason>(mapper).ToObservableHashSet();
        output.Subscriptions = input.Subscriptions?.Map<Entities.SRSubscriptionSRStateReason>(mapper).ToObservableHashSet();
        return output;
    }

    internal static Client.SRStateReason_DTO Map(Entities.SRStateReason input,
        Client.SRStateReason_DTO output,
        IMapper mapper)
    {
        StateReasonMapper.Map(input, output, mapper);

        output.Notifications = input.Notifications?.Map<Client.SRDefaultNotificationStateReason_DTO>(mapper).ToArray();
        output.Subscriptions = input.Subscriptions?.Map<Client.SRSubscriptionSRStateReason_DTO>(mapper).ToArray();
        return output;
    }
}
