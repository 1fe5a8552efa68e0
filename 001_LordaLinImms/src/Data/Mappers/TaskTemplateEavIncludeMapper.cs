/*
 * Maps a task template's EAV include record between entity and DTO. EntityWithIdMapper fills the
 * inherited fields first. Behavior is then copied as it is, while the attribute and task template
 * references are converted through IMapper.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskTemplateEavIncludeMapper
{
    internal static TaskTemplateEavInclude Map(
        TaskTemplateEavInclude_DTO input,
        TaskTemplateEavInclude output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute>(input.Attribute);
        output.Behavior = input.Behavior;
        output.TaskTemplate = mapper.Map<TaskTemplate>(input.TaskTemplate);
        return output;
    }

    internal static TaskTemplateEavInclude_DTO Map(
        TaskTemplateEavInclude input,
        TaskTemplateEavInclude_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
        output.Behavior = input.Behavior;
        output.TaskTemplate = mapper.Map<TaskTemplate_DTO>(input.TaskTemplate);
        return output;
    }
}
