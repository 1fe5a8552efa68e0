/*
 * Maps SRDefaultNotificationEvent between entity and DTO in both directions. After
 * EntityWithIdMapper sets the identity members, the Event value is copied directly and the
 * Notification reference is converted to SRDefaultNotification or SRDefaultNotification_DTO
 * through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRDefaultNotificationEventMapper
{
    public static SRDefaultNotificationEvent Map(SRDefaultNotificationEvent_DTO input, SRDefaultNotificationEvent output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Event = input.Event;
        output.Notification = mapper.Map<SRDefaultNotification>(input.Notification);
        return output;
    }

    public static SRDefaultNotificationEvent_DTO Map(SRDefaultNotificationEvent input, SRDefaultNotificationEvent_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Event = input.Event;
        output.Notification = mapper.Map<SRDefaultNotification_DTO>(input.Notification);
        return output;
    }
}
