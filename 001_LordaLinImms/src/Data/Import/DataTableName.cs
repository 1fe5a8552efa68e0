/*
 * Lists data table names as string constants, one constant per table, each value spelled exactly
 * like its identifier. The constants are grouped by leading letter, with blank lines between
 * groups, and entries run in alphabetical order ignoring case, so a new name has one obvious
 * place. Many tables come in families that share a stem and differ only by a value-kind suffix
 * such as Choice, Datetime, Double, Long or String. Because the members are const, the compiler
 * copies each value into every use, and the constants can serve as switch case labels and
 * attribute arguments.
 */
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// The class is static and internal, so it has no instances and is visible only inside its
/// assembly. It declares a member named Task, so inside this class body the simple name Task means
/// that string constant, not System.Threading.Tasks.Task. Any code added here that needs the task
/// type must qualify it.
/// </summary>
internal static class DataTableName
{
    /// <summary>
    /// Each value repeats its identifier character for character, so nameof on a constant and the
    /// constant itself give the same text. New entries should keep that match, as every entry here
    /// does.
    /// </summary>
    internal const string Activity = "Activity";
    internal const string ActivityCategory = "ActivityCategory";

    /// <summary>
    /// The assembly template element attributes cover one table per value kind: Choice, Datetime,
    /// Double, Long and String. Choice also has a Condition table, and the two Link tables hang off
    /// the element as well.
    /// </summary>
    internal const string AssemblyTemplate = "AssemblyTemplate";
    internal const string AssemblyTemplateElement = "AssemblyTemplateElement";
    /// <summary>
    /// This declaration and the others split over two lines are ordinary constants. The line break
    /// does not change the value.
    /// </summary>
    internal const string AssemblyTemplateElementAttributeChoice =
        "AssemblyTemplateElementAttributeChoice";
    internal const string AssemblyTemplateElementAttributeChoiceCondition =
        "AssemblyTemplateElementAttributeChoiceCondition";
    internal const string AssemblyTemplateElementAttributeDatetime = "AssemblyTemplateElementAttributeDatetime";
    internal const string AssemblyTemplateElementAttributeDouble =
        "AssemblyTemplateElementAttributeDouble";
    internal const string AssemblyTemplateElementAttributeLong = "AssemblyTemplateElementAttributeLong";
    internal const string AssemblyTemplateElementAttributeString =
        "AssemblyTemplateElementAttributeString";
    internal const string AssemblyTemplateElementLinkEavValueMatch =
        "AssemblyTemplateElementLinkEavValueMatch";
    internal const string AssemblyTemplateElementLinkTargetType =
        "AssemblyTemplateElementLinkTargetType";
    
    /// <summary>
    /// Asset attributes come in six value kinds: Choice, Contract, Datetime, Double, Long and
    /// String. Asset history repeats five of them, leaving out Contract. AssetModel attributes have
    /// the same five as history and also no Contract table.
    /// </summary>
    internal const string Asset = "Asset";
    internal const string AssetAttributeChoice = "AssetAttributeChoice";
    /// <summary>
    /// Contract is an attribute kind that only some families have. Asset, Device and Location list
    /// one, but AssetModel and SR do not.
    /// </summary>
    internal const string AssetAttributeContract = "AssetAttributeContract";
    internal const string AssetAttributeDatetime = "AssetAttributeDatetime";
    internal const string AssetAttributeDouble = "AssetAttributeDouble";
    internal const string AssetAttributeLong = "AssetAttributeLong";
    internal const string AssetAttributeString = "AssetAttributeString";
    internal const string AssetConditionCode = "AssetConditionCode";
    internal const string AssetContract = "AssetContract";
    internal const string AssetContractHistory = "AssetContractHistory";
    /// <summary>
    /// AssetHistory is followed by one table per value kind, matching the SRHistory and
    /// DeviceHistory families further down.
    /// </summary>
    internal const string AssetHistory = "AssetHistory";
    internal const string AssetHistoryChoice = "AssetHistoryChoice";
    internal const string AssetHistoryDatetime = "AssetHistoryDatetime";
    internal const string AssetHistoryDouble = "AssetHistoryDouble";
    internal const string AssetHistoryLong = "AssetHistoryLong";
    internal const string AssetHistoryString = "AssetHistoryString";
    internal const string AssetIssue = "AssetIssue";
    internal const string AssetIssueJobLog = "AssetIssueJobLog";
    internal const string AssetIssueJobLogEntity = "AssetIssueJobLogEntity";
    internal const string AssetIssueSymptom = "AssetIssueSymptom";
    internal const string AssetModel = "AssetModel";
    internal const string AssetModelAttributeChoice = "AssetModelAttributeChoice";
    internal const string AssetModelAttributeDatetime = "AssetModelAttributeDatetime";
    internal const string AssetModelAttributeDouble = "AssetModelAttributeDouble";
    internal const string AssetModelAttributeLong = "AssetModelAttributeLong";
    internal const string AssetModelAttributeString = "AssetModelAttributeString";
    internal const string AssetType = "AssetType";
    internal const string AssetTypeAttribute = "AssetTypeAttribute";
    internal const string AssetTypeAttributeStateBehavior = "AssetTypeAttributeStateBehavior";

