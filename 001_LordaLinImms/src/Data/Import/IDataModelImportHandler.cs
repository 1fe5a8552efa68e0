/*
 * Declares a per-table import handler, identified by TableName, the InputTypes it accepts and an
 * Order value. TryAdd places an incoming value into a shared model map set at a given path.
 * LoadIdMap builds an IDataTableIdMap from an id generator and a command factory. GenerateNewIds,
 * ToLocalId and Import each take a string-keyed dictionary of such id maps, so they can resolve
 * ids across tables.
 */
using System.Data.Common;
using Google.Protobuf;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import;

internal interface IDataModelImportHandler
{
    string TableName { get; }

    IReadOnlyCollection<Type> InputTypes { get; }

    int Order { get; }

    bool TryAdd(
        IDataModelMapSet modelSet,
        IClassCode       value,
        DataModelPath    path
    );

    Task<IDataTableIdMap> LoadIdMap(
        IDataTableIdGenerator        idGenerator,
        Func<DbCommand>              dbCommandFactory,
        CancellationToken            ct = default
    );

    /// <summary>
    /// Returns a bool for the given map set, which lets a caller choose a different id-map path for
    /// a handler that reports false.
    /// </summary>
    bool SupportsTargetedIdMap(IDataModelMapSet modelSet);

    void GenerateNewIds(
        IDataModelMapSet                                      modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap>          idSet,
        CancellationToken                                     ct = default
    );

    long ToLocalId(
        IClassCode                                  value,
        IDataModelMapSet                            modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet
    );

    /// <summary>
    /// Receives the command factory as a function, so the handler creates its own commands rather
    /// than sharing one instance.
    /// </summary>
    Task<int> Import(
        IDataModelMapSet                                 modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap>     idSet,
        Func<DbCommand>                                  dbCommandFactory,
        CancellationToken                                ct = default
    );
}
