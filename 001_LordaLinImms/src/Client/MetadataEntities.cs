/*
 * Holds the names of metadata entity kinds as shared string fields, so code can refer to a kind
 * without retyping its literal. Each value is spelled exactly like its field name. The fields are
 * listed in ordinal order of those values, so uppercase runs such as PMRule come before
 * PaymentTerms. Some values match resource routes in this client, for example AssetModel and
 * ActivityCategory.
 */
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Client;

#nullable enable

/// <summary>
/// The fields are static readonly rather than const, so they are not compile-time constants. They
/// cannot appear in switch case labels, attribute arguments or default parameter values, and other
/// assemblies read them at run time instead of copying the literal in.
/// </summary>
public static class MetadataEntities
{
    public static readonly string ActivityCategory = "ActivityCategory";
    public static readonly string AssetAttribute = "AssetAttribute";
    public static readonly string AssetCategory = "AssetCategory";
    public static readonly string AssetConditionCode = "AssetConditionCode";
    public static readonly string AssetModel = "AssetModel";
    public static readonly string AssetState = "AssetState";
    public static readonly string AssetStateMachine = "AssetStateMachine";
    public static readonly string AssetType = "AssetType";
    public static readonly string AssetTypeAttribute = "AssetTypeAttribute";
    public static readonly string AssetTypeAttributeStateBehavior = "AssetTypeAttributeStateBehavior";
    public static readonly string AttributeGroup = "AttributeGroup";
    public static readonly string Contract = "Contract";
    /// <summary>
    /// Abbreviations such as SR and WT stay in capitals, so a value built by changing case will not
    /// equal these fields under ordinal comparison.
    /// </summary>
    public static readonly string DeletedSR = "DeletedSR";
    public static readonly string DeviceAttribute = "DeviceAttribute";
    public static readonly string DeviceLinkType = "DeviceLinkType";
    public static readonly string DeviceState = "DeviceState";
    public static readonly string DeviceStateDependency = "DeviceStateDependency";
    public static readonly string DeviceStateMachine = "DeviceStateMachine";
    public static readonly string DeviceTaskSetTemplate = "DeviceTaskSetTemplate";
    public static readonly string DeviceTaskTemplate = "DeviceTaskTemplate";
    public static readonly string DeviceType = "DeviceType";
    public static readonly string DeviceTypeAttribute = "DeviceTypeAttribute";
    public static readonly string DeviceTypeAttributeStateBehavior = "DeviceTypeAttributeStateBehavior";
    public static readonly string DisposalConditionCode = "DisposalConditionCode";
    public static readonly string DrawingCategory = "DrawingCategory";
    public static readonly string DrawingSet = "DrawingSet";
    public static readonly string InstanceSetting = "InstanceSetting";
    public static readonly string InvoiceState = "InvoiceState";
    public static readonly string LaborCategory = "LaborCategory";
    public static readonly string LocationAttribute = "LocationAttribute";
    public static readonly string LocationType = "LocationType";
    public static readonly string LocationTypeAttribute = "LocationTypeAttribute";
    public static readonly string Organization = "Organization";
    /// <summary>
    /// Ordinal order puts PMRule before PaymentTerms because uppercase M sorts below lowercase a.
    /// New entries fit the list by the same comparison of their values.
    /// </summary>
    public static readonly string PMRule = "PMRule";
    public static readonly string PaymentTerms = "PaymentTerms";
    public static readonly string PrintoutTemplate = "PrintoutTemplate";
    public static readonly string Priority = "Priority";
    public static readonly string ProblemCause = "ProblemCause";
    public static readonly string ProductionCell = "ProductionCell";
    public static readonly string ProductionCellDeviceType = "ProductionCellDeviceType";
    public static readonly string ProductionCellTaskTemplateType = "ProductionCellTaskTemplateType";
    public static readonly string ProductionLine = "ProductionLine";
    public static readonly string Resolution = "Resolution";
    public static readonly string SRAttribute = "SRAttribute";
    public static readonly string SRCategory = "SRCategory";
    public static readonly string SRCategoryAttribute = "SRCategoryAttribute";
    public static readonly string SRCategoryDeviceType = "SRCategoryDeviceType";
    public static readonly string SRCategoryStateFieldBehavior = "SRCategoryStateFieldBehavior";
    public static readonly string SRCategorySymptom = "SRCategorySymptom";
    public static readonly string SRFormTaskSetTemplate = "SRFormTaskSetTemplate";
    public static readonly string SRFormTaskTemplate = "SRFormTaskTemplate";
    public static readonly string SRState = "SRState";
    public static readonly string SRStateMachine = "SRStateMachine";
    public static readonly string ServiceBudget = "ServiceBudget";
    public static readonly string SupplyConditionCode = "SupplyConditionCode";
    public static readonly string Symptom = "Symptom";
    public static readonly string TaskStatusReason = "TaskStatusReason";
    /// <summary>
    /// This value is User, while PermissionTypes.User is USER. A shared member name in the two
    /// classes does not mean a shared string, as AssetModel against Asset_Model also shows.
    /// </summary>
    public static readonly string User = "User";
    public static readonly string WTFormTaskSetTemplate = "WTFormTaskSetTemplate";
    public static readonly string WTFormTaskTemplate = "WTFormTaskTemplate";
    public static readonly string WTState = "WTState";
    public static readonly string WTStateMachine = "WTStateMachine";
    public static readonly string WorkForm = "WorkForm";
    /// <summary>
    /// WorkFormSection closes the list; it sorts after WorkForm because a longer string with the
    /// same prefix orders later.
    /// </summary>
    public static readonly string WorkFormSection = "WorkFormSection";
}