    /// <summary>
    /// These attribute choice and group tables carry no entity prefix, unlike the per-entity
    /// attribute tables elsewhere in the list.
    /// </summary>
    internal const string AttributeChoice = "AttributeChoice";
    internal const string AttributeChoiceFilter = "AttributeChoiceFilter";
    internal const string AttributeGroup = "AttributeGroup";

    internal const string AuthenticationProvider = "AuthenticationProvider";
    internal const string AuthenticationProviderProperty = "AuthenticationProviderProperty";
    internal const string AutoProcessor = "AutoProcessor";

    /// <summary>
    /// The B group holds benchmark, billing, bill-of-material and budget tables, kept in plain
    /// alphabetical order.
    /// </summary>
    internal const string BenchmarkTime = "BenchmarkTime";
    internal const string BenchmarkTimeMetric = "BenchmarkTimeMetric";
    internal const string BillableLabor = "BillableLabor";
    internal const string BillOfMaterial = "BillOfMaterial";
    internal const string BillOfMaterialItem = "BillOfMaterialItem";
    internal const string Budget = "Budget";
    internal const string BudgetCategory = "BudgetCategory";
    internal const string BudgetItem = "BudgetItem";

    /// <summary>
    /// Contract-prefixed tables sit between ContactVerification and CrashLog because the ordering
    /// ignores case and compares letter by letter.
    /// </summary>
    internal const string ChoiceSet = "ChoiceSet";
    internal const string ChoiceSetValue = "ChoiceSetValue";
    internal const string ContactVerification = "ContactVerification";
    internal const string Contract = "Contract";
    internal const string ContractDefaultAssignee = "ContractDefaultAssignee";
    internal const string ContractFormTemplate = "ContractFormTemplate";
    internal const string ContractJobNumber = "ContractJobNumber";
    internal const string ContractLocation = "ContractLocation";
    internal const string ContractPrintoutTemplate = "ContractPrintoutTemplate";
    internal const string ContractSRTemplate = "ContractSRTemplate";
    internal const string ContractTemplateJob = "ContractTemplateJob";
    internal const string ContractTemplateLink = "ContractTemplateLink";
    internal const string ContractWorkForm = "ContractWorkForm";
    internal const string CrashLog = "CrashLog";
    
