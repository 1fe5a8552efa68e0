/*
 * Maps a contact verification record between DTO and entity forms. After EntityWithIdMapper copies
 * the identity members, the challenge, attempt count, description, destination, state, type,
 * update time and Uuid are assigned directly. The linked Person and point of contact are mapped
 * through the IMapper into their own entity or DTO types.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using System;
    using LordaLin.Imms.Client;

    internal static class ContactVerificationMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContactVerification Map(ContactVerification_DTO input, LordaLin.Imms.Data.Entities.ContactVerification output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Challenge = input.Challenge;
            output.ChallengeAttempts = input.ChallengeAttempts;
            output.Description = input.Description;
            output.Destination = input.Destination;
            // Person and Poc are the only members routed through the mapper. The rest are plain
            // copies, so a type change on any of them must be made on both the DTO and entity
            // sides.
            output.Person = mapper.Map<LordaLin.Imms.Data.Entities.Person>(input.Person);
            output.Poc = mapper.Map<LordaLin.Imms.Data.Entities.PointOfContact>(input.Poc);
            output.State = input.State;
            output.Type = input.Type;
            output.Updated = input.Updated;
            output.Uuid = input.Uuid;
            return output;
        }

        internal static ContactVerification_DTO Map(LordaLin.Imms.Data.Entities.ContactVerification input, ContactVerification_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Challenge = input.Challenge;
            output.ChallengeAttempts = input.ChallengeAttempts;
            output.Description = input.Description;
            output.Destination = input.Destination;
            output.Person = mapper.Map<Person_DTO>(input.Person);
            output.Poc = mapper.Map<PointOfContact_DTO>(input.Poc);
            output.State = input.State;
            output.Type = input.Type;
            output.Updated = input.Updated;
            output.Uuid = input.Uuid;
            return output;
        }
    }
}
