/*
 * Converts a default notification state reason link between entity and DTO form in both
 * directions, filling and returning the caller's output. After EntityWithIdMapper copies the base
 * members, the Notification and Reason references are each converted through the mapper.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRDefaultNotificationStateReasonMapper
    {
        internal static SRDefaultNotificationStateReason Map(
       SRDefaultNotificationStateReason_DTO input,
       SRDefaultNotificationStateReason output,
       IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // A notification's Reasons collection maps each entry through this method, and this
            // line leads back to a notification through the same mapper.
            output.Notification = mapper.Map<SRDefaultNotification>(input.Notification);
            output.Reason = mapper.Map<SRStateReason>(input.Reason);
            return output;
        }

        internal static SRDefaultNotificationStateReason_DTO Map(
        SRDefaultNotificationStateReason input,
        SRDefaultNotificationStateReason_DTO output,
        IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Notification = mapper.Map<SRDefaultNotification_DTO>(input.Notification);
            output.Reason = mapper.Map<SRStateReason_DTO>(input.Reason);
            return output;
        }
    }
}
