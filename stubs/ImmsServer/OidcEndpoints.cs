// Stand-in for an OpenID Connect identity provider (single sign-on): discovery, keys, authorize, token and userinfo under /oidc; Autodesk's authorize and token under /authentication/v2.
namespace ImmsServer;

/// <summary>
/// The provider's routes; the issuer is this server's own address + "oidc", which the login reply
/// hands the client as metadata_url. Authorize answers at once with a redirect that carries the code.
/// </summary>
public static class OidcEndpoints
{
    public static void Map(WebApplication app)
    {
        var oidc = app.MapGroup("oidc");
        oidc.MapGet(".well-known/openid-configuration", (HttpRequest request) =>
        {
            string issuer = Issuer(request).OriginalString;
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + "/authorize",
                ["token_endpoint"] = issuer + "/token",
                ["userinfo_endpoint"] = issuer + "/userinfo",
                ["jwks_uri"] = issuer + "/jwks",
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["scopes_supported"] = new[] { "openid", "profile", "offline_access" },
            });
        });
        oidc.MapGet("jwks", (IdentityProvider idp) =>
        {
            var key = idp.PublicKey;
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = idp.KeyId,
                n = IdentityProvider.Base64Url(key.Modulus), e = IdentityProvider.Base64Url(key.Exponent) } } });
        });
        var authorize = (HttpRequest request, IdentityProvider idp) =>
        {
            var q = request.Query;
            if (q["response_type"] != "code" || !Uri.TryCreate(q["redirect_uri"], UriKind.Absolute, out Uri redirect) || string.IsNullOrEmpty(q["client_id"]))
                return Results.BadRequest("invalid_request");
            string code = idp.NewCode(q["client_id"], q["redirect_uri"], q["nonce"], q["code_challenge"], q["scope"]);
            string separator = string.IsNullOrEmpty(redirect.Query) ? "?" : "&";
            return Results.Redirect($"{q["redirect_uri"]}{separator}code={Uri.EscapeDataString(code)}&state={Uri.EscapeDataString(q["state"].ToString())}&iss={Uri.EscapeDataString(Issuer(request).OriginalString)}");
        };
        var token = async (HttpRequest request, IdentityProvider idp) =>
        {
            var form = await request.ReadFormAsync();
            var tokens = form["grant_type"].ToString() switch
            {
                "authorization_code" => idp.Redeem(Issuer(request), form["code"], form["client_id"], form["redirect_uri"], form["code_verifier"]),
                "refresh_token" => idp.Refresh(Issuer(request), form["refresh_token"], form["client_id"]),
                _ => null,
            };
            return tokens is null ? Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest) : Results.Json(tokens);
        };
        oidc.MapGet("authorize", authorize);
        oidc.MapPost("token", token).DisableAntiforgery();
        // Autodesk's sign-in (APS authentication, the ACC connector's OAuth with PKCE) signs the same user in the same way.
        app.MapGet("authentication/v2/authorize", authorize);
        app.MapPost("authentication/v2/token", token).DisableAntiforgery();
        oidc.MapGet("userinfo", (HttpRequest request, IdentityProvider idp) =>
            idp.UserOf(Bearer(request)) is string user
                ? Results.Json(new { sub = user, name = user, preferred_username = user })
                : Results.StatusCode(StatusCodes.Status401Unauthorized));
    }

    /// <summary>This server's address as the request reached it, + "oidc".</summary>
    public static Uri Issuer(HttpRequest request) => new($"{request.Scheme}://{request.Host}{request.PathBase}/oidc");

    public static string Bearer(HttpRequest request)
    {
        string value = request.Headers.Authorization.ToString();
        return value.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? value[7..].Trim() : null;
    }
}
