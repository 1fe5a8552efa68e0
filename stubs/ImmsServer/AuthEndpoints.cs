// Stand-in for the maintenance server: login providers, logon banner, login with a password check and a session cookie, keep-alive, logout.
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
        var (user, reason) = state.CheckLogin(parameters.Username, parameters.Password, parameters.Provider);
        if (user is null)
            return Wire.Json(state, new AuthenticateResult { Success = false, Reason = reason, ErrorMessage = "Invalid user name or password." },
                             StatusCodes.Status401Unauthorized);
        // Path "/" so the cookie also matches the server URI without /resources/.
        http.Response.Cookies.Append(SessionCookie, state.NewSession(user.Id), new CookieOptions { Path = "/", HttpOnly = true });
        return Wire.Json(state, new AuthenticateResult { Success = true, Entity = user });
    }
}
