/*
 * Copies the deletion record between DTO and entity: the Deleted value, the DeletedBy user (mapped
 * through IMapper) and Uuid. DeletedSRMapper and DeletedTaskMapper call it as their base step.
 */
using LordaLin.Imms.Data.Entities;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedEntityMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedEntity Map(LordaLin.Imms.Client.DeletedEntity_DTO input, LordaLin.Imms.Data.Entities.DeletedEntity output, LordaLin.Imms.Data.IMapper mapper)
    {
        // DataEntityMapper receives the DTO only through its IClassCode interface and the entity
        // as DataEntity, so that base step sees only what those types expose.
        LordaLin.Imms.Data.Mappers.DataEntityMapper.Map((LordaLin.Imms.Client.IClassCode)input, (DataEntity)output, mapper);
        output.Deleted = input.Deleted;
        output.DeletedBy = mapper.Map<LordaLin.Imms.Data.Entities.User>(input.DeletedBy);
        output.Uuid = input.Uuid;
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedEntity_DTO Map(LordaLin.Imms.Data.Entities.DeletedEntity input, LordaLin.Imms.Client.DeletedEntity_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DataEntityMapper.Map((DataEntity)input, (LordaLin.Imms.Client.IClassCode)output, mapper);
        output.Deleted = input.Deleted;
        output.DeletedBy = mapper.Map<LordaLin.Imms.Client.User_DTO>(input.DeletedBy);
        output.Uuid = input.Uuid;
        return output;
    }
}
