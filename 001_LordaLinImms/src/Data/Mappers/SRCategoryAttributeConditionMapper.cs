/*
 * Maps SRCategoryAttributeCondition between entity and DTO; both directions delegate entirely to
 * EavConditionChoiceMapper, add no members of their own, and return the same output object the
 * caller passed in.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryAttributeConditionMapper
{
    public static SRCategoryAttributeCondition Map(SRCategoryAttributeCondition_DTO input, SRCategoryAttributeCondition output, IMapper mapper)
    {
        EavConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }

    public static SRCategoryAttributeCondition_DTO Map(SRCategoryAttributeCondition input, SRCategoryAttributeCondition_DTO output, IMapper mapper)
    {
        EavConditionChoiceMapper.Map(input, output, mapper);
        return output;
    }
}
