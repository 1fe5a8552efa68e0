/*
 * Maps PMRuleAssociation between DTO and entity in both directions. EntityWithIdMapper copies the
 * id fields, and the shared mapper maps the Rule reference into the matching form before the
 * output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleAssociationMapper
{
    internal static PMRuleAssociation Map(PMRuleAssociation_DTO input, PMRuleAssociation output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Rule = mapper.Map<PMRule>(input.Rule);

        return output;
    }

    internal static PMRuleAssociation_DTO Map(PMRuleAssociation input, PMRuleAssociation_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Rule = mapper.Map<PMRule_DTO>(input.Rule);

        return output;
    }
}