    /// <summary>
    /// DefaultLeadTimeProfileRuleDeviceType is split over two lines but is still a single constant.
    /// </summary>
    internal const string DefaultLeadTimeProfile = "DefaultLeadTimeProfile";
    internal const string DefaultLeadTimeProfileRule = "DefaultLeadTimeProfileRule";
    internal const string DefaultLeadTimeProfileRuleDeviceType =
        "DefaultLeadTimeProfileRuleDeviceType";
    internal const string DeletedSR = "DeletedSR";
    internal const string DeletedTask = "DeletedTask";
    internal const string DeploymentHistory = "DeploymentHistory";
    internal const string DesignConnectorElementRule = "DesignConnectorElementRule";
    internal const string DesignConnectorProfile = "DesignConnectorProfile";
    /// <summary>
    /// The Device family is the largest in the list. Its attribute tables add ConditionChoice,
    /// LocationChoice and LocationType to the six kinds that Asset uses. Its history tables use the
    /// same five value kinds as Asset and SR history. Several entries end in Job.
    /// </summary>
    internal const string Device = "Device";
    internal const string DeviceAssetComplianceJob = "DeviceAssetComplianceJob";
    internal const string DeviceAttributeChoice = "DeviceAttributeChoice";
    internal const string DeviceAttributeConditionChoice = "DeviceAttributeConditionChoice";
    internal const string DeviceAttributeContract = "DeviceAttributeContract";
    internal const string DeviceAttributeDatetime = "DeviceAttributeDatetime";
    internal const string DeviceAttributeDouble = "DeviceAttributeDouble";
    /// <summary>
    /// LocationChoice and LocationType appear only among the Device attribute kinds.
    /// </summary>
    internal const string DeviceAttributeLocationChoice = "DeviceAttributeLocationChoice";
    internal const string DeviceAttributeLocationType = "DeviceAttributeLocationType";
    internal const string DeviceAttributeLong = "DeviceAttributeLong";
    internal const string DeviceAttributeString = "DeviceAttributeString";
    internal const string DeviceBorderColor = "DeviceBorderColor";
    internal const string DeviceBulkTransitionJob = "DeviceBulkTransitionJob";
    internal const string DeviceComplianceJob = "DeviceComplianceJob";
    internal const string DeviceCompositionCompliance = "DeviceCompositionCompliance";
    internal const string DeviceConnection = "DeviceConnection";
    internal const string DeviceContract = "DeviceContract";
    internal const string DeviceHistory = "DeviceHistory";
    internal const string DeviceHistoryChoice = "DeviceHistoryChoice";
    internal const string DeviceHistoryDatetime = "DeviceHistoryDatetime";
    internal const string DeviceHistoryDouble = "DeviceHistoryDouble";
    internal const string DeviceHistoryLong = "DeviceHistoryLong";
    internal const string DeviceHistoryString = "DeviceHistoryString";
    internal const string DeviceIncompliance = "DeviceIncompliance";
    internal const string DeviceInheritedEavJob = "DeviceInheritedEavJob";
    internal const string DeviceIssue = "DeviceIssue";
    internal const string DeviceLink = "DeviceLink";
    internal const string DeviceLinkType = "DeviceLinkType";
    internal const string DeviceLinkTypeDeviceType = "DeviceLinkTypeDeviceType";
    internal const string DevicePlannedDateGeneratorJob = "DevicePlannedDateGeneratorJob";
    /// <summary>
    /// This name starts with Devices, plural, and its value keeps that spelling. It therefore sorts
    /// after DevicePlannedDateGeneratorJob and before DeviceStateDependency.
    /// </summary>
    internal const string DevicesAssetModelBoundValuesJob = "DevicesAssetModelBoundValuesJob";
    internal const string DeviceStateDependency = "DeviceStateDependency";
    internal const string DeviceStateDeviceStateMachineLink = "DeviceStateDeviceStateMachineLink";
    internal const string DeviceTaskSetTemplateDeviceType = "DeviceTaskSetTemplateDeviceType";
    internal const string DeviceTaskTemplateDeviceType = "DeviceTaskTemplateDeviceType";
    internal const string DeviceType = "DeviceType";
    internal const string DeviceTypeAllowedConnection = "DeviceTypeAllowedConnection";
    internal const string DeviceTypeAttribute = "DeviceTypeAttribute";
    internal const string DeviceTypeAttributeStateBehavior = "DeviceTypeAttributeStateBehavior";
    internal const string DisposalConditionCode = "DisposalConditionCode";
    internal const string DownloadJob = "DownloadJob";
    internal const string Drawing = "Drawing";
    internal const string DrawingAssembly = "DrawingAssembly";
    internal const string DrawingDeviceName = "DrawingDeviceName";
    internal const string DrawingPin = "DrawingPin";
    internal const string DrawingSet = "DrawingSet";
    internal const string DrawingSetContract = "DrawingSetContract";
    internal const string DrawingThumbnail = "DrawingThumbnail";

