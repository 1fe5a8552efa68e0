/*
 * Builds a preload token by requesting an access token from the server under the preload-server
 * client id. It then wraps only the version number and that token's content in JSON,
 * Base64-encoded from UTF-8. Unlike the cookie format, the user id and provider id are accepted
 * but not written into the token.
 */
using LordaLin.Imms.Client;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Utilities;

public sealed class JwtPreloadTokenProvider : IPreloadTokenProvider
{
    public static readonly int Version = 2;

    private readonly IImmsClientFactory clientFactory;

    public JwtPreloadTokenProvider(IImmsClientFactory clientFactory)
    {
        this.clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
    }

    public async Task<string> GetPreloadTokenAsync(Uri serverUri, long userId, long authenticationProviderId, CancellationToken ct = default)
    {
        var immClient = clientFactory.NewImmsClient(serverUri);
        var accessToken = await immClient.Authentication.Token(AppConstants.PreloadServerClientId, ct: ct);
        var obj = new JObject
        {
            {"version", Version}, // DO NOT CHANGE
            {"jwt", accessToken.Content},
        };
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(obj.ToString()));
    }
}
