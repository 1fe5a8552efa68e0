using Duende.IdentityModel.OidcClient.Browser;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Owns temporary Autodesk authorization browser presentation. Any returned
/// result must be treated as authorization failure by the mode-specific caller.
/// </summary>
public interface IRemoteDrawingBrowser
{
    /// <summary>
    /// Opens the supplied OAuth start URI in the platform-appropriate popup or
    /// full-page redirect experience.
    /// </summary>
    Task<BrowserResult> InvokeAsync(
        BrowserOptions options,
        OAuthBrowserPresentationMode presentationMode,
        CancellationToken ct = default);
}
