/*
 * Shows the login browser through the UI dispatcher. Browsers that accept a presentation mode
 * receive it; any other browser gets a plain IBrowser call. A popup that ends as an unexplained
 * user cancel is rewritten to the popup_unavailable error, which triggers the full-page retry.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

using Duende.IdentityModel.OidcClient.Browser;

public sealed class RemoteDrawingOidcBrowser : IRemoteDrawingBrowser
{
    private readonly Func<IBrowser> browserProvider;
    private readonly IRemoteDrawingUiDispatcher uiDispatcher;

    public RemoteDrawingOidcBrowser(Func<IBrowser> browserProvider, IRemoteDrawingUiDispatcher uiDispatcher)
    {
        this.browserProvider = browserProvider ?? throw new ArgumentNullException(nameof(browserProvider));
        this.uiDispatcher = uiDispatcher ?? throw new ArgumentNullException(nameof(uiDispatcher));
    }

    public Task<BrowserResult> InvokeAsync(BrowserOptions options, OAuthBrowserPresentationMode presentationMode, CancellationToken ct = default)
    {
        return uiDispatcher.InvokeAsync(async () =>
        {
            // A new browser is taken from the provider on each call, inside the dispatched action.
            var browser = browserProvider();

            BrowserResult result;
            if (browser is IRemoteDrawingPresentationModeAwareBrowser modeAwareBrowser)
            {
                result = await modeAwareBrowser.InvokeAsync(options, presentationMode, ct);
            }
            else
            {
                result = await browser.InvokeAsync(options, ct);
            }

            // Only popups are rewritten. A full-page cancel, or a cancel carrying its own error
            // text, passes through unchanged.
            if (presentationMode == OAuthBrowserPresentationMode.Popup
                && result is { ResultType: BrowserResultType.UserCancel }
                && string.IsNullOrWhiteSpace(result.Error))
            {
                return new BrowserResult
                {
                    ResultType = result.ResultType,
                    Error = "popup_unavailable",
                };
            }

            return result;
        });
    }
}
