/*
 * Decides whether a request URI gets the access token by comparing it with the current user
 * session's URI. Only URIs with the same scheme, host and port, whose path starts with the session
 * path, qualify. Paths ending in the login or authentication-provider endpoints are excluded.
 * Without a session URI, every request is refused.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Client;

public sealed class ZenviVanOAuthTokenHandlerFilter : OAuthTokenHandlerFilter
{
    private readonly IHasUserSession hasUserSession;

    public ZenviVanOAuthTokenHandlerFilter(IHasUserSession hasUserSession)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    }


    public override bool ShouldProvideAccessToken(Uri uri)
    {
        if (uri == null!) return false;

        var uriPath = uri.AbsolutePath;
        if (string.IsNullOrWhiteSpace(uriPath)) return false;

        var sessionUri = hasUserSession.UserSession?.Uri;
        var sessionPath = sessionUri?.AbsolutePath;
        if (string.IsNullOrWhiteSpace(sessionPath)) return false;

        if (Uri.Compare(uri, sessionUri, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                StringComparison.OrdinalIgnoreCase) != 0) return ProcessExternalUri(uriPath);

        // Example: with session path /api/, the path /api/items gets the token, /api/auth/login is
        // excluded by its suffix, and /other/items is refused.
        if (!uriPath.StartsWith(sessionPath)) return ProcessExternalUri(uriPath);

        return ProcessLocalUri(uriPath);
    }

    private static bool ProcessLocalUri(string absolutePath)
    {
        return !string.IsNullOrWhiteSpace(absolutePath) && !GetDoNotSendLocalUris().Any(absolutePath.EndsWith);
    }

    private static bool ProcessExternalUri(string absolutePath)
    {
        return false;
    }

    private static IEnumerable<string> GetDoNotSendLocalUris()
    {
        return ["auth/login", "/AuthenticationProvider"];
    }
}
