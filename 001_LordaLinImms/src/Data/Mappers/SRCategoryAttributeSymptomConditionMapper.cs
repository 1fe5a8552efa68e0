/*
 * Maps SRCategoryAttributeSymptomCondition between entity and client DTO in both directions.
 * EntityWithIdMapper fills the identity members first. Criteria and IncludeDescendants are then
 * copied as they are, Association goes through the mapper, and the Symptoms collection is
 * converted item by item, staying null when the input is null.
 */
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryAttributeSymptomConditionMapper
{
    public static SRCategoryAttributeSymptomCondition Map(SRCategoryAttributeSymptomCondition_DTO input, SRCategoryAttributeSymptomCondition output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // Association is an SRCategoryAttribute, whose own mapping in turn maps its
        // SymptomCondition, so these two types refer to each other.
        output.Association = mapper.Map<SRCategoryAttribute>(input.Association);
        output.Criteria = input.Criteria;
        output.IncludeDescendants = input.IncludeDescendants;
        output.Symptoms = input.Symptoms?.Map<SRCategoryAttributeSymptomConditionSymptom>(mapper).ToObservableHashSet();
        return output;
    }

    public static SRCategoryAttributeSymptomCondition_DTO Map(SRCategoryAttributeSymptomCondition input, SRCategoryAttributeSymptomCondition_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Association = mapper.Map<Client.SRCategoryAttribute_DTO>(input.Association);
        output.Criteria = input.Criteria;
        output.IncludeDescendants = input.IncludeDescendants;
        output.Symptoms = input.Symptoms?.Map<Client.SRCategoryAttributeSymptomConditionSymptom_DTO>(mapper).ToArray();
        return output;
    }
}
