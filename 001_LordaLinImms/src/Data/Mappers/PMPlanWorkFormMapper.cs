/*
 * Converts PMPlanWorkForm between DTO and entity in both directions. PMPlanScopeMapper first fills
 * the id and plan fields. The Form reference is then mapped to WorkForm or WorkForm_DTO through
 * the shared mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanWorkFormMapper
{
    internal static PMPlanWorkForm Map(PMPlanWorkForm_DTO input, PMPlanWorkForm output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Form = mapper.Map<WorkForm>(input.Form);

        return output;
    }

    internal static PMPlanWorkForm_DTO Map(PMPlanWorkForm input, PMPlanWorkForm_DTO output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Form = mapper.Map<WorkForm_DTO>(input.Form);

        return output;
    }
}
