namespace LordaLin.Imms.Models;

/// <summary>
/// Represents the result of a request for the authentication providers.
/// </summary>
public sealed class AuthenticationProvidersResult
{
    /// <summary>
    /// Gets or sets the version of the server.
    /// </summary>
    public string? ServerVersion { get; set; }
    
    /// <summary>
    /// Gets or sets the list of authentication providers.
    /// </summary>
    public ICollection<Data.Entities.AuthenticationProvider>? AuthenticationProviders { get; set; }
}
