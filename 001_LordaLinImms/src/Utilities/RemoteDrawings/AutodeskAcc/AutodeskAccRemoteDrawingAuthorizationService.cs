/*
 * Turns remote drawing URLs into project, version and item identities, and runs Autodesk's
 * three-legged OAuth authorization-code flow with PKCE. TryParse first passes the URL through
 * RemoteDrawingUriPolicy against the allowed hosts, then tries the Data Management version path
 * and then the ACC Docs web path. AuthorizeAsync creates a verifier, challenge and state, asks the
 * OAuth client for the authorize URL, and drives a browser popup, retrying as a full-page redirect
 * if needed. It then checks the redirect and state and exchanges the code for a token.
 * RefreshAsync trades a refresh token for a new one, and both stamp an absolute expiry from the
 * injected TimeProvider.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Authentication;
using Autodesk.Authentication.Model;
using Autodesk.SDKManager;
using Duende.IdentityModel.OidcClient.Browser;

namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public sealed record AutodeskAccSignedS3DownloadResult(
    Uri DownloadUri,
    RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
    HttpStatusCode? StatusCode = null)
{
    /// <summary>
    /// Success depends on ErrorCode alone; StatusCode plays no part, and DownloadUri is set whether
    /// or not the call succeeded.
    /// </summary>
    public bool IsSuccess => ErrorCode == RemoteDrawingErrorCode.None;
}

/// <summary>
///     Normalized Autodesk ACC/Data Management drawing identity.
/// </summary>
public sealed record AutodeskAccDrawingReference(
    string ProjectId,
    string VersionId,
    string FileType,
    string? ItemId = null,
    Uri? SourceDownloadUri = null)
{
    /// <summary>
    /// Parsing works on the Uri returned by the policy, not on the input, and the Data Management
    /// form is tried before the ACC Docs form. Null input or a policy rejection returns false with
    /// a null reference.
    /// </summary>
    public static bool TryParse(
        Uri uri,
        IReadOnlyCollection<RemoteDrawingAllowedHost> allowedHosts,
        out AutodeskAccDrawingReference reference)
    {
        reference = null!;
        if (uri == null) return false;
        RemoteDrawingUriPolicyResult uriPolicy = RemoteDrawingUriPolicy.TryCreate(uri.ToString(), allowedHosts);
        if (!uriPolicy.IsSuccess) return false;

        // Removing empty entries keeps doubled or trailing slashes from shifting the indices;
        // "/data/v1/projects/p/versions/v" yields exactly six segments.
        string[] segments = uriPolicy.Uri!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return TryParseDataManagementVersionUrl(uriPolicy.Uri, segments, out reference) ||
               TryParseAccDocsWebUrl(uriPolicy.Uri, segments, out reference);
    }

    private static bool TryParseDataManagementVersionUrl(Uri uri, string[] segments,
        out AutodeskAccDrawingReference reference)
    {
        reference = null!;
        // Only the fixed words are checked here. The project comes from the fourth segment, and
        // the version is read below from the last entry of uri.Segments.
        if (segments.Length != 6 ||
            !segments[0].Equals("data", StringComparison.OrdinalIgnoreCase) ||
            !segments[1].Equals("v1", StringComparison.OrdinalIgnoreCase) ||
            !segments[2].Equals("projects", StringComparison.OrdinalIgnoreCase) ||
            !segments[4].Equals("versions", StringComparison.OrdinalIgnoreCase)) return false;

        string projectId = Uri.UnescapeDataString(segments[3]);
        // Entries in uri.Segments keep their trailing slash, hence the Trim; a last entry that
        // trims to empty fails the whitespace check below.
        string? versionId = uri.Segments.LastOrDefault()?.Trim('/');
        versionId = versionId == null ? null : Uri.UnescapeDataString(versionId);
        if (string.IsNullOrWhiteSpace(projectId) || string.IsNullOrWhiteSpace(versionId)) return false;

        // With no usable format the type defaults to "splnx"; otherwise it is trimmed, stripped of
        // leading dots and lowercased, so " .DWG" becomes "dwg".
        string? format = GetQueryValue(uri, "format");
        reference = new AutodeskAccDrawingReference(projectId, versionId,
            string.IsNullOrWhiteSpace(format) ? "splnx" : format.Trim().TrimStart('.').ToLowerInvariant());
        return true;
    }

    private static bool TryParseAccDocsWebUrl(Uri uri, string[] segments, out AutodeskAccDrawingReference reference)
    {
        reference = null!;
        // This form is accepted only on the host acc.autodesk.com with the path
        // docs/files/projects/{id}. The item comes from the entityId query parameter.
        if (!uri.Host.Equals("acc.autodesk.com", StringComparison.OrdinalIgnoreCase) ||
            segments.Length != 4 ||
            !segments[0].Equals("docs", StringComparison.OrdinalIgnoreCase) ||
            !segments[1].Equals("files", StringComparison.OrdinalIgnoreCase) ||
            !segments[2].Equals("projects", StringComparison.OrdinalIgnoreCase)) return false;

        string accountId = Uri.UnescapeDataString(segments[3]);
        string? itemId = GetQueryValue(uri, "entityId");
        if (string.IsNullOrWhiteSpace(accountId) || string.IsNullOrWhiteSpace(itemId)) return false;

        string? format = GetQueryValue(uri, "format");
        // ProjectId is the path segment with "b." prefixed, so "123" becomes "b.123". VersionId is
        // null in this form, and ItemId carries the file identity.
        reference = new AutodeskAccDrawingReference(
            "b." + accountId,
            null!,
            string.IsNullOrWhiteSpace(format) ? "splnx" : format.Trim().TrimStart('.').ToLowerInvariant(),
            itemId.Trim());
        return true;
    }

    /// <summary>
    /// Names match case-insensitively and the first match wins. A name with no '=' gives an empty
    /// string, and an absent name gives null. UrlDecode also turns '+' into a space.
    /// </summary>
    private static string? GetQueryValue(Uri uri, string key)
    {
        foreach (string pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split('=', 2);
            if (!WebUtility.UrlDecode(parts[0]).Equals(key, StringComparison.OrdinalIgnoreCase)) continue;
            return parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
        }

        return null;
    }
}

/// <summary>OAuth client facade backed directly by Autodesk's generated .NET client.</summary>
public sealed class AutodeskAccOAuthClient : IAutodeskAccOAuthClient
{
    /// <summary>
    /// One SDK client is built per facade instance with the default SDK manager.
    /// </summary>
    private readonly AuthenticationClient client = new(SdkManagerBuilder.Create().Build());

    public string CreateAuthorizationUrl(string clientId, string redirectUri,
        IReadOnlyCollection<Scopes> scopes, string state, string codeChallenge, string codeChallengeMethod)
    {
        // Response mode "query" makes the provider return code and state in the redirect query
        // string, which is where ParseQuery reads them.
        return client.Authorize(clientId, ResponseType.Code, redirectUri, scopes.ToList(), state: state,
            responseMode: "query", codeChallenge: codeChallenge, codeChallengeMethod: codeChallengeMethod);
    }

    public Task<ThreeLeggedToken?> GetThreeLeggedTokenAsync(string clientId, string code,
        string redirectUri, string clientSecret, string codeVerifier, CancellationToken ct = default)
    {
        // WaitAsync only stops the await on cancellation; the SDK call itself is not given the
        // token and keeps running.
        return client.GetThreeLeggedTokenAsync(clientId, code, redirectUri, clientSecret, codeVerifier).WaitAsync(ct);
    }

    public Task<ThreeLeggedToken?> RefreshTokenAsync(string clientId, string refreshToken,
        IReadOnlyCollection<Scopes> scopes, string clientSecret, CancellationToken ct = default)
    {
        // The SDK expects the refresh token before the client id, unlike the facade's parameter
        // order.
        return client.RefreshTokenAsync(refreshToken, clientId, clientSecret, scopes.ToList()).WaitAsync(ct);
    }
}

/// <summary>
///     Acquires and refreshes Autodesk ACC/Data Management tokens.
/// </summary>
public sealed class AutodeskAccRemoteDrawingAuthorizationService : IRemoteDrawingAuthorizationService
{
    /// <summary>
    /// Called each time a browser is needed; the default returns null, which makes authorization
    /// fail with "browser".
    /// </summary>
    private readonly Func<IRemoteDrawingBrowser?> browserProvider;
    private readonly IAutodeskAccOAuthClient oauthClient;
    private readonly TimeProvider timeProvider;

    public AutodeskAccRemoteDrawingAuthorizationService(
        Func<IRemoteDrawingBrowser?>? browserProvider = null,
        IAutodeskAccOAuthClient? oauthClient = null,
        TimeProvider? timeProvider = null)
    {
        this.browserProvider = browserProvider ?? (() => null);
        this.oauthClient = oauthClient ?? new AutodeskAccOAuthClient();
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<RemoteDrawingToken> AuthorizeAsync(RemoteDrawingProviderConfiguration configuration,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // The verifier stays in this method and is sent only at the token exchange, while the
        // authorize URL carries only its S256 challenge.
        string verifier = CreateCodeVerifier();
        string challenge = CreateS256Challenge(verifier);
        string state = CreateState();
        List<Scopes> sdkScopes = ParseScopes(configuration.Scope);
        string startUrl = oauthClient.CreateAuthorizationUrl(configuration.ClientId, configuration.RedirectUri,
            sdkScopes, state, challenge, "S256");

        BrowserResult result = await InvokeBrowserAsync(startUrl, configuration.RedirectUri,
            OAuthBrowserPresentationMode.Popup, ct);
        // The fallback runs only when the popup fails with exactly "popup_unavailable"; other
        // failures go straight to the throw. The retry reuses the same URL, state and verifier.
        if (result.ResultType != BrowserResultType.Success && result.Error == "popup_unavailable")
        {
            result = await InvokeBrowserAsync(startUrl, configuration.RedirectUri,
                OAuthBrowserPresentationMode.FullPageRedirect, ct);
        }

        if (result.ResultType != BrowserResultType.Success)
        {
            throw RemoteDrawingException.AuthorizationFailed(result.Error);
        }

        // The redirect must parse as absolute and match the configured scheme, host, port, path
        // and user info. Its query and fragment are not compared.
        if (!Uri.TryCreate(result.Response, UriKind.Absolute, out Uri? responseUri) ||
            !IsExpectedRedirectUri(responseUri, configuration.RedirectUri))
        {
            throw RemoteDrawingException.AuthorizationFailed("redirect_uri");
        }

        Dictionary<string, string> query = ParseQuery(responseUri);
        // State is compared ordinally with the value made for this call; a missing or different
        // value aborts before any code exchange.
        if (!query.TryGetValue("state", out string? returnedState) ||
            !string.Equals(returnedState, state, StringComparison.Ordinal))
        {
            throw RemoteDrawingException.AuthorizationFailed("state");
        }

        if (!query.TryGetValue("code", out string? code) || string.IsNullOrWhiteSpace(code))
        {
            throw RemoteDrawingException.AuthorizationFailed("code");
        }

        // No client secret is sent, so the exchange depends on the PKCE verifier that matches the
        // challenge sent earlier.
        ThreeLeggedToken? token = await oauthClient.GetThreeLeggedTokenAsync(configuration.ClientId, code,
            configuration.RedirectUri, null!, verifier, ct);
        return CreateToken(token, configuration.Scope);
    }

    public async Task<RemoteDrawingToken?> RefreshAsync(RemoteDrawingProviderConfiguration configuration,
        RemoteDrawingToken token, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // A null or non-refreshable token returns null rather than throwing; errors from the
        // refresh call itself propagate.
        if (token?.IsRefreshable != true) return null;
        ThreeLeggedToken? refreshed = await oauthClient.RefreshTokenAsync(configuration.ClientId,
            token.RefreshToken!, ParseScopes(configuration.Scope), null!, ct);
        // The stored scope is the configured string, not anything the server reports as granted.
        return CreateToken(refreshed, configuration.Scope);
    }


    private async Task<BrowserResult> InvokeBrowserAsync(string startUrl, string redirectUri,
        OAuthBrowserPresentationMode presentationMode, CancellationToken ct)
    {
        IRemoteDrawingBrowser browser = browserProvider() ??
                                        throw RemoteDrawingException.AuthorizationFailed("browser");
        return await browser.InvokeAsync(new BrowserOptions(startUrl, redirectUri), presentationMode, ct);
    }

    private RemoteDrawingToken CreateToken(ThreeLeggedToken? token, string scope)
    {
        if (token == null || string.IsNullOrWhiteSpace(token.AccessToken))
        {
            throw RemoteDrawingException.AuthorizationFailed("token");
        }

        // ExpiresIn is taken as seconds from now, so 3600 at 10:00 UTC gives 11:00 UTC. Without it
        // the expiry stays null.
        DateTimeOffset? expiresAt = token.ExpiresIn == null
            ? null
            : timeProvider.GetUtcNow().AddSeconds(token.ExpiresIn.Value);
        return new RemoteDrawingToken(token.AccessToken, expiresAt, token.RefreshToken, scope);
    }

    private static List<Scopes> ParseScopes(string scope)
    {
        // "data:read  DATA:READ user:read" becomes [DataRead, UserRead]. A blank scope gives an
        // empty list, and any unknown entry throws.
        return scope
            .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(ParseScope)
            .Distinct()
            .ToList();
    }

    private static Scopes ParseScope(string scope)
    {
        // Matching is case-insensitive after lowercasing, and anything outside this list fails
        // with "scope".
        return scope.ToLowerInvariant() switch
        {
            "data:read" => Scopes.DataRead,
            "data:write" => Scopes.DataWrite,
            "data:create" => Scopes.DataCreate,
            "data:search" => Scopes.DataSearch,
            "user:read" => Scopes.UserRead,
            "user:write" => Scopes.UserWrite,
            "viewables:read" => Scopes.ViewablesRead,
            "account:read" => Scopes.AccountRead,
            "account:write" => Scopes.AccountWrite,
            "openid" => Scopes.Openid,
            _ => throw RemoteDrawingException.AuthorizationFailed("scope")
        };
    }

    private static string CreateCodeVerifier()
    {
        // 64 random bytes encode to 88 Base64 characters including two '=' characters. Removing
        // the padding and swapping '+' and '/' gives an 86-character URL-safe verifier.
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(64))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static string CreateS256Challenge(string codeVerifier)
    {
        // The challenge is the SHA-256 of the verifier's ASCII bytes. Its 32 bytes encode to 44
        // characters with one '=', leaving 43 after trimming.
        return Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static string CreateState()
    {
        // 32 random bytes give a 43-character URL-safe state.
        return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    private static bool IsExpectedRedirectUri(Uri responseUri, string expectedRedirectUri)
    {
        if (!Uri.TryCreate(expectedRedirectUri, UriKind.Absolute, out Uri? expectedUri)) return false;
        // IdnHost compares the ASCII (punycode) host form, so Unicode and ASCII spellings of the
        // same host match.
        return string.Equals(responseUri.Scheme, expectedUri.Scheme, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(responseUri.IdnHost, expectedUri.IdnHost, StringComparison.OrdinalIgnoreCase) &&
               responseUri.Port == expectedUri.Port &&
               string.Equals(responseUri.AbsolutePath, expectedUri.AbsolutePath, StringComparison.Ordinal) &&
               string.Equals(responseUri.UserInfo, expectedUri.UserInfo, StringComparison.Ordinal);
    }

    /// <summary>
    ///     Reads the authorization-code response parameters (code, state) from the redirect query.
    /// </summary>
    private static Dictionary<string, string> ParseQuery(Uri uri)
    {
        // Keys are case-sensitive, so "State" does not satisfy the "state" lookup. A repeated name
        // keeps its last value, whereas GetQueryValue returns the first.
        var query = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] nameValue = pair.Split('=', 2);
            query[WebUtility.UrlDecode(nameValue[0])] =
                nameValue.Length > 1 ? WebUtility.UrlDecode(nameValue[1]) : string.Empty;
        }

        return query;
    }
}
