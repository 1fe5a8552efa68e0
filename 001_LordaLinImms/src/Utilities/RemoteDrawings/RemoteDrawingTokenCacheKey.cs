namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Scopes cached remote-drawing tokens by the immutable authorization context,
/// including the user, storage connector, authority, client ID, and requested
/// scopes. Hosts and resource identifiers remain in the separately constructed
/// Remote Drawings request; there is no reliable provider-scope-to-host test in
/// this product code path.
/// </summary>
public readonly record struct RemoteDrawingTokenCacheKey(
    string UserId,
    string Connector,
    string Authority,
    string ClientId,
    IReadOnlyCollection<string> Scopes)
{
    /// <summary>
    /// True when the key carries usable authorization context (a user and an
    /// OAuth authority). A blank key means "nothing resolved", and callers must
    /// never store or look up cached tokens under it: every blank key shares the
    /// same string fields, so a cache entry written under one blank key would be
    /// returned for any other.
    /// </summary>
    public bool IsComplete =>
        !string.IsNullOrWhiteSpace(UserId) &&
        !string.IsNullOrWhiteSpace(Authority);
}
