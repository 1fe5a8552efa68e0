/*
 * Logs a user in through OAuth against a given server and refreshes its access token, exposing the
 * redirect URI and client type it uses.
 */
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Results;

namespace LordaLin.Imms.Client;

public interface IOAuthProvider
{
    string RedirectUri { get; }

    LoginParametersClientType ClientType { get; }

    Task<LoginResult> LoginUserAsync(Uri serverUri, OAuthParameterModel model, CancellationToken ct = default);

    Task<RefreshTokenResult> RefreshAccessTokenAsync(Uri serverUri, CancellationToken ct = default);
}
