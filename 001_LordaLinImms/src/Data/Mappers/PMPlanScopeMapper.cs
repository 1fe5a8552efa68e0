/*
 * Holds the mapping shared by the plan scope types, and their mappers call it before setting their
 * own reference. It copies the id fields through EntityWithIdMapper and maps the owning Plan in
 * each direction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMPlanScopeMapper
{
    internal static PMPlanScope Map(PMPlanScope_DTO input, PMPlanScope output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Plan = mapper.Map<PMPlan>(input.Plan);

        return output;
    }

    internal static PMPlanScope_DTO Map(PMPlanScope input, PMPlanScope_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Plan = mapper.Map<PMPlan_DTO>(input.Plan);

        return output;
    }
}
