/*
 * Converts a deleted PM task between DTO and entity. The shared deleted-task fields go through
 * DeletedImmsTaskMapper, then the PmRule reference is mapped through IMapper.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedPMTaskMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedPMTask Map(LordaLin.Imms.Client.DeletedPMTask_DTO input, LordaLin.Imms.Data.Entities.DeletedPMTask output, LordaLin.Imms.Data.IMapper mapper)
    {
        // This mirrors DeletedDeviceTaskMapper, which differs only in mapping SrTaskRule where
        // this maps PmRule. A field added to DeletedImmsTaskMapper reaches both.
        LordaLin.Imms.Data.Mappers.DeletedImmsTaskMapper.Map((LordaLin.Imms.Client.DeletedImmsTask_DTO)input, (LordaLin.Imms.Data.Entities.DeletedImmsTask)output, mapper);
        output.PmRule = mapper.Map<LordaLin.Imms.Data.Entities.PMRule>(input.PmRule);
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedPMTask_DTO Map(LordaLin.Imms.Data.Entities.DeletedPMTask input, LordaLin.Imms.Client.DeletedPMTask_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedImmsTaskMapper.Map((LordaLin.Imms.Data.Entities.DeletedImmsTask)input, (LordaLin.Imms.Client.DeletedImmsTask_DTO)output, mapper);
        output.PmRule = mapper.Map<LordaLin.Imms.Client.PMRule_DTO>(input.PmRule);
        return output;
    }
}
