using System.Text;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Token cache identity intentionally excludes bearer material.
/// </summary>
public sealed record RemoteDrawingTokenCacheKey
{
    public RemoteDrawingTokenCacheKey(string providerName, string host, int port, string scope)
    {
        ProviderName = providerName ?? throw new ArgumentNullException(nameof(providerName));
        if (string.IsNullOrWhiteSpace(host))
        {
            throw new ArgumentException(AppResources.HostIsRequired, nameof(host));
        }

        // Trimming the trailing dot and lowercasing make "Example.com." and "example.com" map to
        // the same cache entry.
        Host = host.Trim().TrimEnd('.').ToLowerInvariant();
        Port = port;
        // A null scope becomes empty, so a key built with null equals one built with an empty
        // scope.
        Scope = scope ?? string.Empty;
        AuthorityIdentity = $"{Host}:{Port}";
        // Host-based keys carry no client identifier; only the authority overload sets one.
        ClientId = string.Empty;
    }

    /// <summary>
    /// Creates a cache key that distinguishes complete authorities.
    /// </summary>
    /// <param name="authority">Absolute provider authority URI.</param>
    /// <param name="clientId">OAuth client identifier, when available.</param>
    /// <param name="scope">Requested OAuth scope.</param>
    public RemoteDrawingTokenCacheKey(string providerName, Uri authority, string clientId, string scope)
        : this(providerName, GetHost(authority), GetPort(authority), scope)
    {
        // Overwrites the host:port identity set by the chained constructor, so authorities that
        // share a host and port but differ in path get separate cache entries.
        AuthorityIdentity = NormalizeAuthority(authority);
        ClientId = clientId?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Provider that owns the cached token.
    /// </summary>
    public string ProviderName { get; }

    /// <summary>
    /// Lowercase host normalized for exact matching.
    /// </summary>
    public string Host { get; }

    /// <summary>
    /// Explicit or protocol default port.
    /// </summary>
    public int Port { get; }

    /// <summary>
    /// Requested OAuth scope represented for provider cache separation.
    /// </summary>
    public string Scope { get; }

    /// <summary>
    /// Stable, bearer-free representation of the authority identity.
    /// </summary>
    public string AuthorityIdentity { get; }

    /// <summary>
    /// OAuth client identifier used when fetching the token.
    /// </summary>
    public string ClientId { get; }

    private static string GetHost(Uri authority) => ValidateAuthority(authority).Host;

    private static int GetPort(Uri authority)
    {
        authority = ValidateAuthority(authority);
        // A default port is stored as a concrete number, so an authority with and without an
        // explicit 443 yields equal keys; any scheme other than http counts as 443.
        return authority.IsDefaultPort
            ? (authority.Scheme == Uri.UriSchemeHttp ? 80 : 443)
            : authority.Port;
    }

    private static string NormalizeAuthority(Uri authority) =>
        authority.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped).TrimEnd('/');

    private static Uri ValidateAuthority(Uri authority)
    {
        ArgumentNullException.ThrowIfNull(authority);
        if (!authority.IsAbsoluteUri)
        {
            // Relative URIs have no host or port to build a key from.
            throw new ArgumentException(null, nameof(authority));
        }

        return authority;
    }
}

/// <summary>
/// Volatile provider token. The record does not print bearer material in its
/// ToString.
/// </summary>
/// <param name="AccessToken">Provider-issued OAuth access token.</param>
/// <param name="ExpiresAt">Absolute UTC expiration, when supplied by the token response.</param>
/// <param name="RefreshToken">Provider-issued refresh token, when the token response included one.</param>
/// <param name="Scope">Granted OAuth scope.</param>
public sealed record RemoteDrawingToken(string AccessToken,
    DateTimeOffset? ExpiresAt = null,
    string? RefreshToken = null,
    string? Scope = null)
{
    /// <summary>
    /// A token without an expiry stays usable indefinitely; one whose expiry equals now is already
    /// unusable.
    /// </summary>
    public bool IsUsable(DateTimeOffset now) =>
        !string.IsNullOrWhiteSpace(AccessToken) && (ExpiresAt is null || ExpiresAt.Value > now);
    public bool IsRefreshable => !string.IsNullOrWhiteSpace(RefreshToken);

    /// <summary>
    /// Record ToString calls this in place of the generated member list, so bearer values never
    /// reach logs; a null token prints empty, any other value prints the redaction marker.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("AccessToken = ");
        builder.Append(AccessToken is null ? string.Empty : "[redacted]");
        builder.Append(", ExpiresAt = ");
        builder.Append(ExpiresAt.ToString());
        builder.Append(", RefreshToken = ");
        builder.Append(RefreshToken is null ? string.Empty : "[redacted]");
        builder.Append(", Scope = ");
        builder.Append(Scope);
        builder.Append(", IsRefreshable = ");
        builder.Append(IsRefreshable.ToString());
        return true;
    }
}
