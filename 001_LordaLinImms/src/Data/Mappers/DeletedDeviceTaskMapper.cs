/*
 * Converts a deleted device task between DTO and entity. It hands the shared deleted-task fields
 * to DeletedImmsTaskMapper, then maps the SrTaskRule reference through IMapper. Both directions
 * fill and return the output passed in.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedDeviceTaskMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedDeviceTask Map(LordaLin.Imms.Client.DeletedDeviceTask_DTO input, LordaLin.Imms.Data.Entities.DeletedDeviceTask output, LordaLin.Imms.Data.IMapper mapper)
    {
        // The base step runs first and chains down through DeletedTaskMapper and
        // DeletedEntityMapper. Contract, device, form, template and deletion fields are therefore
        // all set before SrTaskRule.
        LordaLin.Imms.Data.Mappers.DeletedImmsTaskMapper.Map((LordaLin.Imms.Client.DeletedImmsTask_DTO)input, (LordaLin.Imms.Data.Entities.DeletedImmsTask)output, mapper);
        output.SrTaskRule = mapper.Map<LordaLin.Imms.Data.Entities.SRTaskRule>(input.SrTaskRule);
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedDeviceTask_DTO Map(LordaLin.Imms.Data.Entities.DeletedDeviceTask input, LordaLin.Imms.Client.DeletedDeviceTask_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedImmsTaskMapper.Map((LordaLin.Imms.Data.Entities.DeletedImmsTask)input, (LordaLin.Imms.Client.DeletedImmsTask_DTO)output, mapper);
        output.SrTaskRule = mapper.Map<LordaLin.Imms.Client.SRTaskRule_DTO>(input.SrTaskRule);
        return output;
    }
}
