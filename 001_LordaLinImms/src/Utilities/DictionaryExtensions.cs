/*
 * Get-or-default and get-or-add helpers for any IDictionary, each doing one TryGetValue lookup
 * before any factory call or write. DebuggerStepThrough makes the debugger step over these
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LordaLin.Imms.Utilities;

[DebuggerStepThrough]
public static class DictionaryExtensions
{
    /// <summary>
    /// A stored value is returned even when it equals the default. The fallback applies only to a
    /// missing key.
    /// </summary>
    public static TValue? GetOrDefault<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey key,
        TValue? @default = default)
        where TKey : notnull
        => dictionary.TryGetValue(key, out var value) ? value : @default;

    /// <summary>
    /// The factory runs only on a miss, and its result is not stored.
    /// </summary>
    public static TValue GetOrDefault<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey key,
        Func<TKey, TValue> factory)
        where TKey : notnull
        => dictionary.TryGetValue(key, out var value) ? value : factory(key);

    /// <summary>
    /// The value is evaluated by the caller even when the key already exists.
    /// </summary>
    public static TValue GetOrAdd<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey key,
        TValue value)
        where TKey : notnull
        => dictionary.GetOrAdd(key, _ => value);

    /// <summary>
    /// On a miss the factory result is written through the indexer and returned. On a hit the
    /// factory is never called.
    /// </summary>
    public static TValue GetOrAdd<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey key,
        Func<TKey, TValue> factory)
        where TKey : notnull
    {
        if (!dictionary.TryGetValue(key, out var value))
        {
            value = factory(key);
            dictionary[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Returns false when the key exists, even with a null value, and then never calls the factory.
    /// </summary>
    public static bool TryAdd<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey key,
        Func<TKey, TValue> factory)
        where TKey : notnull
    {
        if (dictionary.TryGetValue(key, out _))
            return false;

        dictionary[key] = factory(key);
        return true;
    }
}
