// A stand-in for the APS SDK's ThreeLeggedToken: the token endpoint's answer for a user's sign-in.
using System.Text.Json.Serialization;

namespace Autodesk.Authentication.Model;

public class ThreeLeggedToken
{
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonPropertyName("expires_in")]
    public long? ExpiresIn { get; set; }

    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }
}
