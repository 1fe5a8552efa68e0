/*
 * Converts the task-level part of a deleted task between DTO and entity. Deletion details go
 * through DeletedEntityMapper, then the work form and task template references go through IMapper.
 * DeletedImmsTaskMapper calls it as its base step.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedTaskMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedTask Map(LordaLin.Imms.Client.DeletedTask_DTO input, LordaLin.Imms.Data.Entities.DeletedTask output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedEntityMapper.Map((LordaLin.Imms.Client.DeletedEntity_DTO)input, (LordaLin.Imms.Data.Entities.DeletedEntity)output, mapper);
        // Form and TaskTemplate are assigned from the single-type Map overload, which gets no
        // existing destination object. The two-type calls in DeploymentHistoryMapper do pass one.
        output.Form = mapper.Map<LordaLin.Imms.Data.Entities.WorkForm>(input.Form);
        output.TaskTemplate = mapper.Map<LordaLin.Imms.Data.Entities.TaskTemplate>(input.TaskTemplate);
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedTask_DTO Map(LordaLin.Imms.Data.Entities.DeletedTask input, LordaLin.Imms.Client.DeletedTask_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedEntityMapper.Map((LordaLin.Imms.Data.Entities.DeletedEntity)input, (LordaLin.Imms.Client.DeletedEntity_DTO)output, mapper);
        output.Form = mapper.Map<LordaLin.Imms.Client.WorkForm_DTO>(input.Form);
        output.TaskTemplate = mapper.Map<LordaLin.Imms.Client.TaskTemplate_DTO>(input.TaskTemplate);
        return output;
    }
}
