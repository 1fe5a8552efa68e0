namespace LordaLin.Imms {
    public partial class AppResources {

        public static string NoContractsFound {
            get {
                return ResourceManager.GetString("NoContractsFound", resourceCulture);
            }
        }

        public static string NoCrashLogs {
            get {
                return ResourceManager.GetString("NoCrashLogs", resourceCulture);
            }
        }

        public static string NoCurrenciesFound {
            get {
                return ResourceManager.GetString("NoCurrenciesFound", resourceCulture);
            }
        }

        public static string NoDevicesFound {
            get {
                return ResourceManager.GetString("NoDevicesFound", resourceCulture);
            }
        }

        public static string NoDevicesMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoDevicesMatchFilteringCriteria", resourceCulture);
            }
        }

        public static string NoFeederAssigned {
            get {
                return ResourceManager.GetString("NoFeederAssigned", resourceCulture);
            }
        }

        public static string NoDeviceTaskssMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoDeviceTaskssMatchFilteringCriteria", resourceCulture);
            }
        }

        public static string NoDrawings {
            get {
                return ResourceManager.GetString("NoDrawings", resourceCulture);
            }
        }

        public static string NoDrawingsAvailable {
            get {
                return ResourceManager.GetString("NoDrawingsAvailable", resourceCulture);
            }
        }

        public static string NoForms {
            get {
                return ResourceManager.GetString("NoForms", resourceCulture);
            }
        }

        public static string NoImageAvailable {
            get {
                return ResourceManager.GetString("NoImageAvailable", resourceCulture);
            }
        }

        public static string NoImageInSplnx {
            get {
                return ResourceManager.GetString("NoImageInSplnx", resourceCulture);
            }
        }

        public static string NoInstallableAssetsFound {
            get {
                return ResourceManager.GetString("NoInstallableAssetsFound", resourceCulture);
            }
        }

        public static string NoInternal {
            get {
                return ResourceManager.GetString("NoInternal", resourceCulture);
            }
        }

        public static string NoItemsAvailableForSelection {
            get {
                return ResourceManager.GetString("NoItemsAvailableForSelection", resourceCulture);
            }
        }

        public static string NoItemsHaveValueFor {
            get {
                return ResourceManager.GetString("NoItemsHaveValueFor", resourceCulture);
            }
        }

        public static string NoItemsInStatusHaveValueFor {
            get {
                return ResourceManager.GetString("NoItemsInStatusHaveValueFor", resourceCulture);
            }
        }

        public static string NoJobNumbersFound {
            get {
                return ResourceManager.GetString("NoJobNumbersFound", resourceCulture);
            }
        }

        public static string NoLaborCategoriesFound {
            get {
                return ResourceManager.GetString("NoLaborCategoriesFound", resourceCulture);
            }
        }

        public static string NoLocationsFound {
            get {
                return ResourceManager.GetString("NoLocationsFound", resourceCulture);
            }
        }

        public static string NoMaterialsFound {
            get {
                return ResourceManager.GetString("NoMaterialsFound", resourceCulture);
            }
        }

        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }

        public static string NoneInternal {
            get {
                return ResourceManager.GetString("NoneInternal", resourceCulture);
            }
        }

        public static string NoProgress {
            get {
                return ResourceManager.GetString("NoProgress", resourceCulture);
            }
        }

        public static string NoRateTermsFound {
            get {
                return ResourceManager.GetString("NoRateTermsFound", resourceCulture);
            }
        }

        public static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }

        public static string NormalSidebar {
            get {
                return ResourceManager.GetString("NormalSidebar", resourceCulture);
            }
        }

        public static string NoScreens {
            get {
                return ResourceManager.GetString("NoScreens", resourceCulture);
            }
        }

        public static string NoSidebar {
            get {
                return ResourceManager.GetString("NoSidebar", resourceCulture);
            }
        }

        public static string NoSuitableAppFoundToOpenThisFile {
            get {
                return ResourceManager.GetString("NoSuitableAppFoundToOpenThisFile", resourceCulture);
            }
        }

        public static string NoSyncErrors {
            get {
                return ResourceManager.GetString("NoSyncErrors", resourceCulture);
            }
        }

        public static string NoSystemsFound {
            get {
                return ResourceManager.GetString("NoSystemsFound", resourceCulture);
            }
        }

        public static string NoTargetStateReasonsFound {
            get {
                return ResourceManager.GetString("NoTargetStateReasonsFound", resourceCulture);
            }
        }

        public static string NoTasksAvailable {
            get {
                return ResourceManager.GetString("NoTasksAvailable", resourceCulture);
            }
        }

        public static string NoTasksFound {
            get {
                return ResourceManager.GetString("NoTasksFound", resourceCulture);
            }
        }

        public static string NoTasksMatchingFilters {
            get {
                return ResourceManager.GetString("NoTasksMatchingFilters", resourceCulture);
            }
        }

        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }

        public static string NotAvailableInternal {
            get {
                return ResourceManager.GetString("NotAvailableInternal", resourceCulture);
            }
        }

        public static string NotConfirmed {
            get {
                return ResourceManager.GetString("NotConfirmed", resourceCulture);
            }
        }

        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }

        public static string Notify {
            get {
                return ResourceManager.GetString("Notify", resourceCulture);
            }
        }

        public static string NotifyViaEmail {
            get {
                return ResourceManager.GetString("NotifyViaEmail", resourceCulture);
            }
        }

        public static string NoTimeZonesFound {
            get {
                return ResourceManager.GetString("NoTimeZonesFound", resourceCulture);
            }
        }

        public static string NotReady {
            get {
                return ResourceManager.GetString("NotReady", resourceCulture);
            }
        }

        public static string NotSelected {
            get {
                return ResourceManager.GetString("NotSelected", resourceCulture);
            }
        }

        public static string NotSet {
            get {
                return ResourceManager.GetString("NotSet", resourceCulture);
            }
        }

        public static string NotStarted {
            get {
                return ResourceManager.GetString("NotStarted", resourceCulture);
            }
        }

        public static string NotTerminated {
            get {
                return ResourceManager.GetString("NotTerminated", resourceCulture);
            }
        }

        public static string NotUsable {
            get {
                return ResourceManager.GetString("NotUsable", resourceCulture);
            }
        }

        public static string NoUnitsOfMeasurementFound {
            get {
                return ResourceManager.GetString("NoUnitsOfMeasurementFound", resourceCulture);
            }
        }

        public static string NoValue {
            get {
                return ResourceManager.GetString("NoValue", resourceCulture);
            }
        }

        public static string NoWarehousesFound {
            get {
                return ResourceManager.GetString("NoWarehousesFound", resourceCulture);
            }
        }

        public static string NoWorkIsAssignedToYou {
            get {
                return ResourceManager.GetString("NoWorkIsAssignedToYou", resourceCulture);
            }
        }

        public static string NoWorkTicketsFound {
            get {
                return ResourceManager.GetString("NoWorkTicketsFound", resourceCulture);
            }
        }

        public static string NoWorkTicketsMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoWorkTicketsMatchFilteringCriteria", resourceCulture);
            }
        }

        public static string NSlashA {
            get {
                return ResourceManager.GetString("NSlashA", resourceCulture);
            }
        }

        public static string Number {
            get {
                return ResourceManager.GetString("Number", resourceCulture);
            }
        }

        public static string NumberOneClosedCase {
            get {
                return ResourceManager.GetString("NumberOneClosedCase", resourceCulture);
            }
        }

        public static string NumberOneClosedLotoPermit {
            get {
                return ResourceManager.GetString("NumberOneClosedLotoPermit", resourceCulture);
            }
        }

        public static string NumberOneDrawing {
            get {
                return ResourceManager.GetString("NumberOneDrawing", resourceCulture);
            }
        }

        public static string OfflineCheckConnection {
            get {
                return ResourceManager.GetString("OfflineCheckConnection", resourceCulture);
            }
        }

        public static string OfLowercase {
            get {
                return ResourceManager.GetString("OfLowercase", resourceCulture);
            }
        }

        public static string OneOrMoreCustomFieldFilesMissingServerId {
            get {
                return ResourceManager.GetString("OneOrMoreCustomFieldFilesMissingServerId", resourceCulture);
            }
        }

        public static string OneOrMoreUpdateFilesMissingServerId {
            get {
                return ResourceManager.GetString("OneOrMoreUpdateFilesMissingServerId", resourceCulture);
            }
        }

        public static string OneWeek {
            get {
                return ResourceManager.GetString("OneWeek", resourceCulture);
            }
        }

        public static string OAuthSecureStorageUnavailableMessage {
            get {
                return ResourceManager.GetString("OAuthSecureStorageUnavailableMessage", resourceCulture);
            }
        }

        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }

        public static string OpenCapitalized {
            get {
                return ResourceManager.GetString("OpenCapitalized", resourceCulture);
            }
        }

        public static string OpenForm {
            get {
                return ResourceManager.GetString("OpenForm", resourceCulture);
            }
        }

        public static string OpenFullScreenCapitalized {
            get {
                return ResourceManager.GetString("OpenFullScreenCapitalized", resourceCulture);
            }
        }

        public static string OfflineAsOfDateTime {
            get {
                return ResourceManager.GetString("OfflineAsOfDateTime", resourceCulture);
            }
        }

        public static string OpenInZenviVan {
            get {
                return ResourceManager.GetString("OpenInZenviVan", resourceCulture);
            }
        }

        public static string OpenInOtherApp {
            get {
                return ResourceManager.GetString("OpenInOtherApp", resourceCulture);
            }
        }

        public static string OpenInOtherAppAndDoNotShowAgain {
            get {
                return ResourceManager.GetString("OpenInOtherAppAndDoNotShowAgain", resourceCulture);
            }
        }

        public static string OpenIssue {
            get {
                return ResourceManager.GetString("OpenIssue", resourceCulture);
            }
        }

        public static string OpenIssues {
            get {
                return ResourceManager.GetString("OpenIssues", resourceCulture);
            }
        }

        public static string OpenPdf {
            get {
                return ResourceManager.GetString("OpenPdf", resourceCulture);
            }
        }

        public static string OpenProductionTasks {
            get {
                return ResourceManager.GetString("OpenProductionTasks", resourceCulture);
            }
        }

        public static string OpenSettings {
            get {
                return ResourceManager.GetString("OpenSettings", resourceCulture);
            }
        }

        public static string OpenTask {
            get {
                return ResourceManager.GetString("OpenTask", resourceCulture);
            }
        }

        public static string OpenTaskSingularFormat {
            get {
                return ResourceManager.GetString("OpenTaskSingularFormat", resourceCulture);
            }
        }

        public static string OpenTasksFormat {
            get {
                return ResourceManager.GetString("OpenTasksFormat", resourceCulture);
            }
        }

        public static string OpenThe {
            get {
                return ResourceManager.GetString("OpenThe", resourceCulture);
            }
        }

        public static string Optional {
            get {
                return ResourceManager.GetString("Optional", resourceCulture);
            }
        }

        public static string OptionalComments {
            get {
                return ResourceManager.GetString("OptionalComments", resourceCulture);
            }
        }

        public static string OptionalTask {
            get {
                return ResourceManager.GetString("OptionalTask", resourceCulture);
            }
        }

        public static string OptionalTasks {
            get {
                return ResourceManager.GetString("OptionalTasks", resourceCulture);
            }
        }

        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }

        public static string OtherContracts {
            get {
                return ResourceManager.GetString("OtherContracts", resourceCulture);
            }
        }

        public static string OtherTasks {
            get {
                return ResourceManager.GetString("OtherTasks", resourceCulture);
            }
        }

        public static string Outgoing {
            get {
                return ResourceManager.GetString("Outgoing", resourceCulture);
            }
        }

        public static string OutOfSequenceWork {
            get {
                return ResourceManager.GetString("OutOfSequenceWork", resourceCulture);
            }
        }

        public static string OverallResults {
            get {
                return ResourceManager.GetString("OverallResults", resourceCulture);
            }
        }

        public static string OverallResultsRequired {
            get {
                return ResourceManager.GetString("OverallResultsRequired", resourceCulture);
            }
        }

        public static string Owner {
            get {
                return ResourceManager.GetString("Owner", resourceCulture);
            }
        }

        public static string Owners {
            get {
                return ResourceManager.GetString("Owners", resourceCulture);
            }
        }

        public static string PageLowercase {
            get {
                return ResourceManager.GetString("PageLowercase", resourceCulture);
            }
        }

        public static string PaperSize {
            get {
                return ResourceManager.GetString("PaperSize", resourceCulture);
            }
        }

        public static string Parent {
            get {
                return ResourceManager.GetString("Parent", resourceCulture);
            }
        }

        public static string ParentHierarchy {
            get {
                return ResourceManager.GetString("ParentHierarchy", resourceCulture);
            }
        }

        public static string PartialProgress {
            get {
                return ResourceManager.GetString("PartialProgress", resourceCulture);
            }
        }

        public static string Pass {
            get {
                return ResourceManager.GetString("Pass", resourceCulture);
            }
        }

        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }

        public static string PastDue {
            get {
                return ResourceManager.GetString("PastDue", resourceCulture);
            }
        }

        public static string CaseCompactCardPastDueFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardPastDueFormat", resourceCulture);
            }
        }

        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }

        public static string Paused {
            get {
                return ResourceManager.GetString("Paused", resourceCulture);
            }
        }

        public static string PdfCapitalized {
            get {
                return ResourceManager.GetString("PdfCapitalized", resourceCulture);
            }
        }

        public static string PdfFormAutoSaveFailedToRestore {
            get {
                return ResourceManager.GetString("PdfFormAutoSaveFailedToRestore", resourceCulture);
            }
        }

        public static string PdfFormDataFailedToDownload {
            get {
                return ResourceManager.GetString("PdfFormDataFailedToDownload", resourceCulture);
            }
        }

        public static string NativeFormDataFailedToDownload {
            get {
                return ResourceManager.GetString("NativeFormDataFailedToDownload", resourceCulture);
            }
        }

        public static string PdfFormDataFailedToLoad {
            get {
                return ResourceManager.GetString("PdfFormDataFailedToLoad", resourceCulture);
            }
        }

        public static string PdfFormDataFailedToSave {
            get {
                return ResourceManager.GetString("PdfFormDataFailedToSave", resourceCulture);
            }
        }

        public static string PdfFormFailedToDownload {
            get {
                return ResourceManager.GetString("PdfFormFailedToDownload", resourceCulture);
            }
        }

        public static string PdfFormsAreNotSupported {
            get {
                return ResourceManager.GetString("PdfFormsAreNotSupported", resourceCulture);
            }
        }

        public static string Pending {
            get {
                return ResourceManager.GetString("Pending", resourceCulture);
            }
        }

        public static string PendingApproval {
            get {
                return ResourceManager.GetString("PendingApproval", resourceCulture);
            }
        }

        public static string PendingFormTasks {
            get {
                return ResourceManager.GetString("PendingFormTasks", resourceCulture);
            }
        }

        public static string PendingWork {
            get {
                return ResourceManager.GetString("PendingWork", resourceCulture);
            }
        }

        public static string People {
            get {
                return ResourceManager.GetString("People", resourceCulture);
            }
        }

        public static string PercentComplete {
            get {
                return ResourceManager.GetString("PercentComplete", resourceCulture);
            }
        }

        public static string Persons {
            get {
                return ResourceManager.GetString("Persons", resourceCulture);
            }
        }

        public static string Photo {
            get {
                return ResourceManager.GetString("Photo", resourceCulture);
            }
        }

        public static string PhotoLibrary {
            get {
                return ResourceManager.GetString("PhotoLibrary", resourceCulture);
            }
        }

        public static string PhotoLibraryIsNotSupported {
            get {
                return ResourceManager.GetString("PhotoLibraryIsNotSupported", resourceCulture);
            }
        }

        public static string PlansAndPermits {
            get {
                return ResourceManager.GetString("PlansAndPermits", resourceCulture);
            }
        }

        public static string PlannedStartDate {
            get {
                return ResourceManager.GetString("PlannedStartDate", resourceCulture);
            }
        }

        public static string PleaseAllowFullAccessToThePhotoLibrary {
            get {
                return ResourceManager.GetString("PleaseAllowFullAccessToThePhotoLibrary", resourceCulture);
            }
        }

        public static string PleaseChooseLanguageBelowToAccessVideo {
            get {
                return ResourceManager.GetString("PleaseChooseLanguageBelowToAccessVideo", resourceCulture);
            }
        }

        public static string PleaseChooseWhichItemTheNewCaseWillRelateToColon {
            get {
                return ResourceManager.GetString("PleaseChooseWhichItemTheNewCaseWillRelateToColon", resourceCulture);
            }
        }

        public static string PleaseCompleteTheRequiredFields {
            get {
                return ResourceManager.GetString("PleaseCompleteTheRequiredFields", resourceCulture);
            }
        }

        public static string PleaseCompleteTheRequiredFieldsWithContinue {
            get {
                return ResourceManager.GetString("PleaseCompleteTheRequiredFieldsWithContinue", resourceCulture);
            }
        }

        public static string PleaseContactYourSystemAdministratorNoContractAccess {
            get {
                return ResourceManager.GetString("PleaseContactYourSystemAdministratorNoContractAccess", resourceCulture);
            }
        }

        public static string PleaseDisableCustomReportToViewAllWorkPicker {
            get {
                return ResourceManager.GetString("PleaseDisableCustomReportToViewAllWorkPicker", resourceCulture);
            }
        }

        public static string PleaseDoNotCloseTheAppOrLockTheDeviceBeforeSyncingCompletes {
            get {
                return ResourceManager.GetString("PleaseDoNotCloseTheAppOrLockTheDeviceBeforeSyncingCompletes", resourceCulture);
            }
        }

        public static string LoginServerInstructions {
            get {
                return ResourceManager.GetString("LoginServerInstructions", resourceCulture);
            }
        }

        public static string LoginTipText {
            get {
                return ResourceManager.GetString("LoginTipText", resourceCulture);
            }
        }

        public static string PleaseEnterTheServerAddress {
            get {
                return ResourceManager.GetString("PleaseEnterTheServerAddress", resourceCulture);
            }
        }

        public static string PleaseSelectACategoryForTheCase {
            get {
                return ResourceManager.GetString("PleaseSelectACategoryForTheCase", resourceCulture);
            }
        }

        public static string PleaseSelectAContractForTheActivityToBeCreatedUnder {
            get {
                return ResourceManager.GetString("PleaseSelectAContractForTheActivityToBeCreatedUnder", resourceCulture);
            }
        }

        public static string PleaseSelectAContractForTheCaseToBeCreatedUnder {
            get {
                return ResourceManager.GetString("PleaseSelectAContractForTheCaseToBeCreatedUnder", resourceCulture);
            }
        }

        public static string PleaseSync {
            get {
                return ResourceManager.GetString("PleaseSync", resourceCulture);
            }
        }

        public static string PleaseSynchronizeTheApplicationAndTryAgain {
            get {
                return ResourceManager.GetString("PleaseSynchronizeTheApplicationAndTryAgain", resourceCulture);
            }
        }

        public static string PleaseSyncTheApplicationImmediately {
            get {
                return ResourceManager.GetString("PleaseSyncTheApplicationImmediately", resourceCulture);
            }
        }

        public static string PleaseSyncToCheckForAssignedWork {
            get {
                return ResourceManager.GetString("PleaseSyncToCheckForAssignedWork", resourceCulture);
            }
        }

        public static string PleaseTrySynchronizingTheApplication {
            get {
                return ResourceManager.GetString("PleaseTrySynchronizingTheApplication", resourceCulture);
            }
        }

        public static string PmGroup {
            get {
                return ResourceManager.GetString("PmGroup", resourceCulture);
            }
        }

        public static string PmGroupNotSpecified {
            get {
                return ResourceManager.GetString("PmGroupNotSpecified", resourceCulture);
            }
        }

        public static string PmHistory {
            get {
                return ResourceManager.GetString("PmHistory", resourceCulture);
            }
        }

        public static string PmTask {
            get {
                return ResourceManager.GetString("PmTask", resourceCulture);
            }
        }

        public static string PmTaskDetails {
            get {
                return ResourceManager.GetString("PmTaskDetails", resourceCulture);
            }
        }

        public static string PmTaskNoLongerExistsOnClient {
            get {
                return ResourceManager.GetString("PmTaskNoLongerExistsOnClient", resourceCulture);
            }
        }

        public static string PmTasksCompleted {
            get {
                return ResourceManager.GetString("PmTasksCompleted", resourceCulture);
            }
        }

        public static string PoNumber {
            get {
                return ResourceManager.GetString("PoNumber", resourceCulture);
            }
        }

        public static string Portrait {
            get {
                return ResourceManager.GetString("Portrait", resourceCulture);
            }
        }

        public static string PreloadAllSystemsWithMyAssignedWork {
            get {
                return ResourceManager.GetString("PreloadAllSystemsWithMyAssignedWork", resourceCulture);
            }
        }

        public static string PreloadBanner {
            get {
                return ResourceManager.GetString("PreloadBanner", resourceCulture);
            }
        }

        public static string PreloadConfirmSystemsUnload {
            get {
                return ResourceManager.GetString("PreloadConfirmSystemsUnload", resourceCulture);
            }
        }

        public static string PreloadInformationText {
            get {
                return ResourceManager.GetString("PreloadInformationText", resourceCulture);
            }
        }

        public static string PreloadingSession {
            get {
                return ResourceManager.GetString("PreloadingSession", resourceCulture);
            }
        }

        public static string PreloadSynchronizationTimeout {
            get {
                return ResourceManager.GetString("PreloadSynchronizationTimeout", resourceCulture);
            }
        }

        public static string PreloadSystemsInBackground {
            get {
                return ResourceManager.GetString("PreloadSystemsInBackground", resourceCulture);
            }
        }

        public static string PreviewForm {
            get {
                return ResourceManager.GetString("PreviewForm", resourceCulture);
            }
        }

        public static string PreviousColon {
            get {
                return ResourceManager.GetString("PreviousColon", resourceCulture);
            }
        }

        public static string PreviousPm {
            get {
                return ResourceManager.GetString("PreviousPm", resourceCulture);
            }
        }

        public static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }

        public static string PrintCaseList {
            get {
                return ResourceManager.GetString("PrintCaseList", resourceCulture);
            }
        }

        public static string PrintItemsList {
            get {
                return ResourceManager.GetString("PrintItemsList", resourceCulture);
            }
        }

        public static string PrintLegend {
            get {
                return ResourceManager.GetString("PrintLegend", resourceCulture);
            }
        }

        public static string PrintOnlySelectedItems {
            get {
                return ResourceManager.GetString("PrintOnlySelectedItems", resourceCulture);
            }
        }

        public static string PrintOpenIssues {
            get {
                return ResourceManager.GetString("PrintOpenIssues", resourceCulture);
            }
        }

        public static string PrintQrCode {
            get {
                return ResourceManager.GetString("PrintQrCode", resourceCulture);
            }
        }

        public static string PrintSlipSheet {
            get {
                return ResourceManager.GetString("PrintSlipSheet", resourceCulture);
            }
        }

        public static string Priorities {
            get {
                return ResourceManager.GetString("Priorities", resourceCulture);
            }
        }

        public static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }

        public static string PriorityRequired {
            get {
                return ResourceManager.GetString("PriorityRequired", resourceCulture);
            }
        }

        public static string ProblemCause {
            get {
                return ResourceManager.GetString("ProblemCause", resourceCulture);
            }
        }

        public static string ProblemCauseRequired {
            get {
                return ResourceManager.GetString("ProblemCauseRequired", resourceCulture);
            }
        }

        public static string ProblemCauses {
            get {
                return ResourceManager.GetString("ProblemCauses", resourceCulture);
            }
        }

        public static string ProceedWithLoginQuestion {
            get {
                return ResourceManager.GetString("ProceedWithLoginQuestion", resourceCulture);
            }
        }

        public static string ProcessingAllWork {
            get {
                return ResourceManager.GetString("ProcessingAllWork", resourceCulture);
            }
        }

        public static string ProcessingAssignedWork {
            get {
                return ResourceManager.GetString("ProcessingAssignedWork", resourceCulture);
            }
        }

        public static string ProcessingDifferenceFile {
            get {
                return ResourceManager.GetString("ProcessingDifferenceFile", resourceCulture);
            }
        }

        public static string ProcessingInitialData {
            get {
                return ResourceManager.GetString("ProcessingInitialData", resourceCulture);
            }
        }

        public static string ProductionCells {
            get {
                return ResourceManager.GetString("ProductionCells", resourceCulture);
            }
        }

        public static string ProgressColon {
            get {
                return ResourceManager.GetString("ProgressColon", resourceCulture);
            }
        }

        public static string ProgressIndeterminateAccessibilityValue {
            get {
                return ResourceManager.GetString("ProgressIndeterminateAccessibilityValue", resourceCulture);
            }
        }

        public static string ProgressKeepZenviVanOpenWhileSyncCompletes {
            get {
                return ResourceManager.GetString("ProgressKeepZenviVanOpenWhileSyncCompletes", resourceCulture);
            }
        }

        public static string ProgressPreparingYourWork {
            get {
                return ResourceManager.GetString("ProgressPreparingYourWork", resourceCulture);
            }
        }

        public static string ProgressSyncAccessibilityLabel {
            get {
                return ResourceManager.GetString("ProgressSyncAccessibilityLabel", resourceCulture);
            }
        }

        public static string ProjectName {
            get {
                return ResourceManager.GetString("ProjectName", resourceCulture);
            }
        }

        public static string PurchaseDate {
            get {
                return ResourceManager.GetString("PurchaseDate", resourceCulture);
            }
        }

        public static string PurchaseInformation {
            get {
                return ResourceManager.GetString("PurchaseInformation", resourceCulture);
            }
        }

        public static string PurchaseNotes {
            get {
                return ResourceManager.GetString("PurchaseNotes", resourceCulture);
            }
        }

        public static string PurchaseOrder {
            get {
                return ResourceManager.GetString("PurchaseOrder", resourceCulture);
            }
        }

        public static string Queued {
            get {
                return ResourceManager.GetString("Queued", resourceCulture);
            }
        }

        public static string RateTerm {
            get {
                return ResourceManager.GetString("RateTerm", resourceCulture);
            }
        }

        public static string RateTermRequired {
            get {
                return ResourceManager.GetString("RateTermRequired", resourceCulture);
            }
        }

        public static string RateTerms {
            get {
                return ResourceManager.GetString("RateTerms", resourceCulture);
            }
        }

        public static string ReadyToStart {
            get {
                return ResourceManager.GetString("ReadyToStart", resourceCulture);
            }
        }

        public static string Reason {
            get {
                return ResourceManager.GetString("Reason", resourceCulture);
            }
        }

        public static string ReasonRequired {
            get {
                return ResourceManager.GetString("ReasonRequired", resourceCulture);
            }
        }

        public static string Reasons {
            get {
                return ResourceManager.GetString("Reasons", resourceCulture);
            }
        }

        public static string Recent {
            get {
                return ResourceManager.GetString("Recent", resourceCulture);
            }
        }

        public static string RecentScreens {
            get {
                return ResourceManager.GetString("RecentScreens", resourceCulture);
            }
        }

        public static string RecentSearches {
            get {
                return ResourceManager.GetString("RecentSearches", resourceCulture);
            }
        }

        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }

        public static string RefreshingUserPermissions {
            get {
                return ResourceManager.GetString("RefreshingUserPermissions", resourceCulture);
            }
        }

        public static string Rejected {
            get {
                return ResourceManager.GetString("Rejected", resourceCulture);
            }
        }

        public static string RelatedCases {
            get {
                return ResourceManager.GetString("RelatedCases", resourceCulture);
            }
        }

        public static string RelatedIssues {
            get {
                return ResourceManager.GetString("RelatedIssues", resourceCulture);
            }
        }

        public static string RelatedTask {
            get {
                return ResourceManager.GetString("RelatedTask", resourceCulture);
            }
        }

        public static string RelatedToColon {
            get {
                return ResourceManager.GetString("RelatedToColon", resourceCulture);
            }
        }

        public static string ReleaseDate {
            get {
                return ResourceManager.GetString("ReleaseDate", resourceCulture);
            }
        }

        public static string RemainingFormsOfTheSameType {
            get {
                return ResourceManager.GetString("RemainingFormsOfTheSameType", resourceCulture);
            }
        }

        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }

        public static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }

        public static string RemoveAsset {
            get {
                return ResourceManager.GetString("RemoveAsset", resourceCulture);
            }
        }

        public static string RemoveInternal {
            get {
                return ResourceManager.GetString("RemoveInternal", resourceCulture);
            }
        }

        public static string RemovingContractData {
            get {
                return ResourceManager.GetString("RemovingContractData", resourceCulture);
            }
        }

        public static string Repair {
            get {
                return ResourceManager.GetString("Repair", resourceCulture);
            }
        }

        public static string Repeating {
            get {
                return ResourceManager.GetString("Repeating", resourceCulture);
            }
        }

        public static string ReplaceCurrentFieldValue {
            get {
                return ResourceManager.GetString("ReplaceCurrentFieldValue", resourceCulture);
            }
        }

        public static string Report {
            get {
                return ResourceManager.GetString("Report", resourceCulture);
            }
        }

        public static string ReportedBy {
            get {
                return ResourceManager.GetString("ReportedBy", resourceCulture);
            }
        }

        public static string ReportedDateRequired {
            get {
                return ResourceManager.GetString("ReportedDateRequired", resourceCulture);
            }
        }

        public static string ReportedOn {
            get {
                return ResourceManager.GetString("ReportedOn", resourceCulture);
            }
        }

        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }

        public static string RepositionPin {
            get {
                return ResourceManager.GetString("RepositionPin", resourceCulture);
            }
        }

        public static string Reset {
            get {
                return ResourceManager.GetString("Reset", resourceCulture);
            }
        }

        public static string ResetConfirmation {
            get {
                return ResourceManager.GetString("ResetConfirmation", resourceCulture);
            }
        }

        public static string ResetDeviceTaskToInProgress {
            get {
                return ResourceManager.GetString("ResetDeviceTaskToInProgress", resourceCulture);
            }
        }

        public static string ResetDeviceTaskToNew {
            get {
                return ResourceManager.GetString("ResetDeviceTaskToNew", resourceCulture);
            }
        }

        public static string ResetForm {
            get {
                return ResourceManager.GetString("ResetForm", resourceCulture);
            }
        }
    }
}
