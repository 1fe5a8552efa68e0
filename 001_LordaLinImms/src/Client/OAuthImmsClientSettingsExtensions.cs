/*
 * Adds bearer-token handling to an ImmsClientSettings by wrapping its HTTP pipeline in an
 * OAuthTokenHandler.
 */
using System.Net.Http;

namespace LordaLin.Imms.Client;

public static class OAuthImmsClientSettingsExtensions
{
    public static ImmsClientSettings WithOAuth(this ImmsClientSettings settings,
        IOAuthSecureStorage oAuthSecureStorage, 
        IOAuthProvider oAuthProvider,
        IOAuthTokenHandlerFilter oAuthTokenHandlerFilter = null)
    {
        var currentPipeline = settings.HttpPipeline;
        
        // The OAuth handler goes outermost: with an earlier pipeline p the result is next =>
        // OAuthTokenHandler(p(next)). Without a filter, tokens are offered to every URI. The
        // client factory is read only when a re-login needs a client.
        settings.HttpPipeline = next => new OAuthTokenHandler(
            innerHandler: currentPipeline is null ? next : currentPipeline(next),
            oAuthProvider: oAuthProvider,
            oAuthSecureStorage: oAuthSecureStorage,
            oAuthTokenHandlerFilter: oAuthTokenHandlerFilter ?? OAuthTokenHandlerFilter.Unrestricted,
            clientProvider: () => settings.ClientFactory.NewImmsClient(settings.BaseUri)
        );

        return settings;
    }
}
