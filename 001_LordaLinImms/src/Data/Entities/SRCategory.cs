using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// SR category holding billing, budget, estimate, ordering and permission settings, plus links to
/// state machines and default field behaviours.
/// </summary>
public class SRCategory :
    EntityCategory,
    IHasOrder,
    IEntityTypeConfiguration<SRCategory>
{
    SRCategoryBillingType? billingTypeValue;
    ICollection<ServiceBudgetCategory>? contractBudgetsValue;
    bool createdManuallyValue;
    ICollection<SRCategoryFieldBehavior>? defaultBehaviorsValue;
    bool enforceBudgetFundingValue;
    int? estimateColumnOffsetValue;
    string? estimateFieldNameValue;
    SREstimateLookupType? estimateLookupTypeValue;
    int? estimateRowOffsetValue;
    SREstimateType? estimateTypeValue;
    string? estimateWorksheetNameValue;
    bool includeMetricsValue;
    int? orderValue;
    Permission? permissionValue;
    bool requireBudgetValue;
    ICollection<SRStateMachineLink>? srMachinesValue;
    MaintenanceCategoryType? typeValue;
    ICollection<WTStateMachineLink>? wtMachinesValue;

    public SRCategoryBillingType? BillingType { get => billingTypeValue;
        set => SetProperty(ref billingTypeValue, value); }

    /// <summary>
    /// The four collections below are mapped through the Category navigation on the child type.
    /// Renaming that navigation breaks these InverseProperty strings.
    /// </summary>
    [InverseProperty("Category")]
    public ICollection<ServiceBudgetCategory>? ContractBudgets { get => contractBudgetsValue;
        set => SetProperty(ref contractBudgetsValue, value); }

    public bool CreatedManually { get => createdManuallyValue;
        set => SetProperty(ref createdManuallyValue, value); }

    [InverseProperty("Category")]
    public ICollection<SRCategoryFieldBehavior>? DefaultBehaviors { get => defaultBehaviorsValue;
        set => SetProperty(ref defaultBehaviorsValue, value); }

    public bool EnforceBudgetFunding { get => enforceBudgetFundingValue;
        set => SetProperty(ref enforceBudgetFundingValue, value); }

    /// <summary>
    /// Estimate offsets and names are nullable. A category without estimate settings leaves them
    /// all null.
    /// </summary>
    public int? EstimateColumnOffset { get => estimateColumnOffsetValue;
        set => SetProperty(ref estimateColumnOffsetValue, value); }

    public string? EstimateFieldName { get => estimateFieldNameValue;
        set => SetProperty(ref estimateFieldNameValue, value); }

    public SREstimateLookupType? EstimateLookupType { get => estimateLookupTypeValue;
        set => SetProperty(ref estimateLookupTypeValue, value); }

    public int? EstimateRowOffset { get => estimateRowOffsetValue;
        set => SetProperty(ref estimateRowOffsetValue, value); }

    public SREstimateType? EstimateType { get => estimateTypeValue;
        set => SetProperty(ref estimateTypeValue, value); }

    public string? EstimateWorksheetName { get => estimateWorksheetNameValue;
        set => SetProperty(ref estimateWorksheetNameValue, value); }

    public bool IncludeMetrics { get => includeMetricsValue;
        set => SetProperty(ref includeMetricsValue, value); }

    public int? Order { get => orderValue;
        set => SetProperty(ref orderValue, value); }

    public long? PermissionId { get; set; }

    public Permission? Permission { get => permissionValue;
        set => SetProperty(ref permissionValue, value); }

    public bool RequireBudget { get => requireBudgetValue;
        set => SetProperty(ref requireBudgetValue, value); }

    [InverseProperty("Category")]
    public ICollection<SRStateMachineLink>? SrMachines { get => srMachinesValue;
        set => SetProperty(ref srMachinesValue, value); }

    public MaintenanceCategoryType? Type { get => typeValue;
        set => SetProperty(ref typeValue, value); }

    [InverseProperty("Category")]
    public ICollection<WTStateMachineLink>? WtMachines { get => wtMachinesValue;
        set => SetProperty(ref wtMachinesValue, value); }

    public void Configure(EntityTypeBuilder<SRCategory> entity)
    {
        Configure<SRCategory>(entity);

        // Enums are stored as their names, not as numbers. Renaming an enum member therefore
        // changes what is stored, and existing rows with the old name no longer convert.
        entity.Property(p => p.BillingType)
            .HasConversion<string>();

        entity.Property(p => p.EstimateLookupType)
            .HasConversion<string>();

        entity.Property(p => p.EstimateType)
            .HasConversion<string>();

        entity.Property(p => p.Type)
            .HasConversion<string>();

        // Deleting the permission also deletes every category that references it.
        entity.HasOne(p => p.Permission)
            .WithMany()
            .HasForeignKey(p => p.PermissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
