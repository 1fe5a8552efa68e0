/*
 * Declares the OAuth client calls. It builds an authorization URL with a state and a code
 * challenge, and exchanges a code plus its verifier for a ThreeLeggedToken. It also refreshes a
 * token for given scopes. The challenge, method and verifier parameters follow the PKCE pattern.
 */
using Autodesk.Authentication.Model;

namespace LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc;

public interface IAutodeskAccOAuthClient
{
    string CreateAuthorizationUrl(
        string clientId,
        string redirectUri,
        IReadOnlyCollection<Scopes> scopes,
        string state,
        string codeChallenge,
        string codeChallengeMethod);

    Task<ThreeLeggedToken> GetThreeLeggedTokenAsync(
        string clientId,
        string code,
        string redirectUri,
        string clientSecret,
        string codeVerifier,
        CancellationToken ct = default);

    Task<ThreeLeggedToken> RefreshTokenAsync(
        string clientId,
        string refreshToken,
        IReadOnlyCollection<Scopes> scopes,
        string clientSecret,
        CancellationToken ct = default);
}
