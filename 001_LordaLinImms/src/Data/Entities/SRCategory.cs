/*
 * Describes a category of SR records with billing, budget, estimate and ordering settings. It also
 * holds collections of budgets, default field behaviors and state machine links that point back to
 * it through their Category navigation. Configure stores four enum settings as text and ties the
 * category to an optional permission. Each property reads and writes a private field, and every
 * setter goes through SetProperty.
 */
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

public class SRCategory :
    EntityCategory,
    IHasOrder,
    IEntityTypeConfiguration<SRCategory>
{
    /// <summary>
    /// These fields hold the property values. The BackingField attributes make EF Core fill them
    /// directly when loading rows, so SetProperty does not run during materialization.
    /// </summary>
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

    [BackingField(nameof(billingTypeValue))]
    public SRCategoryBillingType? BillingType { get => billingTypeValue;
        set => SetProperty(ref billingTypeValue, value); }

    /// <summary>
    /// Pairs this collection with the Category navigation on ServiceBudgetCategory, so EF Core
    /// builds one relationship rather than a second foreign key.
    /// </summary>
    [InverseProperty("Category")]
    [BackingField(nameof(contractBudgetsValue))]
    public ICollection<ServiceBudgetCategory>? ContractBudgets { get => contractBudgetsValue;
        set => SetProperty(ref contractBudgetsValue, value); }

    [BackingField(nameof(createdManuallyValue))]
    public bool CreatedManually { get => createdManuallyValue;
        set => SetProperty(ref createdManuallyValue, value); }

    /// <summary>
    /// Same pairing for default field behaviors: their Category navigation is the inverse of this
    /// collection.
    /// </summary>
    [InverseProperty("Category")]
    [BackingField(nameof(defaultBehaviorsValue))]
    public ICollection<SRCategoryFieldBehavior>? DefaultBehaviors { get => defaultBehaviorsValue;
        set => SetProperty(ref defaultBehaviorsValue, value); }

    [BackingField(nameof(enforceBudgetFundingValue))]
    public bool EnforceBudgetFunding { get => enforceBudgetFundingValue;
        set => SetProperty(ref enforceBudgetFundingValue, value); }

    [BackingField(nameof(estimateColumnOffsetValue))]
    public int? EstimateColumnOffset { get => estimateColumnOffsetValue;
        set => SetProperty(ref estimateColumnOffsetValue, value); }

    [BackingField(nameof(estimateFieldNameValue))]
    public string? EstimateFieldName { get => estimateFieldNameValue;
        set => SetProperty(ref estimateFieldNameValue, value); }

    [BackingField(nameof(estimateLookupTypeValue))]
    public SREstimateLookupType? EstimateLookupType { get => estimateLookupTypeValue;
        set => SetProperty(ref estimateLookupTypeValue, value); }

    [BackingField(nameof(estimateRowOffsetValue))]
    public int? EstimateRowOffset { get => estimateRowOffsetValue;
        set => SetProperty(ref estimateRowOffsetValue, value); }

    [BackingField(nameof(estimateTypeValue))]
    public SREstimateType? EstimateType { get => estimateTypeValue;
        set => SetProperty(ref estimateTypeValue, value); }

    [BackingField(nameof(estimateWorksheetNameValue))]
    public string? EstimateWorksheetName { get => estimateWorksheetNameValue;
        set => SetProperty(ref estimateWorksheetNameValue, value); }

    [BackingField(nameof(includeMetricsValue))]
    public bool IncludeMetrics { get => includeMetricsValue;
        set => SetProperty(ref includeMetricsValue, value); }

    /// <summary>
    /// Nullable, so a category can exist without a position in the ordering.
    /// </summary>
    [BackingField(nameof(orderValue))]
    public int? Order { get => orderValue;
        set => SetProperty(ref orderValue, value); }

    /// <summary>
    /// Foreign key for Permission. Configure maps this relation with no inverse collection, and
    /// deleting the permission also deletes the categories that reference it.
    /// </summary>
    public long? PermissionId { get; set; }

    [BackingField(nameof(permissionValue))]
    public Permission? Permission { get => permissionValue;
        set => SetProperty(ref permissionValue, value); }

    [BackingField(nameof(requireBudgetValue))]
    public bool RequireBudget { get => requireBudgetValue;
        set => SetProperty(ref requireBudgetValue, value); }

    /// <summary>
    /// The state machine link collections each pair with their own Category navigation, as the
    /// budget and behavior collections do.
    /// </summary>
    [InverseProperty("Category")]
    [BackingField(nameof(srMachinesValue))]
    public ICollection<SRStateMachineLink>? SrMachines { get => srMachinesValue;
        set => SetProperty(ref srMachinesValue, value); }

    [BackingField(nameof(typeValue))]
    public MaintenanceCategoryType? Type { get => typeValue;
        set => SetProperty(ref typeValue, value); }

    [InverseProperty("Category")]
    [BackingField(nameof(wtMachinesValue))]
    public ICollection<WTStateMachineLink>? WtMachines { get => wtMachinesValue;
        set => SetProperty(ref wtMachinesValue, value); }

    public void Configure(EntityTypeBuilder<SRCategory> entity)
    {
        // Runs the base configuration first. Settings below take precedence for any property both
        // configure.
        Configure<SRCategory>(entity);

        // Enums are saved under their member names, so renaming a member breaks reading existing
        // rows, while reordering members does not.
        entity.Property(p => p.BillingType)
            .HasConversion<string>();

        entity.Property(p => p.EstimateLookupType)
            .HasConversion<string>();

        entity.Property(p => p.EstimateType)
            .HasConversion<string>();

        entity.Property(p => p.Type)
            .HasConversion<string>();

        // WithMany() without a lambda gives Permission no collection of categories; the relation
        // is navigable from this side only.
        entity.HasOne(p => p.Permission)
            .WithMany()
            .HasForeignKey(p => p.PermissionId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
