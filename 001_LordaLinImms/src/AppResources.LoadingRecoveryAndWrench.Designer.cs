namespace LordaLin.Imms {
    public partial class AppResources {
        
        public static string LoadingColonDrawingPinUpdate {
            get {
                return ResourceManager.GetString("LoadingColonDrawingPinUpdate", resourceCulture);
            }
        }
        
        public static string LoadingColonCaseSystemElements {
            get {
                return ResourceManager.GetString("LoadingColonCaseSystemElements", resourceCulture);
            }
        }
        
        public static string LoadingColonRelatedTasks {
            get {
                return ResourceManager.GetString("LoadingColonRelatedTasks", resourceCulture);
            }
        }
        
        public static string LoadingColonAdditionalDetails {
            get {
                return ResourceManager.GetString("LoadingColonAdditionalDetails", resourceCulture);
            }
        }
        
        public static string LoadingColonMiscellaneousUsage {
            get {
                return ResourceManager.GetString("LoadingColonMiscellaneousUsage", resourceCulture);
            }
        }
        
        public static string LoadingColonMaterialUsage {
            get {
                return ResourceManager.GetString("LoadingColonMaterialUsage", resourceCulture);
            }
        }
        
        public static string LoadingColonBillableActivities {
            get {
                return ResourceManager.GetString("LoadingColonBillableActivities", resourceCulture);
            }
        }
        
        public static string LoadingColonActivities {
            get {
                return ResourceManager.GetString("LoadingColonActivities", resourceCulture);
            }
        }
        
        public static string LoadingColonProductionCellTasks {
            get {
                return ResourceManager.GetString("LoadingColonProductionCellTasks", resourceCulture);
            }
        }
        
        public static string LoadingColonConnections {
            get {
                return ResourceManager.GetString("LoadingColonConnections", resourceCulture);
            }
        }
        
        public static string LoadingColonAssetInformation {
            get {
                return ResourceManager.GetString("LoadingColonAssetInformation", resourceCulture);
            }
        }
        
        public static string LoadingColonMaintenanceTasks {
            get {
                return ResourceManager.GetString("LoadingColonMaintenanceTasks", resourceCulture);
            }
        }
        
        public static string LoadingColonTerminationStatus {
            get {
                return ResourceManager.GetString("LoadingColonTerminationStatus", resourceCulture);
            }
        }
        
        public static string LoadingColonComments {
            get {
                return ResourceManager.GetString("LoadingColonComments", resourceCulture);
            }
        }
        
        public static string LoadingColonLocations {
            get {
                return ResourceManager.GetString("LoadingColonLocations", resourceCulture);
            }
        }
        
        public static string LoadingColonParentHierarchy {
            get {
                return ResourceManager.GetString("LoadingColonParentHierarchy", resourceCulture);
            }
        }
        
        public static string LoadingColonWorkflow {
            get {
                return ResourceManager.GetString("LoadingColonWorkflow", resourceCulture);
            }
        }
        
        public static string LoadingColonUpdates {
            get {
                return ResourceManager.GetString("LoadingColonUpdates", resourceCulture);
            }
        }
        
        public static string UserDoesNotHavePermissionsToUpdateThisTask {
            get {
                return ResourceManager.GetString("UserDoesNotHavePermissionsToUpdateThisTask", resourceCulture);
            }
        }
        
        public static string CannotExtractProfileIdFromDatabasePath {
            get {
                return ResourceManager.GetString("CannotExtractProfileIdFromDatabasePath", resourceCulture);
            }
        }
        
        public static string DatabasePathCannotBeNullOrWhitespace {
            get {
                return ResourceManager.GetString("DatabasePathCannotBeNullOrWhitespace", resourceCulture);
            }
        }
        
        public static string EncryptionKeyCannotBeNullOrWhitespace {
            get {
                return ResourceManager.GetString("EncryptionKeyCannotBeNullOrWhitespace", resourceCulture);
            }
        }
        
        public static string ProfileIdCannotBeNullOrWhitespace {
            get {
                return ResourceManager.GetString("ProfileIdCannotBeNullOrWhitespace", resourceCulture);
            }
        }
        
        public static string NoActiveSession {
            get {
                return ResourceManager.GetString("NoActiveSession", resourceCulture);
            }
        }
        
        public static string WorkTicketHasStartedTasks {
            get {
                return ResourceManager.GetString("WorkTicketHasStartedTasks", resourceCulture);
            }
        }
        
        public static string PdfFileFailedToLoad {
            get {
                return ResourceManager.GetString("PdfFileFailedToLoad", resourceCulture);
            }
        }
        
        public static string RelevantDrawings {
            get {
                return ResourceManager.GetString("RelevantDrawings", resourceCulture);
            }
        }
        
        public static string NoSchedule {
            get {
                return ResourceManager.GetString("NoSchedule", resourceCulture);
            }
        }
        
        public static string OpenTopDrawing {
            get {
                return ResourceManager.GetString("OpenTopDrawing", resourceCulture);
            }
        }
        
        public static string StartSweep {
            get {
                return ResourceManager.GetString("StartSweep", resourceCulture);
            }
        }
        
        public static string WorkPackageStartSweepText {
            get {
                return ResourceManager.GetString("WorkPackageStartSweepText", resourceCulture);
            }
        }
        
        public static string WorkNow {
            get {
                return ResourceManager.GetString("WorkNow", resourceCulture);
            }
        }
        
        public static string ScheduledOnly {
            get {
                return ResourceManager.GetString("ScheduledOnly", resourceCulture);
            }
        }
        
        public static string ScheduledPlusUnscheduled {
            get {
                return ResourceManager.GetString("ScheduledPlusUnscheduled", resourceCulture);
            }
        }
        
        public static string MaximumTilesSupportedButWereProvided {
            get {
                return ResourceManager.GetString("MaximumTilesSupportedButWereProvided", resourceCulture);
            }
        }
        
        public static string Unscheduled {
            get {
                return ResourceManager.GetString("Unscheduled", resourceCulture);
            }
        }
        
        public static string AllUsersCannotBeSelectedWithOtherUsers {
            get {
                return ResourceManager.GetString("AllUsersCannotBeSelectedWithOtherUsers", resourceCulture);
            }
        }
        
        public static string NoDrawingsWithOpenOrInProgressTasks {
            get {
                return ResourceManager.GetString("NoDrawingsWithOpenOrInProgressTasks", resourceCulture);
            }
        }
        
        public static string WorkPackagesAndScheduledP6Activities {
            get {
                return ResourceManager.GetString("WorkPackagesAndScheduledP6Activities", resourceCulture);
            }
        }
        
        public static string WorkPackageDetails {
            get {
                return ResourceManager.GetString("WorkPackageDetails", resourceCulture);
            }
        }
        
        public static string TaskIsNotAvailablePleaseRefresh {
            get {
                return ResourceManager.GetString("TaskIsNotAvailablePleaseRefresh", resourceCulture);
            }
        }
        
        public static string FormRevisionIsNotAvailableContactAdministrator {
            get {
                return ResourceManager.GetString("FormRevisionIsNotAvailableContactAdministrator", resourceCulture);
            }
        }
        
        public static string NextRemaining {
            get {
                return ResourceManager.GetString("NextRemaining", resourceCulture);
            }
        }
        
        public static string AttemptingRecovery {
            get {
                return ResourceManager.GetString("AttemptingRecovery", resourceCulture);
            }
        }
        
        public static string RecoverySuccessful {
            get {
                return ResourceManager.GetString("RecoverySuccessful", resourceCulture);
            }
        }
        
        public static string RecoveryFailed {
            get {
                return ResourceManager.GetString("RecoveryFailed", resourceCulture);
            }
        }
        
        public static string TryAutomaticRecovery {
            get {
                return ResourceManager.GetString("TryAutomaticRecovery", resourceCulture);
            }
        }
        
        public static string ResetDatabase {
            get {
                return ResourceManager.GetString("ResetDatabase", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToResetDatabase {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToResetDatabase", resourceCulture);
            }
        }
        
        public static string ApplicationDatabaseIsCorrupted {
            get {
                return ResourceManager.GetString("ApplicationDatabaseIsCorrupted", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string RecoveryRequiresFullSync {
            get {
                return ResourceManager.GetString("RecoveryRequiresFullSync", resourceCulture);
            }
        }
        
        public static string DatabaseResetLoginAgainFullSyncRequired {
            get {
                return ResourceManager.GetString("DatabaseResetLoginAgainFullSyncRequired", resourceCulture);
            }
        }
        
        public static string DatabaseRecovery {
            get {
                return ResourceManager.GetString("DatabaseRecovery", resourceCulture);
            }
        }
        
        public static string ValidatingDatabaseIntegrity {
            get {
                return ResourceManager.GetString("ValidatingDatabaseIntegrity", resourceCulture);
            }
        }
        
        public static string FilteredByUserColon {
            get {
                return ResourceManager.GetString("FilteredByUserColon", resourceCulture);
            }
        }
        
        public static string OpenTasks {
            get {
                return ResourceManager.GetString("OpenTasks", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string AtLeastOneJoinPropertyNameIsRequired {
            get {
                return ResourceManager.GetString("AtLeastOneJoinPropertyNameIsRequired", resourceCulture);
            }
        }
        
        public static string SnapOnWrench {
            get {
                return ResourceManager.GetString("SnapOnWrench", resourceCulture);
            }
        }
        
        public static string SnapOnWrenchDiagnostics {
            get {
                return ResourceManager.GetString("SnapOnWrenchDiagnostics", resourceCulture);
            }
        }
        
        public static string ApiVersion {
            get {
                return ResourceManager.GetString("ApiVersion", resourceCulture);
            }
        }
        
        public static string Connection {
            get {
                return ResourceManager.GetString("Connection", resourceCulture);
            }
        }
        
        public static string SelectedWrench {
            get {
                return ResourceManager.GetString("SelectedWrench", resourceCulture);
            }
        }
        
        public static string LastUpdate {
            get {
                return ResourceManager.GetString("LastUpdate", resourceCulture);
            }
        }
        
        public static string Actions {
            get {
                return ResourceManager.GetString("Actions", resourceCulture);
            }
        }
        
        public static string ScanInProgress {
            get {
                return ResourceManager.GetString("ScanInProgress", resourceCulture);
            }
        }
        
        public static string ScanForBleWrenches {
            get {
                return ResourceManager.GetString("ScanForBleWrenches", resourceCulture);
            }
        }
        
        public static string AutoStopScanAfterFirstWrench {
            get {
                return ResourceManager.GetString("AutoStopScanAfterFirstWrench", resourceCulture);
            }
        }
        
        public static string StopScan {
            get {
                return ResourceManager.GetString("StopScan", resourceCulture);
            }
        }
        
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string FetchOfflineTorqueRecords {
            get {
                return ResourceManager.GetString("FetchOfflineTorqueRecords", resourceCulture);
            }
        }
        
        public static string Fetch {
            get {
                return ResourceManager.GetString("Fetch", resourceCulture);
            }
        }
        
        public static string ClearRecordsAndErrors {
            get {
                return ResourceManager.GetString("ClearRecordsAndErrors", resourceCulture);
            }
        }
        
        public static string ClearDiagnosticDataTitle {
            get {
                return ResourceManager.GetString("ClearDiagnosticDataTitle", resourceCulture);
            }
        }
        
        public static string ClearDiagnosticDataMessage {
            get {
                return ResourceManager.GetString("ClearDiagnosticDataMessage", resourceCulture);
            }
        }
        
        public static string NoWrenchesFound {
            get {
                return ResourceManager.GetString("NoWrenchesFound", resourceCulture);
            }
        }
        
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        public static string NotScanning {
            get {
                return ResourceManager.GetString("NotScanning", resourceCulture);
            }
        }
        
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        public static string ActiveLock {
            get {
                return ResourceManager.GetString("ActiveLock", resourceCulture);
            }
        }
        
        public static string CountActiveLocks {
            get {
                return ResourceManager.GetString("CountActiveLocks", resourceCulture);
            }
        }
        
        public static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        public static string TorqueRecords {
            get {
                return ResourceManager.GetString("TorqueRecords", resourceCulture);
            }
        }
        
        public static string NoTorqueRecords {
            get {
                return ResourceManager.GetString("NoTorqueRecords", resourceCulture);
            }
        }
        
        public static string Waiting {
            get {
                return ResourceManager.GetString("Waiting", resourceCulture);
            }
        }
        
        public static string Errors {
            get {
                return ResourceManager.GetString("Errors", resourceCulture);
            }
        }
        
        public static string NoErrors {
            get {
                return ResourceManager.GetString("NoErrors", resourceCulture);
            }
        }
        
        public static string RawRecord {
            get {
                return ResourceManager.GetString("RawRecord", resourceCulture);
            }
        }
        
        public static string NoRecordSelected {
            get {
                return ResourceManager.GetString("NoRecordSelected", resourceCulture);
            }
        }
        
        public static string RecordId {
            get {
                return ResourceManager.GetString("RecordId", resourceCulture);
            }
        }
        
        public static string RawData {
            get {
                return ResourceManager.GetString("RawData", resourceCulture);
            }
        }
        
        public static string Ready {
            get {
                return ResourceManager.GetString("Ready", resourceCulture);
            }
        }
        
        public static string ScanStopped {
            get {
                return ResourceManager.GetString("ScanStopped", resourceCulture);
            }
        }
        
        public static string LogCleared {
            get {
                return ResourceManager.GetString("LogCleared", resourceCulture);
            }
        }
        
        public static string NoOfflineTorqueRecordsReceived {
            get {
                return ResourceManager.GetString("NoOfflineTorqueRecordsReceived", resourceCulture);
            }
        }
        
        public static string TorqueRecordReceived {
            get {
                return ResourceManager.GetString("TorqueRecordReceived", resourceCulture);
            }
        }
        
        public static string PresetWritten {
            get {
                return ResourceManager.GetString("PresetWritten", resourceCulture);
            }
        }
        
        public static string FetchingOfflineRecords {
            get {
                return ResourceManager.GetString("FetchingOfflineRecords", resourceCulture);
            }
        }
        
        public static string OfflineTorqueRecordsDescription {
            get {
                return ResourceManager.GetString("OfflineTorqueRecordsDescription", resourceCulture);
            }
        }
        
        public static string WrenchPreset {
            get {
                return ResourceManager.GetString("WrenchPreset", resourceCulture);
            }
        }
        
        public static string PresetId {
            get {
                return ResourceManager.GetString("PresetId", resourceCulture);
            }
        }
        
        public static string PresetName {
            get {
                return ResourceManager.GetString("PresetName", resourceCulture);
            }
        }
        
        public static string MinTorque {
            get {
                return ResourceManager.GetString("MinTorque", resourceCulture);
            }
        }
        
        public static string TargetTorque {
            get {
                return ResourceManager.GetString("TargetTorque", resourceCulture);
            }
        }
        
        public static string MaxTorque {
            get {
                return ResourceManager.GetString("MaxTorque", resourceCulture);
            }
        }
        
        public static string WritePreset {
            get {
                return ResourceManager.GetString("WritePreset", resourceCulture);
            }
        }
        
        public static string ConnectingToFormat {
            get {
                return ResourceManager.GetString("ConnectingToFormat", resourceCulture);
            }
        }
        
        public static string FoundFormat {
            get {
                return ResourceManager.GetString("FoundFormat", resourceCulture);
            }
        }
        
        public static string RemoteDrawingNoConnector {
            get {
                return ResourceManager.GetString("RemoteDrawingNoConnector", resourceCulture);
            }
        }
        
        public static string RemoteDrawingAuthorizationFailed {
            get {
                return ResourceManager.GetString("RemoteDrawingAuthorizationFailed", resourceCulture);
            }
        }
        
        public static string RemoteDrawingDownloadFailed {
            get {
                return ResourceManager.GetString("RemoteDrawingDownloadFailed", resourceCulture);
            }
        }
        
        public static string RemoteDrawingInvalidSplnx {
            get {
                return ResourceManager.GetString("RemoteDrawingInvalidSplnx", resourceCulture);
            }
        }
        
        public static string RemoteDrawingInvalidProviderConfiguration {
            get {
                return ResourceManager.GetString("RemoteDrawingInvalidProviderConfiguration", resourceCulture);
            }
        }
        
        public static string RemoteDrawingInvalidAllowedHostConfiguration {
            get {
                return ResourceManager.GetString("RemoteDrawingInvalidAllowedHostConfiguration", resourceCulture);
            }
        }
        
        public static string HostIsRequired {
            get {
                return ResourceManager.GetString("HostIsRequired", resourceCulture);
            }
        }
        
        public static string PortMustBeBetween1And65535 {
            get {
                return ResourceManager.GetString("PortMustBeBetween1And65535", resourceCulture);
            }
        }
        
        public static string Conductor {
            get {
                return ResourceManager.GetString("Conductor", resourceCulture);
            }
        }
        
        public static string SetNumber {
            get {
                return ResourceManager.GetString("SetNumber", resourceCulture);
            }
        }
        
        public static string Ground {
            get {
                return ResourceManager.GetString("Ground", resourceCulture);
            }
        }
        
        public static string Neutral {
            get {
                return ResourceManager.GetString("Neutral", resourceCulture);
            }
        }
        
        public static string Phase {
            get {
                return ResourceManager.GetString("Phase", resourceCulture);
            }
        }
        
        public static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        public static string ExpectedValue {
            get {
                return ResourceManager.GetString("ExpectedValue", resourceCulture);
            }
        }
        
        public static string RecordedValue {
            get {
                return ResourceManager.GetString("RecordedValue", resourceCulture);
            }
        }
        
        public static string NotIdentified {
            get {
                return ResourceManager.GetString("NotIdentified", resourceCulture);
            }
        }
        
        public static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }
        
        public static string ConnectBteDevice {
            get {
                return ResourceManager.GetString("ConnectBteDevice", resourceCulture);
            }
        }
        
        public static string ConnectedBteDevice {
            get {
                return ResourceManager.GetString("ConnectedBteDevice", resourceCulture);
            }
        }
        
        public static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        public static string AskToDisconnectBteDeviceWhenLeavingTask {
            get {
                return ResourceManager.GetString("AskToDisconnectBteDeviceWhenLeavingTask", resourceCulture);
            }
        }
        
        public static string DisconnectBteDeviceMessage {
            get {
                return ResourceManager.GetString("DisconnectBteDeviceMessage", resourceCulture);
            }
        }
        
        public static string BteTorqueValueNotReceivedTitle {
            get {
                return ResourceManager.GetString("BteTorqueValueNotReceivedTitle", resourceCulture);
            }
        }
        
        public static string BteTorqueValueNotReceivedMessage {
            get {
                return ResourceManager.GetString("BteTorqueValueNotReceivedMessage", resourceCulture);
            }
        }
        
        public static string BteGoBack {
            get {
                return ResourceManager.GetString("BteGoBack", resourceCulture);
            }
        }
        
        public static string BteCompleteAnyway {
            get {
                return ResourceManager.GetString("BteCompleteAnyway", resourceCulture);
            }
        }
        
        public static string BteManualTorqueCompletionComment {
            get {
                return ResourceManager.GetString("BteManualTorqueCompletionComment", resourceCulture);
            }
        }
        
        public static string PushToWrench {
            get {
                return ResourceManager.GetString("PushToWrench", resourceCulture);
            }
        }
        
        public static string BteDevice {
            get {
                return ResourceManager.GetString("BteDevice", resourceCulture);
            }
        }
        
        public static string Firmware {
            get {
                return ResourceManager.GetString("Firmware", resourceCulture);
            }
        }
        
        public static string CalibrationDue {
            get {
                return ResourceManager.GetString("CalibrationDue", resourceCulture);
            }
        }
        
        public static string TorqueRange {
            get {
                return ResourceManager.GetString("TorqueRange", resourceCulture);
            }
        }
        
        public static string ReadingDeviceInformation {
            get {
                return ResourceManager.GetString("ReadingDeviceInformation", resourceCulture);
            }
        }
        
        public static string BtePushReadingWrenchInformation {
            get {
                return ResourceManager.GetString("BtePushReadingWrenchInformation", resourceCulture);
            }
        }
        
        public static string BtePushCheckingPresets {
            get {
                return ResourceManager.GetString("BtePushCheckingPresets", resourceCulture);
            }
        }
        
        public static string BtePushRemovingExistingPreset {
            get {
                return ResourceManager.GetString("BtePushRemovingExistingPreset", resourceCulture);
            }
        }
        
        public static string BtePushWritingPreset {
            get {
                return ResourceManager.GetString("BtePushWritingPreset", resourceCulture);
            }
        }
        
        public static string BtePushActivatingPreset {
            get {
                return ResourceManager.GetString("BtePushActivatingPreset", resourceCulture);
            }
        }
        
        public static string BtePushKeepZenviVanOpen {
            get {
                return ResourceManager.GetString("BtePushKeepZenviVanOpen", resourceCulture);
            }
        }
        
        public static string BtePushSuccess {
            get {
                return ResourceManager.GetString("BtePushSuccess", resourceCulture);
            }
        }
        
        public static string BtePushSuccessNotActivated {
            get {
                return ResourceManager.GetString("BtePushSuccessNotActivated", resourceCulture);
            }
        }
        
        public static string BtePushTrackModeSuccess {
            get {
                return ResourceManager.GetString("BtePushTrackModeSuccess", resourceCulture);
            }
        }
        
        public static string BtePushNotConnected {
            get {
                return ResourceManager.GetString("BtePushNotConnected", resourceCulture);
            }
        }
        
        public static string BtePushIncompleteSnapshot {
            get {
                return ResourceManager.GetString("BtePushIncompleteSnapshot", resourceCulture);
            }
        }
        
        public static string BtePushExpectedTorqueInvalid {
            get {
                return ResourceManager.GetString("BtePushExpectedTorqueInvalid", resourceCulture);
            }
        }
        
        public static string BtePushTargetTorqueUnsupported {
            get {
                return ResourceManager.GetString("BtePushTargetTorqueUnsupported", resourceCulture);
            }
        }
        
        public static string BtePushExpectedTorqueUnmappable {
            get {
                return ResourceManager.GetString("BtePushExpectedTorqueUnmappable", resourceCulture);
            }
        }
        
        public static string BtePushExpectedTorqueOutsideWrenchRange {
            get {
                return ResourceManager.GetString("BtePushExpectedTorqueOutsideWrenchRange", resourceCulture);
            }
        }
        
        public static string BtePushExpectedTorqueAboveWrenchRangeFormat {
            get {
                return ResourceManager.GetString("BtePushExpectedTorqueAboveWrenchRangeFormat", resourceCulture);
            }
        }
        
        public static string BtePushExpectedTorqueBelowWrenchRangeFormat {
            get {
                return ResourceManager.GetString("BtePushExpectedTorqueBelowWrenchRangeFormat", resourceCulture);
            }
        }
        
        public static string BtePushClampConfirmButtonFormat {
            get {
                return ResourceManager.GetString("BtePushClampConfirmButtonFormat", resourceCulture);
            }
        }
        
        public static string BtePushClampedToWrenchMaximumSuccessFormat {
            get {
                return ResourceManager.GetString("BtePushClampedToWrenchMaximumSuccessFormat", resourceCulture);
            }
        }
        
        public static string BtePushClampedToWrenchMinimumSuccessFormat {
            get {
                return ResourceManager.GetString("BtePushClampedToWrenchMinimumSuccessFormat", resourceCulture);
            }
        }
        
        public static string BtePushTrackModeUnsupported {
            get {
                return ResourceManager.GetString("BtePushTrackModeUnsupported", resourceCulture);
            }
        }
        
        public static string BtePushPresetNameInvalid {
            get {
                return ResourceManager.GetString("BtePushPresetNameInvalid", resourceCulture);
            }
        }
        
        public static string BtePushNoFreePresetSlot {
            get {
                return ResourceManager.GetString("BtePushNoFreePresetSlot", resourceCulture);
            }
        }
        
        public static string BtePushScanFailed {
            get {
                return ResourceManager.GetString("BtePushScanFailed", resourceCulture);
            }
        }
        
        public static string BtePushDeleteFailed {
            get {
                return ResourceManager.GetString("BtePushDeleteFailed", resourceCulture);
            }
        }
        
        public static string BtePushWriteFailed {
            get {
                return ResourceManager.GetString("BtePushWriteFailed", resourceCulture);
            }
        }
        
        public static string BtePushCancelled {
            get {
                return ResourceManager.GetString("BtePushCancelled", resourceCulture);
            }
        }
        
        public static string BtePushFailed {
            get {
                return ResourceManager.GetString("BtePushFailed", resourceCulture);
            }
        }
        
        public static string BtePushEvictionConfirmFormat {
            get {
                return ResourceManager.GetString("BtePushEvictionConfirmFormat", resourceCulture);
            }
        }
        
        public static string BtePushEvictionConfirmButton {
            get {
                return ResourceManager.GetString("BtePushEvictionConfirmButton", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceChecking {
            get {
                return ResourceManager.GetString("BtePresetPresenceChecking", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceOnWrenchActive {
            get {
                return ResourceManager.GetString("BtePresetPresenceOnWrenchActive", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceOnWrench {
            get {
                return ResourceManager.GetString("BtePresetPresenceOnWrench", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceNotOnWrench {
            get {
                return ResourceManager.GetString("BtePresetPresenceNotOnWrench", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceError {
            get {
                return ResourceManager.GetString("BtePresetPresenceError", resourceCulture);
            }
        }
        
        public static string BtePushActivatedSuccess {
            get {
                return ResourceManager.GetString("BtePushActivatedSuccess", resourceCulture);
            }
        }
        
        public static string BtePushAlertsPartiallyUnsupportedFormat {
            get {
                return ResourceManager.GetString("BtePushAlertsPartiallyUnsupportedFormat", resourceCulture);
            }
        }
        
        public static string BteAlertSettingGreenLed {
            get {
                return ResourceManager.GetString("BteAlertSettingGreenLed", resourceCulture);
            }
        }
        
        public static string BteAlertSettingTargetBeep {
            get {
                return ResourceManager.GetString("BteAlertSettingTargetBeep", resourceCulture);
            }
        }
        
        public static string BteAlertSettingVibration {
            get {
                return ResourceManager.GetString("BteAlertSettingVibration", resourceCulture);
            }
        }
        
        public static string BtePushAlertSetupFailedAfterWriteFormat {
            get {
                return ResourceManager.GetString("BtePushAlertSetupFailedAfterWriteFormat", resourceCulture);
            }
        }
        
        public static string BteWrenchNoTorqueAlertValue {
            get {
                return ResourceManager.GetString("BteWrenchNoTorqueAlertValue", resourceCulture);
            }
        }
        
        public static string BteWrenchTorqueAlertReadbackMismatch {
            get {
                return ResourceManager.GetString("BteWrenchTorqueAlertReadbackMismatch", resourceCulture);
            }
        }
        
        public static string BteExistingPresetNotActivated {
            get {
                return ResourceManager.GetString("BteExistingPresetNotActivated", resourceCulture);
            }
        }
        
        public static string BtePresetPresenceLabel {
            get {
                return ResourceManager.GetString("BtePresetPresenceLabel", resourceCulture);
            }
        }
        
        public static string BtePushPresetRedundantHint {
            get {
                return ResourceManager.GetString("BtePushPresetRedundantHint", resourceCulture);
            }
        }
        
        public static string BteWrenchCommandsSuspendedReconnect {
            get {
                return ResourceManager.GetString("BteWrenchCommandsSuspendedReconnect", resourceCulture);
            }
        }
        
        public static string BteWrenchNotRespondingFormat {
            get {
                return ResourceManager.GetString("BteWrenchNotRespondingFormat", resourceCulture);
            }
        }
        
        public static string BteCapturedTorqueLabel {
            get {
                return ResourceManager.GetString("BteCapturedTorqueLabel", resourceCulture);
            }
        }
        
        public static string BteCapturedTorqueDeleteConfirmMessage {
            get {
                return ResourceManager.GetString("BteCapturedTorqueDeleteConfirmMessage", resourceCulture);
            }
        }
        
        public static string BteCapturedTorquePeakSingularFormat {
            get {
                return ResourceManager.GetString("BteCapturedTorquePeakSingularFormat", resourceCulture);
            }
        }
        
        public static string BteCapturedTorquePeakPluralFormat {
            get {
                return ResourceManager.GetString("BteCapturedTorquePeakPluralFormat", resourceCulture);
            }
        }
        
        public static string BteCapturedTorqueCountSingularFormat {
            get {
                return ResourceManager.GetString("BteCapturedTorqueCountSingularFormat", resourceCulture);
            }
        }
        
        public static string BteCapturedTorqueCountPluralFormat {
            get {
                return ResourceManager.GetString("BteCapturedTorqueCountPluralFormat", resourceCulture);
            }
        }
        
        public static string SyntheticTerminationFormSheetEmptyState {
            get {
                return ResourceManager.GetString("SyntheticTerminationFormSheetEmptyState", resourceCulture);
            }
        }

        public static string NearbyDevices {
            get {
                return ResourceManager.GetString("NearbyDevices", resourceCulture);
            }
        }

        public static string CachedLastKnown {
            get {
                return ResourceManager.GetString("CachedLastKnown", resourceCulture);
            }
        }

        public static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }

        public static string Expanded {
            get {
                return ResourceManager.GetString("Expanded", resourceCulture);
            }
        }

        public static string Collapsed {
            get {
                return ResourceManager.GetString("Collapsed", resourceCulture);
            }
        }

        public static string SerialUnavailable {
            get {
                return ResourceManager.GetString("SerialUnavailable", resourceCulture);
            }
        }

        public static string BteDeviceSummaryFormat {
            get {
                return ResourceManager.GetString("BteDeviceSummaryFormat", resourceCulture);
            }
        }

        public static string ConnectToDeviceFormat {
            get {
                return ResourceManager.GetString("ConnectToDeviceFormat", resourceCulture);
            }
        }

        public static string BteExpectedTorqueOutsideDeviceRangeFormat {
            get {
                return ResourceManager.GetString("BteExpectedTorqueOutsideDeviceRangeFormat", resourceCulture);
            }
        }

        public static string BteConnectToCheckSupportedRange {
            get {
                return ResourceManager.GetString("BteConnectToCheckSupportedRange", resourceCulture);
            }
        }

        public static string BteCalibrationExpiredFormat {
            get {
                return ResourceManager.GetString("BteCalibrationExpiredFormat", resourceCulture);
            }
        }

        public static string BteCalibrationExpiringSoonFormat {
            get {
                return ResourceManager.GetString("BteCalibrationExpiringSoonFormat", resourceCulture);
            }
        }

        public static string BteDeviceNotSelected {
            get {
                return ResourceManager.GetString("BteDeviceNotSelected", resourceCulture);
            }
        }

        public static string BteConnectionOperationInProgress {
            get {
                return ResourceManager.GetString("BteConnectionOperationInProgress", resourceCulture);
            }
        }

        public static string BteConnectionOperationCanceled {
            get {
                return ResourceManager.GetString("BteConnectionOperationCanceled", resourceCulture);
            }
        }

        public static string BteConnectionOperationFailed {
            get {
                return ResourceManager.GetString("BteConnectionOperationFailed", resourceCulture);
            }
        }

        public static string BteConnectionTimedOut {
            get {
                return ResourceManager.GetString("BteConnectionTimedOut", resourceCulture);
            }
        }

        public static string BteDiscoveryDidNotStop {
            get {
                return ResourceManager.GetString("BteDiscoveryDidNotStop", resourceCulture);
            }
        }
    }
}
