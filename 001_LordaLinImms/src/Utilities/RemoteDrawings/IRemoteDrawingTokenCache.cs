using LordaLin.Imms.Services;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

/// <summary>
/// Caches Remote Drawings access and usable refresh tokens per user/provider
/// scope. A concurrent miss for the same key shares one token-creation or
/// token-refresh operation, and cancellation belongs to that shared operation.
/// </summary>
public interface IRemoteDrawingTokenCache : ISessionScopedService, IBackgroundService
{
    /// <summary>
    /// TryGetAsync and TryGetRefreshableAsync return null on a miss.
    /// </summary>
    Task<RemoteDrawingToken?> TryGetAsync(
        RemoteDrawingTokenCacheKey key,
        CancellationToken ct = default);

    Task<RemoteDrawingToken?> TryGetRefreshableAsync(
        RemoteDrawingTokenCacheKey key,
        CancellationToken ct = default);

    /// <summary>
    /// Concurrent misses for one key share a single creation, so cancelling it affects every
    /// waiter.
    /// </summary>
    Task<RemoteDrawingToken> GetOrCreateAsync(
        RemoteDrawingTokenCacheKey key,
        Func<CancellationToken, Task<RemoteDrawingToken>> createToken,
        CancellationToken ct = default);

    /// <summary>
    /// The refresh delegate receives the current token and returns its replacement.
    /// </summary>
    Task<RemoteDrawingToken> RefreshAsync(
        RemoteDrawingTokenCacheKey key,
        Func<RemoteDrawingToken, CancellationToken, Task<RemoteDrawingToken>> refreshToken,
        CancellationToken ct = default);

    /// <summary>
    /// Keys that are not complete must never be used for saving or lookup.
    /// </summary>
    Task SaveAsync(
        RemoteDrawingTokenCacheKey key,
        RemoteDrawingToken token,
        CancellationToken ct = default);

    /// <summary>
    /// Removes any token cached under the key.
    /// </summary>
    Task RemoveAsync(
        RemoteDrawingTokenCacheKey key,
        CancellationToken ct = default);
}
