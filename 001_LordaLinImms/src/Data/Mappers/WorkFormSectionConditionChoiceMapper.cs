/*
 * Converts a section-condition choice, which links one section condition to one attribute choice,
 * between entity and DTO. After EntityWithIdMapper copies the identity fields, both ends of the
 * link are converted through IMapper into the matching entity or DTO type. Each overload fills the
 * output it is given and returns it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormSectionConditionChoiceMapper
{
    internal static WorkFormSectionConditionChoice Map(WorkFormSectionConditionChoice_DTO input, WorkFormSectionConditionChoice output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId_DTO) input, (EntityWithId) output, mapper);
        output.Choice                 = mapper.Map<AttributeChoice>(input.Choice);
        output.Condition              = mapper.Map<WorkFormSectionCondition>(input.Condition);
        return output;
    }

    internal static WorkFormSectionConditionChoice_DTO Map(WorkFormSectionConditionChoice input, WorkFormSectionConditionChoice_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId) input, (EntityWithId_DTO) output, mapper);
        output.Choice                 = mapper.Map<AttributeChoice_DTO>(input.Choice);
        output.Condition              = mapper.Map<WorkFormSectionCondition_DTO>(input.Condition);
        return output;
    }
}
