/*
 * Turns a typed or preloaded server address into a canonical absolute URI and derives the logon
 * banner and rules-of-behavior addresses from it. Each public check goes through the Uri overload
 * of TryCreateServerUri. That overload rejects missing hosts and embedded credentials, requires
 * https unless http is explicitly allowed, and drops query, fragment and credentials.
 * IsTrustedContentUri canonicalizes both URIs the same way before comparing their origins.
 */
namespace LordaLin.Imms.Utilities;

public static class TrustedServerUriPolicy
{
    private const string BannerFileName = "banner.html";
    private const string RulesFilePath = "/rules.html";

    public static bool TryCreateServerUri(
        string? serverUriString,
        bool allowHttp,
        out Uri? serverUri,
        out string? validationError)
    {
        serverUri = null;
        validationError = AppResources.InvalidUrl;

        if (string.IsNullOrWhiteSpace(serverUriString))
        {
            return false;
        }

        var candidateValue = serverUriString.Trim();

        // A value like "server.local:8443" parses with "server.local" as its scheme and no host,
        // so it is retried with a scheme prepended; a value that contains "://" but no host is not
        // retried and fails the host check.
        if (!Uri.TryCreate(candidateValue, UriKind.Absolute, out var candidateUri) ||
            ShouldRetryWithPrependedScheme(candidateValue, candidateUri))
        {
            candidateValue = BrowserUtils.TryPrependUrlScheme(candidateValue);

            if (!Uri.TryCreate(candidateValue, UriKind.Absolute, out candidateUri))
            {
                return false;
            }
        }

        return TryCreateServerUri(candidateUri, allowHttp, out serverUri, out validationError);
    }

    public static bool TryCreateServerUri(
        Uri? candidateUri,
        bool allowHttp,
        out Uri? serverUri,
        out string? validationError)
    {
        serverUri = null;
        // Every failure reports the generic invalid-address text, except a wrong scheme, which
        // reports the https-required text.
        validationError = AppResources.InvalidUrl;

        if (candidateUri is null || !candidateUri.IsAbsoluteUri || string.IsNullOrWhiteSpace(candidateUri.Host))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(candidateUri.UserInfo))
        {
            return false;
        }

        var isHttps = string.Equals(candidateUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        var isHttp = string.Equals(candidateUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
        // http passes only when allowHttp is true; any other scheme, such as ftp, fails.
        if (!isHttps && !(allowHttp && isHttp))
        {
            validationError = AppResources.ServerAddressMustUseHttps;
            return false;
        }

        serverUri = CreateCanonicalServerUri(candidateUri);
        return true;
    }

    /// <summary>
    /// Preloaded http addresses are accepted only when the branch allows development http servers;
    /// the result is the absolute text of the canonical form.
    /// </summary>
    public static string? GetValidatedPreloadServerUrlOrNull(string? preloadServerUrl) =>
        TryCreateServerUri(preloadServerUrl, BranchBehaviors.AllowExplicitDevelopmentHttpServerUris, out var preloadServerUri, out _)
            ? preloadServerUri!.AbsoluteUri
            : null;

    public static bool TryCreateLogonBannerUri(
        Uri? serverUri,
        bool allowHttp,
        out Uri? bannerUri,
        out string? validationError)
    {
        bannerUri = null;

        if (!TryCreateServerUri(serverUri, allowHttp, out var canonicalServerUri, out validationError))
        {
            return false;
        }

        var uriBuilder = new UriBuilder(canonicalServerUri!)
        {
            Path = AppendPathSegment(canonicalServerUri!.AbsolutePath, BannerFileName),
        };

        bannerUri = uriBuilder.Uri;
        return true;
    }

    public static bool TryCreateRulesOfBehaviorUri(
        Uri? serverUri,
        bool allowHttp,
        out Uri? rulesUri,
        out string? validationError)
    {
        rulesUri = null;

        if (!TryCreateServerUri(serverUri, allowHttp, out var canonicalServerUri, out validationError))
        {
            return false;
        }

        var uriBuilder = new UriBuilder(canonicalServerUri!)
        {
            Path = RulesFilePath,
        };

        rulesUri = uriBuilder.Uri;
        return true;
    }

    public static bool IsTrustedContentUri(Uri? candidateUri, Uri? trustedServerUri, bool allowHttp)
    {
        if (!TryCreateServerUri(candidateUri, allowHttp, out var canonicalCandidateUri, out _))
        {
            return false;
        }

        if (!TryCreateServerUri(trustedServerUri, allowHttp, out var canonicalTrustedServerUri, out _))
        {
            return false;
        }

        // Only scheme, host and port are compared, ignoring case and path, so the http and https
        // addresses of one host are not treated as the same origin.
        return Uri.Compare(
            canonicalCandidateUri!,
            canonicalTrustedServerUri!,
            UriComponents.SchemeAndServer,
            UriFormat.Unescaped,
            StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static bool ShouldRetryWithPrependedScheme(string originalValue, Uri? parsedUri)
    {
        if (parsedUri is null)
        {
            return true;
        }

        if (!string.IsNullOrWhiteSpace(parsedUri.Host))
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(originalValue) &&
               originalValue.IndexOf("://", StringComparison.Ordinal) < 0;
    }

    private static Uri CreateCanonicalServerUri(Uri candidateUri)
    {
        var uriBuilder = new UriBuilder(candidateUri)
        {
            Fragment = string.Empty,
            Query = string.Empty,
            UserName = string.Empty,
            Password = string.Empty,
        };

        // Ensures the canonical form always has a path of at least "/".
        if (string.IsNullOrWhiteSpace(uriBuilder.Path))
        {
            uriBuilder.Path = "/";
        }

        return uriBuilder.Uri;
    }

    private static string AppendPathSegment(string? absolutePath, string segment)
    {
        var normalizedPath = string.IsNullOrWhiteSpace(absolutePath) ? "/" : absolutePath;
        if (!normalizedPath.EndsWith("/", StringComparison.Ordinal))
        {
            normalizedPath += "/";
        }

        return normalizedPath + segment;
    }
}
