/*
 * Maps SRCategorySymptom, which pairs an SRCategory with a Symptom, between entity and client DTO.
 * EntityWithIdMapper copies the identity members, then each of the two references is converted
 * through the mapper; no scalar members are copied here.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategorySymptomMapper
{
    public static SRCategorySymptom Map(SRCategorySymptom_DTO input, SRCategorySymptom output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Data.Entities.SRCategory>(input.Category);
        output.Symptom = mapper.Map<Data.Entities.Symptom>(input.Symptom);
        return output;
    }

    public static SRCategorySymptom_DTO Map(SRCategorySymptom input, SRCategorySymptom_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Category = mapper.Map<Client.SRCategory_DTO>(input.Category);
        output.Symptom = mapper.Map<Client.Symptom_DTO>(input.Symptom);
        return output;
    }
}
