/*
 * Codes that name the login stage that failed. The stages are numbered 101 to 114, 199 is kept
 * apart for an unexpected failure, and None, zero, is the default for a value never set. Explicit
 * values keep each code's number fixed even if members are reordered.
 */
namespace LordaLin.Imms.Models
{
    public enum LoginDiagnosticCode
    {
        None = 0,
        InvalidServerInput = 101,
        CompatibilityCheck = 102,
        IncompatibleServer = 103,
        ProviderDiscovery = 104,
        NoEligibleProvider = 105,
        ProviderChoiceRequired = 106,
        LogonBannerPreparation = 107,
        InitialBackendChallenge = 108,
        OAuthAuthorization = 109,
        SecureStorageUnavailable = 110,
        BackendCompletion = 111,
        ExternalLoginContinuation = 112,
        SessionAcceptance = 113,
        SessionInitialization = 114,
        UnexpectedFailure = 199,
    }
}
