/*
 * Builds a preload token from the user id, the authentication provider id, the cookies held for
 * the server and the server address. The values go into a JSON object, which is UTF-8 encoded and
 * then Base64-encoded. Nothing is awaited, so the token is returned as an already-completed task.
 */
using LordaLin.Imms.Services;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Utilities;

public sealed class CookiePreloadTokenProvider : IPreloadTokenProvider
{
    /// <summary>
    /// Written as the token's "version" field; the JWT provider writes 2, which keeps the two token
    /// formats distinct.
    /// </summary>
    public static readonly int Version = 1;

    private readonly IAuthenticationService authService;

    public CookiePreloadTokenProvider(IAuthenticationService authService)
    {
        this.authService = authService ?? throw new ArgumentNullException(nameof(authService));
    }

    public Task<string> GetPreloadTokenAsync(Uri serverUri, long userId, long authenticationProviderId, CancellationToken ct = default)
    {
        var obj = new JObject
        {
            {"version", Version},                         // DO NOT CHANGE
            {"userId", userId},                           // DO NOT CHANGE
            {"authProviderId", authenticationProviderId}, // DO NOT CHANGE
            {"cookies", authService.GetCookies(serverUri)},
            {"serverUri", serverUri.ToString()},
        };

        var result = Convert.ToBase64String(Encoding.UTF8.GetBytes(obj.ToString()));
        return Task.FromResult(result);
    }
}
