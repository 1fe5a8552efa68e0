/*
 * Holds permission type identifiers as shared string fields. Unlike MetadataEntities, the values
 * follow no single spelling. Some are upper snake case such as ACTION_LOG, some are capitalized
 * words joined by underscores such as Activity_Assign, some mix the two such as ACC_Drawing or
 * PowerDB_Sync, and a few contain spaces. Field names are a PascalCase form of each value, so a
 * value cannot be rebuilt from its name and must be taken from the field. Entries are listed in
 * ordinal order of their values, not of their names.
 */
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Client;

#nullable enable

/// <summary>
/// As in MetadataEntities, the fields are static readonly strings, not const. They cannot serve as
/// switch case labels or attribute arguments, and any code that uses them reads them at run time.
/// </summary>
public static class PermissionTypes
{
    /// <summary>
    /// ACC_Drawing sorts first because ordinal order compares character codes, and C in ACC comes
    /// before T in ACTION. The field name AccDrawing drops the underscore and lowers the other
    /// letters.
    /// </summary>
    public static readonly string AccDrawing = "ACC_Drawing";
    public static readonly string ActionLog = "ACTION_LOG";
    public static readonly string AdminLoginHistory = "ADMIN_LOGIN_HISTORY";
    public static readonly string AdminRole = "ADMIN_ROLE";
    public static readonly string AdminUser = "ADMIN_USER";
    public static readonly string AdminUserPassword = "ADMIN_USER_PASSWORD";
    public static readonly string AuthenticationProvider = "AUTHENTICATION_PROVIDER";
    /// <summary>
    /// This is the last all-capital A value. The mixed-case Activity values follow because
    /// lowercase letters sort above every uppercase letter in ordinal order.
    /// </summary>
    public static readonly string AuthenticationProviderIntegrationOwner = "AUTHENTICATION_PROVIDER_INTEGRATION_OWNER";
    /// <summary>
    /// Activity holds a value equal to its field name, while the entries around it add underscores,
    /// as in Activity_Assign; checks must use the exact string held here.
    /// </summary>
    public static readonly string Activity = "Activity";
    public static readonly string ActivityAssign = "Activity_Assign";
    public static readonly string ActivityCanBeAssigned = "Activity_CanBeAssigned";
    public static readonly string ActivityCategory = "Activity_Category";
    public static readonly string AdminCase = "Admin_Case";
    public static readonly string AdminInvoice = "Admin_Invoice";
    public static readonly string AdminWorkTicket = "Admin_Work_Ticket";
    /// <summary>
    /// Asset is Asset, but AssetModel maps to Asset_Model and AssetType to Asset_Type, unlike the
    /// same-named MetadataEntities fields, which have no underscore.
    /// </summary>
    public static readonly string Asset = "Asset";
    public static readonly string AssetCustomFieldChoiceSet = "Asset_Custom_Field_Choice_Set";
    public static readonly string AssetCustomFieldDefinition = "Asset_Custom_Field_Definition";
    public static readonly string AssetModel = "Asset_Model";
    public static readonly string AssetModelPurge = "Asset_Model_Purge";
    public static readonly string AssetPurge = "Asset_Purge";
    public static readonly string AssetStateChange = "Asset_State_Change";
    public static readonly string AssetStateMachine = "Asset_State_Machine";
    public static readonly string AssetType = "Asset_Type";
    public static readonly string AssetTypeCustomField = "Asset_Type_Custom_Field";
    public static readonly string Budget = "Budget";
    public static readonly string BudgetCategory = "Budget_Category";
    public static readonly string BudgetCategoryPurge = "Budget_Category_Purge";
    public static readonly string BudgetItem = "Budget_Item";
    public static readonly string BudgetPurge = "Budget_Purge";
    public static readonly string BulkFileImport = "Bulk_File_Import";
    public static readonly string BulkImport = "Bulk_Import";
    /// <summary>
    /// COMMAND_CENTER_BROWSER_SESSION and CONFIGURATION sit ahead of Case because their second
    /// letter, uppercase O, sorts below lowercase a.
    /// </summary>
    public static readonly string CommandCenterBrowserSession = "COMMAND_CENTER_BROWSER_SESSION";
    public static readonly string Configuration = "CONFIGURATION";
    public static readonly string Case = "Case";
    public static readonly string CaseAssign = "Case_Assign";
    public static readonly string CaseAutoProcessor = "Case_Auto_Processor";
    public static readonly string CaseBulkImport = "Case_Bulk_Import";
    public static readonly string CaseCanBeAssigned = "Case_CanBeAssigned";
    public static readonly string CaseCategory = "Case_Category";
    public static readonly string CaseCustomField = "Case_Custom_Field";
    public static readonly string CaseCustomFieldChoiceSet = "Case_Custom_Field_Choice_Set";
    public static readonly string CaseCustomFieldDefinition = "Case_Custom_Field_Definition";
    public static readonly string CaseOccurredOn = "Case_OccurredOn";
    public static readonly string CaseOwner = "Case_Owner";
    public static readonly string CasePriority = "Case_Priority";
    public static readonly string CaseReportedOn = "Case_ReportedOn";
    public static readonly string CaseSelectInitialPriority = "Case_Select_Initial_Priority";
    public static readonly string CaseSelectServiceBudget = "Case_Select_Service_Budget";
    public static readonly string CaseStateChange = "Case_State_Change";
    public static readonly string CaseStateMachine = "Case_State_Machine";
    public static readonly string CaseSubscriptionAdmin = "Case_Subscription_Admin";
    public static readonly string CaseSubscriptionSelf = "Case_Subscription_Self";
    public static readonly string CaseTaskRule = "Case_Task_Rule";
    public static readonly string CaseTaskRuleGenerate = "Case_Task_Rule_Generate";
    public static readonly string Contract = "Contract";
    public static readonly string ContractAccessAdmin = "Contract_Access_Admin";
    public static readonly string ContractAdmin = "Contract_Admin";
    public static readonly string ContractCreation = "Contract_Creation";
    public static readonly string ContractPurge = "Contract_Purge";
    public static readonly string DashboardShare = "Dashboard_Share";
    public static readonly string DefaultLeadTimeProfile = "Default_Lead_Time_Profile";
    public static readonly string DesignConnectorProfile = "Design_Connector_Profile";
    public static readonly string DesignConnectorProfileConfig = "Design_Connector_Profile_Config";
    /// <summary>
    /// This value contains spaces instead of underscores, and the field name
    /// DevicePlannedDateGeneratorRun removes them. It sorts before Device_Eav_Counters_Generate
    /// because a space orders below an underscore.
    /// </summary>
    public static readonly string DevicePlannedDateGeneratorRun = "Device Planned Date Generator Run";
    public static readonly string DeviceEavCountersGenerate = "Device_Eav_Counters_Generate";
    public static readonly string Drawing = "Drawing";
    /// <summary>
    /// Drawing Category also uses a space, while MetadataEntities.DrawingCategory has none, so the
    /// two strings never compare equal.
    /// </summary>
    public static readonly string DrawingCategory = "Drawing Category";
    public static readonly string DrawingColoringScheme = "Drawing_Coloring_Scheme";
    public static readonly string EmailMessageLog = "EMAIL_MESSAGE_LOG";
    public static readonly string EmailUser = "EMAIL_USER";
    public static readonly string ExcelExportTemplate = "EXCEL_EXPORT_TEMPLATE";
    public static readonly string ExportEntityDetails = "EXPORT_ENTITY_DETAILS";
    public static readonly string ExportGrid = "EXPORT_GRID";
    public static readonly string Feedback = "Feedback";
    public static readonly string FeedbackAdmin = "Feedback_Admin";
    public static readonly string Invoice = "Invoice";
    public static readonly string InvoiceStateChange = "Invoice_State_Change";
    public static readonly string InvoiceStateMachine = "Invoice_State_Machine";
    public static readonly string Issue = "Issue";
    public static readonly string JobNumber = "Job_Number";
    /// <summary>
    /// LOG is the whole value; the field name Log is only its PascalCase form.
    /// </summary>
    public static readonly string Log = "LOG";
    public static readonly string LaborCategory = "Labor_Category";
    public static readonly string Location = "Location";
    /// <summary>
    /// LocationType has no underscore, although nearby location values use them, for example
    /// Location_Type_Custom_Field. It sorts before Location_Custom_Field_Choice_Set because T
    /// orders below an underscore.
    /// </summary>
    public static readonly string LocationType = "LocationType";
    public static readonly string LocationCustomFieldChoiceSet = "Location_Custom_Field_Choice_Set";
    public static readonly string LocationCustomFieldDefinition = "Location_Custom_Field_Definition";
    public static readonly string LocationPurge = "Location_Purge";
    public static readonly string LocationTypeCustomField = "Location_Type_Custom_Field";
    public static readonly string Metrics = "METRICS";
    public static readonly string MaintenanceAssign = "Maintenance_Assign";
    public static readonly string MfrPartNumber = "Mfr_Part_Number";
    /// <summary>
    /// The seven Mobile_Client_ values share a prefix and differ by area and scope, such as
    /// Production against Safety and All_Work against Assigned_Work.
    /// </summary>
    public static readonly string MobileClientProductionAllWork = "Mobile_Client_Production_All_Work";
    public static readonly string MobileClientProductionAssignedWork = "Mobile_Client_Production_Assigned_Work";
    public static readonly string MobileClientSafetyAllWork = "Mobile_Client_Safety_All_Work";
    public static readonly string MobileClientSafetyAssignedWork = "Mobile_Client_Safety_Assigned_Work";
    public static readonly string MobileClientSustainmentAllSystemElements = "Mobile_Client_Sustainment_All_System_Elements";
    public static readonly string MobileClientSustainmentAllWork = "Mobile_Client_Sustainment_All_Work";
    public static readonly string MobileClientSustainmentAssignedWork = "Mobile_Client_Sustainment_Assigned_Work";
    public static readonly string NotificationBanner = "Notification_Banner";
    public static readonly string NotificationTemplate = "Notification_Template";
    public static readonly string OnCall = "On_Call";
    public static readonly string Organization = "Organization";
    public static readonly string OrganizationAdmin = "Organization_Admin";
    public static readonly string OrganizationAdminPurge = "Organization_Admin_Purge";
    public static readonly string OrganizationBulkImport = "Organization_Bulk_Import";
    public static readonly string OrganizationPurge = "Organization_Purge";
    /// <summary>
    /// PM Generator Run uses spaces and a capital PM, whereas the PM_ entries below use
    /// underscores. The field names PmGeneratorRun and PmRule lower the PM, and PmRule holds
    /// PM_Rule, not the PMRule found in MetadataEntities.
    /// </summary>
    public static readonly string PmGeneratorRun = "PM Generator Run";
    public static readonly string PmPlan = "PM_Plan";
    public static readonly string PmRule = "PM_Rule";
    public static readonly string PmTask = "PM_Task";
    public static readonly string PmTaskQc = "PM_Task_QC";
    public static readonly string PmTaskReset = "PM_Task_Reset";
    public static readonly string PmTaskWorkTicket = "PM_Task_Work_Ticket";
    public static readonly string ParserExpression = "Parser_Expression";
    public static readonly string Place = "Place";
    /// <summary>
    /// The value keeps the capital DB in PowerDB_Sync, which the field name PowerDbSync does not
    /// show.
    /// </summary>
    public static readonly string PowerDbSync = "PowerDB_Sync";
    public static readonly string ProblemCause = "Problem_Cause";
    public static readonly string ProductionCell = "Production_Cell";
    public static readonly string Project = "Project";
    /// <summary>
    /// Role and User hold all-capital values, ROLE and USER, so a mixed-case Role or User will not
    /// match them under ordinal comparison.
    /// </summary>
    public static readonly string Role = "ROLE";
    public static readonly string Resolution = "Resolution";
    public static readonly string ScheduledExportAdmin = "SCHEDULED_EXPORT_ADMIN";
    public static readonly string SeConnectionType = "SE_Connection_Type";
    public static readonly string SeCustomFieldChoiceSet = "SE_Custom_Field_Choice_Set";
    public static readonly string SeCustomFieldDefinition = "SE_Custom_Field_Definition";
    public static readonly string SeStateMachine = "SE_State_Machine";
    public static readonly string SeTask = "SE_Task";
    public static readonly string SeTaskAbandon = "SE_Task_Abandon";
    public static readonly string SeTaskBulkImport = "SE_Task_Bulk_Import";
    public static readonly string SeTaskEdit = "SE_Task_Edit";
    public static readonly string SeTaskReset = "SE_Task_Reset";
    /// <summary>
    /// The two SE_Task_Set entries sort by their next word, Entity before Template.
    /// </summary>
    public static readonly string SeTaskSetEntityStateTaskTemplate = "SE_Task_Set_Entity_State_Task_Template";
    public static readonly string SeTaskSetTemplate = "SE_Task_Set_Template";
    public static readonly string SeTaskTemplate = "SE_Task_Template";
    public static readonly string SeType = "SE_Type";
    public static readonly string SeTypeConfig = "SE_Type_Config";
    public static readonly string SeTypeCustomField = "SE_Type_Custom_Field";
    public static readonly string SlaMetrics = "SLA_METRICS";
    public static readonly string SmsLog = "SMS_LOG";
    public static readonly string SrFormReset = "SR_Form_Reset";
    /// <summary>
    /// SYS_INFO precedes Schedule_Work_Ticket. The all-capital S values SCHEDULED, SE, SLA, SMS, SR
    /// and SYS come first because their second letters are uppercase.
    /// </summary>
    public static readonly string SysInfo = "SYS_INFO";
    public static readonly string ScheduleWorkTicket = "Schedule_Work_Ticket";
    public static readonly string ServiceBudget = "Service_Budget";
    public static readonly string ServiceTerms = "Service_Terms";
    public static readonly string SystemElement = "System_Element";
    public static readonly string SystemElementPurge = "System_Element_Purge";
    public static readonly string SystemElementStateChange = "System_Element_State_Change";
    public static readonly string TaskPermission = "Task_Permission";
    public static readonly string TaskStatusReason = "Task_Status_Reason";
    public static readonly string TaskTemplateType = "Task_Template_Type";
    public static readonly string TemplateBasedContract = "Template_Based_Contract";
    public static readonly string Timecard = "Timecard";
    /// <summary>
    /// USER differs from MetadataEntities.User, which holds User, so the two fields are not
    /// interchangeable.
    /// </summary>
    public static readonly string User = "USER";
    public static readonly string UserOtherProgressUpdates = "USER_OTHER_PROGRESS_UPDATES";
    public static readonly string UserOwnProgressUpdates = "USER_OWN_PROGRESS_UPDATES";
    public static readonly string UserSelfInfo = "USER_SELF_INFO";
    public static readonly string UserSelfPassword = "USER_SELF_PASSWORD";
    public static readonly string UserSelfSubscription = "USER_SELF_SUBSCRIPTION";
    public static readonly string UnavailableScheduleBlock = "Unavailable_Schedule_Block";
    public static readonly string ViewConfigAdmin = "VIEW_CONFIG_ADMIN";
    public static readonly string ViewConfigShared = "VIEW_CONFIG_SHARED";
    /// <summary>
    /// WT_CanBeAssigned writes CanBeAssigned without separators, as Activity_CanBeAssigned and
    /// Case_CanBeAssigned do. It comes before WT_Form_Reset since C sorts before F.
    /// </summary>
    public static readonly string WtCanBeAssigned = "WT_CanBeAssigned";
    public static readonly string WtFormReset = "WT_Form_Reset";
    public static readonly string WtStateMachine = "WT_State_Machine";
    public static readonly string WorkForm = "Work_Form";
    public static readonly string WorkFormCategory = "Work_Form_Category";
    public static readonly string WorkFormExportTemplate = "Work_Form_Export_Template";
    public static readonly string WorkProgressReportGenerate = "Work_Progress_Report_Generate";
    /// <summary>
    /// The Work_Ticket values come last, and the WT_ entries come before them because uppercase T
    /// orders below lowercase o.
    /// </summary>
    public static readonly string WorkTicket = "Work_Ticket";
    public static readonly string WorkTicketOwner = "Work_Ticket_Owner";
    public static readonly string WorkTicketStateChange = "Work_Ticket_State_Change";
}
