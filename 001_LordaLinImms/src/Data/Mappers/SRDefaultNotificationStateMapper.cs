/*
 * Converts a default notification state link between entity and DTO form in both directions,
 * filling and returning the caller's output. After EntityWithIdMapper copies the base members, the
 * Notification and State references are each handed to the mapper for conversion.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRDefaultNotificationStateMapper
    {
        internal static SRDefaultNotificationState Map(
       SRDefaultNotificationState_DTO input,
       SRDefaultNotificationState output,
       IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // A notification's States collection maps each state through this method, and this
            // line leads back to a notification through the same mapper.
            output.Notification = mapper.Map<SRDefaultNotification>(input.Notification);
            output.State = mapper.Map<SRState>(input.State);
            return output;
        }

        internal static SRDefaultNotificationState_DTO Map(
        SRDefaultNotificationState input,
        SRDefaultNotificationState_DTO output,
        IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Notification = mapper.Map<SRDefaultNotification_DTO>(input.Notification);
            output.State = mapper.Map<SRState_DTO>(input.State);
            return output;
        }
    }
}
