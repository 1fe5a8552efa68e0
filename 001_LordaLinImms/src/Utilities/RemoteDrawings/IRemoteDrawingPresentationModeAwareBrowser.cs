using Duende.IdentityModel.OidcClient.Browser;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Optional browser capability for implementations that can represent the
/// runtime authorization presentation mode.
/// </summary>
public interface IRemoteDrawingPresentationModeAwareBrowser
{
    /// <summary>
    /// Opens the authorization experience for the runtime presentation mode
    /// selected by the Remote Drawings authorization provider.
    /// </summary>
    Task<BrowserResult> InvokeAsync(
        BrowserOptions options,
        OAuthBrowserPresentationMode presentationMode,
        CancellationToken ct = default);
}
