/*
 * Login request body that gathers every credential form in one object: username and password,
 * provider name and type, client type, mobile app and device identifiers, and OIDC tokens,
 * authorization code, redirect URI and flow type. Unlike the DTOs it has no ClassCode. Nothing
 * here checks which fields belong together, so unused ones stay null.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class LoginParameters
{
    [JsonPropertyName("clientType")]
    public LoginParametersClientType? ClientType { get; set; }
    [JsonPropertyName("mobileApplicationId")]
    public string MobileApplicationId { get; set; }
    [JsonPropertyName("mobileDeviceToken")]
    public string MobileDeviceToken { get; set; }
    /// <summary>
    /// Tokens appear twice, once under Oidc-prefixed keys and once under openIDConnect-prefixed
    /// keys, each serialized separately; setting one pair leaves the other null.
    /// </summary>
    [JsonPropertyName("oidcAccessToken")]
    public string OidcAccessToken { get; set; }
    [JsonPropertyName("oidcAuthorizationCode")]
    public string OidcAuthorizationCode { get; set; }
    [JsonPropertyName("oidcIDToken")]
    public string OidcIDToken { get; set; }
    [JsonPropertyName("oidcRedirectUri")]
    public string OidcRedirectUri { get; set; }
    [JsonPropertyName("oidcRefreshToken")]
    public string OidcRefreshToken { get; set; }
    [JsonPropertyName("oidcType")]
    public OIDCFlowType? OidcType { get; set; }
    [JsonPropertyName("openIDConnectAccessToken")]
    public string OpenIDConnectAccessToken { get; set; }
    [JsonPropertyName("openIDConnectIDToken")]
    public string OpenIDConnectIDToken { get; set; }
    /// <summary>
    /// Password is a plain string property serialized under "password".
    /// </summary>
    [JsonPropertyName("password")]
    public string Password { get; set; }
    [JsonPropertyName("provider")]
    public string Provider { get; set; }
    [JsonPropertyName("providerType")]
    public AuthenticationType? ProviderType { get; set; }
    [JsonPropertyName("username")]
    public string Username { get; set; }
}
