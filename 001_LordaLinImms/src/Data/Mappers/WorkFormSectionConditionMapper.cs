/*
 * Converts a work-form section condition between entity and DTO. Identity fields are copied first
 * via EntityWithIdMapper, then the attribute and section are converted through IMapper, and the
 * choices are converted as a collection. Each overload fills the output it receives and returns
 * that same instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormSectionConditionMapper
{
    internal static WorkFormSectionCondition Map(WorkFormSectionCondition_DTO input, WorkFormSectionCondition output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId_DTO) input, (EntityWithId) output, mapper);
        output.Attribute              = mapper.Map<WorkFormAttribute>(input.Attribute);
        // Each choice is converted on its own and carries its own Condition reference, which
        // WorkFormSectionConditionChoiceMapper maps separately. A null Choices collection stays
        // null rather than becoming empty.
        output.Choices                = input.Choices               ?.Map<WorkFormSectionConditionChoice>(mapper).ToObservableHashSet();
        output.Section                = mapper.Map<WorkFormSection>(input.Section);
        return output;
    }

    internal static WorkFormSectionCondition_DTO Map(WorkFormSectionCondition input, WorkFormSectionCondition_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId) input, (EntityWithId_DTO) output, mapper);
        output.Attribute              = mapper.Map<WorkFormAttribute_DTO>(input.Attribute);
        output.Choices                = input.Choices               ?.Map<WorkFormSectionConditionChoice_DTO>(mapper).ToArray();
        output.Section                = mapper.Map<WorkFormSection_DTO>(input.Section);
        return output;
    }
}
