using System.Collections.Concurrent;

namespace LordaLin.Imms.Client;

/// <summary>
/// Caching server compatibility checker.
/// </summary>
public sealed class CachingServerCompatibilityChecker : IServerCompatibilityChecker, IDisposable
{
    /// <summary>
    /// The semaphore.
    /// </summary>
    private readonly SemaphoreSlim semaphore;

    /// <summary>
    /// The inner checker.
    /// </summary>
    private readonly IServerCompatibilityChecker checker;

    /// <summary>
    /// The expiration time.
    /// </summary>
    private readonly TimeSpan expirationTime;

    /// <summary>
    /// The time provider.
    /// </summary>
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// The cache of server compatibility.
    /// key value: server uri, value: last updated time and compatibility result.
    /// Only caches compatible servers.
    /// </summary>
    private readonly ConcurrentDictionary<Uri, (DateTimeOffset lastUpdatedTime, ServerCompatibilityResult result)> cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="CachingServerCompatibilityChecker"/> class.
    /// </summary>
    /// <param name="checker">The server compatibility checker to wrap.</param>
    /// <param name="expirationTime">The cache expiration time.</param>
    /// <param name="timeProvider">The time provider to use for any timing like cache expiration. Leave it null for normal operation.</param>
    /// <exception cref="ArgumentNullException"><paramref name="checker"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="expirationTime"/> is less then <see cref="TimeSpan.Zero"/>.</exception>
    public CachingServerCompatibilityChecker(IServerCompatibilityChecker checker, TimeSpan expirationTime, TimeProvider? timeProvider = null)
    {
        semaphore = new SemaphoreSlim(1, 1);

        this.checker = checker ?? throw new ArgumentNullException(nameof(checker));
        // Zero is allowed and makes every cached entry count as expired.
        if (expirationTime < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(expirationTime), expirationTime.ToString());
        }
        this.expirationTime = expirationTime;
        this.timeProvider = timeProvider ?? TimeProvider.System;
        cache = [];
    }

    /// <inheritdoc />
    public void Dispose()
    {
        semaphore?.Dispose();
    }

    /// <inheritdoc cref="IServerCompatibilityChecker.CheckCompatibility(string)"/>
    public ServerCompatibilityResult CheckCompatibility(string serverVersion)
    {
        return checker.CheckCompatibility(serverVersion);
    }

    /// <inheritdoc cref="IServerCompatibilityChecker.CheckCompatibility(Uri, CancellationToken)" />
    public async Task<ServerCompatibilityResult> CheckCompatibility(Uri serverUri, CancellationToken ct = default)
    {
        if (serverUri == null)
        {
            throw new ArgumentNullException(nameof(serverUri));
        }

        // not locked
        if (cache.TryGetValue(serverUri, out var state) && timeProvider.GetUtcNow() - state.lastUpdatedTime < expirationTime)
        {
            return state.result;
        }

        // locked
        await semaphore.WaitAsync(ct);
        try
        {
            // not locked, in the case we are coming in the middle of locking
            if (cache.TryGetValue(serverUri, out state) && timeProvider.GetUtcNow() - state.lastUpdatedTime < expirationTime)
            {
                return state.result;
            }

            var result = await checker.CheckCompatibility(serverUri, ct);
            // Incompatible and Unknown results are never cached, so they are retried on every
            // call.
            if (result.Status is ServerCompatibilityStatus.Compatible)
            {
                // only save compatible to cache
                cache[serverUri] = (timeProvider.GetUtcNow(), result);
            }
            return result;
        }
        finally
        {
            // release
            semaphore.Release();
        }
    }
}
