using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRCategory_DTO: SR Category.
    /// </summary>
    /// <generated />
    public class SRCategory_DTO : EntityCategory_DTO, IHasOrder
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "24f3c545d0a8a22ff546c1feb72e21c9";

        /// <summary>
        /// SRCategory.billingType: Billing Type.
        /// </summary>
        /// <generated />
        [JsonPropertyName("billingType")]
        public SRCategoryBillingType? BillingType { get; set; }

        /// <summary>
        /// SRCategory.contractBudgets: Contract Budgets.
        /// Associations of service contracts and service request direct costs and overhead percents that use this category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contractBudgets")]
        public ICollection<ServiceBudgetCategory_DTO> ContractBudgets { get; set; }

        /// <summary>
        /// SRCategory.createdManually: Created Manually.
        /// </summary>
        /// <generated />
        [JsonPropertyName("createdManually")]
        public bool CreatedManually { get; set; }

        /// <summary>
        /// SRCategory.defaultBehaviors: Default Behaviors.
        /// Set of default behaviors that are assigned to attributes added to SRs of this category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("defaultBehaviors")]
        public ICollection<SRCategoryFieldBehavior_DTO> DefaultBehaviors { get; set; }

        /// <summary>
        /// SRCategory.enforceBudgetFunding: Enforce Budget Funding.
        /// </summary>
        /// <generated />
        [JsonPropertyName("enforceBudgetFunding")]
        public bool EnforceBudgetFunding { get; set; }

        /// <summary>
        /// SRCategory.estimateColumnOffset: Estimate Column Offset.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateColumnOffset")]
        public int? EstimateColumnOffset { get; set; }

        /// <summary>
        /// SRCategory.estimateFieldName: Estimate Field Name.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateFieldName")]
        public string EstimateFieldName { get; set; }

        /// <summary>
        /// SRCategory.estimateLookupType: Estimate Lookup Type.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateLookupType")]
        public SREstimateLookupType? EstimateLookupType { get; set; }

        /// <summary>
        /// SRCategory.estimateRowOffset: Estimate Row Offset.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateRowOffset")]
        public int? EstimateRowOffset { get; set; }

        /// <summary>
        /// SRCategory.estimateType: Estimate Type.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateType")]
        public SREstimateType? EstimateType { get; set; }

        /// <summary>
        /// SRCategory.estimateWorksheetName: Estimate Worksheet Name.
        /// </summary>
        /// <generated />
        [JsonPropertyName("estimateWorksheetName")]
        public string EstimateWorksheetName { get; set; }

        /// <summary>
        /// SRCategory.includeMetrics: Include Metrics.
        /// </summary>
        /// <generated />
        [JsonPropertyName("includeMetrics")]
        public bool IncludeMetrics { get; set; }

        /// <summary>
        /// SRCategory.order: Order.
        /// The numeric order of things, can be used for ordering in the UI.
        /// </summary>
        /// <generated />
        [JsonPropertyName("order")]
        public int? Order { get; set; }

        /// <summary>
        /// SRCategory.permission: Permission.
        /// </summary>
        /// <generated />
        [JsonPropertyName("permission")]
        public Permission_DTO Permission { get; set; }

        /// <summary>
        /// SRCategory.requireBudget: Require Budget.
        /// </summary>
        /// <generated />
        [JsonPropertyName("requireBudget")]
        public bool RequireBudget { get; set; }

        /// <summary>
        /// SRCategory.srMachines: SR Machines.
        /// All state machines that have been assigned to this SR category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("srMachines")]
        public ICollection<SRStateMachineLink_DTO> SrMachines { get; set; }

        /// <summary>
        /// SRCategory.type: Type.
        /// </summary>
        /// <generated />
        [JsonPropertyName("type")]
        public MaintenanceCategoryType? Type { get; set; }

        /// <summary>
        /// SRCategory.wtMachines: WT Machines.
        /// All state machines that have been assigned to a linked WT of this SR category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("wtMachines")]
        public ICollection<WTStateMachineLink_DTO> WtMachines { get; set; }

        /// <summary>
        /// SRCategory_DTO.SRCategory_DTO().
        /// </summary>
        /// <generated />
        public SRCategory_DTO()
        {
        }
    }
}