    /// <summary>
    /// The Eav and Entity tables have no per-value-kind variants.
    /// </summary>
    internal const string EavAttribute = "EavAttribute";
    internal const string EavFile = "EavFile";
    internal const string EavFileThumbnail = "EavFileThumbnail";
    internal const string EntityCategory = "EntityCategory";
    internal const string EntityState = "EntityState";
    internal const string EntityStateMachine = "EntityStateMachine";
    internal const string EntityUpdate = "EntityUpdate";
    internal const string EntityUpdateGroup = "EntityUpdateGroup";

    internal const string FeedbackJob = "FeedbackJob";
    internal const string FileMetaData = "FileMetaData";

    /// <summary>
    /// Most FTS_ entries repeat another name from this list after the prefix. For the attribute
    /// families only the Double, Long and String kinds appear, with no Choice or Datetime.
    /// </summary>
    internal const string FTS_Asset = "FTS_Asset";
    internal const string FTS_AssetAttributeDouble = "FTS_AssetAttributeDouble";
    internal const string FTS_AssetAttributeLong = "FTS_AssetAttributeLong";
    internal const string FTS_AssetAttributeString = "FTS_AssetAttributeString";
    internal const string FTS_AssetModel = "FTS_AssetModel";
    internal const string FTS_AssetType = "FTS_AssetType";
    internal const string FTS_Device = "FTS_Device";
    internal const string FTS_DeviceAttributeDouble = "FTS_DeviceAttributeDouble";
    internal const string FTS_DeviceAttributeLong = "FTS_DeviceAttributeLong";
    internal const string FTS_DeviceAttributeString = "FTS_DeviceAttributeString";
    internal const string FTS_DeviceType = "FTS_DeviceType";
    internal const string FTS_Drawing = "FTS_Drawing";
    internal const string FTS_DrawingSet = "FTS_DrawingSet";
    internal const string FTS_EavFile = "FTS_EavFile";
    internal const string FTS_EntityUpdate = "FTS_EntityUpdate";
    internal const string FTS_JobNumber = "FTS_JobNumber";
    internal const string FTS_Location = "FTS_Location";
    internal const string FTS_LocationType = "FTS_LocationType";
    /// <summary>
    /// The value is FTS_SR in capitals. The three SR attribute entries below spell it Sr, so their
    /// text differs in case from SRAttributeDouble, SRAttributeLong and SRAttributeString.
    /// </summary>
    internal const string FTS_SR = "FTS_SR";
    /// <summary>
    /// Sr is mixed case here, and the value keeps that casing exactly. Any comparison that respects
    /// case treats it as differing from the SR spelling.
    /// </summary>
    internal const string FTS_SrAttributeDouble = "FTS_SrAttributeDouble";
    internal const string FTS_SrAttributeLong = "FTS_SrAttributeLong";
    internal const string FTS_SrAttributeString = "FTS_SrAttributeString";
    internal const string FTS_WorkForm = "FTS_WorkForm";
    internal const string FTS_WorkFormData = "FTS_WorkFormData";
    internal const string FTS_WorkFormRevision = "FTS_WorkFormRevision";
    internal const string FTS_WorkFormValueDouble = "FTS_WorkFormValueDouble";
    internal const string FTS_WorkFormValueLong = "FTS_WorkFormValueLong";
    internal const string FTS_WorkFormValueString = "FTS_WorkFormValueString";
    /// <summary>
    /// FTS_WT closes the group because, ignoring case, WT sorts after WorkForm.
    /// </summary>
    internal const string FTS_WT = "FTS_WT";

