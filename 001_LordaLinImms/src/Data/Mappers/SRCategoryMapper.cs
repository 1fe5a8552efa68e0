/*
 * Maps SRCategory between entity and client DTO in both directions. EntityCategoryMapper fills the
 * shared category members first. The remaining scalar settings (billing, budget rules, estimate
 * lookup, order and type) are copied directly, Permission is converted through the mapper, and the
 * four child collections are mapped item by item into observable hash sets or arrays. The two
 * methods list the same members in the same order, so a new property has to be added to both.
 */
using System;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

internal static class SRCategoryMapper
{
    public static SRCategory Map(SRCategory_DTO input, SRCategory output, IMapper mapper)
    {
        EntityCategoryMapper.Map(input, output, mapper);
        output.BillingType = input.BillingType;
        // Each collection uses the null-conditional operator, so a null input collection leaves
        // the output collection null instead of throwing.
        output.ContractBudgets = input.ContractBudgets?.Map<ServiceBudgetCategory>(mapper).ToObservableHashSet();
        output.CreatedManually = input.CreatedManually;
        output.DefaultBehaviors = input.DefaultBehaviors?.Map<SRCategoryFieldBehavior>(mapper).ToObservableHashSet();
        output.EnforceBudgetFunding = input.EnforceBudgetFunding;
        // The six Estimate members are copied without checks; no offset range or name is validated
        // here.
        output.EstimateColumnOffset = input.EstimateColumnOffset;
        output.EstimateFieldName = input.EstimateFieldName;
        output.EstimateLookupType = input.EstimateLookupType;
        output.EstimateRowOffset = input.EstimateRowOffset;
        output.EstimateType = input.EstimateType;
        output.EstimateWorksheetName = input.EstimateWorksheetName;
        output.IncludeMetrics = input.IncludeMetrics;
        output.Order = input.Order;
        output.Permission = mapper.Map<Entities.Permission>(input.Permission);
        output.RequireBudget = input.RequireBudget;
        // SrMachines and WtMachines are separate collections of SRStateMachineLink and
        // WTStateMachineLink items and are mapped independently of each other.
        output.SrMachines =  input.SrMachines?.Map<SRStateMachineLink>(mapper).ToObservableHashSet();
        output.Type = input.Type;
        output.WtMachines = input.WtMachines?.Map<WTStateMachineLink>(mapper).ToObservableHashSet();
        return output;
    }

    /// <summary>
    /// ToArray builds the client arrays at mapping time, so items added to the entity sets
    /// afterwards do not appear in this DTO.
    /// </summary>
    public static SRCategory_DTO Map(SRCategory input, SRCategory_DTO output, IMapper mapper)
    {
        EntityCategoryMapper.Map(input, output, mapper);
        output.BillingType = input.BillingType;
        output.ContractBudgets = input.ContractBudgets?.Map<Client.ServiceBudgetCategory_DTO>(mapper).ToArray();
        output.CreatedManually = input.CreatedManually;
        output.DefaultBehaviors = input.DefaultBehaviors?.Map<Client.SRCategoryFieldBehavior_DTO>(mapper).ToArray();
        output.EnforceBudgetFunding = input.EnforceBudgetFunding;
        output.EstimateColumnOffset = input.EstimateColumnOffset;
        output.EstimateFieldName = input.EstimateFieldName;
        output.EstimateLookupType = input.EstimateLookupType;
        output.EstimateRowOffset = input.EstimateRowOffset;
        output.EstimateType = input.EstimateType;
        output.EstimateWorksheetName = input.EstimateWorksheetName;
        output.IncludeMetrics = input.IncludeMetrics;
        output.Order = input.Order;
        output.Permission = mapper.Map<Client.Permission_DTO>(input.Permission);
        output.RequireBudget = input.RequireBudget;
        output.SrMachines = input.SrMachines?.Map<Client.SRStateMachineLink_DTO>(mapper).ToArray();
        output.Type = input.Type;
        output.WtMachines = input.WtMachines?.Map<Client.WTStateMachineLink_DTO>(mapper).ToArray();
        return output;
    }
}
