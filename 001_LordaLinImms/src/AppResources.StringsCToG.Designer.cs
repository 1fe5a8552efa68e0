namespace LordaLin.Imms
{
    public partial class AppResources
    {
        public static string ContinueUnassigned
        {
            get
            {
                return ResourceManager.GetString("ContinueUnassigned", resourceCulture);
            }
        }

        public static string Contract
        {
            get
            {
                return ResourceManager.GetString("Contract", resourceCulture);
            }
        }

        public static string ContractConfigurationCouldNotBeDownloadedAuthenticate
        {
            get
            {
                return ResourceManager.GetString("ContractConfigurationCouldNotBeDownloadedAuthenticate", resourceCulture);
            }
        }

        public static string ContractConfigurationDownloadFailedContactAdministrator
        {
            get
            {
                return ResourceManager.GetString("ContractConfigurationDownloadFailedContactAdministrator", resourceCulture);
            }
        }

        public static string ContractRequired
        {
            get
            {
                return ResourceManager.GetString("ContractRequired", resourceCulture);
            }
        }

        public static string Contracts
        {
            get
            {
                return ResourceManager.GetString("Contracts", resourceCulture);
            }
        }

        public static string ContractsRequired
        {
            get
            {
                return ResourceManager.GetString("ContractsRequired", resourceCulture);
            }
        }

        public static string CopiedLinkToClipboard
        {
            get
            {
                return ResourceManager.GetString("CopiedLinkToClipboard", resourceCulture);
            }
        }

        public static string Copy
        {
            get
            {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }

        public static string CopyData
        {
            get
            {
                return ResourceManager.GetString("CopyData", resourceCulture);
            }
        }

        public static string CopyDescription
        {
            get
            {
                return ResourceManager.GetString("CopyDescription", resourceCulture);
            }
        }

        public static string CopyFromPreviousForm
        {
            get
            {
                return ResourceManager.GetString("CopyFromPreviousForm", resourceCulture);
            }
        }

        public static string CopyingAValueFromPreviousForm
        {
            get
            {
                return ResourceManager.GetString("CopyingAValueFromPreviousForm", resourceCulture);
            }
        }

        public static string CopyingData
        {
            get
            {
                return ResourceManager.GetString("CopyingData", resourceCulture);
            }
        }

        public static string CopyingDatabase
        {
            get
            {
                return ResourceManager.GetString("CopyingDatabase", resourceCulture);
            }
        }

        public static string CopyLink
        {
            get
            {
                return ResourceManager.GetString("CopyLink", resourceCulture);
            }
        }

        public static string CostCode
        {
            get
            {
                return ResourceManager.GetString("CostCode", resourceCulture);
            }
        }

        public static string CouldntFindCamera
        {
            get
            {
                return ResourceManager.GetString("CouldntFindCamera", resourceCulture);
            }
        }

        public static string CrashLogs
        {
            get
            {
                return ResourceManager.GetString("CrashLogs", resourceCulture);
            }
        }

        public static string CrashLogsBanner
        {
            get
            {
                return ResourceManager.GetString("CrashLogsBanner", resourceCulture);
            }
        }

        public static string Create
        {
            get
            {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }

        public static string CreateActivity
        {
            get
            {
                return ResourceManager.GetString("CreateActivity", resourceCulture);
            }
        }

        public static string CreateActivityFor
        {
            get
            {
                return ResourceManager.GetString("CreateActivityFor", resourceCulture);
            }
        }

        public static string CreateAnother
        {
            get
            {
                return ResourceManager.GetString("CreateAnother", resourceCulture);
            }
        }

        public static string CreateAnotherAsset
        {
            get
            {
                return ResourceManager.GetString("CreateAnotherAsset", resourceCulture);
            }
        }

        public static string CreateAsset
        {
            get
            {
                return ResourceManager.GetString("CreateAsset", resourceCulture);
            }
        }

        public static string CreateBillableActivity
        {
            get
            {
                return ResourceManager.GetString("CreateBillableActivity", resourceCulture);
            }
        }

        public static string CreateCase
        {
            get
            {
                return ResourceManager.GetString("CreateCase", resourceCulture);
            }
        }

        public static string CreateCaseForIndividualField
        {
            get
            {
                return ResourceManager.GetString("CreateCaseForIndividualField", resourceCulture);
            }
        }

        public static string CreateCaseForThisForm
        {
            get
            {
                return ResourceManager.GetString("CreateCaseForThisForm", resourceCulture);
            }
        }

        public static string Created
        {
            get
            {
                return ResourceManager.GetString("Created", resourceCulture);
            }
        }

        public static string CreatedBy
        {
            get
            {
                return ResourceManager.GetString("CreatedBy", resourceCulture);
            }
        }

        public static string CreatedRequired
        {
            get
            {
                return ResourceManager.GetString("CreatedRequired", resourceCulture);
            }
        }

        public static string CreateFollowupCase
        {
            get
            {
                return ResourceManager.GetString("CreateFollowupCase", resourceCulture);
            }
        }

        public static string CreateLocation
        {
            get
            {
                return ResourceManager.GetString("CreateLocation", resourceCulture);
            }
        }

        public static string CreateMultipleCases
        {
            get
            {
                return ResourceManager.GetString("CreateMultipleCases", resourceCulture);
            }
        }

        public static string CreateNew
        {
            get
            {
                return ResourceManager.GetString("CreateNew", resourceCulture);
            }
        }

        public static string CreateNewCaseDetailsReport
        {
            get
            {
                return ResourceManager.GetString("CreateNewCaseDetailsReport", resourceCulture);
            }
        }

        public static string CreateTask
        {
            get
            {
                return ResourceManager.GetString("CreateTask", resourceCulture);
            }
        }

        public static string CreateWorkTicket
        {
            get
            {
                return ResourceManager.GetString("CreateWorkTicket", resourceCulture);
            }
        }

        public static string CreatingAsset
        {
            get
            {
                return ResourceManager.GetString("CreatingAsset", resourceCulture);
            }
        }

        public static string CreatingCaseActivityRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingCaseActivityRecord", resourceCulture);
            }
        }

        public static string CreatingCaseBillableActivityRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingCaseBillableActivityRecord", resourceCulture);
            }
        }

        public static string CreatingCaseMaterialUsageRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingCaseMaterialUsageRecord", resourceCulture);
            }
        }

        public static string CreatingCaseMiscellaneousExpenseRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingCaseMiscellaneousExpenseRecord", resourceCulture);
            }
        }

        public static string CreatingPdf
        {
            get
            {
                return ResourceManager.GetString("CreatingPdf", resourceCulture);
            }
        }

        public static string CreatingWorkTicketActivityRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingWorkTicketActivityRecord", resourceCulture);
            }
        }

        public static string CreatingWorkTicketBillableActivityRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingWorkTicketBillableActivityRecord", resourceCulture);
            }
        }

        public static string CreatingWorkTicketMaterialUsageRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingWorkTicketMaterialUsageRecord", resourceCulture);
            }
        }

        public static string CreatingWorkTicketMiscellaneousExpenseRecord
        {
            get
            {
                return ResourceManager.GetString("CreatingWorkTicketMiscellaneousExpenseRecord", resourceCulture);
            }
        }

        public static string CsvCapitalized
        {
            get
            {
                return ResourceManager.GetString("CsvCapitalized", resourceCulture);
            }
        }

        public static string Currency
        {
            get
            {
                return ResourceManager.GetString("Currency", resourceCulture);
            }
        }

        public static string CurrencyList
        {
            get
            {
                return ResourceManager.GetString("CurrencyList", resourceCulture);
            }
        }

        public static string CurrencyRequired
        {
            get
            {
                return ResourceManager.GetString("CurrencyRequired", resourceCulture);
            }
        }

        public static string Custom
        {
            get
            {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }

        public static string CustomDate
        {
            get
            {
                return ResourceManager.GetString("CustomDate", resourceCulture);
            }
        }

        public static string Customer
        {
            get
            {
                return ResourceManager.GetString("Customer", resourceCulture);
            }
        }

        public static string CustomField
        {
            get
            {
                return ResourceManager.GetString("CustomField", resourceCulture);
            }
        }

        public static string CustomFieldFiles
        {
            get
            {
                return ResourceManager.GetString("CustomFieldFiles", resourceCulture);
            }
        }

        public static string CustomFields
        {
            get
            {
                return ResourceManager.GetString("CustomFields", resourceCulture);
            }
        }

        public static string CustomZenviVanAnnotation
        {
            get
            {
                return ResourceManager.GetString("CustomZenviVanAnnotation", resourceCulture);
            }
        }

        public static string CustomizeDocumentCapitalized
        {
            get
            {
                return ResourceManager.GetString("CustomizeDocumentCapitalized", resourceCulture);
            }
        }

        public static string CustomizePrintoutCapitalized
        {
            get
            {
                return ResourceManager.GetString("CustomizePrintoutCapitalized", resourceCulture);
            }
        }

        public static string DashA
        {
            get
            {
                return ResourceManager.GetString("DashA", resourceCulture);
            }
        }

        public static string DashZ
        {
            get
            {
                return ResourceManager.GetString("DashZ", resourceCulture);
            }
        }

        public static string Date
        {
            get
            {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }

        public static string Day
        {
            get
            {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }

        public static string DaysToPullCompletedTasks
        {
            get
            {
                return ResourceManager.GetString("DaysToPullCompletedTasks", resourceCulture);
            }
        }

        public static string DefaultCategory
        {
            get
            {
                return ResourceManager.GetString("DefaultCategory", resourceCulture);
            }
        }

        public static string Delete
        {
            get
            {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        public static string Deleted
        {
            get
            {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }

        public static string Description
        {
            get
            {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        public static string DescriptionRequired
        {
            get
            {
                return ResourceManager.GetString("DescriptionRequired", resourceCulture);
            }
        }

        public static string Details
        {
            get
            {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        public static string DetailsAndUpdates
        {
            get
            {
                return ResourceManager.GetString("DetailsAndUpdates", resourceCulture);
            }
        }

        public static string Device
        {
            get
            {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }

        public static string AssemblyConnections
        {
            get
            {
                return ResourceManager.GetString("AssemblyConnections", resourceCulture);
            }
        }

        public static string DeviceHasPendingUpdates
        {
            get
            {
                return ResourceManager.GetString("DeviceHasPendingUpdates", resourceCulture);
            }
        }

        public static string DeviceIssueIsNotClearable
        {
            get
            {
                return ResourceManager.GetString("DeviceIssueIsNotClearable", resourceCulture);
            }
        }

        public static string DeviceIssuesAccessibilityHint
        {
            get
            {
                return ResourceManager.GetString("DeviceIssuesAccessibilityHint", resourceCulture);
            }
        }

        public static string DeviceIssuesAccessibilityLabel
        {
            get
            {
                return ResourceManager.GetString("DeviceIssuesAccessibilityLabel", resourceCulture);
            }
        }

        public static string DeviceIssuesFormat
        {
            get
            {
                return ResourceManager.GetString("DeviceIssuesFormat", resourceCulture);
            }
        }

        public static string DeviceList
        {
            get
            {
                return ResourceManager.GetString("DeviceList", resourceCulture);
            }
        }

        public static string DeviceDetailsRefreshStatusInfo
        {
            get
            {
                return ResourceManager.GetString("DeviceDetailsRefreshStatusInfo", resourceCulture);
            }
        }

        public static string DeviceRefreshFailed
        {
            get
            {
                return ResourceManager.GetString("DeviceRefreshFailed", resourceCulture);
            }
        }

        public static string Devices
        {
            get
            {
                return ResourceManager.GetString("Devices", resourceCulture);
            }
        }

        public static string DevicesColon
        {
            get
            {
                return ResourceManager.GetString("DevicesColon", resourceCulture);
            }
        }

        public static string DevicesNotAvailable
        {
            get
            {
                return ResourceManager.GetString("DevicesNotAvailable", resourceCulture);
            }
        }

        public static string DevicesNotSpecified
        {
            get
            {
                return ResourceManager.GetString("DevicesNotSpecified", resourceCulture);
            }
        }

        public static string DeviceTask
        {
            get
            {
                return ResourceManager.GetString("DeviceTask", resourceCulture);
            }
        }

        public static string DeviceTaskFormDisplayError
        {
            get
            {
                return ResourceManager.GetString("DeviceTaskFormDisplayError", resourceCulture);
            }
        }

        public static string DeviceTaskNoLongerExistsOnClient
        {
            get
            {
                return ResourceManager.GetString("DeviceTaskNoLongerExistsOnClient", resourceCulture);
            }
        }

        public static string DeviceTasksCompleted
        {
            get
            {
                return ResourceManager.GetString("DeviceTasksCompleted", resourceCulture);
            }
        }

        public static string DeviceUpdate
        {
            get
            {
                return ResourceManager.GetString("DeviceUpdate", resourceCulture);
            }
        }

        public static string Digest
        {
            get
            {
                return ResourceManager.GetString("Digest", resourceCulture);
            }
        }

        public static string DigestInternal
        {
            get
            {
                return ResourceManager.GetString("DigestInternal", resourceCulture);
            }
        }

        public static string Disabled
        {
            get
            {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        public static string DisabledInternal
        {
            get
            {
                return ResourceManager.GetString("DisabledInternal", resourceCulture);
            }
        }

        public static string Discard
        {
            get
            {
                return ResourceManager.GetString("Discard", resourceCulture);
            }
        }

        public static string Dismiss
        {
            get
            {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }

        public static string DisplayPreloadOptions
        {
            get
            {
                return ResourceManager.GetString("DisplayPreloadOptions", resourceCulture);
            }
        }

        public static string Dispose
        {
            get
            {
                return ResourceManager.GetString("Dispose", resourceCulture);
            }
        }

        public static string Done
        {
            get
            {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }

        public static string DoneEditing
        {
            get
            {
                return ResourceManager.GetString("DoneEditing", resourceCulture);
            }
        }

        public static string DoNotShowAgain
        {
            get
            {
                return ResourceManager.GetString("DoNotShowAgain", resourceCulture);
            }
        }

        public static string DownloadAllDevices
        {
            get
            {
                return ResourceManager.GetString("DownloadAllDevices", resourceCulture);
            }
        }

        public static string DownloadForDisplayAsReferencePreviousPmResults
        {
            get
            {
                return ResourceManager.GetString("DownloadForDisplayAsReferencePreviousPmResults", resourceCulture);
            }
        }

        public static string DownloadingDrawing
        {
            get
            {
                return ResourceManager.GetString("DownloadingDrawing", resourceCulture);
            }
        }

        public static string DownloadingDrawings
        {
            get
            {
                return ResourceManager.GetString("DownloadingDrawings", resourceCulture);
            }
        }

        public static string DownloadingFile
        {
            get
            {
                return ResourceManager.GetString("DownloadingFile", resourceCulture);
            }
        }

        public static string DownloadingImage
        {
            get
            {
                return ResourceManager.GetString("DownloadingImage", resourceCulture);
            }
        }

        public static string DownloadingImages
        {
            get
            {
                return ResourceManager.GetString("DownloadingImages", resourceCulture);
            }
        }

        public static string DownloadingPdfData
        {
            get
            {
                return ResourceManager.GetString("DownloadingPdfData", resourceCulture);
            }
        }

        public static string DownloadingPdfForm
        {
            get
            {
                return ResourceManager.GetString("DownloadingPdfForm", resourceCulture);
            }
        }

        public static string DownloadingPreloadedSession
        {
            get
            {
                return ResourceManager.GetString("DownloadingPreloadedSession", resourceCulture);
            }
        }

        public static string DownloadingWorkFormImage
        {
            get
            {
                return ResourceManager.GetString("DownloadingWorkFormImage", resourceCulture);
            }
        }

        public static string DownloadingWorkForms
        {
            get
            {
                return ResourceManager.GetString("DownloadingWorkForms", resourceCulture);
            }
        }

        public static string DownloadPreviousPMResults
        {
            get
            {
                return ResourceManager.GetString("DownloadPreviousPMResults", resourceCulture);
            }
        }

        public static string Drawing
        {
            get
            {
                return ResourceManager.GetString("Drawing", resourceCulture);
            }
        }

        public static string DrawingInternal
        {
            get
            {
                return ResourceManager.GetString("DrawingInternal", resourceCulture);
            }
        }

        public static string DrawingNotFound
        {
            get
            {
                return ResourceManager.GetString("DrawingNotFound", resourceCulture);
            }
        }

        public static string DrawingReport
        {
            get
            {
                return ResourceManager.GetString("DrawingReport", resourceCulture);
            }
        }

        public static string Drawings
        {
            get
            {
                return ResourceManager.GetString("Drawings", resourceCulture);
            }
        }

        public static string DrawingSets
        {
            get
            {
                return ResourceManager.GetString("DrawingSets", resourceCulture);
            }
        }

        public static string Due
        {
            get
            {
                return ResourceManager.GetString("Due", resourceCulture);
            }
        }

        public static string CaseCompactCardDueFormat
        {
            get
            {
                return ResourceManager.GetString("CaseCompactCardDueFormat", resourceCulture);
            }
        }

        public static string CaseCompactCardDueInFormat
        {
            get
            {
                return ResourceManager.GetString("CaseCompactCardDueInFormat", resourceCulture);
            }
        }

        public static string CaseCompactCardDueAgoFormat
        {
            get
            {
                return ResourceManager.GetString("CaseCompactCardDueAgoFormat", resourceCulture);
            }
        }

        public static string DueColon
        {
            get
            {
                return ResourceManager.GetString("DueColon", resourceCulture);
            }
        }

        public static string DueDate
        {
            get
            {
                return ResourceManager.GetString("DueDate", resourceCulture);
            }
        }

        public static string DueToday
        {
            get
            {
                return ResourceManager.GetString("DueToday", resourceCulture);
            }
        }

        public static string DueIn7Days
        {
            get
            {
                return ResourceManager.GetString("DueIn7Days", resourceCulture);
            }
        }

        public static string DueSoon
        {
            get
            {
                return ResourceManager.GetString("DueSoon", resourceCulture);
            }
        }

        public static string Edit
        {
            get
            {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }

        public static string EditAsset
        {
            get
            {
                return ResourceManager.GetString("EditAsset", resourceCulture);
            }
        }

        public static string EditDrawingLocations
        {
            get
            {
                return ResourceManager.GetString("EditDrawingLocations", resourceCulture);
            }
        }

        public static string EditingActivity
        {
            get
            {
                return ResourceManager.GetString("EditingActivity", resourceCulture);
            }
        }

        public static string EditingAsset
        {
            get
            {
                return ResourceManager.GetString("EditingAsset", resourceCulture);
            }
        }

        public static string EditingMaterialUsage
        {
            get
            {
                return ResourceManager.GetString("EditingMaterialUsage", resourceCulture);
            }
        }

        public static string EditingMiscellaneousExpense
        {
            get
            {
                return ResourceManager.GetString("EditingMiscellaneousExpense", resourceCulture);
            }
        }

        public static string EditLocation
        {
            get
            {
                return ResourceManager.GetString("EditLocation", resourceCulture);
            }
        }

        public static string EffectiveTime
        {
            get
            {
                return ResourceManager.GetString("EffectiveTime", resourceCulture);
            }
        }

        public static string EffectiveTimeAfterCaseCreatedTime
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeAfterCaseCreatedTime", resourceCulture);
            }
        }

        public static string EffectiveTimeAfterCaseReportedOnTime
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeAfterCaseReportedOnTime", resourceCulture);
            }
        }

        public static string EffectiveTimeAfterLastUpdateEffectiveTime
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeAfterLastUpdateEffectiveTime", resourceCulture);
            }
        }

        public static string EffectiveTimeAfterWorkTicketCreatedTime
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeAfterWorkTicketCreatedTime", resourceCulture);
            }
        }

        public static string EffectiveTimeCannotBeInTheFuture
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeCannotBeInTheFuture", resourceCulture);
            }
        }

        public static string EffectiveTimeRequired
        {
            get
            {
                return ResourceManager.GetString("EffectiveTimeRequired", resourceCulture);
            }
        }

        public static string EmailIsNotSupported
        {
            get
            {
                return ResourceManager.GetString("EmailIsNotSupported", resourceCulture);
            }
        }

        public static string EmailSendingFailed
        {
            get
            {
                return ResourceManager.GetString("EmailSendingFailed", resourceCulture);
            }
        }

        public static string Enable
        {
            get
            {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }

        public static string Enabled
        {
            get
            {
                return ResourceManager.GetString("Enabled", resourceCulture);
            }
        }

        public static string EnabledInternal
        {
            get
            {
                return ResourceManager.GetString("EnabledInternal", resourceCulture);
            }
        }

        public static string End
        {
            get
            {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }

        public static string EndDate
        {
            get
            {
                return ResourceManager.GetString("EndDate", resourceCulture);
            }
        }

        public static string EndDateRequired
        {
            get
            {
                return ResourceManager.GetString("EndDateRequired", resourceCulture);
            }
        }

        public static string EnglishGuide
        {
            get
            {
                return ResourceManager.GetString("EnglishGuide", resourceCulture);
            }
        }

        public static string EnterTextToSearchAssets
        {
            get
            {
                return ResourceManager.GetString("EnterTextToSearchAssets", resourceCulture);
            }
        }

        public static string EntityCannotBeCreated
        {
            get
            {
                return ResourceManager.GetString("EntityCannotBeCreated", resourceCulture);
            }
        }

        public static string EntityCannotBeUpdated
        {
            get
            {
                return ResourceManager.GetString("EntityCannotBeUpdated", resourceCulture);
            }
        }

        public static string EntityCouldNotBeResolvedForTheForm
        {
            get
            {
                return ResourceManager.GetString("EntityCouldNotBeResolvedForTheForm", resourceCulture);
            }
        }

        public static string ErrorSynchronizingDataIfPersistsContactSystemAdmin
        {
            get
            {
                return ResourceManager.GetString("ErrorSynchronizingDataIfPersistsContactSystemAdmin", resourceCulture);
            }
        }

        public static string EstimatedCost
        {
            get
            {
                return ResourceManager.GetString("EstimatedCost", resourceCulture);
            }
        }

        public static string EstimatedCostCurrency
        {
            get
            {
                return ResourceManager.GetString("EstimatedCostCurrency", resourceCulture);
            }
        }

        public static string EstimatedCostExceeded
        {
            get
            {
                return ResourceManager.GetString("EstimatedCostExceeded", resourceCulture);
            }
        }

        public static string EstimatedTime
        {
            get
            {
                return ResourceManager.GetString("EstimatedTime", resourceCulture);
            }
        }

        public static string ExpandMore
        {
            get
            {
                return ResourceManager.GetString("ExpandMore", resourceCulture);
            }
        }

        public static string ExpectedReleaseDate
        {
            get
            {
                return ResourceManager.GetString("ExpectedReleaseDate", resourceCulture);
            }
        }

        public static string ExpectedReleaseDateRequired
        {
            get
            {
                return ResourceManager.GetString("ExpectedReleaseDateRequired", resourceCulture);
            }
        }

        public static string Expense
        {
            get
            {
                return ResourceManager.GetString("Expense", resourceCulture);
            }
        }

        public static string ExpenseRequired
        {
            get
            {
                return ResourceManager.GetString("ExpenseRequired", resourceCulture);
            }
        }

        public static string Expires
        {
            get
            {
                return ResourceManager.GetString("Expires", resourceCulture);
            }
        }

        public static string Export
        {
            get
            {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }

        public static string ExportedList
        {
            get
            {
                return ResourceManager.GetString("ExportedList", resourceCulture);
            }
        }

        public static string ExportEmpty
        {
            get
            {
                return ResourceManager.GetString("ExportEmpty", resourceCulture);
            }
        }

        public static string Exporting
        {
            get
            {
                return ResourceManager.GetString("Exporting", resourceCulture);
            }
        }

        public static string ExportOptions
        {
            get
            {
                return ResourceManager.GetString("ExportOptions", resourceCulture);
            }
        }

        public static string ExportToCsv
        {
            get
            {
                return ResourceManager.GetString("ExportToCsv", resourceCulture);
            }
        }

        public static string ExternalLogin
        {
            get
            {
                return ResourceManager.GetString("ExternalLogin", resourceCulture);
            }
        }

        public static string ExternalNumber
        {
            get
            {
                return ResourceManager.GetString("ExternalNumber", resourceCulture);
            }
        }

        public static string ExternalNumberRequired
        {
            get
            {
                return ResourceManager.GetString("ExternalNumberRequired", resourceCulture);
            }
        }

        public static string Fail
        {
            get
            {
                return ResourceManager.GetString("Fail", resourceCulture);
            }
        }

        public static string Failed
        {
            get
            {
                return ResourceManager.GetString("Failed", resourceCulture);
            }
        }

        public static string FailedToDownloadFile
        {
            get
            {
                return ResourceManager.GetString("FailedToDownloadFile", resourceCulture);
            }
        }

        public static string FailedToDownloadImage
        {
            get
            {
                return ResourceManager.GetString("FailedToDownloadImage", resourceCulture);
            }
        }

        public static string FailedToExport
        {
            get
            {
                return ResourceManager.GetString("FailedToExport", resourceCulture);
            }
        }

        public static string FailedToRestoreBackupDatabase
        {
            get
            {
                return ResourceManager.GetString("FailedToRestoreBackupDatabase", resourceCulture);
            }
        }

        public static string FailedToSave
        {
            get
            {
                return ResourceManager.GetString("FailedToSave", resourceCulture);
            }
        }

        public static string FailedToShare
        {
            get
            {
                return ResourceManager.GetString("FailedToShare", resourceCulture);
            }
        }

        public static string FavoriteNoLongerValid
        {
            get
            {
                return ResourceManager.GetString("FavoriteNoLongerValid", resourceCulture);
            }
        }

        public static string Favorites
        {
            get
            {
                return ResourceManager.GetString("Favorites", resourceCulture);
            }
        }

        public static string FavoriteScreens
        {
            get
            {
                return ResourceManager.GetString("FavoriteScreens", resourceCulture);
            }
        }

        public static string Feedback
        {
            get
            {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }

        public static string FeedbackBanner
        {
            get
            {
                return ResourceManager.GetString("FeedbackBanner", resourceCulture);
            }
        }

        public static string FeedbackSubject
        {
            get
            {
                return ResourceManager.GetString("FeedbackSubject", resourceCulture);
            }
        }

        public static string File
        {
            get
            {
                return ResourceManager.GetString("File", resourceCulture);
            }
        }

        public static string FileCannotBeDisplayed
        {
            get
            {
                return ResourceManager.GetString("FileCannotBeDisplayed", resourceCulture);
            }
        }

        public static string FileExceedsMaximumSupportedSize
        {
            get
            {
                return ResourceManager.GetString("FileExceedsMaximumSupportedSize", resourceCulture);
            }
        }

        public static string FileName
        {
            get
            {
                return ResourceManager.GetString("FileName", resourceCulture);
            }
        }

        public static string FileNameInternal
        {
            get
            {
                return ResourceManager.GetString("FileNameInternal", resourceCulture);
            }
        }

        public static string FileNameRequired
        {
            get
            {
                return ResourceManager.GetString("FileNameRequired", resourceCulture);
            }
        }

        public static string FileNotFound
        {
            get
            {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }

        public static string FileNotFoundRefreshEntity
        {
            get
            {
                return ResourceManager.GetString("FileNotFoundRefreshEntity", resourceCulture);
            }
        }

        public static string FileRename
        {
            get
            {
                return ResourceManager.GetString("FileRename", resourceCulture);
            }
        }

        public static string Files
        {
            get
            {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }

        public static string Filter
        {
            get
            {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }

        public static string FilterByCaseStatus
        {
            get
            {
                return ResourceManager.GetString("FilterByCaseStatus", resourceCulture);
            }
        }

        public static string FilterByIssueType
        {
            get
            {
                return ResourceManager.GetString("FilterByIssueType", resourceCulture);
            }
        }

        public static string FilterByWbs
        {
            get
            {
                return ResourceManager.GetString("FilterByWbs", resourceCulture);
            }
        }

        public static string FilteredByUser
        {
            get
            {
                return ResourceManager.GetString("FilteredByUser", resourceCulture);
            }
        }

        public static string FollowingFormRevisionsAreNotDownloadedColon
        {
            get
            {
                return ResourceManager.GetString("FollowingFormRevisionsAreNotDownloadedColon", resourceCulture);
            }
        }

        public static string Flags
        {
            get
            {
                return ResourceManager.GetString("Flags", resourceCulture);
            }
        }

        public static string FollowUpCase
        {
            get
            {
                return ResourceManager.GetString("FollowUpCase", resourceCulture);
            }
        }

        public static string FollowUpCaseRequiredFailedTasks
        {
            get
            {
                return ResourceManager.GetString("FollowUpCaseRequiredFailedTasks", resourceCulture);
            }
        }

        public static string FollowUpFor
        {
            get
            {
                return ResourceManager.GetString("FollowUpFor", resourceCulture);
            }
        }

        public static string ForCaseStatus
        {
            get
            {
                return ResourceManager.GetString("ForCaseStatus", resourceCulture);
            }
        }

        public static string Form
        {
            get
            {
                return ResourceManager.GetString("Form", resourceCulture);
            }
        }

        public static string FormData
        {
            get
            {
                return ResourceManager.GetString("FormData", resourceCulture);
            }
        }

        public static string FormFailedToDisplay
        {
            get
            {
                return ResourceManager.GetString("FormFailedToDisplay", resourceCulture);
            }
        }

        public static string FormField
        {
            get
            {
                return ResourceManager.GetString("FormField", resourceCulture);
            }
        }

        public static string FormFields
        {
            get
            {
                return ResourceManager.GetString("FormFields", resourceCulture);
            }
        }

        public static string FormFieldsExported
        {
            get
            {
                return ResourceManager.GetString("FormFieldsExported", resourceCulture);
            }
        }

        public static string FormResult
        {
            get
            {
                return ResourceManager.GetString("FormResult", resourceCulture);
            }
        }

        public static string FormRevisionIsNotAvailable
        {
            get
            {
                return ResourceManager.GetString("FormRevisionIsNotAvailable", resourceCulture);
            }
        }

        public static string FormRevisionIsNotDownloaded
        {
            get
            {
                return ResourceManager.GetString("FormRevisionIsNotDownloaded", resourceCulture);
            }
        }

        public static string Forms
        {
            get
            {
                return ResourceManager.GetString("Forms", resourceCulture);
            }
        }

        public static string FormsFor
        {
            get
            {
                return ResourceManager.GetString("FormsFor", resourceCulture);
            }
        }

        public static string FormStatus
        {
            get
            {
                return ResourceManager.GetString("FormStatus", resourceCulture);
            }
        }

        public static string FormType
        {
            get
            {
                return ResourceManager.GetString("FormType", resourceCulture);
            }
        }

        public static string ForWorkTicketStatus
        {
            get
            {
                return ResourceManager.GetString("ForWorkTicketStatus", resourceCulture);
            }
        }

        public static string FromColon
        {
            get
            {
                return ResourceManager.GetString("FromColon", resourceCulture);
            }
        }

        public static string FromStatus
        {
            get
            {
                return ResourceManager.GetString("FromStatus", resourceCulture);
            }
        }

        public static string Full
        {
            get
            {
                return ResourceManager.GetString("Full", resourceCulture);
            }
        }

        public static string FullName
        {
            get
            {
                return ResourceManager.GetString("FullName", resourceCulture);
            }
        }

        public static string FullNameRequired
        {
            get
            {
                return ResourceManager.GetString("FullNameRequired", resourceCulture);
            }
        }

        public static string Generated
        {
            get
            {
                return ResourceManager.GetString("Generated", resourceCulture);
            }
        }

        public static string GeneratingDrawingDownloads
        {
            get
            {
                return ResourceManager.GetString("GeneratingDrawingDownloads", resourceCulture);
            }
        }

        public static string AddingNativeWorkFormDataDownloadRecordsToQueue
        {
            get
            {
                return ResourceManager.GetString("AddingNativeWorkFormDataDownloadRecordsToQueue", resourceCulture);
            }
        }

        public static string GeneratingNativeWorkFormDataDownloadRecords
        {
            get
            {
                return ResourceManager.GetString("GeneratingNativeWorkFormDataDownloadRecords", resourceCulture);
            }
        }

        public static string GeneratingPdfWorkFormDataDownloadRecords
        {
            get
            {
                return ResourceManager.GetString("GeneratingPdfWorkFormDataDownloadRecords", resourceCulture);
            }
        }
    }
}
