/*
 * Adapts the app's IRemoteDrawingBrowser to the OIDC library's IBrowser by fixing a presentation
 * mode at construction, so each login attempt passes its popup or full-page choice on every
 * browser call.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

using Duende.IdentityModel.OidcClient.Browser;

public sealed class RemoteDrawingBrowserAdapter : IBrowser
{
    private readonly IRemoteDrawingBrowser browser;
    private readonly OAuthBrowserPresentationMode presentationMode;

    public RemoteDrawingBrowserAdapter(IRemoteDrawingBrowser browser, OAuthBrowserPresentationMode presentationMode)
    {
        this.browser = browser ?? throw new ArgumentNullException(nameof(browser));
        this.presentationMode = presentationMode;
    }

    public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
    {
        return browser.InvokeAsync(options, presentationMode, cancellationToken);
    }
}
