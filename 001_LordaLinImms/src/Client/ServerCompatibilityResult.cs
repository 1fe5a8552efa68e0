using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Client;

/// <summary>
/// Result of a server compatibility check, independent of logging or event publication.
/// </summary>
public readonly struct ServerCompatibilityResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServerCompatibilityResult"/> struct.
    /// </summary>
    /// <param name="status">The compatibility status.</param>
    /// <param name="serverVersion">The server version if available.</param>
    /// <param name="clientVersion">The client version; defaults to <see cref="ImmsClient.SchemaVersion"/>.</param>
    public ServerCompatibilityResult(ServerCompatibilityStatus status, string? serverVersion = null, string? clientVersion = null)
    {
        Status = status;
        // An unknown server version is stored as an empty string, never null.
        ServerVersion = serverVersion ?? string.Empty;
        // A null client version falls back to the schema version; explicit values are kept.
        ClientVersion = clientVersion ?? ImmsClient.SchemaVersion;
    }

    /// <summary>
    /// Gets the compatibility status.
    /// </summary>
    public ServerCompatibilityStatus Status { get; }

    /// <summary>
    /// Gets the server version, or empty string if unknown.
    /// </summary>
    public string ServerVersion { get; }

    /// <summary>
    /// Gets the client version.
    /// </summary>
    public string ClientVersion { get; }
}
