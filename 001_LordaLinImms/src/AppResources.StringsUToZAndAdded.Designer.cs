namespace LordaLin.Imms {
    using System;
    
    
    public partial class AppResources {
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to create a case..
        /// </summary>
        public static string UnableToCreateCase {
            get {
                return ResourceManager.GetString("UnableToCreateCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to create a work ticket..
        /// </summary>
        public static string UnableToCreateWorkTicket {
            get {
                return ResourceManager.GetString("UnableToCreateWorkTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Latest revision is not available onsite or requires authentication for download..
        /// </summary>
        public static string UnableToFindCurrentFormRevision {
            get {
                return ResourceManager.GetString("UnableToFindCurrentFormRevision", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to perform.
        /// </summary>
        public static string UnableToPerform {
            get {
                return ResourceManager.GetString("UnableToPerform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to retrieve the full task information..
        /// </summary>
        public static string UnableToRetrieveFullTaskInformation {
            get {
                return ResourceManager.GetString("UnableToRetrieveFullTaskInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to load 3D view. Please check connectivity and try again..
        /// </summary>
        public static string UnableToLoad3DViewCheckConnectivity {
            get {
                return ResourceManager.GetString("UnableToLoad3DViewCheckConnectivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to load 3D view. The video URL is either unavailable or invalid..
        /// </summary>
        public static string UnableToLoad3DViewUrlUnavailable {
            get {
                return ResourceManager.GetString("UnableToLoad3DViewUrlUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to update activity..
        /// </summary>
        public static string UnableToUpdateActivity {
            get {
                return ResourceManager.GetString("UnableToUpdateActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to update case..
        /// </summary>
        public static string UnableToUpdateCase {
            get {
                return ResourceManager.GetString("UnableToUpdateCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to update work ticket..
        /// </summary>
        public static string UnableToUpdateWorkTicket {
            get {
                return ResourceManager.GetString("UnableToUpdateWorkTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This case has not been assigned to any work ticket, therefore you will not be able to assign labor or material information to this case. Would you like to do so now?.
        /// </summary>
        public static string UnassignedCaseMessage {
            get {
                return ResourceManager.GetString("UnassignedCaseMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unauthorized Request Submitted for Creation of New Case.
        /// </summary>
        public static string UnauthorizedForCaseCreation {
            get {
                return ResourceManager.GetString("UnauthorizedForCaseCreation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable.
        /// </summary>
        public static string Unavailable {
            get {
                return ResourceManager.GetString("Unavailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Feeder Unavailable.
        /// </summary>
        public static string FeederUnavailable {
            get {
                return ResourceManager.GetString("FeederUnavailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Feeder Unavailable (Disabled).
        /// </summary>
        public static string FeederUnavailableDisabled {
            get {
                return ResourceManager.GetString("FeederUnavailableDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable (Blocks).
        /// </summary>
        public static string UnavailableBlocks {
            get {
                return ResourceManager.GetString("UnavailableBlocks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undo.
        /// </summary>
        public static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undone.
        /// </summary>
        public static string Undone {
            get {
                return ResourceManager.GetString("Undone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undone by.
        /// </summary>
        public static string UndoneBy {
            get {
                return ResourceManager.GetString("UndoneBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstallation.
        /// </summary>
        public static string Uninstallation {
            get {
                return ResourceManager.GetString("Uninstallation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall Time.
        /// </summary>
        public static string UninstallTime {
            get {
                return ResourceManager.GetString("UninstallTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uninstall Time is required..
        /// </summary>
        public static string UninstallTimeRequired {
            get {
                return ResourceManager.GetString("UninstallTimeRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID.
        /// </summary>
        public static string UniqueId {
            get {
                return ResourceManager.GetString("UniqueId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID must be three symbols and can contain only alphanumeric symbols..
        /// </summary>
        public static string UniqueIdThreeSymbols {
            get {
                return ResourceManager.GetString("UniqueIdThreeSymbols", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unit of Measurement.
        /// </summary>
        public static string UnitOfMeasurement {
            get {
                return ResourceManager.GetString("UnitOfMeasurement", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unit of Measurement List.
        /// </summary>
        public static string UnitOfMeasurementList {
            get {
                return ResourceManager.GetString("UnitOfMeasurementList", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unit of Measurement is required..
        /// </summary>
        public static string UnitOfMeasurementRequired {
            get {
                return ResourceManager.GetString("UnitOfMeasurementRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Units.
        /// </summary>
        public static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unknown.
        /// </summary>
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to An unknown error has occurred. Please try again..
        /// </summary>
        public static string UnknownErrorOccurredPleaseTryAgain {
            get {
                return ResourceManager.GetString("UnknownErrorOccurredPleaseTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Unknown internal error type {0}.
        /// </summary>
        public static string UnknownInternal {
            get {
                return ResourceManager.GetString("UnknownInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Up.
        /// </summary>
        public static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Upcoming.
        /// </summary>
        public static string Upcoming {
            get {
                return ResourceManager.GetString("Upcoming", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update.
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update Asset.
        /// </summary>
        public static string UpdateAsset {
            get {
                return ResourceManager.GetString("UpdateAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update Comments.
        /// </summary>
        public static string UpdateComments {
            get {
                return ResourceManager.GetString("UpdateComments", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updated.
        /// </summary>
        public static string Updated {
            get {
                return ResourceManager.GetString("Updated", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Updated {0} hr. ago.
        /// </summary>
        public static string CaseCompactCardUpdatedHoursAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardUpdatedHoursAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Updated {0} min. ago.
        /// </summary>
        public static string CaseCompactCardUpdatedAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardUpdatedAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Updated yesterday.
        /// </summary>
        public static string CaseCompactCardUpdatedYesterday {
            get {
                return ResourceManager.GetString("CaseCompactCardUpdatedYesterday", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Updated {0} days ago.
        /// </summary>
        public static string CaseCompactCardUpdatedDaysAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardUpdatedDaysAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Updated by.
        /// </summary>
        public static string UpdatedBy {
            get {
                return ResourceManager.GetString("UpdatedBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updated.
        /// </summary>
        public static string UpdatedCapitalized {
            get {
                return ResourceManager.GetString("UpdatedCapitalized", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updated a drawing pin.
        /// </summary>
        public static string UpdatedDrawingPin {
            get {
                return ResourceManager.GetString("UpdatedDrawingPin", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update Details.
        /// </summary>
        public static string UpdateDetails {
            get {
                return ResourceManager.GetString("UpdateDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updated fields.
        /// </summary>
        public static string UpdatedFields {
            get {
                return ResourceManager.GetString("UpdatedFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updated on.
        /// </summary>
        public static string UpdatedOn {
            get {
                return ResourceManager.GetString("UpdatedOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update Files.
        /// </summary>
        public static string UpdateFiles {
            get {
                return ResourceManager.GetString("UpdateFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update your filters to view more items or requests..
        /// </summary>
        public static string UpdateFiltersToViewMore {
            get {
                return ResourceManager.GetString("UpdateFiltersToViewMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update Information.
        /// </summary>
        public static string UpdateInformation {
            get {
                return ResourceManager.GetString("UpdateInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Update information without changing status.
        /// </summary>
        public static string UpdateInformationWithoutChangingStatus {
            get {
                return ResourceManager.GetString("UpdateInformationWithoutChangingStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updates.
        /// </summary>
        public static string Updates {
            get {
                return ResourceManager.GetString("Updates", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Updating Asset.
        /// </summary>
        public static string UpdatingAsset {
            get {
                return ResourceManager.GetString("UpdatingAsset", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Upgrade.
        /// </summary>
        public static string Upgrade {
            get {
                return ResourceManager.GetString("Upgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Usability.
        /// </summary>
        public static string Usability {
            get {
                return ResourceManager.GetString("Usability", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Usable.
        /// </summary>
        public static string Usable {
            get {
                return ResourceManager.GetString("Usable", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Useful Lifetime.
        /// </summary>
        public static string UsefulLifetime {
            get {
                return ResourceManager.GetString("UsefulLifetime", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Use PM Scheduling Window.
        /// </summary>
        public static string UsePmSchedulingWindowEnabled {
            get {
                return ResourceManager.GetString("UsePmSchedulingWindowEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to User.
        /// </summary>
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to User Guide.
        /// </summary>
        public static string UserGuide {
            get {
                return ResourceManager.GetString("UserGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to user.
        /// </summary>
        public static string UserInternal {
            get {
                return ResourceManager.GetString("UserInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Data synchronization canceled..
        /// </summary>
        public static string UserManuallyCanceledDataSynchronization {
            get {
                return ResourceManager.GetString("UserManuallyCanceledDataSynchronization", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Username.
        /// </summary>
        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Users.
        /// </summary>
        public static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Video.
        /// </summary>
        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Video Guide.
        /// </summary>
        public static string VideoGuide {
            get {
                return ResourceManager.GetString("VideoGuide", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to This feature is not currently supported on the video library..
        /// </summary>
        public static string VideoLibraryIsNotSupported {
            get {
                return ResourceManager.GetString("VideoLibraryIsNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View Form.
        /// </summary>
        public static string ViewForm {
            get {
                return ResourceManager.GetString("ViewForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View in App.
        /// </summary>
        public static string ViewInApp {
            get {
                return ResourceManager.GetString("ViewInApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View in 3D.
        /// </summary>
        public static string ViewIn3D {
            get {
                return ResourceManager.GetString("ViewIn3D", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View Tasks.
        /// </summary>
        public static string ViewTasks {
            get {
                return ResourceManager.GetString("ViewTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Viewing large PDF files and files with complex geometry (e.g. lots of shapes and/or text) can temporarily cause your device&apos;s screen to appear white. Try zooming in or out or tapping Here to refresh the display..
        /// </summary>
        public static string ViewingLargePdfFiles {
            get {
                return ResourceManager.GetString("ViewingLargePdfFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Viewing large PDF files and files with complex geometry (e.g. lots of shapes and/or text) can temporarily cause your device&apos;s screen to appear white. Try zooming in or out or refreshing the view..
        /// </summary>
        public static string ViewingComplexPdfFiles {
            get {
                return ResourceManager.GetString("ViewingComplexPdfFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View Item List Only.
        /// </summary>
        public static string ViewItemListOnly {
            get {
                return ResourceManager.GetString("ViewItemListOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View on the Web.
        /// </summary>
        public static string ViewOnTheWeb {
            get {
                return ResourceManager.GetString("ViewOnTheWeb", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to View Options.
        /// </summary>
        public static string ViewOptions {
            get {
                return ResourceManager.GetString("ViewOptions", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Connecting to the session preload server.
        /// </summary>
        public static string ConnectionToSessionPreloadServer {
            get {
                return ResourceManager.GetString("ConnectionToSessionPreloadServer", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Waiting for session preloading to start.
        /// </summary>
        public static string WaitingForSessionPreloadToStart {
            get {
                return ResourceManager.GetString("WaitingForSessionPreloadToStart", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Warehouse.
        /// </summary>
        public static string Warehouse {
            get {
                return ResourceManager.GetString("Warehouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Warehouse is required.
        /// </summary>
        public static string WarehouseRequired {
            get {
                return ResourceManager.GetString("WarehouseRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Warehouses.
        /// </summary>
        public static string Warehouses {
            get {
                return ResourceManager.GetString("Warehouses", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Warranty Information.
        /// </summary>
        public static string WarrantyInformation {
            get {
                return ResourceManager.GetString("WarrantyInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to This asset is set to not-expired and to disposed in all warehouses. Would you like to submit the form anyway?.
        /// </summary>
        public static string WarrantyNotExpiredDisposedAssetWarning {
            get {
                return ResourceManager.GetString("WarrantyNotExpiredDisposedAssetWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Watching.
        /// </summary>
        public static string Watching {
            get {
                return ResourceManager.GetString("Watching", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Week.
        /// </summary>
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Hello &lt;strong&gt;{0}&lt;/strong&gt;.
        /// </summary>
        public static string WelcomeStringText {
            get {
                return ResourceManager.GetString("WelcomeStringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to What&apos;s New.
        /// </summary>
        public static string WhatsNew {
            get {
                return ResourceManager.GetString("WhatsNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Wide.
        /// </summary>
        public static string Wide {
            get {
                return ResourceManager.GetString("Wide", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Wide Sidebar.
        /// </summary>
        public static string WideSidebar {
            get {
                return ResourceManager.GetString("WideSidebar", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Will skip.
        /// </summary>
        public static string WillSkip {
            get {
                return ResourceManager.GetString("WillSkip", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Activity.
        /// </summary>
        public static string WorkActivity {
            get {
                return ResourceManager.GetString("WorkActivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Workflow.
        /// </summary>
        public static string Workflow {
            get {
                return ResourceManager.GetString("Workflow", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Workflow and Updates.
        /// </summary>
        public static string WorkflowAndUpdates {
            get {
                return ResourceManager.GetString("WorkflowAndUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The form&apos;s image files failed to download..
        /// </summary>
        public static string WorkFormImageFailedToDownload {
            get {
                return ResourceManager.GetString("WorkFormImageFailedToDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The form failed to download..
        /// </summary>
        public static string WorkFormFailedToDownload {
            get {
                return ResourceManager.GetString("WorkFormFailedToDownload", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Package.
        /// </summary>
        public static string WorkPackage {
            get {
                return ResourceManager.GetString("WorkPackage", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Package ID.
        /// </summary>
        public static string WorkPackageId {
            get {
                return ResourceManager.GetString("WorkPackageId", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Ticket.
        /// </summary>
        public static string WorkTicket {
            get {
                return ResourceManager.GetString("WorkTicket", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Work Ticket Tasks.
        /// </summary>
        public static string WorkTicketCreationFormTasks {
            get {
                return ResourceManager.GetString("WorkTicketCreationFormTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work ticket creation on the server failed..
        /// </summary>
        public static string WorkTicketCreationOnTheServerFailed {
            get {
                return ResourceManager.GetString("WorkTicketCreationOnTheServerFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Ticket has uncompleted tasks.
        /// </summary>
        public static string WorkTicketHasUncompletedTasks {
            get {
                return ResourceManager.GetString("WorkTicketHasUncompletedTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Ticket has pending updates.
        /// </summary>
        public static string WorkTicketHasPendingUpdates {
            get {
                return ResourceManager.GetString("WorkTicketHasPendingUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Performing a full refresh.
        /// </summary>
        public static string WorkTicketRefreshFailed {
            get {
                return ResourceManager.GetString("WorkTicketRefreshFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Tickets.
        /// </summary>
        public static string WorkTickets {
            get {
                return ResourceManager.GetString("WorkTickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Would you like to continue?.
        /// </summary>
        public static string WouldYouLikeToContinue {
            get {
                return ResourceManager.GetString("WouldYouLikeToContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Yes.
        /// </summary>
        public static string YesInternal {
            get {
                return ResourceManager.GetString("YesInternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Yesterday.
        /// </summary>
        public static string Yesterday {
            get {
                return ResourceManager.GetString("Yesterday", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to You have reached the maximum number of allowed concurrent sessions..
        /// </summary>
        public static string YouHaveReachedTheMaximumNumberOfAllowedConcurrentSessions {
            get {
                return ResourceManager.GetString("YouHaveReachedTheMaximumNumberOfAllowedConcurrentSessions", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Your device is set to different time zone.
        /// </summary>
        public static string YourDeviceDifferentTimeZone {
            get {
                return ResourceManager.GetString("YourDeviceDifferentTimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Your time.
        /// </summary>
        public static string YourTime {
            get {
                return ResourceManager.GetString("YourTime", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Zoom Here.
        /// </summary>
        public static string ZoomHere {
            get {
                return ResourceManager.GetString("ZoomHere", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Application Update Required.
        /// </summary>
        public static string ApplicationUpdateRequired {
            get {
                return ResourceManager.GetString("ApplicationUpdateRequired", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Generating Device Border Color cache....
        /// </summary>
        public static string GeneratingDeviceBorderColorCache {
            get {
                return ResourceManager.GetString("GeneratingDeviceBorderColorCache", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Completing Data Clean Up ({0}/{1}).
        /// </summary>
        public static string CompletingDataCleanUp {
            get {
                return ResourceManager.GetString("CompletingDataCleanUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Issue Occurred.
        /// </summary>
        public static string IssueOccurred {
            get {
                return ResourceManager.GetString("IssueOccurred", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Issue Occurred.
        /// </summary>
        public static string IssueOccurredRequired {
            get {
                return ResourceManager.GetString("IssueOccurredRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Issue Types:.
        /// </summary>
        public static string IssueTypesColon {
            get {
                return ResourceManager.GetString("IssueTypesColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Crashes:.
        /// </summary>
        public static string CrashesColon {
            get {
                return ResourceManager.GetString("CrashesColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to No System Selected.
        /// </summary>
        public static string NoSystemSelected {
            get {
                return ResourceManager.GetString("NoSystemSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Expand…
        /// </summary>
        public static string ExpandEllipsis {
            get {
                return ResourceManager.GetString("ExpandEllipsis", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {0} item(s) are hidden by filters in additional category tabs..
        /// </summary>
        public static string ItemsHiddenByFilters {
            get {
                return ResourceManager.GetString("ItemsHiddenByFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to matching.
        /// </summary>
        public static string Matching {
            get {
                return ResourceManager.GetString("Matching", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Open:.
        /// </summary>
        public static string OpenColon {
            get {
                return ResourceManager.GetString("OpenColon", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to ….
        /// </summary>
        public static string Ellipsis {
            get {
                return ResourceManager.GetString("Ellipsis", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Loading Contract ({0}/{1}).
        /// </summary>
        public static string LoadingContract {
            get {
                return ResourceManager.GetString("LoadingContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to drawing(s) to add to download queue because they exist on your &apos;Drawings for offline&apos; list.
        /// </summary>
        public static string RemainingDrawingsToAddToDownloadQueue {
            get {
                return ResourceManager.GetString("RemainingDrawingsToAddToDownloadQueue", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to till.
        /// </summary>
        public static string Till {
            get {
                return ResourceManager.GetString("Till", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Last Viewed:.
        /// </summary>
        public static string LastViewedColon {
            get {
                return ResourceManager.GetString("LastViewedColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Last update by..
        /// </summary>
        public static string LastUpdateBy {
            get {
                return ResourceManager.GetString("LastUpdateBy", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Login with:.
        /// </summary>
        public static string LoginWith {
            get {
                return ResourceManager.GetString("LoginWith", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Login with Company Single Sign On.
        /// </summary>
        public static string LoginWithCompanySingleSignOn {
            get {
                return ResourceManager.GetString("LoginWithCompanySingleSignOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Login with ZenviVan username and password.
        /// </summary>
        public static string LoginWithZenviVanUsernameAndPassword {
            get {
                return ResourceManager.GetString("LoginWithZenviVanUsernameAndPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to day(s) ago.
        /// </summary>
        public static string DaysAgoLowercase {
            get {
                return ResourceManager.GetString("DaysAgoLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to is complete.
        /// </summary>
        public static string CompleteLowercase {
            get {
                return ResourceManager.GetString("CompleteLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to is/are complete.
        /// </summary>
        public static string TasksCompleteLowercase {
            get {
                return ResourceManager.GetString("TasksCompleteLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Device Transitions.
        /// </summary>
        public static string Device_Transitions {
            get {
                return ResourceManager.GetString("Device Transitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Device Transitions.
        /// </summary>
        public static string DeviceTransitions {
            get {
                return ResourceManager.GetString("DeviceTransitions", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Device Attachments.
        /// </summary>
        public static string DeviceAttachments {
            get {
                return ResourceManager.GetString("DeviceAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Case Updates.
        /// </summary>
        public static string CaseUpdates {
            get {
                return ResourceManager.GetString("CaseUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Work Ticket Updates.
        /// </summary>
        public static string WorkTicketUpdates {
            get {
                return ResourceManager.GetString("WorkTicketUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar To Closed.
        /// </summary>
        public static string Closed {
            get {
                return ResourceManager.GetString("Closed", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Closed {0} hr. ago.
        /// </summary>
        public static string CaseCompactCardClosedHoursAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardClosedHoursAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Closed {0} min. ago.
        /// </summary>
        public static string CaseCompactCardClosedAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardClosedAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Closed yesterday.
        /// </summary>
        public static string CaseCompactCardClosedYesterday {
            get {
                return ResourceManager.GetString("CaseCompactCardClosedYesterday", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Closed {0} days ago.
        /// </summary>
        public static string CaseCompactCardClosedDaysAgoFormat {
            get {
                return ResourceManager.GetString("CaseCompactCardClosedDaysAgoFormat", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Form Tasks.
        /// </summary>
        public static string FormTasks {
            get {
                return ResourceManager.GetString("FormTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Include forms for all target statuses.
        /// </summary>
        public static string AllFormsForTargetStatus {
            get {
                return ResourceManager.GetString("AllFormsForTargetStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to has/have been complete.
        /// </summary>
        public static string HaveBeenCompleteLowercase {
            get {
                return ResourceManager.GetString("HaveBeenCompleteLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Copying.
        /// </summary>
        public static string Copying {
            get {
                return ResourceManager.GetString("Copying", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to data to.
        /// </summary>
        public static string DataToLowercase {
            get {
                return ResourceManager.GetString("DataToLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Saving Device Transition.
        /// </summary>
        public static string SavingDeviceTransition {
            get {
                return ResourceManager.GetString("SavingDeviceTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to in.
        /// </summary>
        public static string In {
            get {
                return ResourceManager.GetString("In", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Synchronizing:.
        /// </summary>
        public static string SynchronizingColon {
            get {
                return ResourceManager.GetString("SynchronizingColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Creating Case Form Task.
        /// </summary>
        public static string CreatingCaseFormTask {
            get {
                return ResourceManager.GetString("CreatingCaseFormTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to are not in the following set of statuses:.
        /// </summary>
        public static string AreNotInTheFollowingSetOfStatusesLowercaseColon {
            get {
                return ResourceManager.GetString("AreNotInTheFollowingSetOfStatusesLowercaseColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to one or more.
        /// </summary>
        public static string OneOrMore {
            get {
                return ResourceManager.GetString("OneOrMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to should be completed to set status to.
        /// </summary>
        public static string ShouldBeCompletedToSetStatusToLowercase {
            get {
                return ResourceManager.GetString("ShouldBeCompletedToSetStatusToLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to should be In Progress..
        /// </summary>
        public static string ShouldBeInProgress {
            get {
                return ResourceManager.GetString("ShouldBeInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Creating Device Asset Transition.
        /// </summary>
        public static string CreatingDeviceAssetTransition {
            get {
                return ResourceManager.GetString("CreatingDeviceAssetTransition", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Creating Device Task.
        /// </summary>
        public static string CreatingDeviceTask {
            get {
                return ResourceManager.GetString("CreatingDeviceTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Saving Device Task Reset.
        /// </summary>
        public static string SavingDeviceTaskReset {
            get {
                return ResourceManager.GetString("SavingDeviceTaskReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Support Ticket(s).
        /// </summary>
        public static string SupportTicket {
            get {
                return ResourceManager.GetString("SupportTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The file is in size of {1} Would you like to download file: {0}.
        /// </summary>
        public static string TheFileIsInSize {
            get {
                return ResourceManager.GetString("TheFileIsInSize", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Would you like to download?.
        /// </summary>
        public static string WouldYouLikeToDownloadQuestion {
            get {
                return ResourceManager.GetString("WouldYouLikeToDownloadQuestion", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to No items found for.
        /// </summary>
        public static string NoItemsFoundFor {
            get {
                return ResourceManager.GetString("NoItemsFoundFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The billable record entered will result in exceeding the NTE amount of {0}.
        /// </summary>
        public static string TheBillableRecordEnteredWillResultInExceedingTheNTEAmountOf {
            get {
                return ResourceManager.GetString("TheBillableRecordEnteredWillResultInExceedingTheNTEAmountOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to at.
        /// </summary>
        public static string AtLowercase {
            get {
                return ResourceManager.GetString("AtLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Loading:.
        /// </summary>
        public static string LoadingColon {
            get {
                return ResourceManager.GetString("LoadingColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to PDF Work Forms.
        /// </summary>
        public static string PDFWorkForms {
            get {
                return ResourceManager.GetString("PDFWorkForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Saving PM Task.
        /// </summary>
        public static string SavingPMTask {
            get {
                return ResourceManager.GetString("SavingPMTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to These comments were made regarding this failure:.
        /// </summary>
        public static string TheseCommentsWereMadeRegardingThisFailureColon {
            get {
                return ResourceManager.GetString("TheseCommentsWereMadeRegardingThisFailureColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Failed PM task. Would you like to select a case for {0}?.
        /// </summary>
        public static string FailedPMTaskWouldYouLikeToSelectAFollowupCaseFor {
            get {
                return ResourceManager.GetString("FailedPMTaskWouldYouLikeToSelectAFollowupCaseFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Searching for items matching:.
        /// </summary>
        public static string SearchingForItemsMatchingColon {
            get {
                return ResourceManager.GetString("SearchingForItemsMatchingColon", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Creating Work Ticket Form Task.
        /// </summary>
        public static string CreatingWorkTicketFormTask {
            get {
                return ResourceManager.GetString("CreatingWorkTicketFormTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to to add to download queue because they exist on your &apos;Drawings for offline&apos; list.
        /// </summary>
        public static string ToAddToDownloadQueueLowercase {
            get {
                return ResourceManager.GetString("ToAddToDownloadQueueLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to form(s) PDF data to add to download queue because they exist on your 'Recent Work Forms offline' list.
        /// </summary>
        public static string RemainingWorkFormPdfData {
            get {
                return ResourceManager.GetString("RemainingWorkFormPdfData", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to form(s) PDF revision(s) to add to download queue because they exist on your 'Recent Work Forms offline' list.
        /// </summary>
        public static string RemainingWorkFormPdfRevisions {
            get {
                return ResourceManager.GetString("RemainingWorkFormPdfRevisions", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to form(s) to add to download queue because they exist on your 'Recent Work Forms offline' list.
        /// </summary>
        public static string RemainingNativeWorkForms {
            get {
                return ResourceManager.GetString("RemainingNativeWorkForms", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to Usability Statuses.
        /// </summary>
        public static string UsabilityStatuses {
            get {
                return ResourceManager.GetString("UsabilityStatuses", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Task Statuses.
        /// </summary>
        public static string TaskStatuses {
            get {
                return ResourceManager.GetString("TaskStatuses", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Form Types.
        /// </summary>
        public static string FormTypes {
            get {
                return ResourceManager.GetString("FormTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to case.
        /// </summary>
        public static string OneCase {
            get {
                return ResourceManager.GetString("OneCase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to PM task.
        /// </summary>
        public static string OnePMTask {
            get {
                return ResourceManager.GetString("OnePMTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to PM tasks.
        /// </summary>
        public static string PMTasks {
            get {
                return ResourceManager.GetString("PMTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to This case:.
        /// </summary>
        public static string ThisCaseColon {
            get {
                return ResourceManager.GetString("ThisCaseColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to This work ticket:.
        /// </summary>
        public static string ThisWorkTicketColon {
            get {
                return ResourceManager.GetString("ThisWorkTicketColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to No available case categories found for contract.
        /// </summary>
        public static string NoAvailableCaseCategoriesFoundForContract {
            get {
                return ResourceManager.GetString("NoAvailableCaseCategoriesFoundForContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to No common case categories for selected items.
        /// </summary>
        public static string NoCommonCaseCategoriesForSelectedItems {
            get {
                return ResourceManager.GetString("NoCommonCaseCategoriesForSelectedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to entry.
        /// </summary>
        public static string EntrySingular {
            get {
                return ResourceManager.GetString("EntrySingular", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to entries.
        /// </summary>
        public static string EntryPlural {
            get {
                return ResourceManager.GetString("EntryPlural", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to 0 entries below.
        /// </summary>
        public static string ZeroEntriesBelow {
            get {
                return ResourceManager.GetString("ZeroEntriesBelow", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to All entries below + this.
        /// </summary>
        public static string AllEntriesBelowPlusThis {
            get {
                return ResourceManager.GetString("AllEntriesBelowPlusThis", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {1} entries below + this.
        /// </summary>
        public static string CountEntriesBelowPlusThis {
            get {
                return ResourceManager.GetString("CountEntriesBelowPlusThis", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {0} entries below (excluding this).
        /// </summary>
        public static string CountEntriesBelowExcludingThis {
            get {
                return ResourceManager.GetString("CountEntriesBelowExcludingThis", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to selected.
        /// </summary>
        public static string SelectedLowercase {
            get {
                return ResourceManager.GetString("SelectedLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Selected:.
        /// </summary>
        public static string SelectedColon {
            get {
                return ResourceManager.GetString("SelectedColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to 1 Sub-Item.
        /// </summary>
        public static string OneSubItem {
            get {
                return ResourceManager.GetString("OneSubItem", resourceCulture);
            }
        }

        /// <summary>
        ///    Looks up a localized string similar to sub-items.
        /// </summary>
        public static string CountSubItems {
            get {
                return ResourceManager.GetString("CountSubItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Opening a drawing may result in performance issues. Do you wish to continue with the operation?.
        /// </summary>
        public static string OpeningDrawingMayResultInPerformanceIssues {
            get {
                return ResourceManager.GetString("OpeningDrawingMayResultInPerformanceIssues", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {0} of {1} items scanned are displayed.
        /// </summary>
        public static string XOfYItemsScannedAreDisplayed {
            get {
                return ResourceManager.GetString("XOfYItemsScannedAreDisplayed", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to The current version of the mobile application is incompatible with this instance of the web.
        /// </summary>
        public static string TheCurrentVersionOfTheMobileApplicationIsIncompatible {
            get {
                return ResourceManager.GetString("TheCurrentVersionOfTheMobileApplicationIsIncompatible", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Please upgrade to the latest version via company portal.
        /// </summary>
        public static string PleaseUpgradeTheApplicationViaCompanyPortal {
            get {
                return ResourceManager.GetString("PleaseUpgradeTheApplicationViaCompanyPortal", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Please upgrade to the latest version via Apple App Store.
        /// </summary>
        public static string PleaseUpgradeTheApplicationFromTheAppStore {
            get {
                return ResourceManager.GetString("PleaseUpgradeTheApplicationFromTheAppStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Please upgrade to the latest version via Google Play Store.
        /// </summary>
        public static string PleaseUpgradeTheApplicationViaGooglePlayStore {
            get {
                return ResourceManager.GetString("PleaseUpgradeTheApplicationViaGooglePlayStore", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Please upgrade to the latest version via ZenviVan web site.
        /// </summary>
        public static string PleaseUpgradeTheApplicationViaZenviVanWebsite {
            get {
                return ResourceManager.GetString("PleaseUpgradeTheApplicationViaZenviVanWebsite", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to You are not currently logged into {0}.
        /// </summary>
        public static string YouAreNotCurrentlyLoggedInto {
            get {
                return ResourceManager.GetString("YouAreNotCurrentlyLoggedInto", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Preload failed due to an error:.
        /// </summary>
        public static string PreloadFailedDueToAnErrorColon {
            get {
                return ResourceManager.GetString("PreloadFailedDueToAnErrorColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Please try again later.
        /// </summary>
        public static string PleaseTryAgainLater {
            get {
                return ResourceManager.GetString("PleaseTryAgainLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to An unknown error has occurred.
        /// </summary>
        public static string AnUnknownErrorHasOccurred {
            get {
                return ResourceManager.GetString("AnUnknownErrorHasOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to A network error has occurred.
        /// </summary>
        public static string ANetworkErrorHasOccurred {
            get {
                return ResourceManager.GetString("ANetworkErrorHasOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to An IO error has occurred.
        /// </summary>
        public static string AnIOErrorHasOccurred {
            get {
                return ResourceManager.GetString("AnIOErrorHasOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to A network error has occurred.
        /// </summary>
        public static string ANetworkErrorValueHasOccurred {
            get {
                return ResourceManager.GetString("ANetworkErrorValueHasOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to You&apos;re creating cases for {0} system elements..
        /// </summary>
        public static string YoureCreatingCasesForXSystemElements {
            get {
                return ResourceManager.GetString("YoureCreatingCasesForXSystemElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to You can only bulk create up to {0} {1} at one time..
        /// </summary>
        public static string YouCanOnlyBulkCreateUpToXIssuesAtOneTime {
            get {
                return ResourceManager.GetString("YouCanOnlyBulkCreateUpToXIssuesAtOneTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Proceed with {0} available {1}.
        /// </summary>
        public static string ProceedWithXAvailable {
            get {
                return ResourceManager.GetString("ProceedWithXAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Incoming Connections.
        /// </summary>
        public static string IncomingConnections {
            get {
                return ResourceManager.GetString("IncomingConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to Outgoing Connections.
        /// </summary>
        public static string OutgoingConnections {
            get {
                return ResourceManager.GetString("OutgoingConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to item.
        /// </summary>
        public static string ItemLowercase {
            get {
                return ResourceManager.GetString("ItemLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to items.
        /// </summary>
        public static string ItemsLowercase {
            get {
                return ResourceManager.GetString("ItemsLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {0} component(s) to send.
        /// </summary>
        public static string CountComponentsToSendLowercase {
            get {
                return ResourceManager.GetString("CountComponentsToSendLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to {0} component(s) ago.
        /// </summary>
        public static string CountComponentsAgoLowercase {
            get {
                return ResourceManager.GetString("CountComponentsAgoLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to day(s).
        /// </summary>
        public static string DayLowercase {
            get {
                return ResourceManager.GetString("DayLowercase", resourceCulture);
            }
        }
        
        /// <summary>
        ///    Looks up a localized string similar to days.
        /// </summary>
        public static string DaysLowercase {
            get {
                return ResourceManager.GetString("DaysLowercase", resourceCulture);
            }
        }
    }
}
