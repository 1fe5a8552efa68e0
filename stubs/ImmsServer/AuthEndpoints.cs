// Stand-in for the maintenance server: login providers, logon banner, login with a password check (or single sign-on through the identity provider stand-in) and a session cookie, keep-alive, logout.
using Microsoft.Extensions.DependencyInjection;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// The endpoints open without a session, and the filter that gives every other endpoint its
/// session user (401 with no body when there is none).
/// </summary>
public static class AuthEndpoints
{
    public const string SessionCookie = "IMMSSESSION";

    public static void Map(WebApplication app, RouteGroupBuilder resources)
    {
        resources.MapGet("AuthenticationProvider", (ServerState state) => Wire.List(state, state.Providers));
        resources.MapGet("InstanceSetting/LogonBanner", (ServerState state) => Wire.Json(state, new BooleanResult { Result = state.LogonBanner }));
        resources.MapPost("auth/login", Login);
        resources.MapPost("auth/pkilogin", PkiLogin);
        // The pages the banner and rules screens open: banner.html under the server address, rules.html at its root.
        foreach (string page in new[] { "banner.html", "{context}/banner.html", "rules.html" })
            app.MapGet(page, (HttpRequest request) => Results.File(Path.Combine(AppContext.BaseDirectory, "pages", Path.GetFileName(request.Path.Value!)), "text/html"));
    }

    /// <summary>The group of endpoints that need a session.</summary>
    public static RouteGroupBuilder Secured(RouteGroupBuilder resources) =>
        resources.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var http = context.HttpContext;
            var state = http.RequestServices.GetRequiredService<ServerState>();
            if (state.SessionUser(http.Request.Cookies[SessionCookie]) is not User_MDTO user)
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            http.Items[nameof(User_MDTO)] = user;
            return await next(context);
        });

    public static void MapSessionEndpoints(RouteGroupBuilder secured)
    {
        secured.MapGet("auth/test", () => Results.Ok());
        secured.MapPost("auth/logout", (HttpContext http, ServerState state) =>
        {
            bool ended = state.EndSession(http.Request.Cookies[SessionCookie]);
            http.Response.Cookies.Delete(SessionCookie, new CookieOptions { Path = "/" });
            return Wire.Json(state, new LogoutResult { Success = ended });
        });
        secured.MapPost("auth/invalidateLongestNotUsedSession", (HttpContext http, ServerState state) =>
            state.EndLongestNotUsedSession(Wire.User(http).Id) ? Results.Ok() : Results.NotFound());
    }

    private static async Task<IResult> Login(HttpContext http, ServerState state)
    {
        var parameters = await Wire.Read<LoginParameters>(state, http.Request);
        // A single sign-on provider's users have no password: they sign in through the identity provider only.
        if (parameters.ProviderType == AuthenticationType.OpenidConnect || state.Providers.Any(p => p.Name == parameters.Provider && p.Type == AuthenticationType.OpenidConnect))
            return SingleSignOn(http, state, parameters);
        if (state.Providers.FirstOrDefault(p => p.Name == parameters.Provider && p.Type == AuthenticationType.FederationServices) is not null)
            return External(http, state, parameters);
        var (user, reason) = state.CheckLogin(parameters.Username, parameters.Password, parameters.Provider);
        if (user is null)
            return Wire.Json(state, new AuthenticateResult { Success = false, Reason = reason, ErrorMessage = "Invalid user name or password." },
                             StatusCodes.Status401Unauthorized);
        // Path "/" so the cookie also matches the server URI without /resources/.
        http.Response.Cookies.Append(SessionCookie, state.NewSession(user.Id), new CookieOptions { Path = "/", HttpOnly = true });
        return Wire.Json(state, new AuthenticateResult { Success = true, Entity = user });
    }

    /// <summary>
    /// A login through the external sign-in page: first the page's address (RedirectUrl) for the user named, with
    /// this server's address to come back to; then, with that address and the page's ticket as the Referer, a
    /// session for the user the ticket was issued for, if the user is the provider's.
    /// </summary>
    private static IResult External(HttpContext http, ServerState state, LoginParameters parameters)
    {
        var referer = http.Request.GetTypedHeaders().Referer;
        string ticket = referer is null ? null : Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(referer.Query).GetValueOrDefault("ticket").FirstOrDefault();
        if (ticket is null)
        {
            // The page answers on another name of this machine, as an outside provider's page is elsewhere.
            var request = http.Request;
            string host = request.Host.Host == "localhost" ? "127.0.0.1" : "localhost";
            string back = $"{request.Scheme}://{request.Host}/";
            return Wire.Json(state, new AuthenticateResult
            {
                Success = false,
                RedirectUrl = $"{request.Scheme}://{host}:{request.Host.Port}/external/signin?user={Uri.EscapeDataString(parameters.Username ?? "")}&return={Uri.EscapeDataString(back)}",
            });
        }
        string name = http.RequestServices.GetRequiredService<ExternalSignIn>().Take(ticket);
        return SessionFor(http, state, name is null ? null : state.ProviderUser(name, parameters.Provider));
    }

    /// <summary>A login with the client certificate the TLS handshake gave: the seed user its subject's common name names.</summary>
    private static async Task<IResult> PkiLogin(HttpContext http, ServerState state)
    {
        await Wire.Read<LoginParameters>(state, http.Request);
        var certificate = http.Connection.ClientCertificate ?? await http.Connection.GetClientCertificateAsync();
        string name = certificate?.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false);
        return SessionFor(http, state, name is null ? null : state.User(name));
    }

    private static IResult SessionFor(HttpContext http, ServerState state, User_MDTO user)
    {
        if (user is null)
            return Wire.Json(state, new AuthenticateResult { Success = false, Reason = LoginFailed.InvalidNamePassword }, StatusCodes.Status401Unauthorized);
        http.Response.Cookies.Append(SessionCookie, state.NewSession(user.Id), new CookieOptions { Path = "/", HttpOnly = true });
        return Wire.Json(state, new AuthenticateResult { Success = true, Entity = user });
    }

    /// <summary>
    /// Without tokens: the OAuth parameters (metadata_url = the identity provider stand-in on this
    /// server, client id, scope). With the access token that provider issued: a session for its user.
    /// </summary>
    private static IResult SingleSignOn(HttpContext http, ServerState state, LoginParameters parameters)
    {
        if (!state.Providers.Any(p => p.Name == parameters.Provider && p.Type == AuthenticationType.OpenidConnect))
            return Wire.Json(state, new AuthenticateResult { Success = false, Reason = LoginFailed.ProviderNotFound }, StatusCodes.Status401Unauthorized);
        if (string.IsNullOrEmpty(parameters.OidcAccessToken))
        {
            var oauth = new OAuthParameterModel { MetaDataUrl = OidcEndpoints.Issuer(http.Request).OriginalString, ClientId = "zenvivan", RequestScope = "openid profile" };
            return Wire.Json(state, new AuthenticateResult { Success = false, RedirectParametersJSON = System.Text.Json.JsonSerializer.Serialize(oauth) });
        }
        string name = http.RequestServices.GetRequiredService<IdentityProvider>().UserOf(parameters.OidcAccessToken);
        if (state.ProviderUser(name, parameters.Provider) is not User_MDTO user)
            return Wire.Json(state, new AuthenticateResult { Success = false, Reason = LoginFailed.InvalidNamePassword }, StatusCodes.Status401Unauthorized);
        http.Response.Cookies.Append(SessionCookie, state.NewSession(user.Id), new CookieOptions { Path = "/", HttpOnly = true });
        return Wire.Json(state, new AuthenticateResult { Success = true, Entity = user });
    }
}
