/*
 * Runs an interactive OIDC login against a provider's authority and turns the result into a
 * RemoteDrawingToken. AuthorizeAsync tries a popup browser first. It retries with a full-page
 * redirect only when the popup attempt reports popup_unavailable. LoginAsync builds a fresh
 * OidcClient for each attempt. It wraps a browser from the injected factory in an adapter that
 * carries the presentation mode.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

using System.Net.Http;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;

public sealed class RemoteDrawingAuthorizationService : IRemoteDrawingAuthorizationService
{
    private readonly Func<IRemoteDrawingBrowser> browserProvider;
    private readonly HttpMessageHandler? handler;

    public RemoteDrawingAuthorizationService(Func<IRemoteDrawingBrowser> browserProvider, HttpMessageHandler? handler = null)
    {
        this.browserProvider = browserProvider ?? throw new ArgumentNullException(nameof(browserProvider));
        this.handler = handler;
    }

    public async Task<RemoteDrawingToken> AuthorizeAsync(RemoteDrawingProviderConfiguration configuration, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        var loginResult = await LoginAsync(configuration, OAuthBrowserPresentationMode.Popup, ct);
        // RemoteDrawingOidcBrowser reports popup_unavailable when a popup ends as a user cancel
        // with no error text, so other errors skip the redirect retry.
        if (loginResult.IsError && loginResult.Error == "popup_unavailable")
        {
            loginResult = await LoginAsync(configuration, OAuthBrowserPresentationMode.FullPageRedirect, ct);
        }

        // A result without an access token counts as a failure even when no error is set. The
        // exception uses the error description when present, else the error code.
        if (loginResult.IsError || string.IsNullOrWhiteSpace(loginResult.AccessToken))
        {
            throw RemoteDrawingException.AuthorizationFailed(loginResult.ErrorDescription ?? loginResult.Error);
        }

        // An unset (default) expiration becomes a null expiry rather than a far-past date.
        return new RemoteDrawingToken(
            loginResult.AccessToken!,
            loginResult.AccessTokenExpiration == default ? null : loginResult.AccessTokenExpiration);
    }

    private Task<LoginResult> LoginAsync(
        RemoteDrawingProviderConfiguration configuration,
        OAuthBrowserPresentationMode presentationMode,
        CancellationToken ct)
    {
        var policy = new Policy();
        if (configuration.ProviderName == "sharepoint")
        {
            policy.Discovery = new DiscoveryPolicy
            {
                AdditionalEndpointBaseAddresses =
                {
                    new Uri(configuration.Authority, "./").OriginalString,
                    new Uri(configuration.Authority, "/common/").OriginalString,
                    "https://graph.microsoft.com/"
                }
            };
        }

        var options = new OidcClientOptions
        {
            Authority = configuration.Authority.ToString().TrimEnd('/'),
            ClientId = configuration.ClientId,
            RedirectUri = configuration.RedirectUri,
            Scope = configuration.Scope,
            Browser = new RemoteDrawingBrowserAdapter(browserProvider(), presentationMode),
            Policy = policy,
            LoadProfile = false,
            DisablePushedAuthorization = true,
        };

        // The shared handler is not disposed with each HttpClient, so it survives every login
        // attempt.
        if (handler != null)
        {
            options.HttpClientFactory = _ => new HttpClient(handler, disposeHandler: false);
        }

        var client = new OidcClient(options);
        var request = new LoginRequest
        {
            BrowserDisplayMode = DisplayMode.Visible,
        };

        return client.LoginAsync(request, ct);
    }
}
