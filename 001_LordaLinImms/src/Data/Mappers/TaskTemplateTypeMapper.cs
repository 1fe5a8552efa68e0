/*
 * Maps a task template type in both directions. EntityTypeMapper copies the inherited fields, then
 * the Templates collection is mapped element by element. The result is an ObservableHashSet for
 * the entity or an array for the DTO, and it stays null when the source has none.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace LordaLin.Imms.Data.Mappers;

internal static class TaskTemplateTypeMapper
{
    internal static TaskTemplateType Map(
        TaskTemplateType_DTO input,
        TaskTemplateType output,
        IMapper mapper)
    {
        EntityTypeMapper.Map(input, output, mapper);
        output.Templates = input.Templates?.Map<TaskTemplate>(mapper).ToObservableHashSet();
        return output;
    }

    internal static TaskTemplateType_DTO Map(
        TaskTemplateType input,
        TaskTemplateType_DTO output,
        IMapper mapper)
    {
        EntityTypeMapper.Map(input, output, mapper);
        output.Templates = input.Templates?.Map<TaskTemplate_DTO>(mapper).ToArray();
        return output;
    }
}
