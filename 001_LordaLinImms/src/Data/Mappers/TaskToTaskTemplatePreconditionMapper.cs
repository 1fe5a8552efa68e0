/*
 * Maps a precondition record that holds a Link and a PrecedingTaskTemplate. Beyond the fields that
 * EntityWithIdMapper copies, both references are converted through IMapper in each direction, so
 * the record adds no scalar data of its own.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskToTaskTemplatePreconditionMapper
{
    internal static TaskToTaskTemplatePrecondition Map(
        TaskToTaskTemplatePrecondition_DTO input,
        TaskToTaskTemplatePrecondition output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Link = mapper.Map<TaskSetEntityStateTaskTemplateLink>(input.Link);
        output.PrecedingTaskTemplate = mapper.Map<TaskTemplate>(input.PrecedingTaskTemplate);
        return output;
    }

    internal static TaskToTaskTemplatePrecondition_DTO Map(
        TaskToTaskTemplatePrecondition input,
        TaskToTaskTemplatePrecondition_DTO output,
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Link = mapper.Map<TaskSetEntityStateTaskTemplateLink_DTO>(input.Link);
        output.PrecedingTaskTemplate = mapper.Map<TaskTemplate_DTO>(input.PrecedingTaskTemplate);
        return output;
    }
}
