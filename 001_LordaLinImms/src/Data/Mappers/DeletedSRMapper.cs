/*
 * Converts a deleted SR between DTO and entity. DeletedEntityMapper fills the deletion details,
 * then the contract reference is resolved through IMapper and Number is copied directly.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeletedSRMapper
{
    internal static LordaLin.Imms.Data.Entities.DeletedSR Map(LordaLin.Imms.Client.DeletedSR_DTO input, LordaLin.Imms.Data.Entities.DeletedSR output, LordaLin.Imms.Data.IMapper mapper)
    {
        // This mapper sits directly on DeletedEntityMapper with no DeletedTaskMapper level, unlike
        // the deleted task mappers, so it carries no form or template fields.
        LordaLin.Imms.Data.Mappers.DeletedEntityMapper.Map((LordaLin.Imms.Client.DeletedEntity_DTO)input, (LordaLin.Imms.Data.Entities.DeletedEntity)output, mapper);
        output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
        output.Number = input.Number;
        return output;
    }

    internal static LordaLin.Imms.Client.DeletedSR_DTO Map(LordaLin.Imms.Data.Entities.DeletedSR input, LordaLin.Imms.Client.DeletedSR_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DeletedEntityMapper.Map((LordaLin.Imms.Data.Entities.DeletedEntity)input, (LordaLin.Imms.Client.DeletedEntity_DTO)output, mapper);
        output.Contract = mapper.Map<LordaLin.Imms.Client.Contract_DTO>(input.Contract);
        output.Number = input.Number;
        return output;
    }
}
