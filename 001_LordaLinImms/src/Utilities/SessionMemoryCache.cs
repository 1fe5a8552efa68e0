using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     A <see cref="Microsoft.Extensions.Caching.Memory.MemoryCache"/> instance bound to Prism's application session.
/// </summary>
/// <remarks>
///     When the process experiences memory pressure, the underlying <see
///     cref="Microsoft.Extensions.Caching.Memory.MemoryCache"/> informs the underlying collection to remove and dispose
///     the cached values.
///     As a result, every access to this cache should be presumed a "cache miss".<br/>
///     The <see cref="IMemoryMonitor"/> implementations that occasionally trigger this event are <see
///     cref="DeviceMemoryMonitor"/>, <see cref="StoreMemoryMonitor"/>, <see cref="ProcessMemoryMonitor"/>, and <see
///     cref="TriggerMemoryMonitor"/>.
/// </remarks>
public sealed class SessionMemoryCache : ISessionMemoryCache {
    /// <summary>
    ///     An application-wide cache instance.
    /// </summary>
    public static readonly ISessionMemoryCache Default = new SessionMemoryCache();

    /// <summary>
    ///     A user-specific cache instance.
    /// </summary>
    public static readonly ISessionMemoryCache User = new SessionMemoryCache();

    /// <summary>
    /// Counts nested deferrals per async flow, so a save in one flow never sees another flow's
    /// deferral and nested scopes keep deferring until the outermost is disposed.
    /// </summary>
    private static readonly AsyncLocal<int> DefaultInvalidationDeferralDepth = new();

    /// <summary>
    /// Volatile because RemoveAll swaps in a fresh lazy cache under the lock while readers
    /// dereference it without locking.
    /// </summary>
    private volatile Lazy<IMemoryCache> cache = NewLazyMemoryCache();
    private readonly Lock lockObject = new();
    /// <summary>
    /// Stored as a long of 0 or 1 so Interlocked can read and flip it atomically.
    /// </summary>
    private long enabled = BranchBehaviors.IsSessionMemoryCacheEnabled ? 1 : 0;
    private long requests;
    private long hits;

    /// <inheritdoc/>
    public bool Enabled {
        get => Interlocked.Read(ref enabled) == 1;
        set {
            var enabled = value ? 1 : 0;

            // The swap only succeeds when the flag held the opposite value, so repeating the same
            // value is a no-op; the cache is cleared only on a real switch from on to off.
            if (Interlocked.CompareExchange(ref this.enabled, enabled, enabled ^ 1) != enabled && !value)
                RemoveAll();
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Only a cache that was actually built is disposed; checking first avoids creating one
        // just to dispose it.
        if (cache.IsValueCreated)
            cache.Value.Dispose();
    }

    /// <inheritdoc/>
    public bool TryGetValue(object key, out object value)
    {
        // Requests and hits are counted even when disabled, which then shows up as misses.
        Interlocked.Increment(ref requests);
        var result = cache.Value.TryGetValue(key, out value);

        if (result)
            Interlocked.Increment(ref hits);

        return result;
    }

    /// <inheritdoc/>
    public ICacheEntry CreateEntry(object key)
    {
        // A disabled cache hands out a throwaway entry, so callers' GetOrCreate code still runs
        // but nothing is stored.
        if (!Enabled)
            return new DisabledCacheEntry(key);

        return cache.Value.CreateEntry(key);
    }

    /// <inheritdoc/>
    public void Remove(object key)
        => cache.Value.Remove(key);

    /// <summary>
    ///     Removes every entry whose key satisfies the specified predicate.
    /// </summary>
    /// <param name="predicate">
    ///     Selects the entries to remove.
    /// </param>
    /// <remarks>
    ///     Keys are only enumerable in Microsoft.Extensions.Caching.Memory for the built-in <see
    ///     cref="MemoryCache"/>; therefore this method removes only when the underlying cache is such an instance.
    ///     Other <see cref="IMemoryCache"/> implementations are silently skipped, and no entries whose keys are hidden
    ///     in third-party implementations are affected.
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    ///     One or more arguments is <see langword="null"/>.
    /// </exception>
    public void RemoveWhere(Func<object, bool> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);
        // Holds the same lock as RemoveAll so the cache cannot be swapped out mid-enumeration.
        using var scope = lockObject.EnterScope();

        // If nothing was ever cached there is nothing to remove, and reading Value would build a
        // cache needlessly.
        if (cache is not { IsValueCreated: true })
            return;

        if (cache.Value is not MemoryCache memoryCache)
            return;

        // The matching keys are copied to an array before removal so the key collection is not
        // changed while being enumerated.
        foreach (var key in memoryCache.Keys.Where(predicate).ToArray())
            memoryCache.Remove(key);
    }

