/*
 * Maps scanner state to what the scanner screen should do. GetAction turns the camera
 * authorization state into a startup action, and GetPostSetupAction picks the step after camera
 * setup from whether setup failed and whether the view is visible. ShouldShowFailureUi allows the
 * failure UI only while the view is visible and attached, and only until
 * cameraInitializationFailureShown is set.
 */
namespace LordaLin.Imms.Utilities;

public static class BarcodeScannerStartupDecision
{
    public static BarcodeScannerStartupAction GetAction(BarcodeScannerAuthorizationState authorizationState)
    {
        // Denied, Restricted and any unlisted value all lead to ShowUnavailable, so only
        // Authorized and NotDetermined lead to starting the scanner.
        return authorizationState switch
        {
            BarcodeScannerAuthorizationState.Authorized => BarcodeScannerStartupAction.SetupAndStart,
            BarcodeScannerAuthorizationState.NotDetermined => BarcodeScannerStartupAction.RequestAccessThenSetupAndStart,
            BarcodeScannerAuthorizationState.Denied => BarcodeScannerStartupAction.ShowUnavailable,
            BarcodeScannerAuthorizationState.Restricted => BarcodeScannerStartupAction.ShowUnavailable,
            _ => BarcodeScannerStartupAction.ShowUnavailable
        };
    }

    /// <summary>
    /// When the view is hidden the result is None whether or not setup failed; visibility only
    /// decides between the failure UI and scanning.
    /// </summary>
    public static BarcodeScannerPostSetupAction GetPostSetupAction(bool cameraInitializationFailed, bool isViewVisible)
    {
        if (cameraInitializationFailed)
        {
            return isViewVisible
                ? BarcodeScannerPostSetupAction.ShowFailureUi
                : BarcodeScannerPostSetupAction.None;
        }

        return isViewVisible
            ? BarcodeScannerPostSetupAction.StartScanning
            : BarcodeScannerPostSetupAction.None;
    }

    public static bool ShouldShowFailureUi(bool isViewVisible, bool isViewAttached, bool cameraInitializationFailureShown)
    {
        return isViewVisible && isViewAttached && !cameraInitializationFailureShown;
    }
}
