using System;
using System.Collections.Generic;

using Microsoft.Maui.Storage;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Preference-based factory for setting store instances.
/// </summary>
public sealed class SettingStoreFactory : ISettingStoreFactory {
    private readonly IPreferences preferences;

    /// <param name="preferences">
    ///     Dependency injected settings abstraction that abstracts away device storage (cookies, on WASM).
    /// </param>
    public SettingStoreFactory(IPreferences preferences) {
        this.preferences = preferences ?? throw new System.ArgumentNullException(nameof(preferences));
    }

    /// <inheritdoc/>
    public ISettingStore GetStore(Guid id)
        => new SettingStore(this, id, preferences);
}

/// <summary>
///     Preference-based setting store.
/// </summary>
public sealed class SettingStore : AbstractSettingStore {
    private readonly IPreferences preferences;
    private readonly string? sharedName;

    /// <param name="factory">
    ///     The factory for setting stores that facilitates this instance.
    /// </param>
    /// <param name="id">
    ///     The global identifier that tags and distinguishes this store and its resources.
    /// </param>
    /// <param name="preferences">
    ///     Dependency injected settings abstraction that abstracts away device storage (cookies, on WASM).
    /// </param>
    public SettingStore(ISettingStoreFactory factory, Guid id, IPreferences preferences) : base(factory, id) {
        // An empty id means the default preferences container; any other id selects a container
        // named after it.
        sharedName = id != Guid.Empty ? id.ToString() : null;
        this.preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
    }

    /// <inheritdoc/>
    public override bool ContainsKey(string key) {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        return sharedName is null ?
            preferences.ContainsKey(key) :
            preferences.ContainsKey(key, sharedName);
    }

    /// <inheritdoc/>
    public override T? Get<T>(string key, T? @default = default) where T : default {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        var value = sharedName is null ?
            preferences.Get(key, default(string?)) :
            preferences.Get(key, default(string?), sharedName);
        // A missing preference returns the caller's default without deserializing.
        return value is null ? @default : Deserialize<T>(value);
    }

    /// <inheritdoc/>
    public override void Set<T>(string key, T value) {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentException("key");

        // Null means delete, so setting null never stores a null.
        if (value is null) {
            Remove(key);
            return;
        }

        string serializedValue = SerializeToStoredString(value);
        string? storedString = sharedName is null ?
            preferences.Get(key, default(string?)) :
            preferences.Get(key, default(string?), sharedName);

        // Writing the same serialized text again is skipped and no events are raised.
        if (storedString is not null && storedString == serializedValue)
            return;

        RaisePropertyChanging(key);

        if (sharedName is not null)
            preferences.Set(key, serializedValue, sharedName);
        else
            preferences.Set(key, serializedValue);

        RaisePropertyChanged(key);
    }

    /// <inheritdoc/>
    public override void Remove(string key) {
        if (string.IsNullOrEmpty(key))
            throw new ArgumentNullException(nameof(key));

        // Absent keys raise no events.
        if (!ContainsKey(key))
            return;

        RaisePropertyChanging(key);

        if (sharedName is not null)
            preferences.Remove(key, sharedName);
        else
            preferences.Remove(key);

        RaisePropertyChanged(key);
    }

    /// <inheritdoc/>
    public override void Remove(IEnumerable<string> keys)
        => keys.ForAll(Remove);

    /// <inheritdoc/>
    public override void Clear() {
        RaisePropertyChanging(string.Empty);

        // Clears the whole container, not only keys this store wrote.
        if (sharedName is not null)
            preferences.Clear(sharedName);
        else
            preferences.Clear();

        RaisePropertyChanged(string.Empty);
    }
}
