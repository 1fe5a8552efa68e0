/*
 * Maps the link between a task template and an attribute choice in both directions. After
 * EntityWithIdMapper copies the inherited fields, both ends of the link go through IMapper, so how
 * they are converted is decided by the mappers it dispatches to.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskTemplateAttributeChoiceMapper
{
    internal static TaskTemplateAttributeChoice Map(
        TaskTemplateAttributeChoice_DTO input,
        TaskTemplateAttributeChoice output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AttributeChoice = mapper.Map<AttributeChoice>(input.AttributeChoice);
        output.TaskTemplate = mapper.Map<TaskTemplate>(input.TaskTemplate);
        return output;
    }

    internal static TaskTemplateAttributeChoice_DTO Map(
        TaskTemplateAttributeChoice input,
        TaskTemplateAttributeChoice_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AttributeChoice = mapper.Map<AttributeChoice_DTO>(input.AttributeChoice);
        output.TaskTemplate = mapper.Map<TaskTemplate_DTO>(input.TaskTemplate);
        return output;
    }
}
