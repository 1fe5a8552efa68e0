/*
 * Converts an SR symptom record between its DTO and entity forms. EntityWithIdMapper fills the
 * base fields first. The device issue, SR and symptom references are then each converted by the
 * IMapper to the target side's type, and the filled output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSymptomMapper
{
    internal static SRSymptom Map(
        SRSymptom_DTO input,
        SRSymptom output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.DeviceIssue = mapper.Map<DeviceIssue>(input.DeviceIssue);
        output.Sr = mapper.Map<SR>(input.Sr);
        output.Symptom = mapper.Map<Symptom>(input.Symptom);
        // Uuid is assigned directly rather than through the mapper, because it needs no conversion
        // between the two sides.
        output.Uuid = input.Uuid;

        return output;
    }

    internal static SRSymptom_DTO Map(
        SRSymptom input,
        SRSymptom_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.DeviceIssue = mapper.Map<DeviceIssue_DTO>(input.DeviceIssue);
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        output.Symptom = mapper.Map<Symptom_DTO>(input.Symptom);
        output.Uuid = input.Uuid;

        return output;
    }
}
