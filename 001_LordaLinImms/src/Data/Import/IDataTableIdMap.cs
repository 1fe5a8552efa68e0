using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// Local ids known for one table during an import.
/// </summary>
public interface IDataTableIdMap
{
    string Name { get; }
    int Count { get; }

    ICollection<long> Ids { get; }

    /// <summary>
    /// True for ids handed out in this import, which need inserting rather than updating.
    /// </summary>
    bool IsNewId(long id);
}

/// <summary>
/// Base interface for tracking ID mappings from import model to local DataContext model
/// </summary>
public interface IDataTableIdMap<TKey> : IDataTableIdMap
{
    ICollection<TKey> Keys { get; }

    /// <summary>
    /// Returns the existing id for the key or assigns a new one, so repeated keys share a row.
    /// </summary>
    long GetOrAdd(TKey key);

    bool TryGetId(TKey key, out long id);
}
