/*
 * Converts a subscription symptom option between its DTO and entity shapes.
 * SRSubscriptionOptionMapper fills the common option fields. The nested Symptom is handed to the
 * IMapper for conversion to the target side's type, and the output argument is changed in place
 * and returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRSubscriptionSymptomMapper
{
    internal static SRSubscriptionSymptom Map(
        SRSubscriptionSymptom_DTO input,
        SRSubscriptionSymptom output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Symptom = mapper.Map<Symptom>(input.Symptom);

        return output;
    }

    internal static SRSubscriptionSymptom_DTO Map(
        SRSubscriptionSymptom input,
        SRSubscriptionSymptom_DTO output,
        IMapper mapper)
    {
        SRSubscriptionOptionMapper.Map(input, output, mapper);

        output.Symptom = mapper.Map<Symptom_DTO>(input.Symptom);

        return output;
    }
}
