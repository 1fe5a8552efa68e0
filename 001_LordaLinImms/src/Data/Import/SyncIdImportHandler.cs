/*
 * Imports tables keyed only by the sync id column. Models are stored in the model set's KeyMap
 * under their long Id, and local ids come from an IDataTableIdMap<long> held in idSet under
 * TableName. LoadIdMap reads every row with a sync id through the base LoadIdMap helper, while
 * LoadTargetedIdMap queries only the ids present in the model set, using chunked IN queries.
 * GenerateNewIds then asks that map for an id for each key, and ToLocalId turns a model back into
 * its local id.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import;

internal abstract class SyncIdImportHandler : DataModelImportHandler
{
    protected SyncIdImportHandler(string tableName, params IReadOnlyCollection<Type> supportedTypes) : base(tableName, supportedTypes) { }

    public override int Order => 0;

    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        // Only IModelId values whose exact runtime type is listed in InputTypes are accepted.
        if (value is not IModelId model || !InputTypes.Contains(value.GetType()))
        {
            return false;
        }

        // The model's Id is the key, so models that share an Id land on the same KeyMap key.
        modelSet.KeyMap(TableName).Add(model.Id, model);
        return true;
    }

    protected override void SetState(IDataModelMapSet modelSet, IClassCode value, object? state)
    {
        if (modelSet.KeyMap(TableName).TryGetKey((IModelId)value, out var key))
        {
            modelSet.KeyMap(TableName).SetState(key, state);
            return;
        }

        // A model missing from KeyMap cannot receive state, so the caller gets
        // KeyNotFoundException.
        throw new KeyNotFoundException();
    }

    protected override bool TryGetState(IDataModelMapSet modelSet, IClassCode value, out object? state)
    {
        if (modelSet.KeyMap(TableName).TryGetKey((IModelId)value, out var key))
        {
            return modelSet.KeyMap(TableName).TryGetState(key, out state);
        }

        state = null;
        return false;
    }

    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        // The lambda selects the sync id column as the map key for each row the query returns.
        return await LoadIdMap<long>(
            $"SELECT {IdColumn}, {SyncIdColumn} FROM {TableName} WHERE {SyncIdColumn} IS NOT NULL",
            r => r.GetInt64(SyncIdColumn),
            idGenerator, dbCommandFactory, ct);
    }

    public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet) => true;

    internal override async Task<IDataTableIdMap> LoadTargetedIdMap(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        // Ids of 0 are excluded and duplicates removed; if nothing remains, an empty map is
        // returned without any database round trip.
        var syncIds = modelSet.KeyMap(TableName).Keys
            .Where(it => it != 0L).Distinct()
            .ToArray();

        if (syncIds.Length == 0)
        {
            return new DataTableIdMap<long>(TableName, idGenerator);
        }

        var map = new Dictionary<long, long>();

        // Chunking keeps each IN list within AppConstants.SqliteInChunkSize parameters, with a
        // fresh command per chunk and parameter names restarting at @syncId0.
        foreach (var chunk in syncIds.Chunk(AppConstants.SqliteInChunkSize))
        {
            ct.ThrowIfCancellationRequested();
            var cmd = dbCommandFactory();
            try
            {
                var parameterNames = new List<string>();
                var index = 0;
                foreach (var syncId in chunk)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = $"@syncId{index++}";
                    parameter.DbType = DbType.Int64;
                    parameter.Value = syncId;
                    cmd.Parameters.Add(parameter);
                    parameterNames.Add(parameter.ParameterName);
                }

                cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn} FROM {TableName} WHERE {SyncIdColumn} IN ({BuildInClause(parameterNames)})";

                var reader = await cmd.ExecuteReaderAsync(ct);
                try
                {
                    while (await reader.ReadAsync(ct))
                    {
                        // The indexer overwrites, so if two rows share a sync id, the last one
                        // read wins.
                        map[reader.GetInt64(SyncIdColumn)] = reader.GetInt64(IdColumn);
                    }
                }
                finally
                {
                    await reader.DisposeAsync();
                }
            }
            finally
            {
                await cmd.DisposeAsync();
            }
        }

        return new DataTableIdMap<long>(TableName, idGenerator, map);
    }

    public override void GenerateNewIds(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        CancellationToken ct = default)
    {
        // A long-keyed map must already be loaded for TableName; otherwise this cast throws
        // InvalidCastException.
        var idMap = (IDataTableIdMap<long>)idSet[TableName];

        foreach (var syncId in modelSet.KeyMap(TableName).Keys)
        {
            ct.ThrowIfCancellationRequested();
            idMap.GetOrAdd(syncId);
        }
    }

    public override long ToLocalId(IClassCode value, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var model = (IModelId)value;
        // There are two distinct failures: the model was never added to KeyMap, or it was added
        // but its key has no id in the map; the messages show the model Id or the key.
        if (!modelSet.KeyMap(TableName).TryGetKey(model, out var key))
        {
            throw new KeyNotFoundException($"{model.GetType().Name}:{model.Id}");
        }
        if (!((IDataTableIdMap<long>)idSet[TableName]).TryGetId(key, out var id))
        {
            throw new KeyNotFoundException($"{model.GetType().Name}:{key}");
        }

        return id;
    }
}