    internal const string Holiday = "Holiday";

    internal const string InitialDeviceIssue = "InitialDeviceIssue";
    internal const string InstanceSetting = "InstanceSetting";
    internal const string Invoice = "Invoice";
    internal const string InvoiceItem = "InvoiceItem";

    internal const string JobNumber = "JobNumber";

    /// <summary>
    /// Location attributes use the same six value kinds as Asset, including Contract. LocationType
    /// has its own Attribute and Parent tables.
    /// </summary>
    internal const string LaborCategory = "LaborCategory";
    internal const string LaborRate = "LaborRate";
    internal const string LocalSetting = "LocalSetting";
    internal const string Location = "Location";
    internal const string LocationAttributeChoice = "LocationAttributeChoice";
    internal const string LocationAttributeContract = "LocationAttributeContract";
    internal const string LocationAttributeDatetime = "LocationAttributeDatetime";
    internal const string LocationAttributeDouble = "LocationAttributeDouble";
    internal const string LocationAttributeLong = "LocationAttributeLong";
    internal const string LocationAttributeString = "LocationAttributeString";
    internal const string LocationType = "LocationType";
    internal const string LocationTypeAttribute = "LocationTypeAttribute";
    internal const string LocationTypeParent = "LocationTypeParent";
    internal const string LogicalState = "LogicalState";

    /// <summary>
    /// MachineTransition, MaterialUsage and MiscellaneousUsage are standalone entries in the M
    /// group.
    /// </summary>
    internal const string MachineTransition = "MachineTransition";
    internal const string MaterialUsage = "MaterialUsage";
    internal const string MiscellaneousUsage = "MiscellaneousUsage";

    /// <summary>
    /// The Organization tables share one prefix and link it to points of contact, roles and users.
    /// </summary>
    internal const string Organization = "Organization";
    internal const string OrganizationPointOfContact = "OrganizationPointOfContact";
    internal const string OrganizationRole = "OrganizationRole";
    internal const string OrganizationUser = "OrganizationUser";

    /// <summary>
    /// The PM-prefixed tables follow Person and PersonHistory because, ignoring case, pe sorts
    /// before pm.
    /// </summary>
    internal const string PaymentTerms = "PaymentTerms";
    internal const string Permission = "Permission";
    internal const string Person = "Person";
    internal const string PersonHistory = "PersonHistory";
    internal const string PMPlan = "PMPlan";
    internal const string PMPlanDevice = "PMPlanDevice";
    internal const string PMPlanDeviceType = "PMPlanDeviceType";
    internal const string PMPlanLocation = "PMPlanLocation";
    internal const string PMPlanWorkForm = "PMPlanWorkForm";
    internal const string PMRule = "PMRule";
    internal const string PMRuleAssignee = "PMRuleAssignee";
    internal const string PMRuleDevice = "PMRuleDevice";
    internal const string PMRuleDeviceLogicalStateType = "PMRuleDeviceLogicalStateType";
    internal const string PMRuleDeviceType = "PMRuleDeviceType";
    internal const string PMRuleLocation = "PMRuleLocation";
    internal const string PMRuleParentDevice = "PMRuleParentDevice";
    internal const string PointOfContact = "PointOfContact";
    /// <summary>
    /// This value spells DB in capitals, unlike the PowerDb member of WorkFormType. The two texts
    /// are not equal under a case-sensitive comparison.
    /// </summary>
    internal const string PowerDBDeviceGuid = "PowerDBDeviceGuid";
    internal const string PrintoutRecipient = "PrintoutRecipient";
    internal const string Priority = "Priority";
    internal const string ProblemCause = "ProblemCause";
    internal const string ProductionCell = "ProductionCell";
    internal const string ProductionCellDeviceType = "ProductionCellDeviceType";
    internal const string ProductionCellPerson = "ProductionCellPerson";
    internal const string ProductionCellTaskTemplateType = "ProductionCellTaskTemplateType";
    internal const string ProductionLine = "ProductionLine";
    internal const string PurchaseOrder = "PurchaseOrder";
    internal const string PurchaseOrderLine = "PurchaseOrderLine";