    /// <inheritdoc/>
    public void RemoveAll()
    {
        using var scope = lockObject.EnterScope();

        if (cache is not { IsValueCreated: true })
            return;

        var memoryCache = cache.Value;
        // The fresh lazy cache is published before the old entries are removed, so readers move to
        // an empty cache at once while the old instance is drained.
        cache = NewLazyMemoryCache();

        if (memoryCache is not MemoryCache concreteCache)
            return;

        foreach (var key in concreteCache.Keys)
            concreteCache.Remove(key);
    }

    /// <summary>
    ///     Removes all entries from the default and user-specific caches.
    /// </summary>
    public static void InvalidateCaches()
    {
        SessionMemoryCache.Default.RemoveAll();
        SessionMemoryCache.User.RemoveAll();
    }

    /// <summary>
    ///     Temporarily suppresses <see cref="SessionMemoryCacheInterceptor"/> default-cache invalidations for the
    ///     current logical execution context.
    /// </summary>
    /// <returns>
    ///     An instance which restores normal invalidation behavior when disposed.
    /// </returns>
    public static IDisposable DeferDefaultInvalidation()
    {
        // Must be paired with disposing the returned object; otherwise this async flow defers
        // invalidation indefinitely.
        ++DefaultInvalidationDeferralDepth.Value;
        return new DefaultInvalidationDeferral();
    }

    internal static void RemoveDefaultAfterSave()
    {
        // Any open deferral in this async flow skips the clear; the user cache is never touched
        // here.
        if (DefaultInvalidationDeferralDepth.Value == 0)
            SessionMemoryCache.Default.RemoveAll();
    }

    private sealed class DefaultInvalidationDeferral : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            // Guards against a double Dispose decrementing the depth twice and ending an enclosing
            // deferral early.
            if (disposed)
                return;

            disposed = true;
            // Clamped at zero so a stray decrement cannot leave a negative depth.
            DefaultInvalidationDeferralDepth.Value = Math.Max(0, DefaultInvalidationDeferralDepth.Value - 1);
        }
    }

    private sealed class DisabledCacheEntry : ICacheEntry
    {
        /// <summary>
        /// The lists are created only when used, since most throwaway entries never register tokens
        /// or callbacks.
        /// </summary>
        private readonly Lazy<IList<IChangeToken>> expirationTokens = new(static () => new List<IChangeToken>());
        private readonly Lazy<IList<PostEvictionCallbackRegistration>> postEvictionCallbacks = new(static () => new List<PostEvictionCallbackRegistration>());

        public DisabledCacheEntry(object key)
        {
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }

        public object Key { get; }
        public object? Value { get; set; }
        public DateTimeOffset? AbsoluteExpiration { get; set; }
        public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
        public TimeSpan? SlidingExpiration { get; set; }
        public IList<IChangeToken> ExpirationTokens => expirationTokens.Value;
        public IList<PostEvictionCallbackRegistration> PostEvictionCallbacks => postEvictionCallbacks.Value;
        public CacheItemPriority Priority { get; set; }
        public long? Size { get; set; }

        public void Dispose()
        {
            // With no callbacks ever registered there is nothing to notify.
            if (!postEvictionCallbacks.IsValueCreated)
                return;

            foreach (var registration in postEvictionCallbacks.Value)
            {
#pragma warning disable MEXPERIMENTAL001
                // Eviction callbacks run at once with reason Removed, since the value was never
                // stored.
                registration.EvictionCallback?.Invoke(Key, Value, EvictionReason.Removed, registration.State);
#pragma warning restore MEXPERIMENTAL001
            }
        }
    }

    /// <summary>
    /// Each cache is created on first use and built only once even under concurrent first access.
    /// </summary>
    private static Lazy<IMemoryCache> NewLazyMemoryCache()
        => new(() => new MemoryCache(new MemoryCacheOptions()), isThreadSafe: true);
}
