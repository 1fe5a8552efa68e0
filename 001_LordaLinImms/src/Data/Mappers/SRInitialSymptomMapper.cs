/*
 * Converts an SR initial symptom between entity and DTO form in both directions, filling the
 * caller's output and returning it. After EntityWithIdMapper copies the base members, the
 * InitialDeviceIssue, Sr and Symptom references go through the mapper, while Uuid is copied
 * directly.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;
using System.Security.Cryptography.X509Certificates;


namespace LordaLin.Imms.Data.Mappers
{
    internal static class SRInitialSymptomMapper
    {
        internal static SRInitialSymptom Map(
       SRInitialSymptom_DTO input,
       SRInitialSymptom output,
       IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.InitialDeviceIssue = mapper.Map<InitialDeviceIssue>(input.InitialDeviceIssue);
            output.Sr = mapper.Map<SR>(input.Sr);
            output.Symptom = mapper.Map<Symptom>(input.Symptom);
            // Uuid is assigned as is with no mapping, so the identifier carries over unchanged in
            // either direction.
            output.Uuid = input.Uuid;
            return output;
        }

        internal static SRInitialSymptom_DTO Map(
        SRInitialSymptom input,
        SRInitialSymptom_DTO output,
        IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.InitialDeviceIssue = mapper.Map<InitialDeviceIssue_DTO>(input.InitialDeviceIssue);
            output.Sr = mapper.Map<SR_DTO>(input.Sr);
            output.Symptom = mapper.Map<Symptom_DTO>(input.Symptom);
            output.Uuid = input.Uuid;
            return output;
        }
    }
}
