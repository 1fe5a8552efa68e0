// Stand-in for the maintenance server: a user of the seed file with the password the login checks.
using System.Text.Json.Serialization;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>A login name (the user's name), its password and the user with its permissions.</summary>
public sealed class SeedUser
{
    [JsonPropertyName("password")]
    public string Password { get; set; }
    [JsonPropertyName("user")]
    public User_MDTO User { get; set; }
}
