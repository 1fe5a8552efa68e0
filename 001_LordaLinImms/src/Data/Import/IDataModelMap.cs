/*
 * Defines named, countable, enumerable maps of model values. The generic form adds two-way lookup
 * between keys and values plus an arbitrary state object stored per key.
 */
using System.Collections;
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

public interface IDataModelMap
    : IEnumerable
{
    string Name { get; }
    int Count { get; }
}

public interface IDataModelMap<TKey, TValue> : IDataModelMap
    where TValue : IClassCode
{
    ICollection<TKey> Keys { get; }

    /// <summary>
    /// Add reports success as a bool rather than throwing, so a caller can detect a key that did
    /// not go in.
    /// </summary>
    bool Add(TKey key, TValue value);
    bool TryGetValue(TKey key, out TValue value);
    bool TryGetKey(TValue value, out TKey key);

    void SetState(TKey key, object state);
    bool TryGetState(TKey key, out object state);
}
