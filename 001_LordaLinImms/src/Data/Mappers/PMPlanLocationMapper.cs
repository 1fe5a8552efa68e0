/*
 * Converts PMPlanLocation between DTO and entity in both directions and fills the output object
 * the caller supplies. PMPlanScopeMapper copies the scope fields first, then the same mapper
 * instance maps the Location reference.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanLocationMapper
{
    internal static PMPlanLocation Map(PMPlanLocation_DTO input, PMPlanLocation output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Location = mapper.Map<Location>(input.Location);

        return output;
    }

    internal static PMPlanLocation_DTO Map(PMPlanLocation input, PMPlanLocation_DTO output, IMapper mapper)
    {
        PMPlanScopeMapper.Map(input, output, mapper);

        output.Location = mapper.Map<Location_DTO>(input.Location);

        return output;
    }
}