    /// <summary>
    /// The R group holds logging, resolution and role tables. RolePermission pairs with the Role
    /// entry just before it.
    /// </summary>
    internal const string RequestLog = "RequestLog";
    internal const string Resolution = "Resolution";
    internal const string Role = "Role";
    internal const string RolePermission = "RolePermission";

    /// <summary>
    /// The ServerUpdate entries and the Service entries come before SmsContractNotificationRule and
    /// the SR family in case-insensitive order.
    /// </summary>
    internal const string ServerUpdateDependency = "ServerUpdateDependency";
    internal const string ServerUpdateJob = "ServerUpdateJob";
    internal const string ServerUpdatePayload = "ServerUpdatePayload";
    internal const string ServerUpdateRollbackRefresh = "ServerUpdateRollbackRefresh";
    internal const string ServiceBudget = "ServiceBudget";
    internal const string ServiceBudgetCategory = "ServiceBudgetCategory";
    internal const string ServiceBudgetLocation = "ServiceBudgetLocation";
    internal const string ServiceTerms = "ServiceTerms";
    internal const string SmsContractNotificationRule = "SmsContractNotificationRule";
    /// <summary>
    /// SR attributes use five value kinds: Choice, Datetime, Double, Long and String, with no
    /// Contract table. SR history repeats the same five kinds.
    /// </summary>
    internal const string SR = "SR";
    internal const string SRAssignee = "SRAssignee";
    internal const string SRAttributeChoice = "SRAttributeChoice";
    internal const string SRAttributeDatetime = "SRAttributeDatetime";
    internal const string SRAttributeDouble = "SRAttributeDouble";
    internal const string SRAttributeLong = "SRAttributeLong";
    internal const string SRAttributeString = "SRAttributeString";
    /// <summary>
    /// The SRCategory entries link categories to attributes, device types, field behaviors and
    /// symptoms. They include a two-line constant for the symptom condition symptom table.
    /// </summary>
    internal const string SRCategoryAttribute = "SRCategoryAttribute";
    internal const string SRCategoryAttributeCondition = "SRCategoryAttributeCondition";
    internal const string SRCategoryAttributeStateBehavior = "SRCategoryAttributeStateBehavior";
    internal const string SRCategoryAttributeSymptomCondition = "SRCategoryAttributeSymptomCondition";
    internal const string SRCategoryAttributeSymptomConditionSymptom =
        "SRCategoryAttributeSymptomConditionSymptom";
    internal const string SRCategoryDeviceType = "SRCategoryDeviceType";
    internal const string SRCategoryFieldBehavior = "SRCategoryFieldBehavior";
    internal const string SRCategoryStateFieldBehavior = "SRCategoryStateFieldBehavior";
    internal const string SRCategorySymptom = "SRCategorySymptom";
    internal const string SRDefaultNotification = "SRDefaultNotification";
    internal const string SRDefaultNotificationEvent = "SRDefaultNotificationEvent";
    internal const string SRDefaultNotificationState = "SRDefaultNotificationState";
    internal const string SRDefaultNotificationStateReason = "SRDefaultNotificationStateReason";
    internal const string SRHistory = "SRHistory";
    internal const string SRHistoryChoice = "SRHistoryChoice";
    internal const string SRHistoryDatetime = "SRHistoryDatetime";
    internal const string SRHistoryDouble = "SRHistoryDouble";
    internal const string SRHistoryLong = "SRHistoryLong";
    internal const string SRHistoryString = "SRHistoryString";
    internal const string SRInitialSymptom = "SRInitialSymptom";
    internal const string SRLink = "SRLink";
    internal const string SRLinkType = "SRLinkType";
    internal const string SRRule = "SRRule";
    internal const string SRStateMachineLink = "SRStateMachineLink";
    /// <summary>
    /// The SRSubscription tables each pair a subscription with one criterion, such as a contract,
    /// device, location, person, priority, category, state or reason. They also include two metric
    /// tables.
    /// </summary>
    internal const string SRSubscription = "SRSubscription";
    internal const string SRSubscriptionAtRiskMetric = "SRSubscriptionAtRiskMetric";
    internal const string SRSubscriptionContract = "SRSubscriptionContract";
    internal const string SRSubscriptionDevice = "SRSubscriptionDevice";
    internal const string SRSubscriptionDeviceType = "SRSubscriptionDeviceType";
    internal const string SRSubscriptionEvent = "SRSubscriptionEvent";
    internal const string SRSubscriptionInvoiceState = "SRSubscriptionInvoiceState";
    internal const string SRSubscriptionInvoiceStateReason = "SRSubscriptionInvoiceStateReason";
    internal const string SRSubscriptionLocation = "SRSubscriptionLocation";
    internal const string SRSubscriptionMobile = "SRSubscriptionMobile";
    internal const string SRSubscriptionPastDueMetric = "SRSubscriptionPastDueMetric";
    internal const string SRSubscriptionPerson = "SRSubscriptionPerson";
    internal const string SRSubscriptionPriority = "SRSubscriptionPriority";
    internal const string SRSubscriptionSRCategory = "SRSubscriptionSRCategory";
    internal const string SRSubscriptionSRState = "SRSubscriptionSRState";
    internal const string SRSubscriptionSRStateReason = "SRSubscriptionSRStateReason";
    internal const string SRSubscriptionSymptom = "SRSubscriptionSymptom";
    internal const string SRSubscriptionWTState = "SRSubscriptionWTState";
    internal const string SRSubscriptionWTStateReason = "SRSubscriptionWTStateReason";
    internal const string SRSymptom = "SRSymptom";
    /// <summary>
    /// The SRTaskRule entries come in Device, DeviceType, Location and System forms. The Device and
    /// DeviceType forms each have a TaskSetTemplate table.
    /// </summary>
    internal const string SRTaskRuleDevice = "SRTaskRuleDevice";
    internal const string SRTaskRuleDeviceTaskSetTemplate = "SRTaskRuleDeviceTaskSetTemplate";
    internal const string SRTaskRuleDeviceType = "SRTaskRuleDeviceType";
    internal const string SRTaskRuleDeviceTypeTaskSetTemplate = "SRTaskRuleDeviceTypeTaskSetTemplate";
    internal const string SRTaskRuleLocation = "SRTaskRuleLocation";
    internal const string SRTaskRuleSystem = "SRTaskRuleSystem";
    internal const string SRUpdateAssignee = "SRUpdateAssignee";
    internal const string StateReason = "StateReason";
    internal const string StateUpdateRecord = "StateUpdateRecord";
    internal const string SupplyConditionCode = "SupplyConditionCode";
    internal const string SustainmentDeviceIdsToDelete = "SustainmentDeviceIdsToDelete";
    internal const string Symptom = "Symptom";
    internal const string SymptomOccurrences = "SymptomOccurrences";

