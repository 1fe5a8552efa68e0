/*
 * Maps login diagnostic codes to what the login screen shows. GetDisplayCode passes each listed
 * code through and turns any other value, such as an integer cast to the enum with no matching
 * member, into UnexpectedFailure. GetMessage gives localized text for a code, an empty string for
 * None, and the unexpected-failure text for anything unlisted. SecureStorageUnavailable uses an
 * OAuth resource string rather than a login-diagnostic one.
 */
namespace LordaLin.Imms.Models
{
    internal static class LoginDiagnosticMessages
    {
        /// <summary>
        /// Only values outside this list change; every listed code is returned as it is.
        /// </summary>
        public static LoginDiagnosticCode GetDisplayCode(LoginDiagnosticCode code)
        {
            return code switch
            {
                LoginDiagnosticCode.None
                or LoginDiagnosticCode.InvalidServerInput
                or LoginDiagnosticCode.CompatibilityCheck
                or LoginDiagnosticCode.IncompatibleServer
                or LoginDiagnosticCode.ProviderDiscovery
                or LoginDiagnosticCode.NoEligibleProvider
                or LoginDiagnosticCode.ProviderChoiceRequired
                or LoginDiagnosticCode.LogonBannerPreparation
                or LoginDiagnosticCode.InitialBackendChallenge
                or LoginDiagnosticCode.OAuthAuthorization
                or LoginDiagnosticCode.SecureStorageUnavailable
                or LoginDiagnosticCode.BackendCompletion
                or LoginDiagnosticCode.ExternalLoginContinuation
                or LoginDiagnosticCode.SessionAcceptance
                or LoginDiagnosticCode.SessionInitialization
                or LoginDiagnosticCode.UnexpectedFailure => code,
                _ => LoginDiagnosticCode.UnexpectedFailure
            };
        }

        /// <summary>
        /// Keep this switch in step with GetDisplayCode, or a new code would show under its own
        /// code with the generic text, or under UnexpectedFailure with its own text.
        /// </summary>
        public static string GetMessage(LoginDiagnosticCode code)
        {
            return code switch
            {
                LoginDiagnosticCode.None => string.Empty,
                LoginDiagnosticCode.InvalidServerInput => AppResources.LoginDiagnosticInvalidServerInput,
                LoginDiagnosticCode.CompatibilityCheck => AppResources.LoginDiagnosticCompatibilityCheck,
                LoginDiagnosticCode.IncompatibleServer => AppResources.LoginDiagnosticIncompatibleServer,
                LoginDiagnosticCode.ProviderDiscovery => AppResources.LoginDiagnosticProviderDiscovery,
                LoginDiagnosticCode.NoEligibleProvider => AppResources.LoginDiagnosticNoEligibleProvider,
                LoginDiagnosticCode.ProviderChoiceRequired => AppResources.LoginDiagnosticProviderChoiceRequired,
                LoginDiagnosticCode.LogonBannerPreparation => AppResources.LoginDiagnosticLogonBannerPreparation,
                LoginDiagnosticCode.InitialBackendChallenge => AppResources.LoginDiagnosticInitialBackendChallenge,
                LoginDiagnosticCode.OAuthAuthorization => AppResources.LoginDiagnosticOAuthAuthorization,
                LoginDiagnosticCode.SecureStorageUnavailable => AppResources.OAuthSecureStorageUnavailableMessage,
                LoginDiagnosticCode.BackendCompletion => AppResources.LoginDiagnosticBackendCompletion,
                LoginDiagnosticCode.ExternalLoginContinuation => AppResources.LoginDiagnosticExternalLoginContinuation,
                LoginDiagnosticCode.SessionAcceptance => AppResources.LoginDiagnosticSessionAcceptance,
                LoginDiagnosticCode.SessionInitialization => AppResources.LoginDiagnosticSessionInitialization,
                _ => AppResources.LoginDiagnosticUnexpectedFailure
            };
        }
    }
}
