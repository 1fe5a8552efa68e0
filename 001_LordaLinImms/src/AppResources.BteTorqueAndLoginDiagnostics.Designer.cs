namespace LordaLin.Imms {
    public partial class AppResources {
        
        public static string BteDeviceDidNotDisconnect {
            get {
                return ResourceManager.GetString("BteDeviceDidNotDisconnect", resourceCulture);
            }
        }
        
        public static string BteDeviceDidNotConnect {
            get {
                return ResourceManager.GetString("BteDeviceDidNotConnect", resourceCulture);
            }
        }
        
        public static string BteConnectionSuperseded {
            get {
                return ResourceManager.GetString("BteConnectionSuperseded", resourceCulture);
            }
        }
        
        public static string Set {
            get {
                return ResourceManager.GetString("Set", resourceCulture);
            }
        }
        
        public static string BteLastTorqueLabel {
            get {
                return ResourceManager.GetString("BteLastTorqueLabel", resourceCulture);
            }
        }
        
        public static string BteLastTorqueWithStatusFormat {
            get {
                return ResourceManager.GetString("BteLastTorqueWithStatusFormat", resourceCulture);
            }
        }
        
        public static string BteLastTorqueWithoutStatusFormat {
            get {
                return ResourceManager.GetString("BteLastTorqueWithoutStatusFormat", resourceCulture);
            }
        }
        
        public static string BteLastTorqueStatusAccepted {
            get {
                return ResourceManager.GetString("BteLastTorqueStatusAccepted", resourceCulture);
            }
        }
        
        public static string BteLastTorqueStatusAcceptedWithReview {
            get {
                return ResourceManager.GetString("BteLastTorqueStatusAcceptedWithReview", resourceCulture);
            }
        }
        
        public static string BteLastTorqueStatusReworkRequired {
            get {
                return ResourceManager.GetString("BteLastTorqueStatusReworkRequired", resourceCulture);
            }
        }
        
        public static string BteLastTorqueStatusVoid {
            get {
                return ResourceManager.GetString("BteLastTorqueStatusVoid", resourceCulture);
            }
        }
        
        public static string BteTorqueAcceptedTitle {
            get {
                return ResourceManager.GetString("BteTorqueAcceptedTitle", resourceCulture);
            }
        }
        
        public static string BteTorqueAcceptedMessage {
            get {
                return ResourceManager.GetString("BteTorqueAcceptedMessage", resourceCulture);
            }
        }
        
        public static string BteTorqueAcceptedWithReviewMessage {
            get {
                return ResourceManager.GetString("BteTorqueAcceptedWithReviewMessage", resourceCulture);
            }
        }
        
        public static string BteTorqueBelowTargetTitle {
            get {
                return ResourceManager.GetString("BteTorqueBelowTargetTitle", resourceCulture);
            }
        }
        
        public static string BteTorqueBelowTargetMessageFormat {
            get {
                return ResourceManager.GetString("BteTorqueBelowTargetMessageFormat", resourceCulture);
            }
        }
        
        public static string BteTorqueReworkRequiredTitle {
            get {
                return ResourceManager.GetString("BteTorqueReworkRequiredTitle", resourceCulture);
            }
        }
        
        public static string BteTorqueReworkRequiredMessageFormat {
            get {
                return ResourceManager.GetString("BteTorqueReworkRequiredMessageFormat", resourceCulture);
            }
        }
        
        public static string BteTorqueUnableToEvaluateTitle {
            get {
                return ResourceManager.GetString("BteTorqueUnableToEvaluateTitle", resourceCulture);
            }
        }
        
        public static string BteTorqueUnableToEvaluateMessage {
            get {
                return ResourceManager.GetString("BteTorqueUnableToEvaluateMessage", resourceCulture);
            }
        }
        
        public static string BteKeepGoing {
            get {
                return ResourceManager.GetString("BteKeepGoing", resourceCulture);
            }
        }
        
        public static string BteEvaluate {
            get {
                return ResourceManager.GetString("BteEvaluate", resourceCulture);
            }
        }
        
        public static string BteManualTorqueOutsideToolRangeFormat {
            get {
                return ResourceManager.GetString("BteManualTorqueOutsideToolRangeFormat", resourceCulture);
            }
        }
        
        public static string BteManualTorqueTitle {
            get {
                return ResourceManager.GetString("BteManualTorqueTitle", resourceCulture);
            }
        }
        
        public static string BteManualTorqueMessage {
            get {
                return ResourceManager.GetString("BteManualTorqueMessage", resourceCulture);
            }
        }
        
        public static string BteManualTorqueValuePlaceholder {
            get {
                return ResourceManager.GetString("BteManualTorqueValuePlaceholder", resourceCulture);
            }
        }
        
        public static string BteManualTorqueUnits {
            get {
                return ResourceManager.GetString("BteManualTorqueUnits", resourceCulture);
            }
        }
        
        public static string BteManualTorqueInvalidValue {
            get {
                return ResourceManager.GetString("BteManualTorqueInvalidValue", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryTitle {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryTitle", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryMessage {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryMessage", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryNotice {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryNotice", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryTargetTorque {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryTargetTorque", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryRecordedTorque {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryRecordedTorque", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryCompleteTask {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryCompleteTask", resourceCulture);
            }
        }
        
        public static string BteManualTorqueEntryCompletionComment {
            get {
                return ResourceManager.GetString("BteManualTorqueEntryCompletionComment", resourceCulture);
            }
        }
        
        public static string BteSetActiveFailed {
            get {
                return ResourceManager.GetString("BteSetActiveFailed", resourceCulture);
            }
        }
        
        public static string BteLastPushedMismatchTitle {
            get {
                return ResourceManager.GetString("BteLastPushedMismatchTitle", resourceCulture);
            }
        }
        
        public static string BteLastPushedMismatchMessage {
            get {
                return ResourceManager.GetString("BteLastPushedMismatchMessage", resourceCulture);
            }
        }
        
        public static string BteLastPushedMismatchIgnore {
            get {
                return ResourceManager.GetString("BteLastPushedMismatchIgnore", resourceCulture);
            }
        }
        
        public static string BteManualExpectedTorqueValueFormat {
            get {
                return ResourceManager.GetString("BteManualExpectedTorqueValueFormat", resourceCulture);
            }
        }
        
        public static string BteExpectedTorqueValueFormat {
            get {
                return ResourceManager.GetString("BteExpectedTorqueValueFormat", resourceCulture);
            }
        }
        
        public static string BteManualTorqueOverrideMessage {
            get {
                return ResourceManager.GetString("BteManualTorqueOverrideMessage", resourceCulture);
            }
        }
        
        public static string LoginDiagnosticInvalidServerInput {
            get {
                return ResourceManager.GetString("LoginDiagnosticInvalidServerInput", resourceCulture);
            }
        }

        public static string LoginDiagnosticCompatibilityCheck {
            get {
                return ResourceManager.GetString("LoginDiagnosticCompatibilityCheck", resourceCulture);
            }
        }
        public static string LoginServerRequestTimedOutFormat {
            get {
                return ResourceManager.GetString("LoginServerRequestTimedOutFormat", resourceCulture);
            }
        }

        public static string LoginDiagnosticIncompatibleServer {
            get {
                return ResourceManager.GetString("LoginDiagnosticIncompatibleServer", resourceCulture);
            }
        }
        public static string LoginDiagnosticProviderDiscovery {
            get {
                return ResourceManager.GetString("LoginDiagnosticProviderDiscovery", resourceCulture);
            }
        }

        public static string LoginDiagnosticNoEligibleProvider {
            get {
                return ResourceManager.GetString("LoginDiagnosticNoEligibleProvider", resourceCulture);
            }
        }

        public static string LoginDiagnosticProviderChoiceRequired {
            get {
                return ResourceManager.GetString("LoginDiagnosticProviderChoiceRequired", resourceCulture);
            }
        }
        public static string LoginDiagnosticLogonBannerPreparation {
            get {
                return ResourceManager.GetString("LoginDiagnosticLogonBannerPreparation", resourceCulture);
            }
        }

        public static string LoginDiagnosticInitialBackendChallenge {
            get {
                return ResourceManager.GetString("LoginDiagnosticInitialBackendChallenge", resourceCulture);
            }
        }
        public static string LoginDiagnosticOAuthAuthorization {
            get {
                return ResourceManager.GetString("LoginDiagnosticOAuthAuthorization", resourceCulture);
            }
        }

        public static string LoginDiagnosticBackendCompletion {
            get {
                return ResourceManager.GetString("LoginDiagnosticBackendCompletion", resourceCulture);
            }
        }

        public static string LoginDiagnosticExternalLoginContinuation {
            get {
                return ResourceManager.GetString("LoginDiagnosticExternalLoginContinuation", resourceCulture);
            }
        }

        public static string LoginDiagnosticSessionAcceptance {
            get {
                return ResourceManager.GetString("LoginDiagnosticSessionAcceptance", resourceCulture);
            }
        }

        public static string LoginDiagnosticSessionInitialization {
            get {
                return ResourceManager.GetString("LoginDiagnosticSessionInitialization", resourceCulture);
            }
        }
        public static string LoginDiagnosticUnexpectedFailure {
            get {
                return ResourceManager.GetString("LoginDiagnosticUnexpectedFailure", resourceCulture);
            }
        }

        public static string LoginDiagnosticTitle {
            get {
                return ResourceManager.GetString("LoginDiagnosticTitle", resourceCulture);
            }
        }

        public static string LoginDiagnosticDetailFormat {
            get {
                return ResourceManager.GetString("LoginDiagnosticDetailFormat", resourceCulture);
            }
        }

        public static string LoginDiagnosticNoError {
            get {
                return ResourceManager.GetString("LoginDiagnosticNoError", resourceCulture);
            }
        }

        public static string LoginDiagnosticRecentActivity {
            get {
                return ResourceManager.GetString("LoginDiagnosticRecentActivity", resourceCulture);
            }
        }

        public static string LoginDiagnosticNoActivity {
            get {
                return ResourceManager.GetString("LoginDiagnosticNoActivity", resourceCulture);
            }
        }
        public static string LoginDiagnosticLogNote {
            get {
                return ResourceManager.GetString("LoginDiagnosticLogNote", resourceCulture);
            }
        }
    }
}
