/*
 * Decides whether a request gets the OAuth access token: yes when its host matches any entry of
 * AppConstants.GoogleDomains, otherwise whatever the wrapped ZenviVan session-path filter decides.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Client;

public sealed class GoogleOAuthTokenHandlerFilter : OAuthTokenHandlerFilter
{
    private readonly IOAuthTokenHandlerFilter defaultFilter;
    public GoogleOAuthTokenHandlerFilter(IHasUserSession hasUserSession)
    {
        defaultFilter = new ZenviVanOAuthTokenHandlerFilter(hasUserSession);
    }
    public override bool ShouldProvideAccessToken(Uri uri)
    {
        return AppConstants.GoogleDomains.Any(it => it.IsMatch(uri.Host))
               || defaultFilter.ShouldProvideAccessToken(uri);
    }
}
