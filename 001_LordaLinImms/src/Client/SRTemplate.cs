/*
 * Declares the client's fixed value sets for SR templates and fields, SR and WT logical states,
 * task rules, users, tasks, SMS timing and work forms. Every enum except ServerCompatibilityStatus
 * gives each member an EnumMember string. A serializer that honors that attribute reads and writes
 * that string instead of the member name, so changing one changes the text that is accepted. No
 * enum here sets explicit numbers, so each member's integer is its zero-based position and the
 * first member is what an unassigned field holds. None is a flags type: a value names one choice,
 * never a combination.
 */
#pragma warning disable CS8618

using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Which pattern an SR template follows; Default is 0 and ServiceBudgetCategory is 4, so
    /// inserting a member shifts the integer of every member after it.
    /// </summary>
    public enum SRTemplatePattern
    {
        [EnumMember(Value = "DEFAULT")]
        Default,
        [EnumMember(Value = "CONTRACT")]
        Contract,
        [EnumMember(Value = "CATEGORY")]
        Category,
        [EnumMember(Value = "SERVICE_BUDGET")]
        ServiceBudget,
        [EnumMember(Value = "SERVICE_BUDGET_CATEGORY")]
        ServiceBudgetCategory,
    } // SRTemplatePattern

    /// <summary>
    /// Fields an SR can carry, twelve in all from Assignee (0) to OccurredOn (11); each wire string
    /// is the member name in upper snake case, e.g. DueDate as DUE_DATE.
    /// </summary>
    public enum SRField
    {
        [EnumMember(Value = "ASSIGNEE")]
        Assignee,
        [EnumMember(Value = "DUE_DATE")]
        DueDate,
        [EnumMember(Value = "DESCRIPTION")]
        Description,
        [EnumMember(Value = "DEVICE")]
        Device,
        [EnumMember(Value = "LOCATION")]
        Location,
        [EnumMember(Value = "SYMPTOM")]
        Symptom,
        [EnumMember(Value = "PROBLEM_CAUSE")]
        ProblemCause,
        [EnumMember(Value = "RESOLUTION")]
        Resolution,
        [EnumMember(Value = "JOB_NUMBER")]
        JobNumber,
        [EnumMember(Value = "ESTIMATE")]
        Estimate,
        [EnumMember(Value = "RESOLVE_BEFORE")]
        ResolveBefore,
        [EnumMember(Value = "OCCURRED_ON")]
        OccurredOn,
    } // SRField

    /// <summary>
    /// Sixty-five SR logical states, numbered 0 to 64 by position. Despite the flag-like names
    /// these are consecutive integers, not bits, so OR-ing two yields another member or an
    /// undefined number rather than a combination: SrAllowActivityEdit (1) | SrAllowWtCreate (2)
    /// gives 3, which is SrRequireWtStatus.
    /// </summary>
    public enum SRLogicalStateType
    {
        [EnumMember(Value = "SR_ALLOW_SCOPE_EDIT")]
        SrAllowScopeEdit,
        [EnumMember(Value = "SR_ALLOW_ACTIVITY_EDIT")]
        SrAllowActivityEdit,
        [EnumMember(Value = "SR_ALLOW_WT_CREATE")]
        SrAllowWtCreate,
        [EnumMember(Value = "SR_REQUIRE_WT_STATUS")]
        SrRequireWtStatus,
        [EnumMember(Value = "SR_ALLOW_TASK_EDIT")]
        SrAllowTaskEdit,
        [EnumMember(Value = "SR_ALLOW_TASK_STATUS_CHANGES")]
        SrAllowTaskStatusChanges,
        [EnumMember(Value = "SR_REQUIRE_TASK_STATUS")]
        SrRequireTaskStatus,
        [EnumMember(Value = "SR_ALLOW_ACTIVITY_CREATE")]
        SrAllowActivityCreate,
        [EnumMember(Value = "SR_REQUIRE_ACTIVITY_CREATE")]
        SrRequireActivityCreate,
        [EnumMember(Value = "SR_ALLOW_TRANSFERS")]
        SrAllowTransfers,
        [EnumMember(Value = "SR_RECENT_MAINTENANCE")]
        SrRecentMaintenance,
        [EnumMember(Value = "SR_PENDING_MAINTENANCE")]
        SrPendingMaintenance,
        [EnumMember(Value = "SR_COMMITTED")]
        SrCommitted,
        [EnumMember(Value = "SR_SUSPENDED")]
        SrSuspended,
        [EnumMember(Value = "SR_REQUIRE_COMPLETE_DIAGNOSIS")]
        SrRequireCompleteDiagnosis,
        [EnumMember(Value = "SR_ALLOW_DEVICE_ACTIONS")]
        SrAllowDeviceActions,
        [EnumMember(Value = "SR_CHECK_EXISTING_SR_FOR_DEVICES")]
        SrCheckExistingSrForDevices,
        [EnumMember(Value = "SR_CLOSED")]
        SrClosed,
        [EnumMember(Value = "SR_CANCELED")]
        SrCanceled,
        [EnumMember(Value = "SR_ALLOW_BILL_OF_MATERIAL_CREATE")]
        SrAllowBillOfMaterialCreate,
        [EnumMember(Value = "SR_ALLOW_INVOICE_CREATE")]
        SrAllowInvoiceCreate,
        [EnumMember(Value = "SR_REQUIRE_INVOICE_PAID")]
        SrRequireInvoicePaid,
        [EnumMember(Value = "SR_REQUIRE_INVOICE_POSTED")]
        SrRequireInvoicePosted,
        [EnumMember(Value = "SR_REQUIRE_DEVICE")]
        SrRequireDevice,
        [EnumMember(Value = "SR_REQUIRE_LOCATION")]
        SrRequireLocation,
        [EnumMember(Value = "SR_ALLOW_BILLABLE_LABOR_ACTIONS")]
        SrAllowBillableLaborActions,
        [EnumMember(Value = "SR_ALLOW_MISC_EXPENSE_ACTIONS")]
        SrAllowMiscExpenseActions,
        [EnumMember(Value = "SR_ALLOW_CONSUMABLE_ACTIONS")]
        SrAllowConsumableActions,
        [EnumMember(Value = "SR_ALLOW_PRIORITY_CHANGE")]
        SrAllowPriorityChange,
        [EnumMember(Value = "SR_ALLOW_RELEASE_DATE")]
        SrAllowReleaseDate,
        [EnumMember(Value = "SR_REQUIRE_RELEASE_DATE")]
        SrRequireReleaseDate,
        [EnumMember(Value = "SR_TRANSITION_WHEN_TASK_PROGRESSES")]
        SrTransitionWhenTaskProgresses,
        [EnumMember(Value = "SR_ALLOW_DELETION")]
        SrAllowDeletion,
        /// <summary>
        /// From here to the end, eight metrics each get four members in a fixed order: Include,
        /// IncludeAndClearMilestone, Exclude, ExcludeAndSetMilestone. Acknowledge starts at 33, so
        /// metric k (Acknowledge being 0) starts at 33 + 4k; SrMetric8Include is 33 + 4·7 = 61.
        /// </summary>
        [EnumMember(Value = "SR_METRIC_ACKNOWLEDGE_INCLUDE")]
        SrMetricAcknowledgeInclude,
        [EnumMember(Value = "SR_METRIC_ACKNOWLEDGE_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetricAcknowledgeIncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC_ACKNOWLEDGE_EXCLUDE")]
        SrMetricAcknowledgeExclude,
        [EnumMember(Value = "SR_METRIC_ACKNOWLEDGE_EXCLUDE_AND_SET_MILESTONE")]
        SrMetricAcknowledgeExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC_INITIAL_RESPONSE_INCLUDE")]
        SrMetricInitialResponseInclude,
        [EnumMember(Value = "SR_METRIC_INITIAL_RESPONSE_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetricInitialResponseIncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC_INITIAL_RESPONSE_EXCLUDE")]
        SrMetricInitialResponseExclude,
        [EnumMember(Value = "SR_METRIC_INITIAL_RESPONSE_EXCLUDE_AND_SET_MILESTONE")]
        SrMetricInitialResponseExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC_ON_SITE_INCLUDE")]
        SrMetricOnSiteInclude,
        [EnumMember(Value = "SR_METRIC_ON_SITE_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetricOnSiteIncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC_ON_SITE_EXCLUDE")]
        SrMetricOnSiteExclude,
        [EnumMember(Value = "SR_METRIC_ON_SITE_EXCLUDE_AND_SET_MILESTONE")]
        SrMetricOnSiteExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC_RESOLUTION_INCLUDE")]
        SrMetricResolutionInclude,
        [EnumMember(Value = "SR_METRIC_RESOLUTION_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetricResolutionIncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC_RESOLUTION_EXCLUDE")]
        SrMetricResolutionExclude,
        [EnumMember(Value = "SR_METRIC_RESOLUTION_EXCLUDE_AND_SET_MILESTONE")]
        SrMetricResolutionExcludeAndSetMilestone,
        /// <summary>
        /// Metrics 5 to 8 carry only their number in both member name and wire string, e.g.
        /// SR_METRIC5_INCLUDE, unlike the named metrics above.
        /// </summary>
        [EnumMember(Value = "SR_METRIC5_INCLUDE")]
        SrMetric5Include,
        [EnumMember(Value = "SR_METRIC5_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetric5IncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC5_EXCLUDE")]
        SrMetric5Exclude,
        [EnumMember(Value = "SR_METRIC5_EXCLUDE_AND_SET_MILESTONE")]
        SrMetric5ExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC6_INCLUDE")]
        SrMetric6Include,
        [EnumMember(Value = "SR_METRIC6_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetric6IncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC6_EXCLUDE")]
        SrMetric6Exclude,
        [EnumMember(Value = "SR_METRIC6_EXCLUDE_AND_SET_MILESTONE")]
        SrMetric6ExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC7_INCLUDE")]
        SrMetric7Include,
        [EnumMember(Value = "SR_METRIC7_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetric7IncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC7_EXCLUDE")]
        SrMetric7Exclude,
        [EnumMember(Value = "SR_METRIC7_EXCLUDE_AND_SET_MILESTONE")]
        SrMetric7ExcludeAndSetMilestone,
        [EnumMember(Value = "SR_METRIC8_INCLUDE")]
        SrMetric8Include,
        [EnumMember(Value = "SR_METRIC8_INCLUDE_AND_CLEAR_MILESTONE")]
        SrMetric8IncludeAndClearMilestone,
        [EnumMember(Value = "SR_METRIC8_EXCLUDE")]
        SrMetric8Exclude,
        [EnumMember(Value = "SR_METRIC8_EXCLUDE_AND_SET_MILESTONE")]
        SrMetric8ExcludeAndSetMilestone,
    } // SRLogicalStateType

    /// <summary>
    /// How an external number is handled: not offered, optional or required, the last two each with
    /// a unique variant; values run from 0 for NotAvailable to 4 for RequiredUnique.
    /// </summary>
    public enum SRExternalNumber
    {
        [EnumMember(Value = "NOT_AVAILABLE")]
        NotAvailable,
        [EnumMember(Value = "OPTIONAL")]
        Optional,
        [EnumMember(Value = "OPTIONAL_UNIQUE")]
        OptionalUnique,
        [EnumMember(Value = "REQUIRED")]
        Required,
        [EnumMember(Value = "REQUIRED_UNIQUE")]
        RequiredUnique,
    } // SRExternalNumber

    /// <summary>
    /// Whether an operation creates or edits; Create is 0 and so the default value.
    /// </summary>
    public enum SRTransactionType
    {
        [EnumMember(Value = "CREATE")]
        Create,
        [EnumMember(Value = "EDIT")]
        Edit
    } // SRTransactionType

    /// <summary>
    /// Only one print layout exists, and its wire string Table keeps the member's own casing,
    /// unlike the upper-case strings elsewhere.
    /// </summary>
    public enum SectionPrintLayoutType
    {
        [EnumMember(Value = "Table")]
        Table
    } // SectionPrintLayoutType

    /// <summary>
    /// Five grouping strategies for task rules, by location, device, system element or related
    /// location types; wire strings are upper snake case, e.g. BY_DEVICE_DEEPEST_SYSTEM.
    /// </summary>
    public enum SRTaskRuleGroupingStrategy
    {
        [EnumMember(Value = "BY_LOCATION_INDIVIDUAL")]
        ByLocationIndividual,
        [EnumMember(Value = "BY_DEVICE_DEEPEST_SYSTEM")]
        ByDeviceDeepestSystem,
        [EnumMember(Value = "BY_SYSTEM_ELEMENT_INDIVIDUAL")]
        BySystemElementIndividual,
        [EnumMember(Value = "BY_CHILDREN_LOCATION_TYPE")]
        ByChildrenLocationType,
        [EnumMember(Value = "BY_PARENT_LOCATION_TYPE")]
        ByParentLocationType,
    } // SRTaskRuleGroupingStrategy

    /// <summary>
    /// Task generation scope for task rules; wire strings equal the member names exactly, so
    /// FutureStatuses is written as FutureStatuses.
    /// </summary>
    public enum SRTaskRuleTaskGeneration
    {
        [EnumMember(Value = "FutureStatuses")]
        FutureStatuses,
        [EnumMember(Value = "AllStatuses")]
        AllStatuses,
    } // SRTaskRuleTaskGeneration

    /// <summary>
    /// What a rule is associated with, device types or individual devices; wire strings match the
    /// member names.
    /// </summary>
    public enum SRRuleAssociationType
    {
        [EnumMember(Value = "DeviceTypes")]
        DeviceTypes,
        [EnumMember(Value = "Devices")]
        Devices,
    } // SRRuleAssociationType

    /// <summary>
    /// Rule lifecycle status; Draft is 0, so a rule status that was never set reads as Draft.
    /// </summary>
    public enum SRRuleStatus
    {
        [EnumMember(Value = "Draft")]
        Draft,
        [EnumMember(Value = "Active")]
        Active,
        [EnumMember(Value = "Inactive")]
        Inactive,
    } // SRRuleStatus

    /// <summary>
    /// Status filter for listing SRs by contracts and devices; All is 0, so an unset filter means
    /// All rather than Open.
    /// </summary>
    public enum SRForContractsAndDevicesGetListSRStatus
    {
        [EnumMember(Value = "ALL")]
        All,
        [EnumMember(Value = "OPEN")]
        Open,
        [EnumMember(Value = "CLOSED")]
        Closed,
    } // SRForContractsAndDevicesGetListSRStatus

    /// <summary>
    /// Result of a server compatibility check; Unknown is 0, so an unchecked value starts there. It
    /// has no EnumMember strings, so any text form it takes comes from the member names.
    /// </summary>
    public enum ServerCompatibilityStatus
    {
        Unknown,
        Compatible,
        Incompatible,
    } // ServerCompatibilityStatus

    /// <summary>
    /// When SMS notifications may be sent; WorkHours is 0 and so the default value.
    /// </summary>
    public enum SmsNotificationTime
    {
        [EnumMember(Value = "WorkHours")]
        WorkHours,
        [EnumMember(Value = "OffHours")]
        OffHours,
        [EnumMember(Value = "Always")]
        Always,
    } // SmsNotificationTime

    /// <summary>
    /// Symptom severities valued 0 (Informational) to 4 (Functional) in declared order; wire
    /// strings match the member names.
    /// </summary>
    public enum SymptomSeverity
    {
        [EnumMember(Value = "Informational")]
        Informational,
        [EnumMember(Value = "Support")]
        Support,
        [EnumMember(Value = "Planned")]
        Planned,
        [EnumMember(Value = "Performance")]
        Performance,
        [EnumMember(Value = "Functional")]
        Functional,
    } // SymptomSeverity

    /// <summary>
    /// Task states; Open is 0, so a task status that was never assigned reads as Open. Wire strings
    /// are upper snake case, e.g. UnableToPerform as UNABLE_TO_PERFORM.
    /// </summary>
    public enum TaskStatus
    {
        [EnumMember(Value = "OPEN")]
        Open,
        [EnumMember(Value = "IN_PROGRESS")]
        InProgress,
        [EnumMember(Value = "PAUSED")]
        Paused,
        [EnumMember(Value = "PENDING_APPROVAL")]
        PendingApproval,
        [EnumMember(Value = "COMPLETED")]
        Completed,
        [EnumMember(Value = "APPROVED")]
        Approved,
        [EnumMember(Value = "REJECTED")]
        Rejected,
        [EnumMember(Value = "UNABLE_TO_PERFORM")]
        UnableToPerform,
    } // TaskStatus

    /// <summary>
    /// User account states; Enabled is 0, so a default UserStatus reads as Enabled, not Inactive or
    /// Disabled; an unset field is not a neutral value here.
    /// </summary>
    public enum UserStatus
    {
        [EnumMember(Value = "ENABLED")]
        Enabled,
        [EnumMember(Value = "DISABLED")]
        Disabled,
        [EnumMember(Value = "REQUESTED")]
        Requested,
        [EnumMember(Value = "REJECTED")]
        Rejected,
        [EnumMember(Value = "TERMINATED")]
        Terminated,
        [EnumMember(Value = "INACTIVE")]
        Inactive,
        [EnumMember(Value = "REACTIVATION_REQUESTED")]
        ReactivationRequested,
    } // UserStatus

    /// <summary>
    /// WT logical states, fifteen members valued 0 to 14; like the SR list, they are consecutive
    /// integers rather than bit flags.
    /// </summary>
    public enum WTLogicalStateType
    {
        [EnumMember(Value = "WT_ALLOW_SCOPE_EDIT")]
        WtAllowScopeEdit,
        [EnumMember(Value = "WT_RECENT_MAINTENANCE")]
        WtRecentMaintenance,
        [EnumMember(Value = "WT_PENDING_MAINTENANCE")]
        WtPendingMaintenance,
        [EnumMember(Value = "WT_CANCELED")]
        WtCanceled,
        [EnumMember(Value = "WT_CLOSED")]
        WtClosed,
        [EnumMember(Value = "WT_GENERATE_PRINTOUT")]
        WtGeneratePrintout,
        [EnumMember(Value = "WT_ALLOW_BILLABLE_LABOR_ACTIONS")]
        WtAllowBillableLaborActions,
        [EnumMember(Value = "WT_ALLOW_MISC_EXPENSE_ACTIONS")]
        WtAllowMiscExpenseActions,
        [EnumMember(Value = "WT_ALLOW_CONSUMABLE_ACTIONS")]
        WtAllowConsumableActions,
        [EnumMember(Value = "WT_ALLOW_RELEASE_DATE")]
        WtAllowReleaseDate,
        [EnumMember(Value = "WT_REQUIRE_RELEASE_DATE")]
        WtRequireReleaseDate,
        /// <summary>
        /// The last four members name set and clear milestone actions for only two SR metrics,
        /// initial response and on-site, and their wire strings repeat the SR_METRIC wording after
        /// a WT_ prefix.
        /// </summary>
        [EnumMember(Value = "WT_SR_METRIC_INITIAL_RESPONSE_SET_MILESTONE")]
        WtSrMetricInitialResponseSetMilestone,
        [EnumMember(Value = "WT_SR_METRIC_INITIAL_RESPONSE_CLEAR_MILESTONE")]
        WtSrMetricInitialResponseClearMilestone,
        [EnumMember(Value = "WT_SR_METRIC_ON_SITE_SET_MILESTONE")]
        WtSrMetricOnSiteSetMilestone,
        [EnumMember(Value = "WT_SR_METRIC_ON_SITE_CLEAR_MILESTONE")]
        WtSrMetricOnSiteClearMilestone,
    } // WTLogicalStateType

    /// <summary>
    /// Which web UI is used; New is 0 and so the default value.
    /// </summary>
    public enum WebUIType
    {
        [EnumMember(Value = "NEW")]
        New,
        [EnumMember(Value = "OLD")]
        Old,
    } // WebUIType

    /// <summary>
    /// Work form category; the wire string PM is upper case, while Tasks and Custom keep the member
    /// casing.
    /// </summary>
    public enum WorkFormCategoryType
    {
        [EnumMember(Value = "PM")]
        Pm,
        [EnumMember(Value = "Tasks")]
        Tasks,
        [EnumMember(Value = "Custom")]
        Custom,
    } // WorkFormCategoryType

    /// <summary>
    /// Eight work form data kinds: four owners (DeviceTask, PmTask, SrFormTask, WtFormTask), each
    /// in Native then Pdf form. Native values are therefore even and Pdf values odd; for example,
    /// PmTaskPdf is 3 and WtFormTaskNative is 6.
    /// </summary>
    public enum WorkFormDataType
    {
        [EnumMember(Value = "DeviceTaskNative")]
        DeviceTaskNative,
        [EnumMember(Value = "DeviceTaskPdf")]
        DeviceTaskPdf,
        [EnumMember(Value = "PmTaskNative")]
        PmTaskNative,
        [EnumMember(Value = "PmTaskPdf")]
        PmTaskPdf,
        [EnumMember(Value = "SrFormTaskNative")]
        SrFormTaskNative,
        [EnumMember(Value = "SrFormTaskPdf")]
        SrFormTaskPdf,
        [EnumMember(Value = "WtFormTaskNative")]
        WtFormTaskNative,
        [EnumMember(Value = "WtFormTaskPdf")]
        WtFormTaskPdf,
    } // WorkFormDataType

    /// <summary>
    /// The single image format; member Pdf is written as PDF.
    /// </summary>
    public enum WorkFormImageType
    {
        [EnumMember(Value = "PDF")]
        Pdf,
    } // WorkFormImageType

    /// <summary>
    /// Work form outcome; Pass is 0, so an unset WorkFormResult reads as Pass rather than as no
    /// result.
    /// </summary>
    public enum WorkFormResult
    {
        [EnumMember(Value = "Pass")]
        Pass,
        [EnumMember(Value = "Fail")]
        Fail,
    } // WorkFormResult
} // LordaLin.Imms.Client
