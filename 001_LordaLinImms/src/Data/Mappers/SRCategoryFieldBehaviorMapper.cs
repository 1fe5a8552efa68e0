/*
 * Maps SRCategoryFieldBehavior between entity and client DTO. After EntityWithIdMapper sets the
 * identity members, Behavior and Field are copied value for value, and only the Category reference
 * is converted through the mapper, in the same order in both directions.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryFieldBehaviorMapper
{
    public static SRCategoryFieldBehavior Map(SRCategoryFieldBehavior_DTO input, SRCategoryFieldBehavior output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Behavior = input.Behavior;
        output.Category = mapper.Map<Data.Entities.SRCategory>(input.Category);
        output.Field = input.Field;
        return output;
    }

    public static SRCategoryFieldBehavior_DTO Map(SRCategoryFieldBehavior input, SRCategoryFieldBehavior_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Behavior = input.Behavior;
        output.Category = mapper.Map<Client.SRCategory_DTO>(input.Category);
        output.Field = input.Field;
        return output;
    }
}
