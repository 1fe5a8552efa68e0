/*
 * Sets up the shared OAuth provider for Windows with a fixed URI string and the
 * partner-administration client type. It prefers the model's Windows client ID and falls back to
 * the base choice when that ID is null.
 */
using Duende.IdentityModel.OidcClient.Browser;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Wpf.Utilities;

sealed class WpfOAuthProvider(IOAuthSecureStorage storage, Func<IBrowser> browserProvider)
    : OAuthProvider("zenvivan://oauth2redirect/",
        LoginParametersClientType.PartnerAdministration, storage, browserProvider)
{
    protected override string? GetClientId(OAuthParameterModel model) => model.WinClientId ?? base.GetClientId(model);
}
