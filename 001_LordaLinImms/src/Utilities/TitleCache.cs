/*
 * Stores and reads display titles in the session memory cache under keys built from the owning
 * type and the entity id, so equal ids of different types do not collide. Apply calls the setter
 * only on a cache hit that holds a non-blank string. Both methods ignore ids of zero or below.
 */
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Utilities;

/// <summary>Session-scoped, type-aware cache for resolved display titles.</summary>
public static class TitleCache
{
    public static void Apply<TEntity>(long entityId, Action<string> setter) =>
        Apply(typeof(TEntity), entityId, setter);

    public static void Apply(Type ownerType, long entityId, Action<string> setter)
    {
        ArgumentNullException.ThrowIfNull(ownerType);

        if (entityId <= 0) return;
        if (setter is null) return;

        var cacheKey = GetCacheKey(ownerType, entityId);

        if (SessionMemoryCache.Default.TryGetValue(cacheKey, out var cached))
        {
            if (cached is string titleText && !string.IsNullOrWhiteSpace(titleText))
            {
                setter(titleText);
            }
        }
    }

    public static void Store<TEntity>(long entityId, string title) =>
        Store(typeof(TEntity), entityId, title, null);

    public static void Store(Type ownerType, long entityId, string title, Action<ICacheEntry> configureEntry = null)
    {
        ArgumentNullException.ThrowIfNull(ownerType);

        if (entityId <= 0 || string.IsNullOrWhiteSpace(title)) return;

        var cacheKey = GetCacheKey(ownerType, entityId);

        // The entry is committed to the cache when it is disposed at the end of this method, after
        // its value and expiration settings have been applied.
        using var entry = SessionMemoryCache.Default.CreateEntry(cacheKey);
        configureEntry ??= DefaultConfigureEntry;
        entry.Value = title;
        configureEntry(entry);
    }

    private static string GetCacheKey(Type ownerType, long entityId) =>
        CacheKey.For(ownerType, "Title", entityId);

    private static void DefaultConfigureEntry(ICacheEntry entry) => entry.WithProlongedExpiration();
}
