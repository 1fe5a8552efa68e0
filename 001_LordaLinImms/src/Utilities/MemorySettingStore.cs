/*
 * Keeps one store's settings in an in-process concurrent dictionary, and a single shared factory
 * creates a new store for each requested id. Values are stored as strings from the base serializer
 * and read back through the base deserializer. Set, Remove and Clear wrap each real change in
 * PropertyChanging and PropertyChanged events named by the caller's key. A Set whose serialized
 * value equals the stored one raises no events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Memory-based factory for setting store instances.
/// </summary>
public sealed class MemorySettingStoreFactory : ISettingStoreFactory {

    private MemorySettingStoreFactory() {
    }

    /// <summary>
    ///     The default instance of this factory.
    /// </summary>
    public static readonly ISettingStoreFactory Default = new MemorySettingStoreFactory();

    /// <inheritdoc/>
    public ISettingStore GetStore(Guid id)
        => new MemorySettingStore(id);
}

/// <summary>
///     Memory setting store.
/// </summary>
public sealed class MemorySettingStore : AbstractSettingStore {
    /// <summary>
    /// With a non-default id, each key is stored as "{id}:{key}". Extraction cuts at the first
    /// colon, and a Guid string contains none, so "{id}:a:b" comes back as "a:b".
    /// </summary>
    private readonly Func<string, string> keyFormat, keyExtract;
    private readonly ConcurrentDictionary<string, object?> store = new();

    /// <summary>
    ///     A collection containing all current keys.
    /// </summary>
    public ICollection<string> Keys
        => store.Keys.Select(keyExtract).ToHashSet();

    /// <param name="id">
    ///     The global identifier that tags and distinguishes this store and its resources.
    /// </param>
    public MemorySettingStore(Guid id = default) : base(MemorySettingStoreFactory.Default, id) {
        if (id != default) {
            keyFormat = key => $"{id}:{key}";
            keyExtract = key => key[(key.IndexOf(':') + 1)..];

        } else {
            keyFormat = key => key;
            keyExtract = key => key;
        }
    }

    /// <inheritdoc/>
    public override bool ContainsKey(string key) {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        return store.ContainsKey(keyFormat(key));
    }

    /// <inheritdoc/>
    public override T? Get<T>(string key, T? @default = default) where T : default {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        if (!store.TryGetValue(keyFormat(key), out var value))
            return @default;

        return Deserialize<T>(value);
    }

    /// <inheritdoc/>
    public override void Set<T>(string key, T value) {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        if (value is null)
            throw new ArgumentNullException(nameof(value));

        string storageKey = keyFormat(key);
        string serializedValue = SerializeToStoredString(value);

        // Skips the write and both events when the stored string already matches; for example, a
        // second Set("n", 5) produces the same serialized text and returns here.
        if (store.TryGetValue(storageKey, out var existing) &&
            existing is string storedString &&
            storedString == serializedValue
        )
        {
            return;
        }

        RaisePropertyChanging(key);
        store[storageKey] = serializedValue;
        RaisePropertyChanged(key);
    }

    /// <inheritdoc/>
    public override void Remove(string key) {
        // ContainsKey throws on a null or empty key, so Remove rejects those keys as well.
        if (!ContainsKey(key))
            return;

        RaisePropertyChanging(key);
        store.Remove(keyFormat(key), out var _);
        RaisePropertyChanged(key);
    }

    /// <inheritdoc/>
    public override void Remove(IEnumerable<string> keys)
        => keys.ForAll(Remove);

    /// <inheritdoc/>
    public override void Clear() {
        RaisePropertyChanging(string.Empty);

        if (Id != default) {
            string prefix = $"{Id}:";
            // Takes a snapshot of the prefixed keys and turns them back into caller keys, then
            // removes each through Remove, so every key raises its own event pair inside the
            // empty-name pair.
            Remove(store.Keys.Where(it => it.StartsWith(prefix)).Select(keyExtract).ToArray());

        } else {

            // With the default id the keys carry no prefix, so the whole dictionary is cleared and
            // no per-key events are raised.
            store.Clear();
        }

        RaisePropertyChanged(string.Empty);
    }
}
