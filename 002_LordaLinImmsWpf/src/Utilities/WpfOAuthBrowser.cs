/*
 * Supplies the Windows browser step of the base OAuth flow. It opens the start URL through the
 * MAUI Essentials browser service and returns that call's success flag without touching the
 * completion source.
 */
using Duende.IdentityModel.OidcClient.Browser;
using static LordaLin.Imms.App;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Wpf.Utilities;

sealed class WpfOAuthBrowser(IEventBus eventBus) : LordaLin.Imms.Utilities.OAuthBrowser(eventBus)
{
    protected override Task<bool> OpenBrowserAsync(BrowserOptions options,
        TaskCompletionSource<BrowserResult> tcs, CancellationToken ct)
    {
        return Essentials.Get<Microsoft.Maui.ApplicationModel.IBrowser>().OpenAsync(options.StartUrl!);
    }
}
