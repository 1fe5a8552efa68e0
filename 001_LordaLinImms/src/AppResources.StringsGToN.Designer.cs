namespace LordaLin.Imms {
    using System;
    
    
    /// <summary>
    ///   Static wrapper for accessing the <see cref="AppResources"/> resource file.
    /// </summary>
    public partial class AppResources {
        
        /// <summary>
        ///   Gets the value for Generating PDF Work Form Revision Download Records.
        /// </summary>
        public static string GeneratingPdfWorkFormRevisionDownloadRecords {
            get {
                return ResourceManager.GetString("GeneratingPdfWorkFormRevisionDownloadRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Geolocation.
        /// </summary>
        public static string Geolocation {
            get {
                return ResourceManager.GetString("Geolocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Group.
        /// </summary>
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Grouping.
        /// </summary>
        public static string Grouping {
            get {
                return ResourceManager.GetString("Grouping", resourceCulture);
            }
        }
        
        public static string PriorityAndTiming {
            get {
                return ResourceManager.GetString("PriorityAndTiming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Image is too large to open.
        /// </summary>
        public static string HasTooLargeImageToOpen {
            get {
                return ResourceManager.GetString("HasTooLargeImageToOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Hide labels.
        /// </summary>
        public static string HideLabels {
            get {
                return ResourceManager.GetString("HideLabels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Hide titles.
        /// </summary>
        public static string HideTitles {
            get {
                return ResourceManager.GetString("HideTitles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Home.
        /// </summary>
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Home Screen.
        /// </summary>
        public static string HomeScreen {
            get {
                return ResourceManager.GetString("HomeScreen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for To start building your home screen, add widgets to...
        /// </summary>
        public static string HomeScreenEmptyMessage {
            get {
                return ResourceManager.GetString("HomeScreenEmptyMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for If the problem continues please get in touch with the...
        /// </summary>
        public static string IfTheProblemContinuesPleaseGetInTouchWithTheSupportTeamForAssistance {
            get {
                return ResourceManager.GetString("IfTheProblemContinuesPleaseGetInTouchWithTheSupportTeamForAssistance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for If the problem persists, please contact your system administrator.
        /// </summary>
        public static string IfTheProblemPersistsPleaseContactYourSystemAdministrator {
            get {
                return ResourceManager.GetString("IfTheProblemPersistsPleaseContactYourSystemAdministrator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for If the problem remains, please reinstall the application.
        /// </summary>
        public static string IfTheProblemRemainsPleaseReinstallTheApplication {
            get {
                return ResourceManager.GetString("IfTheProblemRemainsPleaseReinstallTheApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for If the problem remains, please sync the application.
        /// </summary>
        public static string IfTheProblemRemainsPleaseSyncTheApplication {
            get {
                return ResourceManager.GetString("IfTheProblemRemainsPleaseSyncTheApplication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for If you proceed with the login, one of the previously...
        /// </summary>
        public static string IfYouProceedWithTheLoginOneOfThePreviouslyEstablishedSessionsWillBeTerminated {
            get {
                return ResourceManager.GetString("IfYouProceedWithTheLoginOneOfThePreviouslyEstablishedSessionsWillBeTerminated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Image download failed.
        /// </summary>
        public static string ImageDownloadFailed {
            get {
                return ResourceManager.GetString("ImageDownloadFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Image is being downloaded.
        /// </summary>
        public static string ImageIsBeingDownloaded {
            get {
                return ResourceManager.GetString("ImageIsBeingDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Import.
        /// </summary>
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Importing All Work.
        /// </summary>
        public static string ImportingAllWork {
            get {
                return ResourceManager.GetString("ImportingAllWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Importing Assigned Work.
        /// </summary>
        public static string ImportingAssignedWork {
            get {
                return ResourceManager.GetString("ImportingAssignedWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Importing Production Cells.
        /// </summary>
        public static string ImportingProductionCells {
            get {
                return ResourceManager.GetString("ImportingProductionCells", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Importing Profile.
        /// </summary>
        public static string ImportingProfile {
            get {
                return ResourceManager.GetString("ImportingProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for The profile could not be imported successfully.
        /// </summary>
        public static string ImportProfileErrorMessage {
            get {
                return ResourceManager.GetString("ImportProfileErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Profile has been imported successfully.
        /// </summary>
        public static string ImportProfileSuccessMessage {
            get {
                return ResourceManager.GetString("ImportProfileSuccessMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Include Custom Fields.
        /// </summary>
        public static string IncludeCustomFields {
            get {
                return ResourceManager.GetString("IncludeCustomFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Incoming.
        /// </summary>
        public static string Incoming {
            get {
                return ResourceManager.GetString("Incoming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Information.
        /// </summary>
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Information from the last form will be copied to the ...
        /// </summary>
        public static string InformationFromTheLastFormWillBeCopiedToRemainingForms {
            get {
                return ResourceManager.GetString("InformationFromTheLastFormWillBeCopiedToRemainingForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for ZenviVan.
        /// </summary>
        public static string ZenviVan {
            get {
                return ResourceManager.GetString("ZenviVan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Powered by ZenviVan.
        /// </summary>
        public static string PoweredByZenviVan {
            get {
                return ResourceManager.GetString("PoweredByZenviVan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for ZenviVan could not load systems: .
        /// </summary>
        public static string ZenviVanCouldNotLoadSystemsColon {
            get {
                return ResourceManager.GetString("ZenviVanCouldNotLoadSystemsColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Login with ZenviVan.
        /// </summary>
        public static string ZenviVanLogin {
            get {
                return ResourceManager.GetString("ZenviVanLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for ZenviVan Video Guide.
        /// </summary>
        public static string ZenviVanVideoGuide {
            get {
                return ResourceManager.GetString("ZenviVanVideoGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Initial estimated cost.
        /// </summary>
        public static string InitialEstimatedCost {
            get {
                return ResourceManager.GetString("InitialEstimatedCost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Initializing ZenviVan.
        /// </summary>
        public static string InitializingZenviVan {
            get {
                return ResourceManager.GetString("InitializingZenviVan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Status Initializing.
        /// </summary>
        public static string InitializingSession {
            get {
                return ResourceManager.GetString("InitializingSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Initiated.
        /// </summary>
        public static string Initiated {
            get {
                return ResourceManager.GetString("Initiated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Initiated by me.
        /// </summary>
        public static string InitiatedByMe {
            get {
                return ResourceManager.GetString("InitiatedByMe", resourceCulture);
            }
        }
        
        public static string InMilestone {
            get {
                return ResourceManager.GetString("InMilestone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for In Progress.
        /// </summary>
        public static string InProgress {
            get {
                return ResourceManager.GetString("InProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Install.
        /// </summary>
        public static string Install {
            get {
                return ResourceManager.GetString("Install", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Installation.
        /// </summary>
        public static string Installation {
            get {
                return ResourceManager.GetString("Installation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Installation Complete.
        /// </summary>
        public static string InstallationComplete {
            get {
                return ResourceManager.GetString("InstallationComplete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for InstallationComplete.
        /// </summary>
        public static string InstallationCompleteInternal {
            get {
                return ResourceManager.GetString("InstallationCompleteInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Install Time.
        /// </summary>
        public static string InstallTime {
            get {
                return ResourceManager.GetString("InstallTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Install time required.
        /// </summary>
        public static string InstallTimeRequired {
            get {
                return ResourceManager.GetString("InstallTimeRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Instruction: Attach barcode sticker in space below.
        /// </summary>
        public static string InstructionBarcodeBottom {
            get {
                return ResourceManager.GetString("InstructionBarcodeBottom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Instruction: Attach barcode sticker in space above.
        /// </summary>
        public static string InstructionBarcodeTop {
            get {
                return ResourceManager.GetString("InstructionBarcodeTop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for In Task.
        /// </summary>
        public static string InTask {
            get {
                return ResourceManager.GetString("InTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Asset information is not available, please go back t...
        /// </summary>
        public static string InvalidAssetInformationPleaseRefresh {
            get {
                return ResourceManager.GetString("InvalidAssetInformationPleaseRefresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Invalid export permissions.
        /// </summary>
        public static string InvalidExportPermissions {
            get {
                return ResourceManager.GetString("InvalidExportPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Invalid load configuration.
        /// </summary>
        public static string InvalidLoadConfiguration {
            get {
                return ResourceManager.GetString("InvalidLoadConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for The specified url is not valid. .
        /// </summary>
        public static string InvalidUrl {
            get {
                return ResourceManager.GetString("InvalidUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue.
        /// </summary>
        public static string Issue {
            get {
                return ResourceManager.GetString("Issue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue History.
        /// </summary>
        public static string IssueHistory {
            get {
                return ResourceManager.GetString("IssueHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue Resolved.
        /// </summary>
        public static string IssueResolved {
            get {
                return ResourceManager.GetString("IssueResolved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Is Device Status Last Completed Task Enabled.
        /// </summary>
        public static string IsDeviceStatusLastCompletedTaskEnabled {
            get {
                return ResourceManager.GetString("IsDeviceStatusLastCompletedTaskEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue resolved required.
        /// </summary>
        public static string IssueResolvedRequired {
            get {
                return ResourceManager.GetString("IssueResolvedRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issues.
        /// </summary>
        public static string Issues {
            get {
                return ResourceManager.GetString("Issues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for List of issues identified.
        /// </summary>
        public static string IssuesIdentified {
            get {
                return ResourceManager.GetString("IssuesIdentified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issues not specified.
        /// </summary>
        public static string IssuesNotSpecified {
            get {
                return ResourceManager.GetString("IssuesNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for List of issues remediated.
        /// </summary>
        public static string IssuesRemediated {
            get {
                return ResourceManager.GetString("IssuesRemediated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issues required.
        /// </summary>
        public static string IssuesRequired {
            get {
                return ResourceManager.GetString("IssuesRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue Type.
        /// </summary>
        public static string IssueType {
            get {
                return ResourceManager.GetString("IssueType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Issue Types.
        /// </summary>
        public static string IssueTypes {
            get {
                return ResourceManager.GetString("IssueTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Item.
        /// </summary>
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Item list.
        /// </summary>
        public static string ItemList {
            get {
                return ResourceManager.GetString("ItemList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Item Number.
        /// </summary>
        public static string ItemNumber {
            get {
                return ResourceManager.GetString("ItemNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Items.
        /// </summary>
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Item Status.
        /// </summary>
        public static string ItemStatus {
            get {
                return ResourceManager.GetString("ItemStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Job.
        /// </summary>
        public static string Job {
            get {
                return ResourceManager.GetString("Job", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Job Number.
        /// </summary>
        public static string JobNumber {
            get {
                return ResourceManager.GetString("JobNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Labels only.
        /// </summary>
        public static string LabelsOnly {
            get {
                return ResourceManager.GetString("LabelsOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Labor Categories.
        /// </summary>
        public static string LaborCategories {
            get {
                return ResourceManager.GetString("LaborCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Labor category.
        /// </summary>
        public static string LaborCategory {
            get {
                return ResourceManager.GetString("LaborCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Labor category required.
        /// </summary>
        public static string LaborCategoryRequired {
            get {
                return ResourceManager.GetString("LaborCategoryRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Landscape.
        /// </summary>
        public static string Landscape {
            get {
                return ResourceManager.GetString("Landscape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last 24 hours.
        /// </summary>
        public static string Last24Hours {
            get {
                return ResourceManager.GetString("Last24Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last 30 days.
        /// </summary>
        public static string Last30Days {
            get {
                return ResourceManager.GetString("Last30Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last 7 days.
        /// </summary>
        public static string Last7Days {
            get {
                return ResourceManager.GetString("Last7Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last access: .
        /// </summary>
        public static string LastAccessColon {
            get {
                return ResourceManager.GetString("LastAccessColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last Modified.
        /// </summary>
        public static string LastModified {
            get {
                return ResourceManager.GetString("LastModified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for LastModified.
        /// </summary>
        public static string LastModifiedInternal {
            get {
                return ResourceManager.GetString("LastModifiedInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last PM.
        /// </summary>
        public static string LastPm {
            get {
                return ResourceManager.GetString("LastPm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last sync: .
        /// </summary>
        public static string LastSyncColon {
            get {
                return ResourceManager.GetString("LastSyncColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last sync: Less than a minute ago.
        /// </summary>
        public static string LastSyncColonLessThanAMinuteAgo {
            get {
                return ResourceManager.GetString("LastSyncColonLessThanAMinuteAgo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last sync: Never syncronized.
        /// </summary>
        public static string LastSyncColonNeverSynchronized {
            get {
                return ResourceManager.GetString("LastSyncColonNeverSynchronized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last synchronization: .
        /// </summary>
        public static string LastSynchronizationColon {
            get {
                return ResourceManager.GetString("LastSynchronizationColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last updated.
        /// </summary>
        public static string LastUpdated {
            get {
                return ResourceManager.GetString("LastUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Last viewed: Never.
        /// </summary>
        public static string LastViewedNever {
            get {
                return ResourceManager.GetString("LastViewedNever", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Layout.
        /// </summary>
        public static string LayoutCapitalized {
            get {
                return ResourceManager.GetString("LayoutCapitalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Lead Tech.
        /// </summary>
        public static string LeadTech {
            get {
                return ResourceManager.GetString("LeadTech", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Leaving the ZenviVan session will require you to au...
        /// </summary>
        public static string LeaveZenviVanConfirm {
            get {
                return ResourceManager.GetString("LeaveZenviVanConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Legend.
        /// </summary>
        public static string Legend {
            get {
                return ResourceManager.GetString("Legend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Length not available.
        /// </summary>
        public static string LengthNotAvailable {
            get {
                return ResourceManager.GetString("LengthNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loaded Contracts.
        /// </summary>
        public static string LoadedContracts {
            get {
                return ResourceManager.GetString("LoadedContracts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading ACC Models.
        /// </summary>
        public static string LoadingAccModels {
            get {
                return ResourceManager.GetString("LoadingAccModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Actions.
        /// </summary>
        public static string LoadingActions {
            get {
                return ResourceManager.GetString("LoadingActions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Activities.
        /// </summary>
        public static string LoadingActivities {
            get {
                return ResourceManager.GetString("LoadingActivities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading assets.
        /// </summary>
        public static string LoadingAssets {
            get {
                return ResourceManager.GetString("LoadingAssets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading All Work.
        /// </summary>
        public static string LoadingAllWork {
            get {
                return ResourceManager.GetString("LoadingAllWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading All Devices.
        /// </summary>
        public static string LoadingAllDevices {
            get {
                return ResourceManager.GetString("LoadingAllDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Devices.
        /// </summary>
        public static string LoadingAllDevicesStepLabel {
            get {
                return ResourceManager.GetString("LoadingAllDevicesStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Assigned Work.
        /// </summary>
        public static string LoadingAssignedWork {
            get {
                return ResourceManager.GetString("LoadingAssignedWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Cases.
        /// </summary>
        public static string LoadingAssignedWorkStepLabel {
            get {
                return ResourceManager.GetString("LoadingAssignedWorkStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading cases: .
        /// </summary>
        public static string LoadingColonCases {
            get {
                return ResourceManager.GetString("LoadingColonCases", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading case updates: .
        /// </summary>
        public static string LoadingColonCaseUpdates {
            get {
                return ResourceManager.GetString("LoadingColonCaseUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Retrieving contract-specific data.
        /// </summary>
        public static string LoadingContractSpecificData {
            get {
                return ResourceManager.GetString("LoadingContractSpecificData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading contracts: .
        /// </summary>
        public static string LoadingColonContracts {
            get {
                return ResourceManager.GetString("LoadingColonContracts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading drawings: .
        /// </summary>
        public static string LoadingColonDrawings {
            get {
                return ResourceManager.GetString("LoadingColonDrawings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading PDF work forms: .
        /// </summary>
        public static string LoadingColonPdfWorkForms {
            get {
                return ResourceManager.GetString("LoadingColonPdfWorkForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading work ticket updates: .
        /// </summary>
        public static string LoadingColonWorkTicketUpdates {
            get {
                return ResourceManager.GetString("LoadingColonWorkTicketUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Contracts.
        /// </summary>
        public static string LoadingContracts {
            get {
                return ResourceManager.GetString("LoadingContracts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Contracts.
        /// </summary>
        public static string LoadingContractsStepLabel {
            get {
                return ResourceManager.GetString("LoadingContractsStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading details and updates...
        /// </summary>
        public static string LoadingDetailsAndUpdates {
            get {
                return ResourceManager.GetString("LoadingDetailsAndUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading drawing.
        /// </summary>
        public static string LoadingDrawing {
            get {
                return ResourceManager.GetString("LoadingDrawing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading drawings and devices.
        /// </summary>
        public static string LoadingDrawingDeviceMappings {
            get {
                return ResourceManager.GetString("LoadingDrawingDeviceMappings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Symbology.
        /// </summary>
        public static string LoadingDrawingSetsAndDrawings {
            get {
                return ResourceManager.GetString("LoadingDrawingSetsAndDrawings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading device data.
        /// </summary>
        public static string LoadingDeviceData {
            get {
                return ResourceManager.GetString("LoadingDeviceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading form.
        /// </summary>
        public static string LoadingForm {
            get {
                return ResourceManager.GetString("LoadingForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading form tasks: .
        /// </summary>
        public static string LoadingFormTasksByContract {
            get {
                return ResourceManager.GetString("LoadingFormTasksByContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading form tasks.
        /// </summary>
        public static string LoadingFormTasksStepLabel {
            get {
                return ResourceManager.GetString("LoadingFormTasksStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading initial data...
        /// </summary>
        public static string LoadingInitialData {
            get {
                return ResourceManager.GetString("LoadingInitialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading locations...
        /// </summary>
        public static string LoadingLocations {
            get {
                return ResourceManager.GetString("LoadingLocations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Open Work.
        /// </summary>
        public static string LoadingOpenWork {
            get {
                return ResourceManager.GetString("LoadingOpenWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Open Work.
        /// </summary>
        public static string LoadingOpenWorkStepLabel {
            get {
                return ResourceManager.GetString("LoadingOpenWorkStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading PM Task Results.
        /// </summary>
        public static string LoadingPmTaskResults {
            get {
                return ResourceManager.GetString("LoadingPmTaskResults", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading production cells: .
        /// </summary>
        public static string LoadingProductionCells {
            get {
                return ResourceManager.GetString("LoadingProductionCells", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading production production cells: .
        /// </summary>
        public static string LoadingProductionCellsByContract {
            get {
                return ResourceManager.GetString("LoadingProductionCellsByContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Cells.
        /// </summary>
        public static string LoadingProductionCellsStepLabel {
            get {
                return ResourceManager.GetString("LoadingProductionCellsStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Retrieving business objects.
        /// </summary>
        public static string LoadingRequiredData {
            get {
                return ResourceManager.GetString("LoadingRequiredData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading element definitions...
        /// </summary>
        public static string LoadingSystemElements {
            get {
                return ResourceManager.GetString("LoadingSystemElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading the systems.
        /// </summary>
        public static string LoadingSystems {
            get {
                return ResourceManager.GetString("LoadingSystems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading tasks: .
        /// </summary>
        public static string LoadingTasksByContract {
            get {
                return ResourceManager.GetString("LoadingTasksByContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading tasks.
        /// </summary>
        public static string LoadingTasksStepLabel {
            get {
                return ResourceManager.GetString("LoadingTasksStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading unavailable schedule blocks.
        /// </summary>
        public static string LoadingUnavailableScheduleBlocks {
            get {
                return ResourceManager.GetString("LoadingUnavailableScheduleBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading updated devices: .
        /// </summary>
        public static string LoadingUpdatedDevicesByContract {
            get {
                return ResourceManager.GetString("LoadingUpdatedDevicesByContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Devices.
        /// </summary>
        public static string LoadingUpdatedDevicesStepLabel {
            get {
                return ResourceManager.GetString("LoadingUpdatedDevicesStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Device State.
        /// </summary>
        public static string LoadingDrawingDeviceTransitions {
            get {
                return ResourceManager.GetString("LoadingDrawingDeviceTransitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Loading Spares.
        /// </summary>
        public static string LoadingAssetSpares {
            get {
                return ResourceManager.GetString("LoadingAssetSpares", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Removing Deleted Assets.
        /// </summary>
        public static string RemovingDeletedAssets {
            get {
                return ResourceManager.GetString("RemovingDeletedAssets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Removing Deleted Cases.
        /// </summary>
        public static string RemovingDeletedCases {
            get {
                return ResourceManager.GetString("RemovingDeletedCases", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Removing Revoked Devices.
        /// </summary>
        public static string RemovingRevokedDevices {
            get {
                return ResourceManager.GetString("RemovingRevokedDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Removing Revoked Devices.
        /// </summary>
        public static string RemovingRevokedDevicesStepLabel {
            get {
                return ResourceManager.GetString("RemovingRevokedDevicesStepLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Local Time.
        /// </summary>
        public static string LocalEntityTime {
            get {
                return ResourceManager.GetString("LocalEntityTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location.
        /// </summary>
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location:.
        /// </summary>
        public static string LocationColon {
            get {
                return ResourceManager.GetString("LocationColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location description.
        /// </summary>
        public static string LocationDescription {
            get {
                return ResourceManager.GetString("LocationDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for By continuing past this screen, your device will trans...
        /// </summary>
        public static string LocationDisclosureStatement {
            get {
                return ResourceManager.GetString("LocationDisclosureStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location Has Pending Updates.
        /// </summary>
        public static string LocationHasPendingUpdates {
            get {
                return ResourceManager.GetString("LocationHasPendingUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location required.
        /// </summary>
        public static string LocationRequired {
            get {
                return ResourceManager.GetString("LocationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Locations.
        /// </summary>
        public static string Locations {
            get {
                return ResourceManager.GetString("Locations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Location Type.
        /// </summary>
        public static string LocationType {
            get {
                return ResourceManager.GetString("LocationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Log In.
        /// </summary>
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Login Provider.
        /// </summary>
        public static string LoginProvider {
            get {
                return ResourceManager.GetString("LoginProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Login with Google.
        /// </summary>
        public static string LoginWithGoogle {
            get {
                return ResourceManager.GetString("LoginWithGoogle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Logon Banner.
        /// </summary>
        public static string LogonBanner {
            get {
                return ResourceManager.GetString("LogonBanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Log Out.
        /// </summary>
        public static string LogOut {
            get {
                return ResourceManager.GetString("LogOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Maintenance Tasks.
        /// </summary>
        public static string MaintenanceTasks {
            get {
                return ResourceManager.GetString("MaintenanceTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Make.
        /// </summary>
        public static string Make {
            get {
                return ResourceManager.GetString("Make", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Manufactured.
        /// </summary>
        public static string Manufactured {
            get {
                return ResourceManager.GetString("Manufactured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Manufacturer.
        /// </summary>
        public static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Manufacturer required.
        /// </summary>
        public static string ManufacturerRequired {
            get {
                return ResourceManager.GetString("ManufacturerRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Manufacturers.
        /// </summary>
        public static string Manufacturers {
            get {
                return ResourceManager.GetString("Manufacturers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Material.
        /// </summary>
        public static string Material {
            get {
                return ResourceManager.GetString("Material", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Material list.
        /// </summary>
        public static string MaterialList {
            get {
                return ResourceManager.GetString("MaterialList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Material required.
        /// </summary>
        public static string MaterialRequired {
            get {
                return ResourceManager.GetString("MaterialRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Material Usage.
        /// </summary>
        public static string MaterialUsage {
            get {
                return ResourceManager.GetString("MaterialUsage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Maximum photos allowed: .
        /// </summary>
        public static string MaximumPhotosAllowed {
            get {
                return ResourceManager.GetString("MaximumPhotosAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Menu.
        /// </summary>
        public static string Menu {
            get {
                return ResourceManager.GetString("Menu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Enter in your search criteria.
        /// </summary>
        public static string MenuDefaultActivityName {
            get {
                return ResourceManager.GetString("MenuDefaultActivityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Enter in your search criteria.
        /// </summary>
        public static string MenuDefaultDeviceContainer {
            get {
                return ResourceManager.GetString("MenuDefaultDeviceContainer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No sections match the filtering criteria.
        /// </summary>
        public static string MenuSearchNoExactMatchFoundMessage {
            get {
                return ResourceManager.GetString("MenuSearchNoExactMatchFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No sections available.
        /// </summary>
        public static string MenuSearchNotFoundMessage {
            get {
                return ResourceManager.GetString("MenuSearchNotFoundMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for {0} to get started..
        /// </summary>
        public static string MenuToGetStarted {
            get {
                return ResourceManager.GetString("MenuToGetStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Mileage.
        /// </summary>
        public static string Mileage {
            get {
                return ResourceManager.GetString("Mileage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Mileage required.
        /// </summary>
        public static string MileageRequired {
            get {
                return ResourceManager.GetString("MileageRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Milestone.
        /// </summary>
        public static string Milestone {
            get {
                return ResourceManager.GetString("Milestone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Milestones.
        /// </summary>
        public static string Milestones {
            get {
                return ResourceManager.GetString("Milestones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Miscellaneous expense.
        /// </summary>
        public static string MiscellaneousExpense {
            get {
                return ResourceManager.GetString("MiscellaneousExpense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Miscellaneous expenses.
        /// </summary>
        public static string MiscellaneousExpenses {
            get {
                return ResourceManager.GetString("MiscellaneousExpenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Model.
        /// </summary>
        public static string Model {
            get {
                return ResourceManager.GetString("Model", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Model.
        /// </summary>
        public static string ModelCapitalized {
            get {
                return ResourceManager.GetString("ModelCapitalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Model and Markups.
        /// </summary>
        public static string ModelAndMarkups {
            get {
                return ResourceManager.GetString("ModelAndMarkups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Model required.
        /// </summary>
        public static string ModelRequired {
            get {
                return ResourceManager.GetString("ModelRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Models.
        /// </summary>
        public static string Models {
            get {
                return ResourceManager.GetString("Models", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Month.
        /// </summary>
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Multi-Photo.
        /// </summary>
        public static string MultiPhoto {
            get {
                return ResourceManager.GetString("MultiPhoto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Multiple cases are associated with this asset.He...
        /// </summary>
        public static string MultipleCasesHelpMessage {
            get {
                return ResourceManager.GetString("MultipleCasesHelpMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My.
        /// </summary>
        public static string My {
            get {
                return ResourceManager.GetString("My", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Calendar.
        /// </summary>
        public static string MyCalendar {
            get {
                return ResourceManager.GetString("MyCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Cases.
        /// </summary>
        public static string MyCases {
            get {
                return ResourceManager.GetString("MyCases", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Daily Report.
        /// </summary>
        public static string MyDailyReport {
            get {
                return ResourceManager.GetString("MyDailyReport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My In Progress Tasks.
        /// </summary>
        public static string MyInProgressTasks {
            get {
                return ResourceManager.GetString("MyInProgressTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Work.
        /// </summary>
        public static string MyWork {
            get {
                return ResourceManager.GetString("MyWork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for MyWork.
        /// </summary>
        public static string MyWorkInternal {
            get {
                return ResourceManager.GetString("MyWorkInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Work - Space Tickets.
        /// </summary>
        public static string MyWorkSpaceTickets {
            get {
                return ResourceManager.GetString("MyWorkSpaceTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for My Work - Tickets.
        /// </summary>
        public static string MyWorkTickets {
            get {
                return ResourceManager.GetString("MyWorkTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Name.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Name.
        /// </summary>
        public static string NameCapitalized {
            get {
                return ResourceManager.GetString("NameCapitalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Navigation.
        /// </summary>
        public static string Navigation {
            get {
                return ResourceManager.GetString("Navigation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Network connection is unavailable.
        /// </summary>
        public static string NetworkConnectionUnavailable {
            get {
                return ResourceManager.GetString("NetworkConnectionUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New.
        /// </summary>
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New Asset.
        /// </summary>
        public static string NewAsset {
            get {
                return ResourceManager.GetString("NewAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New.
        /// </summary>
        public static string NewCapitalized {
            get {
                return ResourceManager.GetString("NewCapitalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New Case.
        /// </summary>
        public static string NewCase {
            get {
                return ResourceManager.GetString("NewCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New Contract(s) to load:.
        /// </summary>
        public static string NewContractsToLoad {
            get {
                return ResourceManager.GetString("NewContractsToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New feedback.
        /// </summary>
        public static string NewFeedback {
            get {
                return ResourceManager.GetString("NewFeedback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for New Server Session.
        /// </summary>
        public static string NewServerSession {
            get {
                return ResourceManager.GetString("NewServerSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Next.
        /// </summary>
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Next 30 days.
        /// </summary>
        public static string Next30Days {
            get {
                return ResourceManager.GetString("Next30Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for Next 7 days.
        /// </summary>
        public static string Next7Days {
            get {
                return ResourceManager.GetString("Next7Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No users available.
        /// </summary>
        public static string NoActivityAssignableUsersFound {
            get {
                return ResourceManager.GetString("NoActivityAssignableUsersFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No categories available.
        /// </summary>
        public static string NoActivityCategoriesFound {
            get {
                return ResourceManager.GetString("NoActivityCategoriesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset condition codes found.
        /// </summary>
        public static string NoAssetConditionCodesFound {
            get {
                return ResourceManager.GetString("NoAssetConditionCodesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset installed.
        /// </summary>
        public static string NoAssetInstalled {
            get {
                return ResourceManager.GetString("NoAssetInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset manufacturers found.
        /// </summary>
        public static string NoAssetManufacturersFound {
            get {
                return ResourceManager.GetString("NoAssetManufacturersFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset models found.
        /// </summary>
        public static string NoAssetModelsFound {
            get {
                return ResourceManager.GetString("NoAssetModelsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset owners found.
        /// </summary>
        public static string NoAssetOwnersFound {
            get {
                return ResourceManager.GetString("NoAssetOwnersFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No assets found.
        /// </summary>
        public static string NoAssetsFound {
            get {
                return ResourceManager.GetString("NoAssetsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No assets match the filtering criteria.
        /// </summary>
        public static string NoAssetsMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoAssetsMatchFilteringCriteria", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for You have not selected an asset. Please select an a...
        /// </summary>
        public static string NoAssetSelectedPleaseSelectAnAsset {
            get {
                return ResourceManager.GetString("NoAssetSelectedPleaseSelectAnAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset statuses found.
        /// </summary>
        public static string NoAssetStatusesFound {
            get {
                return ResourceManager.GetString("NoAssetStatusesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No asset state transitions found.
        /// </summary>
        public static string NoAssetTransitionsFound {
            get {
                return ResourceManager.GetString("NoAssetTransitionsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No associated asset.
        /// </summary>
        public static string NoAssociatedAsset {
            get {
                return ResourceManager.GetString("NoAssociatedAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No priorities available.
        /// </summary>
        public static string NoAvailableCasePrioritiesFound {
            get {
                return ResourceManager.GetString("NoAvailableCasePrioritiesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No contracts found.
        /// </summary>
        public static string NoAvailableContractsFound {
            get {
                return ResourceManager.GetString("NoAvailableContractsFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No authentication providers available.
        /// </summary>
        public static string NoAvailableProviders {
            get {
                return ResourceManager.GetString("NoAvailableProviders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No cases found.
        /// </summary>
        public static string NoCasesFound {
            get {
                return ResourceManager.GetString("NoCasesFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No cases match the filtering criteria.
        /// </summary>
        public static string NoCasesMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoCasesMatchFilteringCriteria", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No closed cases.
        /// </summary>
        public static string NoClosedCases {
            get {
                return ResourceManager.GetString("NoClosedCases", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gets the value for No common contracts available.
        /// </summary>
        public static string NoCommonContractsAvailable {
            get {
                return ResourceManager.GetString("NoCommonContractsAvailable", resourceCulture);
            }
        }
    }
}
