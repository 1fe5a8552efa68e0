/*
 * Adds the contract and device references of a deleted task on top of DeletedTaskMapper, in both
 * directions. DeletedDeviceTaskMapper and DeletedPMTaskMapper both build on it.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedImmsTaskMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedImmsTask Map(LordaLin.Imms.Client.DeletedImmsTask_DTO input, LordaLin.Imms.Data.Entities.DeletedImmsTask output, LordaLin.Imms.Data.IMapper mapper)
    {
        // DeletedTaskMapper runs first and in turn calls DeletedEntityMapper, so form, template
        // and deletion details are set before Contract and Device are assigned.
        LordaLin.Imms.Data.Mappers.DeletedTaskMapper.Map((LordaLin.Imms.Client.DeletedTask_DTO)input, (LordaLin.Imms.Data.Entities.DeletedTask)output, mapper);
        output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedImmsTask_DTO Map(LordaLin.Imms.Data.Entities.DeletedImmsTask input, LordaLin.Imms.Client.DeletedImmsTask_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedTaskMapper.Map((LordaLin.Imms.Data.Entities.DeletedTask)input, (LordaLin.Imms.Client.DeletedTask_DTO)output, mapper);
        output.Contract = mapper.Map<LordaLin.Imms.Client.Contract_DTO>(input.Contract);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
