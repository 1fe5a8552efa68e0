using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Fundamental class for <see cref="ISettingStore"/> implementations.
/// </summary>
public abstract class AbstractSettingStore : ISettingStore {

    /// <inheritdoc/>
    public abstract bool ContainsKey(string key);

    /// <inheritdoc/>
    public abstract T? Get<T>(string key, T? @default = default);

    /// <inheritdoc/>
    public abstract void Set<T>(string key, T value);

    /// <inheritdoc/>
    public abstract void Remove(string key);

    /// <inheritdoc/>
    public abstract void Remove(IEnumerable<string> keys);

    /// <inheritdoc/>
    public abstract void Clear();

    /// <inheritdoc/>
    public event PropertyChangingEventHandler? PropertyChanging;

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc/>
    public Guid Id { get; }

    /// <inheritdoc/>
    public ISettingStoreFactory Factory { get; }

    /// <param name="factory">
    ///     The factory for setting stores that facilitates this instance.
    /// </param>
    /// <param name="id">
    ///     The global identifier that tags and distinguishes this store and its resources.
    /// </param>
    /// <exception cref="ArgumentNullException">
    ///     One or more arguments is <see langword="null"/>.
    /// </exception>
    protected AbstractSettingStore(ISettingStoreFactory factory, Guid id) {
        Factory = factory ?? throw new ArgumentNullException(nameof(factory));
        Id = id;
    }

    /// <summary>
    ///     Serializes by <see cref="SimpleCoreJsonSerializer"/> for value types; otherwise <see cref="string"/> uses the
    ///     value directly so stored strings remain verbatim.
    /// </summary>
    protected static string SerializeToStoredString<T>(T value)
    {
        // Value types always go through JSON, so an int of 5 is stored as its JSON text.
        if (typeof(T).IsValueType)
            return SimpleCoreJsonSerializer.Serialize(value);

        object? boxed = value;
        // Strings are stored verbatim without JSON quoting; other reference types are serialized.
        return boxed as string ?? SimpleCoreJsonSerializer.Serialize(boxed);
    }

    /// <summary>
    ///     Recover an instance of the target runtime type from its serialized representation.
    /// </summary>
    /// <param name="value">
    ///     The serialized representation.
    /// </param>
    /// <param name="type">
    ///     The target runtime type.
    /// </param>
    /// <returns>
    ///     On a value of type equivalent to the target runtime type. <see langword="null"/> on receiving <see
    ///     langword="null"/>.
    /// </returns>
    /// <exception cref="NotSupportedException">
    ///     Receipt of an unsupported target runtime type.
    /// </exception>
    /// <exception cref="System.Text.Json.JsonException">
    ///     When the serialized representation is not a <see cref="string"/> or is malformed.
    /// </exception>
    protected virtual object? Deserialize(object? value, Type type) {
        if (value is null)
            return null;

        // String targets get the stored value back unchanged, matching how strings are stored.
        if (type == typeof(string))
            return value;

        // Any non-string stored value for a non-string type cannot be parsed and is rejected.
        if (value is not string serializedValue)
            throw new NotSupportedException(type.ToString());

        return SimpleCoreJsonSerializer.Deserialize(serializedValue, type);
    }

    /// <summary>
    ///     Recover an instance of the target runtime type from its serialized representation.
    /// </summary>
    /// <typeparam name="T">
    ///     The target runtime type.
    /// </typeparam>
    /// <param name="value">
    ///     The serialized representation.
    /// </param>
    /// <returns>
    ///     An instance of type <typeparamref name="T"/>. <see langword="null"/> on receiving <see langword="null"/>.
    /// </returns>
    /// <exception cref="NotSupportedException">
    ///     Receipt of an unsupported target runtime type.
    /// </exception>
    /// <exception cref="System.Text.Json.JsonException">
    ///     When the serialized representation is not a <see cref="string"/> or is malformed.
    /// </exception>
    protected T? Deserialize<T>(object? value)
        => (T?)Deserialize(value, typeof(T));

    /// <summary>
    ///     Raises the <see cref="PropertyChanging"/> event.
    /// </summary>
    /// <param name="propertyName">
    ///     The property name.
    /// </param>
    protected void RaisePropertyChanging(string propertyName)
        => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

    /// <summary>
    ///     Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">
    ///     The property name.
    /// </param>
    protected void RaisePropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
