using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Describes a Session Memory Cache lookup: its key, target cache, and entry options.
/// </summary>
public sealed class CacheSpec {

    /// <summary>
    ///     The Session Memory Cache key.
    /// </summary>
    /// <value>
    ///     A value type or a string.
    /// </value>
    public object Key { get; }

    /// <summary>
    ///     A reference to the target Session Memory Cache instance.
    /// </summary>
    public IMemoryCache Cache { get; }

    /// <summary>
    ///     Delegate likely to Configure the cache entries upon cache misses.
    /// </summary>
    /// <remarks>
    ///     Delegates such as <see cref="SessionMemoryCacheExtensions.WithDefaultExpiration(ICacheEntry)"/> usually
    ///     suffice.
    /// </remarks>
    public Action<ICacheEntry>? Options { get; }

    /// <param name="key">
    ///     The Session Memory Cache key.
    /// </param>
    /// <param name="cache">
    ///     A reference to the target Session Memory Cache instance.
    ///     Defaults to the application-wide cache instance.
    /// </param>
    /// <param name="options">
    ///     Delegate likely to Configure the cache entries upon cache misses.
    /// </param>
    public CacheSpec(object key, IMemoryCache? cache = default, Action<ICacheEntry>? options = default)
    {
        // A null key is rejected here rather than failing later inside the cache.
        Key = key ?? throw new ArgumentNullException(nameof(key));
        // With no cache given, lookups go to the application-wide cache, which is the one cleared
        // after saves.
        Cache = cache ?? SessionMemoryCache.Default;
        Options = options;
    }
}

/// <summary>
///     Extensions for various Session Memory Cache classes.
/// </summary>
public static class SessionMemoryCacheExtensions {

    /// <summary>
    ///     The memoized workhorse of this method. Acquisitions through here are subject to underlying memory upkeep
    ///     behaviors.
    /// </summary>
    /// <param name="cache">
    ///     The Session Memory Cache instance upon which we acquire the item.
    /// </param>
    /// <param name="key">
    ///     The Session Memory Cache key.
    /// </param>
    /// <param name="factory">
    ///     A factory method for lazy acquisition of the called-for resources.
    /// </param>
    /// <typeparam name="TItem">
    ///     The type of values stored in the cache.
    /// </typeparam>
    /// <returns>
    ///     The resource value on a cache hit. A <see cref="Task"/> containing the resource value otherwise.
    /// </returns>
    public static async Task<TItem> GetOrCreateAsyncLazy<TItem>(
        this IMemoryCache cache,
        object key,
        Func<ICacheEntry, Func<Task<TItem>>> factory
    ) {
        // Stores an AsyncLazy rather than a Task so the factory result is shared by concurrent
        // callers hitting the same key.
        var lazy = cache.GetOrCreate(
            key,
            entry => new AsyncLazy<TItem>(factory(entry))
        );
        try {
            return await lazy!;
        }
        catch {
            // A failed or cancelled run (its first caller's token, or a data action cancelled while
            // the session closes) is not kept: the next caller runs it again.
            if (cache.TryGetValue(key, out var held) && ReferenceEquals(held, lazy))
                cache.Remove(key);
            throw;
        }
    }

    /// <summary>
    ///     Assigns a sliding expiration deadline of one minute.
    /// </summary>
    /// <remarks>
    ///     Implemented as a Fluent Builder Extension for Microsoft.Extensions.Caching.Memory.ICacheEntry, thus it is
    ///     usually meant to be invoked from lambdas passed to <see
    ///     cref="CacheExtensions.GetOrCreate{TItem}(IMemoryCache, object, Func{ICacheEntry, TItem})"/>.<br/>
    ///     Hover on that method to read IntelliSense for how to properly invoke this extension method.
    /// </remarks>
    /// <param name="entry">
    ///     A Session Memory Cache entry.
    /// </param>
    /// <returns>
    ///     A reference to <paramref name="entry"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     One or more arguments is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    ///     The containing cache instance has been disposed.
    /// </exception>
    public static ICacheEntry WithDefaultExpiration(this ICacheEntry entry)
        => entry.SetSlidingExpiration(TimeSpan.FromMinutes(1));

    /// <summary>
    ///     Assigns a sliding expiration deadline of 15 minutes.
    /// </summary>
    /// <remarks>
    ///     Implemented as a Fluent Builder Extension for Microsoft.Extensions.Caching.Memory.ICacheEntry, thus it is
    ///     usually meant to be invoked from lambdas passed to <see
    ///     cref="CacheExtensions.GetOrCreate{TItem}(IMemoryCache, object, Func{ICacheEntry, TItem})"/>.<br/>
    ///     Hover on that method to read IntelliSense for how to properly invoke this extension method.
    /// </remarks>
    /// <param name="entry">
    ///     A Session Memory Cache entry.
    /// </param>
    /// <returns>
    ///     A reference to <paramref name="entry"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    ///     One or more arguments is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ObjectDisposedException">
    ///     The containing cache instance has been disposed.
    /// </exception>
    public static ICacheEntry WithProlongedExpiration(this ICacheEntry entry)
        => entry.SetSlidingExpiration(TimeSpan.FromMinutes(15));

    /// <summary>
    ///     Instantiate the <see cref="SessionMemoryCacheLowMemoryEventHandler"/> service.
    /// </summary>
    /// <param name="serviceProvider">
    ///     The service provider.
    /// </param>
    public static void UseSessionMemoryCacheLowMemoryEventHandler(this IServiceProvider serviceProvider)
        => serviceProvider.GetRequiredService<SessionMemoryCacheLowMemoryEventHandler>();
}
