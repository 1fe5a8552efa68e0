/*
 * Converts PMRuleDeviceLogicalStateType between DTO and entity in both directions.
 * EntityWithIdMapper fills the id fields first, then the logical state value and the owning Rule
 * are set on the output.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PMRuleDeviceLogicalStateTypeMapper
{
    internal static PMRuleDeviceLogicalStateType Map(
        PMRuleDeviceLogicalStateType_DTO input, 
        PMRuleDeviceLogicalStateType output, 
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        // LogicalStateType is assigned as is, with no mapper call, so the entity and the DTO share
        // the type of this value.
        output.LogicalStateType = input.LogicalStateType;
        output.Rule = mapper.Map<PMRule>(input.Rule);

        return output;
    }

    internal static PMRuleDeviceLogicalStateType_DTO Map(
        PMRuleDeviceLogicalStateType input, 
        PMRuleDeviceLogicalStateType_DTO output, 
        IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.LogicalStateType = input.LogicalStateType;
        output.Rule = mapper.Map<PMRule_DTO>(input.Rule);

        return output;
    }
}
