/*
 * Maps SRCategoryAttributeStateBehavior between entity and client DTO; both directions defer
 * entirely to EavStateBehaviorMapper and return the output instance the caller supplied, filled in
 * place.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryAttributeStateBehaviorMapper
{
    public static SRCategoryAttributeStateBehavior Map(SRCategoryAttributeStateBehavior_DTO input, SRCategoryAttributeStateBehavior output, IMapper mapper)
    {
        EavStateBehaviorMapper.Map(input, output, mapper);
        return output;
    }

    public static SRCategoryAttributeStateBehavior_DTO Map(SRCategoryAttributeStateBehavior input, SRCategoryAttributeStateBehavior_DTO output, IMapper mapper)
    {
        EavStateBehaviorMapper.Map(input, output, mapper);
        return output;
    }
}
