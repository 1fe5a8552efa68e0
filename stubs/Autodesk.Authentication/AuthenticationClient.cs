// A stand-in for the APS SDK's AuthenticationClient: builds the authorize URL and calls the token endpoint (/authentication/v2) under the SDK manager's base address.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Autodesk.Authentication.Model;
using Autodesk.SDKManager;

namespace Autodesk.Authentication;

public class AuthenticationClient(SDKManager.SDKManager sdkManager)
{
    public string Authorize(string clientId, ResponseType responseType, string redirectUri, List<Scopes>? scopes = null,
        string? state = null, string? nonce = null, string? responseMode = null, string? prompt = null,
        string? codeChallenge = null, string? codeChallengeMethod = null)
    {
        var query = new List<string>
        {
            "client_id=" + Uri.EscapeDataString(clientId),
            "response_type=" + responseType.ToString().ToLowerInvariant(),
            "redirect_uri=" + Uri.EscapeDataString(redirectUri)
        };
        if (scopes is { Count: > 0 }) query.Add("scope=" + Uri.EscapeDataString(ToScopeString(scopes)));
        if (state != null) query.Add("state=" + Uri.EscapeDataString(state));
        if (nonce != null) query.Add("nonce=" + Uri.EscapeDataString(nonce));
        if (responseMode != null) query.Add("response_mode=" + Uri.EscapeDataString(responseMode));
        if (prompt != null) query.Add("prompt=" + Uri.EscapeDataString(prompt));
        if (codeChallenge != null) query.Add("code_challenge=" + Uri.EscapeDataString(codeChallenge));
        if (codeChallengeMethod != null) query.Add("code_challenge_method=" + Uri.EscapeDataString(codeChallengeMethod));
        return new Uri(sdkManager.BaseAddress, "/authentication/v2/authorize?" + string.Join("&", query)).ToString();
    }

    public Task<ThreeLeggedToken?> GetThreeLeggedTokenAsync(string clientId, string code, string redirectUri,
        string? clientSecret = null, string? codeVerifier = null)
    {
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["redirect_uri"] = redirectUri
        };
        if (codeVerifier != null) form["code_verifier"] = codeVerifier;
        return PostTokenAsync(clientId, clientSecret, form);
    }

    public Task<ThreeLeggedToken?> RefreshTokenAsync(string refreshToken, string clientId, string? clientSecret = null,
        List<Scopes>? scopes = null)
    {
        var form = new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refreshToken
        };
        if (scopes is { Count: > 0 }) form["scope"] = ToScopeString(scopes);
        return PostTokenAsync(clientId, clientSecret, form);
    }

    private async Task<ThreeLeggedToken?> PostTokenAsync(string clientId, string? clientSecret, Dictionary<string, string> form)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(sdkManager.BaseAddress, "/authentication/v2/token"));
        // A public client (PKCE, no secret) sends its id in the form; a confidential one uses Basic auth.
        if (string.IsNullOrEmpty(clientSecret))
            form["client_id"] = clientId;
        else
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{clientId}:{clientSecret}")));
        request.Content = new FormUrlEncodedContent(form);
        using var response = await sdkManager.HttpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<ThreeLeggedToken>();
    }

    private static string ToScopeString(IEnumerable<Scopes> scopes) => string.Join(" ", scopes.Select(scope => scope switch
    {
        Scopes.DataRead => "data:read",
        Scopes.DataWrite => "data:write",
        Scopes.DataCreate => "data:create",
        Scopes.DataSearch => "data:search",
        Scopes.UserRead => "user:read",
        Scopes.UserWrite => "user:write",
        Scopes.ViewablesRead => "viewables:read",
        Scopes.AccountRead => "account:read",
        Scopes.AccountWrite => "account:write",
        _ => "openid"
    }));
}