    /// <summary>
    /// Inside this class, Task names this constant and hides the System.Threading.Tasks.Task type,
    /// as noted on the class.
    /// </summary>
    internal const string Task = "Task";
    internal const string TaskSet = "TaskSet";
    internal const string TaskSetEntityStateLink = "TaskSetEntityStateLink";
    internal const string TaskSetEntityStateTaskTemplateLink = "TaskSetEntityStateTaskTemplateLink";
    /// <summary>
    /// TaskSetTemplate and TaskTemplate each have an AttributeChoice table and a NoValueAttribute
    /// table. TaskTemplate adds an EavInclude table and a Type table.
    /// </summary>
    internal const string TaskSetTemplate = "TaskSetTemplate";
    internal const string TaskSetTemplateAttributeChoice = "TaskSetTemplateAttributeChoice";
    internal const string TaskSetTemplateNoValueAttribute = "TaskSetTemplateNoValueAttribute";
    internal const string TaskStatusReason = "TaskStatusReason";
    internal const string TaskTemplate = "TaskTemplate";
    internal const string TaskTemplateAttributeChoice = "TaskTemplateAttributeChoice";
    internal const string TaskTemplateEavInclude = "TaskTemplateEavInclude";
    internal const string TaskTemplateNoValueAttribute = "TaskTemplateNoValueAttribute";
    internal const string TaskTemplateType = "TaskTemplateType";
    internal const string TaskToTaskTemplatePrecondition = "TaskToTaskTemplatePrecondition";
    internal const string TaskWT = "TaskWT";

