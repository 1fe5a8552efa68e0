/*
 * Runs the OIDC login and refresh flows for a server and keeps their results in secure storage
 * keyed by the server URI's authority. LoginUserAsync builds client options from the server's
 * OAuth parameters, stores them as JSON, runs the browser login and saves the access, refresh and
 * ID tokens. RefreshAccessTokenAsync later rebuilds the client from that stored JSON, so it relies
 * on a login for the same authority having saved it. Subclasses can override the client id, scope,
 * extra front-channel parameters and HTTP client creation.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Duende.IdentityModel.OidcClient.Results;

namespace LordaLin.Imms.Client;

public abstract class OAuthProvider : IOAuthProvider
{
    protected readonly IOAuthSecureStorage Storage;
    protected readonly Func<IBrowser> BrowserProvider;
    
    public string RedirectUri { get; }
    public LoginParametersClientType ClientType { get; }
    
    /// <summary>
    /// Drops every object property typed IAuthorityValidationStrategy from serialization, so the
    /// stored options JSON omits it and deserialized options keep that property's default.
    /// </summary>
    protected readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver().WithAddedModifier(typeInfo =>
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
                return;

            foreach (var propertyInfo in typeInfo.Properties
                         .Where(static it => it.PropertyType == typeof(IAuthorityValidationStrategy)).ToArray())
            {
                typeInfo.Properties.Remove(propertyInfo);
            }
        })
    };

    protected OAuthProvider(string redirectUri, LoginParametersClientType clientType, 
        IOAuthSecureStorage storage, Func<IBrowser> browserProvider)
    {
        RedirectUri = redirectUri ?? throw new ArgumentNullException(nameof(redirectUri));
        ClientType = clientType;
        Storage = storage ?? throw new ArgumentNullException(nameof(storage));
        BrowserProvider = browserProvider ?? throw new ArgumentNullException(nameof(browserProvider));
    }

    public async Task<LoginResult> LoginUserAsync(Uri serverUri, OAuthParameterModel model, CancellationToken ct = default)
    {
        if (serverUri == null) throw new ArgumentNullException(nameof(serverUri));
        if (model == null) throw new ArgumentNullException(nameof(model));

        var policy = new Policy();
        // Lets discovery accept endpoints under these Google hosts in addition to the authority's
        // own address.
        if (model.IsUsingGoogle)
        {
            policy.Discovery = new DiscoveryPolicy
            {
                AdditionalEndpointBaseAddresses =
                {
                    "https://oauth2.googleapis.com/",
                    "https://www.googleapis.com/",
                    "https://openidconnect.googleapis.com/"
                }
            };
        }
        
        var options = new OidcClientOptions
        {
            Authority = model.MetaDataUrl,
            ClientId = GetClientId(model),
            RedirectUri = RedirectUri,
            Scope = GetRequestScope(model),
            Browser = BrowserProvider(),
            Policy = policy,
            HttpClientFactory = NewHttpClient,
            DisablePushedAuthorization = true
        };
        
        var client = new OidcClient(options);
        
        // The options are stored before the login starts, so they exist even if the login fails;
        // the refresh flow reads them back under the same authority key.
        var optionsString = JsonSerializer.Serialize(client.Options, JsonSerializerOptions);
        
        await Storage.SaveConfigurationAsync(serverUri.Authority, optionsString);

        var result = await client.LoginAsync(new LoginRequest
        {
            FrontChannelExtraParameters = GetAdditionalParameters(model)
        }, ct);

        // On error nothing is saved, and tokens from an earlier login stay in storage.
        if (result.IsError)
            return result;
        
        await Storage.SaveAccessTokenAsync(serverUri.Authority, result.AccessToken);
        await Storage.SaveRefreshTokenAsync(serverUri.Authority, result.RefreshToken);
        await Storage.SaveIdTokenAsync(serverUri.Authority, result.IdentityToken);
        
        return result;
    }
    
    public async Task<RefreshTokenResult> RefreshAccessTokenAsync(Uri serverUri,
        CancellationToken ct = default)
    {
        if (serverUri == null) throw new ArgumentNullException(nameof(serverUri));

        var refreshToken = await Storage.GetRefreshTokenAsync(serverUri.Authority);
        // A blank or missing refresh token ends here with an error result and no network call.
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            return new RefreshTokenResult
            {
                Error = "No refresh token found"
            };
        }

        var optionsString = await Storage.GetConfigurationAsync(serverUri.Authority);
        var options = JsonSerializer.Deserialize<OidcClientOptions>(optionsString, JsonSerializerOptions);
        var client = new OidcClient(options);
        var result = await client.RefreshTokenAsync(refreshToken, cancellationToken: ct);

        if (result.IsError) 
            return result;
        
        await Storage.SaveAccessTokenAsync(serverUri.Authority, result.AccessToken);
        // The stored refresh token is replaced by whatever the refresh response returns.
        await Storage.SaveRefreshTokenAsync(serverUri.Authority, result.RefreshToken);
        await Storage.SaveIdTokenAsync(serverUri.Authority, result.IdentityToken);
        
        return result;
    }
    
    /// <summary>
    /// Picks the id for the configured platform and falls back to model.ClientId when that id is
    /// null or the type has no case; for example, Ios with IosClientId null yields ClientId.
    /// </summary>
    protected virtual string GetClientId(OAuthParameterModel model) => ClientType switch
    {
        LoginParametersClientType.Android => model.AndroidClientId,
        LoginParametersClientType.Ios => model.IosClientId,
        LoginParametersClientType.Windows => model.WinClientId,
        _ => null
    } ?? model.ClientId;

    /// <summary>
    /// offline_access is always appended so the provider can issue a refresh token; for example, a
    /// null scope gives "openid profile offline_access".
    /// </summary>
    protected virtual string GetRequestScope(OAuthParameterModel model) 
        => (model.RequestScope ?? "openid profile") + " offline_access";

    protected virtual Parameters GetAdditionalParameters(OAuthParameterModel model)
    {
        var parameters = new Parameters();

        // The identity-provider hint is sent only when both its name and its value are non-blank.
        if (!string.IsNullOrWhiteSpace(model.IdpHintName) && 
            !string.IsNullOrWhiteSpace(model.IdpHintValue))
        {
            parameters.Add(model.IdpHintName, model.IdpHintValue);
        }
        
        return parameters;
    }

    /// <summary>
    /// Each call creates a new HttpClient.
    /// </summary>
    protected virtual HttpClient NewHttpClient(OidcClientOptions options) => new();
}
