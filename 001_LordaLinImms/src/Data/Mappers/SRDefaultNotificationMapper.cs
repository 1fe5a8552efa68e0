/*
 * Copies a default notification between its entity form and its DTO form, one method per
 * direction, filling the caller's output object and returning that same instance. Each method
 * first lets EntityWithIdMapper write the shared base members. It then rebuilds the Events,
 * Reasons and States collections item by item through the Map extension, and converts the User
 * reference through the mapper.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Linq;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRDefaultNotificationMapper
    {
        internal static SRDefaultNotification Map(
       SRDefaultNotification_DTO input,
       SRDefaultNotification output,
       IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // Because of ?. a null input collection leaves the output's collection null rather
            // than empty, since the Map call is skipped.
            output.Events = input.Events?.Map<SRDefaultNotificationEvent>(mapper).ToObservableHashSet();
            output.Reasons = input.Reasons?.Map<SRDefaultNotificationStateReason>(mapper).ToObservableHashSet();
            output.States = input.States?.Map<SRDefaultNotificationState>(mapper).ToObservableHashSet();
            output.User = mapper.Map<User>(input.User);
            return output;
        }

        internal static SRDefaultNotification_DTO Map(
        SRDefaultNotification input,
        SRDefaultNotification_DTO output,
        IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            // In this direction the same three collections become arrays for the client side.
            output.Events = input.Events?.Map<SRDefaultNotificationEvent_DTO>(mapper).ToArray();
            output.Reasons = input.Reasons?.Map<SRDefaultNotificationStateReason_DTO>(mapper).ToArray();
            output.States = input.States?.Map<SRDefaultNotificationState_DTO>(mapper).ToArray();
            output.User = mapper.Map<User_DTO>(input.User);
            return output;
        }
    }
}
