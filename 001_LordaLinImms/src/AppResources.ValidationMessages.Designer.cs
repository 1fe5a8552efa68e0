namespace LordaLin.Imms {
    
    
    public partial class AppResources {
        
        public static string HourLowercase {
            get {
                return ResourceManager.GetString("HourLowercase", resourceCulture);
            }
        }
        
        public static string HoursLowercase {
            get {
                return ResourceManager.GetString("HoursLowercase", resourceCulture);
            }
        }
        
        public static string MinuteLowercase {
            get {
                return ResourceManager.GetString("MinuteLowercase", resourceCulture);
            }
        }
        
        public static string MinutesLowercase {
            get {
                return ResourceManager.GetString("MinutesLowercase", resourceCulture);
            }
        }
        
        public static string DiscardingUpdates {
            get {
                return ResourceManager.GetString("DiscardingUpdates", resourceCulture);
            }
        }
        
        public static string EditingDrawing {
            get {
                return ResourceManager.GetString("EditingDrawing", resourceCulture);
            }
        }
        
        public static string EditingLocation {
            get {
                return ResourceManager.GetString("EditingLocation", resourceCulture);
            }
        }
        
        public static string ModelType {
            get {
                return ResourceManager.GetString("ModelType", resourceCulture);
            }
        }
        
        public static string UpdateComment {
            get {
                return ResourceManager.GetString("UpdateComment", resourceCulture);
            }
        }
        
        public static string SystemElementsAsset {
            get {
                return ResourceManager.GetString("SystemElementsAsset", resourceCulture);
            }
        }
        
        public static string PMTasksSystemElement {
            get {
                return ResourceManager.GetString("PMTasksSystemElement", resourceCulture);
            }
        }
        
        public static string DrawingSet {
            get {
                return ResourceManager.GetString("DrawingSet", resourceCulture);
            }
        }
        
        public static string AddressOne {
            get {
                return ResourceManager.GetString("AddressOne", resourceCulture);
            }
        }
        
        public static string AddressTwo {
            get {
                return ResourceManager.GetString("AddressTwo", resourceCulture);
            }
        }
        
        public static string Zip {
            get {
                return ResourceManager.GetString("Zip", resourceCulture);
            }
        }
        
        public static string FormFile {
            get {
                return ResourceManager.GetString("FormFile", resourceCulture);
            }
        }
        
        public static string ActivityOverlapsWithOtherActivityBetween {
            get {
                return ResourceManager.GetString("ActivityOverlapsWithOtherActivityBetween", resourceCulture);
            }
        }
        
        public static string FileContentTypeIsNotAllowed {
            get {
                return ResourceManager.GetString("FileContentTypeIsNotAllowed", resourceCulture);
            }
        }
        
        public static string FileExtensionIsNotAllowed {
            get {
                return ResourceManager.GetString("FileExtensionIsNotAllowed", resourceCulture);
            }
        }
        
        public static string FileDuplicatesX {
            get {
                return ResourceManager.GetString("FileDuplicatesX", resourceCulture);
            }
        }
        
        public static string XAndYAreDuplicates {
            get {
                return ResourceManager.GetString("XAndYAreDuplicates", resourceCulture);
            }
        }
        
        public static string ActivityOverlapsWithActivityOnXBetweenYAndZ {
            get {
                return ResourceManager.GetString("ActivityOverlapsWithActivityOnXBetweenYAndZ", resourceCulture);
            }
        }
        
        public static string ActivityOverlapsWithMiscellaneousActivityBetweenYAndZ {
            get {
                return ResourceManager.GetString("ActivityOverlapsWithMiscellaneousActivityBetweenYAndZ", resourceCulture);
            }
        }
        
        public static string DashValueIsNotSet {
            get {
                return ResourceManager.GetString("DashValueIsNotSet", resourceCulture);
            }
        }
        
        public static string DashCannotBeBeforeIssueOccurred {
            get {
                return ResourceManager.GetString("DashCannotBeBeforeIssueOccurred", resourceCulture);
            }
        }
        
        public static string DashCannotBeInTheFuture {
            get {
                return ResourceManager.GetString("DashCannotBeInTheFuture", resourceCulture);
            }
        }
        
        public static string DashIsADuplicate {
            get {
                return ResourceManager.GetString("DashIsADuplicate", resourceCulture);
            }
        }
        
        public static string DashIsLessThanMinValue {
            get {
                return ResourceManager.GetString("DashIsLessThanMinValue", resourceCulture);
            }
        }
        
        public static string DashIsGreaterThanMaxValue {
            get {
                return ResourceManager.GetString("DashIsGreaterThanMaxValue", resourceCulture);
            }
        }
        
        public static string DashContentTypeIsNotAllowed {
            get {
                return ResourceManager.GetString("DashContentTypeIsNotAllowed", resourceCulture);
            }
        }
        
        public static string DashExtensionIsNotAllowed {
            get {
                return ResourceManager.GetString("DashExtensionIsNotAllowed", resourceCulture);
            }
        }
        
        public static string DashShouldBeAfter {
            get {
                return ResourceManager.GetString("DashShouldBeAfter", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotSet {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotSet", resourceCulture);
            }
        }
        
        public static string PropertyNameDashRequiresAValue {
            get {
                return ResourceManager.GetString("PropertyNameDashRequiresAValue", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotBeInTheFuture {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotBeInTheFuture", resourceCulture);
            }
        }
        
        public static string PropertyNameDashActivityEditingIsNotAllowed {
            get {
                return ResourceManager.GetString("PropertyNameDashActivityEditingIsNotAllowed", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueCannotContainSpaces {
            get {
                return ResourceManager.GetString("PropertyNameDashValueCannotContainSpaces", resourceCulture);
            }
        }
        
        public static string PropertyNameDashOnlyAssetsWithOwnerSetMayHaveTags {
            get {
                return ResourceManager.GetString("PropertyNameDashOnlyAssetsWithOwnerSetMayHaveTags", resourceCulture);
            }
        }
        
        public static string PropertyNameDashConsumableCannotHaveUniqueIdentifier {
            get {
                return ResourceManager.GetString("PropertyNameDashConsumableCannotHaveUniqueIdentifier", resourceCulture);
            }
        }
        
        public static string PropertyNameDashTrackableAssetRequiresEitherASerialNumberOrTag {
            get {
                return ResourceManager.GetString("PropertyNameDashTrackableAssetRequiresEitherASerialNumberOrTag", resourceCulture);
            }
        }
        
        public static string PropertyNameDashAssetWithThisOwnerAndTagAlreadyExists {
            get {
                return ResourceManager.GetString("PropertyNameDashAssetWithThisOwnerAndTagAlreadyExists", resourceCulture);
            }
        }
        
        public static string PropertyNameDashAssetWithThisManufacturerAndSerialNumberAlreadyExists {
            get {
                return ResourceManager.GetString("PropertyNameDashAssetWithThisManufacturerAndSerialNumberAlreadyExists", resourceCulture);
            }
        }
        
        public static string PropertyNameDashYouDoNotHavePermissionToDeleteAssetContracts {
            get {
                return ResourceManager.GetString("PropertyNameDashYouDoNotHavePermissionToDeleteAssetContracts", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustBeGreaterThanZero {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustBeGreaterThanZero", resourceCulture);
            }
        }
        
        public static string PropertyNameDashContentTypeIsNotAllowed {
            get {
                return ResourceManager.GetString("PropertyNameDashContentTypeIsNotAllowed", resourceCulture);
            }
        }
        
        public static string PropertyNameDashExtensionIsNotAllowed {
            get {
                return ResourceManager.GetString("PropertyNameDashExtensionIsNotAllowed", resourceCulture);
            }
        }
        
        public static string PropertyNameDashShouldBeAfterCaseReportedOnDate {
            get {
                return ResourceManager.GetString("PropertyNameDashShouldBeAfterCaseReportedOnDate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotBeInThePast {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotBeInThePast", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueShouldBeBetween1and99 {
            get {
                return ResourceManager.GetString("PropertyNameDashValueShouldBeBetween1and99", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustContainAtLeastOneAlphanumericCharacter {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustContainAtLeastOneAlphanumericCharacter", resourceCulture);
            }
        }
        
        public static string PropertyNameDashMustHaveAnExtension {
            get {
                return ResourceManager.GetString("PropertyNameDashMustHaveAnExtension", resourceCulture);
            }
        }
        
        public static string PropertyNameDashHasInvalidCharacters {
            get {
                return ResourceManager.GetString("PropertyNameDashHasInvalidCharacters", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotUploadDuplicateFile {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotUploadDuplicateFile", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotUploadDuplicateFileForTheUpdate {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotUploadDuplicateFileForTheUpdate", resourceCulture);
            }
        }
        
        public static string UninstallationDateCannotBeAfterInstallationDate {
            get {
                return ResourceManager.GetString("UninstallationDateCannotBeAfterInstallationDate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashHasDuplicateValues {
            get {
                return ResourceManager.GetString("PropertyNameDashHasDuplicateValues", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotBeEmptyForAssetUpdate {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotBeEmptyForAssetUpdate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsSetBeforeCaseReportedOnDate {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsSetBeforeCaseReportedOnDate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotBeAfterTimeReported {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotBeAfterTimeReported", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotBeSetForNonProblemCategoryCases {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotBeSetForNonProblemCategoryCases", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCategoryMustBeWithinBudgetsScopedCaseCategories {
            get {
                return ResourceManager.GetString("PropertyNameDashCategoryMustBeWithinBudgetsScopedCaseCategories", resourceCulture);
            }
        }
        
        public static string PropertyNameDashLocationMustBeWithinBudgetsScopedLocations {
            get {
                return ResourceManager.GetString("PropertyNameDashLocationMustBeWithinBudgetsScopedLocations", resourceCulture);
            }
        }
        
        public static string PropertyNameDashReportedDateMustBeAfterBudgetStartDate {
            get {
                return ResourceManager.GetString("PropertyNameDashReportedDateMustBeAfterBudgetStartDate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashReportedDateMustBeBeforeBudgetEndDate {
            get {
                return ResourceManager.GetString("PropertyNameDashReportedDateMustBeBeforeBudgetEndDate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustBeANumber {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustBeANumber", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustBeGreaterThanOrEqualTo0 {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustBeGreaterThanOrEqualTo0", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustBeLessThan9999999Point9 {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustBeLessThan9999999Point9", resourceCulture);
            }
        }
        
        public static string PropertyNameDashCannotChangeCostWhenCaseCommitted {
            get {
                return ResourceManager.GetString("PropertyNameDashCannotChangeCostWhenCaseCommitted", resourceCulture);
            }
        }
        
        public static string PropertyNameDashShouldBeUnique {
            get {
                return ResourceManager.GetString("PropertyNameDashShouldBeUnique", resourceCulture);
            }
        }
        
        public static string PropertyNameDashAreRequiredToTransitionTheCase {
            get {
                return ResourceManager.GetString("PropertyNameDashAreRequiredToTransitionTheCase", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotABoolean {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotABoolean", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotADate {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotADate", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotAFloatingPointNumber {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotAFloatingPointNumber", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotAnInteger {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotAnInteger", resourceCulture);
            }
        }
        
        public static string PropertyNameDashEmailIsNotValid {
            get {
                return ResourceManager.GetString("PropertyNameDashEmailIsNotValid", resourceCulture);
            }
        }
        
        public static string PropertyNameDashUrlIsNotValid {
            get {
                return ResourceManager.GetString("PropertyNameDashUrlIsNotValid", resourceCulture);
            }
        }
        
        public static string PropertyNameDashPhoneIsNotValid {
            get {
                return ResourceManager.GetString("PropertyNameDashPhoneIsNotValid", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotAString {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotAString", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueIsNotValid {
            get {
                return ResourceManager.GetString("PropertyNameDashValueIsNotValid", resourceCulture);
            }
        }
        
        public static string PropertyNameDashValueMustBeMinLengthCharactersOrMore {
            get {
                return ResourceManager.GetString("PropertyNameDashValueMustBeMinLengthCharactersOrMore", resourceCulture);
            }
        }
        
        public static string ContractsInsufficientPrivilegesToModifyRemove {
            get {
                return ResourceManager.GetString("ContractsInsufficientPrivilegesToModifyRemove", resourceCulture);
            }
        }
        
        public static string PleaseUpdateZenviVanToTheLatestVersion {
            get {
                return ResourceManager.GetString("PleaseUpdateZenviVanToTheLatestVersion", resourceCulture);
            }
        }
        
        public static string PredecessorTaskMustBeCompletedForTask {
            get {
                return ResourceManager.GetString("PredecessorTaskMustBeCompletedForTask", resourceCulture);
            }
        }
        
        public static string TheFollowingMilestonesAreNotYetOpen {
            get {
                return ResourceManager.GetString("TheFollowingMilestonesAreNotYetOpen", resourceCulture);
            }
        }
        
        public static string TheFollowingMilestonesAreAlreadyCompleted {
            get {
                return ResourceManager.GetString("TheFollowingMilestonesAreAlreadyCompleted", resourceCulture);
            }
        }
        
        public static string DeviceTaskNameIsCompleted {
            get {
                return ResourceManager.GetString("DeviceTaskNameIsCompleted", resourceCulture);
            }
        }
        
        public static string DeviceTaskNameUserDoesNotHavePermissionsToUpdate {
            get {
                return ResourceManager.GetString("DeviceTaskNameUserDoesNotHavePermissionsToUpdate", resourceCulture);
            }
        }
        
        public static string DeviceDoesNotHaveServiceRequestForTaskName {
            get {
                return ResourceManager.GetString("DeviceDoesNotHaveServiceRequestForTaskName", resourceCulture);
            }
        }
        
        public static string DeviceUserDoesNotHavePermissionsToUpdate {
            get {
                return ResourceManager.GetString("DeviceUserDoesNotHavePermissionsToUpdate", resourceCulture);
            }
        }
        
        public static string DeviceShouldBeManuallyUpdatedToNameBecauseAssetRelatedInformationIsNeeded {
            get {
                return ResourceManager.GetString("DeviceShouldBeManuallyUpdatedToNameBecauseAssetRelatedInformationIsNeeded", resourceCulture);
            }
        }
        
        public static string DeviceUserDoesNotHavePermissionsToChangeStatus {
            get {
                return ResourceManager.GetString("DeviceUserDoesNotHavePermissionsToChangeStatus", resourceCulture);
            }
        }
        
        public static string DeviceCannotPerformName {
            get {
                return ResourceManager.GetString("DeviceCannotPerformName", resourceCulture);
            }
        }
        
        public static string DeviceCannotTransitionBecauseRequiredFieldsAreNotAvailable {
            get {
                return ResourceManager.GetString("DeviceCannotTransitionBecauseRequiredFieldsAreNotAvailable", resourceCulture);
            }
        }
        
        public static string DeviceTransitionComponentsNotInProperStatus {
            get {
                return ResourceManager.GetString("DeviceTransitionComponentsNotInProperStatus", resourceCulture);
            }
        }
        
        public static string DeviceTaskNameCannotBeWorkedOn {
            get {
                return ResourceManager.GetString("DeviceTaskNameCannotBeWorkedOn", resourceCulture);
            }
        }
        
        public static string DeviceTaskNameIsNotAvailable {
            get {
                return ResourceManager.GetString("DeviceTaskNameIsNotAvailable", resourceCulture);
            }
        }
        
        public static string DeviceHasIncompleteWorkTaskMustBeCompleted {
            get {
                return ResourceManager.GetString("DeviceHasIncompleteWorkTaskMustBeCompleted", resourceCulture);
            }
        }
        
        public static string TimeCreated {
            get {
                return ResourceManager.GetString("TimeCreated", resourceCulture);
            }
        }
        
        public static string CasePound {
            get {
                return ResourceManager.GetString("CasePound", resourceCulture);
            }
        }
        
        public static string WorkTicketPound {
            get {
                return ResourceManager.GetString("WorkTicketPound", resourceCulture);
            }
        }
        
        public static string TaskTemplate {
            get {
                return ResourceManager.GetString("TaskTemplate", resourceCulture);
            }
        }
        
        public static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }
        
        public static string CompletedOn {
            get {
                return ResourceManager.GetString("CompletedOn", resourceCulture);
            }
        }
        
        public static string CameraDidNotSuccessfullyInitialize {
            get {
                return ResourceManager.GetString("CameraDidNotSuccessfullyInitialize", resourceCulture);
            }
        }
        
        public static string CameraScannerBarcodeGuidance {
            get {
                return ResourceManager.GetString("CameraScannerBarcodeGuidance", resourceCulture);
            }
        }
        
        public static string CameraScannerDetectedCandidate {
            get {
                return ResourceManager.GetString("CameraScannerDetectedCandidate", resourceCulture);
            }
        }
        
        public static string CameraScannerFlashlight {
            get {
                return ResourceManager.GetString("CameraScannerFlashlight", resourceCulture);
            }
        }
        
        public static string CameraScannerMultipleBarcodeGuidance {
            get {
                return ResourceManager.GetString("CameraScannerMultipleBarcodeGuidance", resourceCulture);
            }
        }
        
        public static string CameraScannerPermissionDenied {
            get {
                return ResourceManager.GetString("CameraScannerPermissionDenied", resourceCulture);
            }
        }
        
        public static string CameraScannerSelectRow {
            get {
                return ResourceManager.GetString("CameraScannerSelectRow", resourceCulture);
            }
        }
        
        public static string CameraScannerText {
            get {
                return ResourceManager.GetString("CameraScannerText", resourceCulture);
            }
        }
        
        public static string CameraScannerTextGuidance {
            get {
                return ResourceManager.GetString("CameraScannerTextGuidance", resourceCulture);
            }
        }
        
        public static string SynchronizingAsset {
            get {
                return ResourceManager.GetString("SynchronizingAsset", resourceCulture);
            }
        }
        
        public static string SavingPMTaskResults {
            get {
                return ResourceManager.GetString("SavingPMTaskResults", resourceCulture);
            }
        }
        
        public static string LoadingLocation {
            get {
                return ResourceManager.GetString("LoadingLocation", resourceCulture);
            }
        }
        
        public static string DataSyncRecommended {
            get {
                return ResourceManager.GetString("DataSyncRecommended", resourceCulture);
            }
        }
        
        public static string FullDataSynchronizationRecommendedMessage {
            get {
                return ResourceManager.GetString("FullDataSynchronizationRecommendedMessage", resourceCulture);
            }
        }
        
        public static string YouHaveNotSynchronizedYourDeviceWithinTheLastDayPleaseSyncDataToKeepYourConfigurationUpdated {
            get {
                return ResourceManager.GetString("YouHaveNotSynchronizedYourDeviceWithinTheLastDayPleaseSyncDataToKeepYourConfigurationUpdated", resourceCulture);
            }
        }
        
        public static string DataSyncRequired {
            get {
                return ResourceManager.GetString("DataSyncRequired", resourceCulture);
            }
        }
        
        public static string FullDataSynchronizationRequiredMessage {
            get {
                return ResourceManager.GetString("FullDataSynchronizationRequiredMessage", resourceCulture);
            }
        }
        
        public static string YouHaveNotSynchronizedYourDeviceWithinTheLastWeekYouMustSyncDataAsSoonAsPossible {
            get {
                return ResourceManager.GetString("YouHaveNotSynchronizedYourDeviceWithinTheLastWeekYouMustSyncDataAsSoonAsPos" +
                        "sible", resourceCulture);
            }
        }
        
        public static string DataLoaderFactory_NewDataLoaderInvalidDataLoaderTypeReceived {
            get {
                return ResourceManager.GetString("DataLoaderFactory_NewDataLoaderInvalidDataLoaderTypeReceived", resourceCulture);
            }
        }
        
        public static string InvalidDataLoaderTypeReceived {
            get {
                return ResourceManager.GetString("InvalidDataLoaderTypeReceived", resourceCulture);
            }
        }
        
        public static string UserPermissionsAlteredYouWillBeLoggedOut {
            get {
                return ResourceManager.GetString("UserPermissionsAlteredYouWillBeLoggedOut", resourceCulture);
            }
        }
        
        public static string DownloadingPDFWorkForms {
            get {
                return ResourceManager.GetString("DownloadingPDFWorkForms", resourceCulture);
            }
        }
        
        public static string DownloadingNativeWorkForms {
            get {
                return ResourceManager.GetString("DownloadingNativeWorkForms", resourceCulture);
            }
        }
        
        public static string PurgingUnsynchronizedProjects {
            get {
                return ResourceManager.GetString("PurgingUnsynchronizedProjects", resourceCulture);
            }
        }
        
        public static string RemoveFromFavorites {
            get {
                return ResourceManager.GetString("RemoveFromFavorites", resourceCulture);
            }
        }
        
        public static string CaseHasNoActions {
            get {
                return ResourceManager.GetString("CaseHasNoActions", resourceCulture);
            }
        }
        
        public static string SelectLocale {
            get {
                return ResourceManager.GetString("SelectLocale", resourceCulture);
            }
        }
        
        public static string ApplicationLocale {
            get {
                return ResourceManager.GetString("ApplicationLocale", resourceCulture);
            }
        }
        
        public static string ApplicationLocalizationHasChanged {
            get {
                return ResourceManager.GetString("ApplicationLocalizationHasChanged", resourceCulture);
            }
        }
        
        public static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        public static string ActivityValidationError {
            get {
                return ResourceManager.GetString("ActivityValidationError", resourceCulture);
            }
        }
        
        public static string DiscardChanges {
            get {
                return ResourceManager.GetString("DiscardChanges", resourceCulture);
            }
        }
        
        public static string YouHaveUnsavedChanges {
            get {
                return ResourceManager.GetString("YouHaveUnsavedChanges", resourceCulture);
            }
        }
        
        public static string CreatingFeedback {
            get {
                return ResourceManager.GetString("CreatingFeedback", resourceCulture);
            }
        }
        
        public static string SnapshotHandlersCannotBeEmpty {
            get {
                return ResourceManager.GetString("SnapshotHandlersCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string AssetDoesNotExistLocally {
            get {
                return ResourceManager.GetString("AssetDoesNotExistLocally", resourceCulture);
            }
        }
        
        public static string CaseDoesNotExistLocally {
            get {
                return ResourceManager.GetString("CaseDoesNotExistLocally", resourceCulture);
            }
        }
        
        public static string DeviceDoesNotExistLocally {
            get {
                return ResourceManager.GetString("DeviceDoesNotExistLocally", resourceCulture);
            }
        }
        
        public static string WorkTicketDoesNotExistLocally {
            get {
                return ResourceManager.GetString("WorkTicketDoesNotExistLocally", resourceCulture);
            }
        }
        
        public static string ErrorWhileTryingToCreateFeedback {
            get {
                return ResourceManager.GetString("ErrorWhileTryingToCreateFeedback", resourceCulture);
            }
        }
        
        public static string ExecutableFileTypesNotPermitted {
            get {
                return ResourceManager.GetString("ExecutableFileTypesNotPermitted", resourceCulture);
            }
        }
        
        public static string TasksCompleted {
            get {
                return ResourceManager.GetString("TasksCompleted", resourceCulture);
            }
        }
        
        public static string DrawingWorkPackages {
            get {
                return ResourceManager.GetString("DrawingWorkPackages", resourceCulture);
            }
        }
        
        public static string OffSheetReferences {
            get {
                return ResourceManager.GetString("OffSheetReferences", resourceCulture);
            }
        }
        
        public static string LoadingColonOffSheetReferences {
            get {
                return ResourceManager.GetString("LoadingColonOffSheetReferences", resourceCulture);
            }
        }
        
        public static string NoOffSheetReferences {
            get {
                return ResourceManager.GetString("NoOffSheetReferences", resourceCulture);
            }
        }
        
        public static string InputOffSheetReferences {
            get {
                return ResourceManager.GetString("InputOffSheetReferences", resourceCulture);
            }
        }
        
        public static string OutputOffSheetReferences {
            get {
                return ResourceManager.GetString("OutputOffSheetReferences", resourceCulture);
            }
        }
        
        public static string OneReference {
            get {
                return ResourceManager.GetString("OneReference", resourceCulture);
            }
        }
        
        public static string ReferencesCountFormat {
            get {
                return ResourceManager.GetString("ReferencesCountFormat", resourceCulture);
            }
        }
        
        public static string RefColon {
            get {
                return ResourceManager.GetString("RefColon", resourceCulture);
            }
        }
        
        public static string AllDevices {
            get {
                return ResourceManager.GetString("AllDevices", resourceCulture);
            }
        }
        
        public static string SelectedDevices {
            get {
                return ResourceManager.GetString("SelectedDevices", resourceCulture);
            }
        }
        
        public static string NoWorkPackagesMatchFilteringCriteria {
            get {
                return ResourceManager.GetString("NoWorkPackagesMatchFilteringCriteria", resourceCulture);
            }
        }
        
        public static string PrintLoto {
            get {
                return ResourceManager.GetString("PrintLoto", resourceCulture);
            }
        }
        
        public static string Loto {
            get {
                return ResourceManager.GetString("Loto", resourceCulture);
            }
        }
        
        public static string LotoPermits {
            get {
                return ResourceManager.GetString("LotoPermits", resourceCulture);
            }
        }
        
        public static string RelatedLoto {
            get {
                return ResourceManager.GetString("RelatedLoto", resourceCulture);
            }
        }
        
        public static string WorkTicketCreationFailedOnServer {
            get {
                return ResourceManager.GetString("WorkTicketCreationFailedOnServer", resourceCulture);
            }
        }
        
        public static string CaseCreationFailedOnServer {
            get {
                return ResourceManager.GetString("CaseCreationFailedOnServer", resourceCulture);
            }
        }
        
        public static string DeviceCreationFailedOnServer {
            get {
                return ResourceManager.GetString("DeviceCreationFailedOnServer", resourceCulture);
            }
        }
        
        public static string AssetCreationFailedOnServer {
            get {
                return ResourceManager.GetString("AssetCreationFailedOnServer", resourceCulture);
            }
        }
        
        public static string MakeSafe {
            get {
                return ResourceManager.GetString("MakeSafe", resourceCulture);
            }
        }
        
        public static string DevicesForSafetyNotOnDrawing {
            get {
                return ResourceManager.GetString("DevicesForSafetyNotOnDrawing", resourceCulture);
            }
        }
        
        public static string DevicesNotOnDrawing {
            get {
                return ResourceManager.GetString("DevicesNotOnDrawing", resourceCulture);
            }
        }
        
        public static string LocationName {
            get {
                return ResourceManager.GetString("LocationName", resourceCulture);
            }
        }
        
        public static string SystemElementName {
            get {
                return ResourceManager.GetString("SystemElementName", resourceCulture);
            }
        }
        
        public static string DrawingName {
            get {
                return ResourceManager.GetString("DrawingName", resourceCulture);
            }
        }
        
        public static string WorkPackages {
            get {
                return ResourceManager.GetString("WorkPackages", resourceCulture);
            }
        }
        
        public static string SelectedContractNotAvailableForUpstreamDevices {
            get {
                return ResourceManager.GetString("SelectedContractNotAvailableForUpstreamDevices", resourceCulture);
            }
        }
        
        public static string UnknownCategoryTypeReceived {
            get {
                return ResourceManager.GetString("UnknownCategoryTypeReceived", resourceCulture);
            }
        }
        
        public static string MemoryWarning {
            get {
                return ResourceManager.GetString("MemoryWarning", resourceCulture);
            }
        }
        
        public static string InsufficientMemory {
            get {
                return ResourceManager.GetString("InsufficientMemory", resourceCulture);
            }
        }
        
        public static string FailedToInitializeDatabase {
            get {
                return ResourceManager.GetString("FailedToInitializeDatabase", resourceCulture);
            }
        }
        
        public static string NetworkConnectivityIssuesHaveInterruptedApplicationSyncing {
            get {
                return ResourceManager.GetString("NetworkConnectivityIssuesHaveInterruptedApplicationSyncing", resourceCulture);
            }
        }
        
        public static string YouAreTryingToInstallTheAsset {
            get {
                return ResourceManager.GetString("YouAreTryingToInstallTheAsset", resourceCulture);
            }
        }
        
        public static string Proceed {
            get {
                return ResourceManager.GetString("Proceed", resourceCulture);
            }
        }
        
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        public static string YouAreAboutToUpdateBoundAttribute {
            get {
                return ResourceManager.GetString("YouAreAboutToUpdateBoundAttribute", resourceCulture);
            }
        }
        
        public static string ThisTaskCannotBeUpdated {
            get {
                return ResourceManager.GetString("ThisTaskCannotBeUpdated", resourceCulture);
            }
        }
        
        public static string ReminderIntervalMustBePositive {
            get {
                return ResourceManager.GetString("ReminderIntervalMustBePositive", resourceCulture);
            }
        }
        
        public static string LoadingColonPendingWork {
            get {
                return ResourceManager.GetString("LoadingColonPendingWork", resourceCulture);
            }
        }
        
        public static string LoadingColonDetails {
            get {
                return ResourceManager.GetString("LoadingColonDetails", resourceCulture);
            }
        }
        
        public static string DataLoadTimedOut {
            get {
                return ResourceManager.GetString("DataLoadTimedOut", resourceCulture);
            }
        }
        
        public static string LoadingColonWorkPackageDrawings {
            get {
                return ResourceManager.GetString("LoadingColonWorkPackageDrawings", resourceCulture);
            }
        }
        
        public static string LoadingColonCustomFields {
            get {
                return ResourceManager.GetString("LoadingColonCustomFields", resourceCulture);
            }
        }
        
        public static string LoadingColonCompletedWork {
            get {
                return ResourceManager.GetString("LoadingColonCompletedWork", resourceCulture);
            }
        }
    }
}
