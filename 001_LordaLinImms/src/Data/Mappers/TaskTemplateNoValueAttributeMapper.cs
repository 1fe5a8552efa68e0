/*
 * Maps the link between a task template and an EAV attribute in both directions.
 * EntityWithIdMapper copies the inherited fields first. The attribute and the owning template are
 * then converted through IMapper, and this mapper copies no other fields of its own.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskTemplateNoValueAttributeMapper
{
    internal static TaskTemplateNoValueAttribute Map(
        TaskTemplateNoValueAttribute_DTO input,
        TaskTemplateNoValueAttribute output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute>(input.Attribute);
        output.TaskTemplate = mapper.Map<TaskTemplate>(input.TaskTemplate);
        return output;
    }

    internal static TaskTemplateNoValueAttribute_DTO Map(
        TaskTemplateNoValueAttribute input,
        TaskTemplateNoValueAttribute_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
        output.TaskTemplate = mapper.Map<TaskTemplate_DTO>(input.TaskTemplate);
        return output;
    }
}
