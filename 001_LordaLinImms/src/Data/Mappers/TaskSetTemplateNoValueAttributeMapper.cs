/*
 * Maps the link between a task set template and an EAV attribute in both directions.
 * EntityWithIdMapper fills the inherited fields first. The attribute and the owning template are
 * then each passed to IMapper for conversion to the target side's type.
 */
using System;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskSetTemplateNoValueAttributeMapper
{
    internal static TaskSetTemplateNoValueAttribute Map(
        TaskSetTemplateNoValueAttribute_DTO input,
        TaskSetTemplateNoValueAttribute output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute>(input.Attribute);
        output.TaskSetTemplate = mapper.Map<TaskSetTemplate>(input.TaskSetTemplate);
        return output;
    }

    internal static TaskSetTemplateNoValueAttribute_DTO Map(
        TaskSetTemplateNoValueAttribute input,
        TaskSetTemplateNoValueAttribute_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attribute = mapper.Map<EavAttribute_DTO>(input.Attribute);
        output.TaskSetTemplate = mapper.Map<TaskSetTemplate_DTO>(input.TaskSetTemplate);
        return output;
    }
}
