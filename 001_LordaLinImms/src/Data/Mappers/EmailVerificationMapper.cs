/*
 * Maps email verifications by delegating entirely to ContactVerificationMapper in both directions.
 * No email-specific field is copied here, so a field added only to EmailVerification is not mapped
 * until these methods copy it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Entities = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class EmailVerificationMapper
    {
        internal static Entities.EmailVerification Map(EmailVerification_DTO input, Entities.EmailVerification output, IMapper mapper)
        {
            ContactVerificationMapper.Map(input, output, mapper);
            return output;
        }

        internal static EmailVerification_DTO Map(Entities.EmailVerification input, EmailVerification_DTO output, IMapper mapper)
        {
            ContactVerificationMapper.Map(input, output, mapper);
            return output;
        }
    }
}
