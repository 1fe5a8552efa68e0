/*
 * Maps the link rows that join a symptom condition to a single Symptom, in both directions.
 * EntityWithIdMapper copies the identity members, and both the Condition and the Symptom
 * references are handed to the mapper for their own type conversion.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryAttributeSymptomConditionSymptomMapper
{
    public static SRCategoryAttributeSymptomConditionSymptom Map(SRCategoryAttributeSymptomConditionSymptom_DTO input, SRCategoryAttributeSymptomConditionSymptom output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Condition is the same type whose Symptoms collection holds rows of this type, so the two
        // refer to each other.
        output.Condition = mapper.Map<SRCategoryAttributeSymptomCondition>(input.Condition);
        output.Symptom = mapper.Map<Symptom>(input.Symptom);
        return output;
    }

    public static SRCategoryAttributeSymptomConditionSymptom_DTO Map(SRCategoryAttributeSymptomConditionSymptom input, SRCategoryAttributeSymptomConditionSymptom_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Condition = mapper.Map<Client.SRCategoryAttributeSymptomCondition_DTO>(input.Condition);
        output.Symptom = mapper.Map<Client.Symptom_DTO>(input.Symptom);
        return output;
    }
}
