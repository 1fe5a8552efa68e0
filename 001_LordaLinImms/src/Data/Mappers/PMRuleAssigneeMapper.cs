/*
 * Converts PMRuleAssignee between DTO and entity in both directions. AssigneeMapper first copies
 * the common assignee fields. The owning Rule is then mapped through the same mapper, and the
 * filled output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleAssigneeMapper
{
    internal static PMRuleAssignee Map(PMRuleAssignee_DTO input, PMRuleAssignee output, IMapper mapper)
    {
        AssigneeMapper.Map(input, output, mapper);

        output.Rule = mapper.Map<PMRule>(input.Rule);

        return output;
    }

    internal static PMRuleAssignee_DTO Map(PMRuleAssignee input, PMRuleAssignee_DTO output, IMapper mapper)
    {
        AssigneeMapper.Map(input, output, mapper);

        output.Rule = mapper.Map<PMRule_DTO>(input.Rule);

        return output;
    }
}