    /// <summary>
    /// UserPermission, UserPermissionContract and UserRole sort after the Update file tables
    /// because, ignoring case, upd sorts before use.
    /// </summary>
    internal const string UnavailableBlockCategory = "UnavailableBlockCategory";
    internal const string UnavailableScheduleBlock = "UnavailableScheduleBlock";
    internal const string UpdateFile = "UpdateFile";
    internal const string UpdateFileThumbnail = "UpdateFileThumbnail";
    internal const string UserPermission = "UserPermission";
    internal const string UserPermissionContract = "UserPermissionContract";
    internal const string UserRole = "UserRole";

    /// <summary>
    /// ValueRange has one companion table, ValueRangeAttributeChoice.
    /// </summary>
    internal const string ValueRange = "ValueRange";
    internal const string ValueRangeAttributeChoice = "ValueRangeAttributeChoice";

    /// <summary>
    /// WorkFormData has six value kinds, including File. WorkFormValue has only Choice, Datetime,
    /// Double, Long and String.
    /// </summary>
    internal const string WorkCalendar = "WorkCalendar";
    internal const string WorkForm = "WorkForm";
    internal const string WorkFormAttribute = "WorkFormAttribute";
    internal const string WorkFormCategory = "WorkFormCategory";
    internal const string WorkFormCategoryLink = "WorkFormCategoryLink";
    internal const string WorkFormData = "WorkFormData";
    internal const string WorkFormDataChoice = "WorkFormDataChoice";
    internal const string WorkFormDataDatetime = "WorkFormDataDatetime";
    internal const string WorkFormDataDouble = "WorkFormDataDouble";
    internal const string WorkFormDataFile = "WorkFormDataFile";
    internal const string WorkFormDataLong = "WorkFormDataLong";
    internal const string WorkFormDataString = "WorkFormDataString";
    internal const string WorkFormDeviceType = "WorkFormDeviceType";
    internal const string WorkFormImage = "WorkFormImage";
    internal const string WorkFormRevision = "WorkFormRevision";
    internal const string WorkFormSection = "WorkFormSection";
    internal const string WorkFormSectionCondition = "WorkFormSectionCondition";
    internal const string WorkFormSectionConditionChoice = "WorkFormSectionConditionChoice";
    internal const string WorkFormSectionDeviceType = "WorkFormSectionDeviceType";
    internal const string WorkFormValueChoice = "WorkFormValueChoice";
    internal const string WorkFormValueDatetime = "WorkFormValueDatetime";
    internal const string WorkFormValueDouble = "WorkFormValueDouble";
    internal const string WorkFormValueLong = "WorkFormValueLong";
    internal const string WorkFormValueString = "WorkFormValueString";
    internal const string WorkProgressReport = "WorkProgressReport";

    /// <summary>
    /// The WT group is kept apart from the WorkForm group and holds assignee, device issue and
    /// state machine link tables.
    /// </summary>
    internal const string WT = "WT";
    internal const string WTAssignee = "WTAssignee";
    internal const string WTDeviceIssue = "WTDeviceIssue";
    internal const string WTStateMachineLink = "WTStateMachineLink";
}
