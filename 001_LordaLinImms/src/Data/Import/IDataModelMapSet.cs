/*
 * Defines a set of model maps addressed by name. The indexer returns the non-generic map, while
 * three factory methods return typed maps keyed by long, by DataModelKey, or by an ITuple
 * composite key.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

public interface IDataModelMapSet : IEnumerable<IDataModelMap>
{
    ICollection<string> Keys { get; }
    int Count { get; }

    IDataModelMap this[string name] { get; }

    IDataModelMap<long, IModelId> KeyMap(
        string  name,
        int?    capacity = null);

    /// <summary>
    /// Both keyFn and capacity are optional. When given, keyFn derives the key object from each
    /// IModelId.
    /// </summary>
    IDataModelMap<DataModelKey, IModelId> CustomKeyMap(
        string                  name,
        Func<IModelId, object>? keyFn    = null,
        int?                    capacity = null);

    IDataModelMap<ITuple, IClassCode> CompositeKeyMap(
        string name,
        int?   capacity = null);
}
