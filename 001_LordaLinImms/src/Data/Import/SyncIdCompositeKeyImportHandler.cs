/*
 * Builds and reads the id map for a table whose records are known by a sync id, a pair of foreign
 * key values, or both. Keys come from the model set's custom key map for TableName, and subclasses
 * translate their foreign parts to local ids through ToLocalKey. LoadTargetedIdMap queries only
 * rows matching either the sync ids or the translated pairs, registering each row in a
 * DataTableKeyMap under its sync id and pair. GenerateNewIds then adds every translated model key
 * to that map, and ToLocalId reads the id it holds. The foreign tables' id maps must already be in
 * idSet for translation to succeed.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import;

/// <summary>
/// A custom-key handler whose stable key is (SyncId, ForeignKey) pair. Subclasses
/// implement the FK-id resolution from the id map for managed sets.
/// </summary>
internal abstract class SyncIdCompositeKeyImportHandler : CustomKeyImportHandler
{
    protected SyncIdCompositeKeyImportHandler(string tableName, params IReadOnlyCollection<Type> inputTypes)
        : base(tableName, inputTypes)
    {
    }

    public override int Order => 1000;

    protected abstract DataModelKey ToLocalKey(DataModelKey key, IReadOnlyDictionary<string, IDataTableIdMap> idSet);

    /// <summary>
    /// Runs two separate lookups, so a row is found whether the model knows it by sync id or only
    /// by its foreign key pair. Both lookups register their rows into the same map.
    /// </summary>
    protected async Task<IDataTableIdMap> LoadTargetedIdMap(IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet, IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, IReadOnlyList<(string Column, DbType DbType)> targetedLookupColumns,
        CancellationToken ct = default)
    {
        if (targetedLookupColumns is null || targetedLookupColumns.Count != 2)
        {
            throw new NotSupportedException(GetType().Name + " targeted lookup requires exactly two composite key columns.");
        }

        var map = new DataTableKeyMap(TableName, idGenerator);
        DataModelKey[] keys = modelSet.CustomKeyMap(TableName).Keys.ToArray();

        // Distinct keeps one parameter per sync id even when several model keys share it.
        var syncIds = keys
            .Where(it => it.HasId)
            .Select(it => it.Id)
            .Where(it => it != 0)
            .Distinct()
            .ToArray();
        await RegisterTargetedSyncIdCompositeKeysAsync(map, targetedLookupColumns, syncIds, dbCommandFactory, ct);

        var localKeys = new HashSet<ITuple>();
        // Only keys carrying a pair are translated. The pair inside the translated key is what the
        // second lookup matches, and the set drops duplicates.
        foreach (var key in keys.Where(it => it.HasKey))
        {
            try
            {
                var localKey = (ToLocalKey(key, idSet).Key as ITuple);
                if (localKey is not null)
                {
                    _ = localKeys.Add(localKey);
                }
            }
            catch (KeyNotFoundException)
            {
                // Dependent natural keys that are not loaded in this specialized sync are skipped.
            }
        }

        await RegisterTargetedLocalCompositeKeysAsync(
            map,
            targetedLookupColumns,
            localKeys.ToArray(),
            dbCommandFactory,
            ct);

        return map;
    }

    private async Task RegisterTargetedSyncIdCompositeKeysAsync(
        DataTableKeyMap map,
        IReadOnlyList<(string Column, DbType DbType)> targetedLookupColumns,
        long[] syncIds,
        Func<DbCommand> dbCommandFactory,
        CancellationToken ct)
    {
        const int parametersPerId = 1;
        if (syncIds.Length == 0)
        {
            return;
        }

        // One parameter per sync id, so each chunk places up to SqliteInChunkSize ids in a single
        // IN list.
        foreach (var chunk in syncIds.Chunk(AppConstants.SqliteInChunkSize / parametersPerId))
        {
            ct.ThrowIfCancellationRequested();

            await using var cmd = dbCommandFactory();
            var parameterNames = new List<string>();
            var index = 0;
            foreach (var syncId in chunk)
            {
                var param = cmd.CreateParameter();
                param.ParameterName = $"@syncId{index++}";
                param.DbType = DbType.Int64;
                param.Value = syncId;
                cmd.Parameters.Add(param);
                parameterNames.Add(param.ParameterName);
            }

            cmd.CommandText =
                $"SELECT {IdColumn}, {SyncIdColumn}, "
                    + string.Join(", ", targetedLookupColumns.Select(it => it.Column))
                    + $" FROM {TableName}"
                    + $" WHERE {SyncIdColumn} IN ({BuildInClause(parameterNames)})";

            await RegisterTargetedCompositeKeyRowsAsync(map, targetedLookupColumns, cmd, ct);
        }
    }

    private async Task RegisterTargetedLocalCompositeKeysAsync(
        DataTableKeyMap map,
        IReadOnlyList<(string Column, DbType DbType)> targetedLookupColumns,
        ITuple[] localKeys,
        Func<DbCommand> dbCommandFactory,
        CancellationToken ct)
    {
        if (localKeys.Length == 0)
        {
            return;
        }

        var parametersPerKey = targetedLookupColumns.Count;
        // Math.Max keeps the chunk size at least 1 if the column count ever exceeds
        // SqliteInChunkSize.
        var chunkSize = Math.Max(1, AppConstants.SqliteInChunkSize / parametersPerKey);

        foreach (var chunk in localKeys.Chunk(chunkSize))
        {
            ct.ThrowIfCancellationRequested();

            await using var cmd = dbCommandFactory();
            var parameterClauses = new List<string>();
            for (var i = 0; i < chunk.Length; ++i)
            {
                var localKey = chunk[i];
                // Only two-part keys are accepted, matching the two lookup columns that
                // LoadTargetedIdMap requires.
                if (localKey is null || localKey.Length != 2)
                {
                    throw new NotSupportedException(chunk[i]?.GetType().Name ?? "null");
                }

                var comparisons = new string[targetedLookupColumns.Count];
                for (var j = 0; j < targetedLookupColumns.Count; ++j)
                {
                    var (column, dbType) = targetedLookupColumns[j];
                    var value = localKey[j];
                    // A null part becomes IS NULL, because an equality comparison with NULL never
                    // matches in SQL. No parameter is added for it, so that index is simply
                    // skipped in the parameter names.
                    if (value is null)
                    {
                        comparisons[j] = column + " IS NULL";
                        continue;
                    }

                    var param = cmd.CreateParameter();
                    param.ParameterName = $"@value{i}_{j}";
                    param.DbType = dbType;
                    param.Value = value;
                    cmd.Parameters.Add(param);
                    comparisons[j] = column + " = " + param.ParameterName;
                }

                parameterClauses.Add("(" + string.Join(" AND ", comparisons) + ")");
            }

            cmd.CommandText =
                $"SELECT {IdColumn}, {SyncIdColumn}, "
                    + string.Join(", ", targetedLookupColumns.Select(it => it.Column))
                    + $" FROM {TableName}"
                    + $" WHERE {string.Join(" OR ", parameterClauses)}";

            await RegisterTargetedCompositeKeyRowsAsync(map, targetedLookupColumns, cmd, ct);
        }
    }

    private static async Task RegisterTargetedCompositeKeyRowsAsync(
        DataTableKeyMap map,
        IReadOnlyList<(string Column, DbType DbType)> targetedLookupColumns,
        DbCommand cmd,
        CancellationToken ct)
    {
        var reader = await cmd.ExecuteReaderAsync(ct);
        await using var _ = reader;
        while (await reader.ReadAsync(ct))
        {
            // A NULL sync id is read as 0, the value DataModelKey treats as no id. A row with no
            // sync id and both lookup columns NULL has nothing to be found by, so it is not
            // registered.
            var syncId = await ReadNullableInt64Async(reader, SyncIdColumn, ct) ?? 0L;
            var key1 = await ReadNullableInt64Async(reader, targetedLookupColumns[0].Column, ct);
            var key2 = await ReadNullableInt64Async(reader, targetedLookupColumns[1].Column, ct);
            if (syncId != 0L || key1.HasValue || key2.HasValue)
            {
                // The pair is stored as a Tuple<long?, long?>, the same shape ToLocalKey produces,
                // so model keys and rows can meet in the map.
                map.RegisterExisting(
                    reader.GetInt64(IdColumn),
                    new DataModelKey(syncId, Tuple.Create(key1, key2)));
            }
        }
    }

    /// <summary>
    /// Checks for NULL first, because GetInt64 cannot read a NULL column.
    /// </summary>
    private static async Task<long?> ReadNullableInt64Async(DbDataReader reader, string columnName, CancellationToken ct)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return await reader.IsDBNullAsync(ordinal, ct)
            ? null
            : reader.GetInt64(ordinal);
    }

    public override void GenerateNewIds(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        CancellationToken ct = default)
    {
        // The map must hold DataModelKey keys, as the DataTableKeyMap from LoadTargetedIdMap does.
        // A key whose foreign part cannot be translated throws here, whereas the loading step
        // skips it.
        var idMap = (IDataTableIdMap<DataModelKey>)idSet[TableName];
        foreach (var key in modelSet.CustomKeyMap(TableName).Keys)
        {
            ct.ThrowIfCancellationRequested();
            _ = idMap.GetOrAdd(ToLocalKey(key, idSet));
        }
    }

    public override long ToLocalId(IClassCode value, IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // value must implement IModelId for the custom key lookup; a value absent from the map
        // gives KeyNotFoundException carrying its type name.
        if (!modelSet.CustomKeyMap(TableName).TryGetKey((IModelId)value, out var key))
        {
            throw new KeyNotFoundException(value.GetType().Name ?? "");
        }

        var localKey = ToLocalKey(key, idSet);
        if (!((IDataTableIdMap<DataModelKey>)idSet[TableName]).TryGetId(localKey, out var id))
        {
            throw new KeyNotFoundException($"{value.GetType().Name}:[{localKey}]");
        }

        return id;
    }

    /// <summary>
    /// Resolves a (SyncId, ForeignKey) pair by substituting the foreign-key part's
    /// local id from the id map — the standard handling for managed IDataModelMapSets.
    /// </summary>
    protected static DataModelKey ToLocalKey(string table1, string table2, DataModelKey key,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Without a pair, the key reduces to its sync id alone.
        if (key.HasKey == false)
        {
            return new DataModelKey(key.Id, null);
        }

        // A pair with both parts null is rejected, as is a key object of any other type.
        if (key.Key is not Tuple<long?, long?> tuple || (!tuple.Item1.HasValue && !tuple.Item2.HasValue))
        {
            throw new NotSupportedException(key.GetType().Name);
        }

        // An absent part becomes 0 in the result rather than null. Example: key (42, (7, null)),
        // where table1 maps 7 to 103, gives (42, (103, 0)).
        long id1 = 0L;
        if (tuple.Item1.HasValue)
        {
            if (!((IDataTableIdMap<long>)idSet[table1]).TryGetId(tuple.Item1.Value, out id1))
            {
                throw new KeyNotFoundException($"{table1}:{tuple.Item1}");
            }
        }

        long id2 = 0L;
        if (tuple.Item2.HasValue)
        {
            if (!((IDataTableIdMap<long>)idSet[table2]).TryGetId(tuple.Item2.Value, out id2))
            {
                throw new KeyNotFoundException($"{table2}:{tuple.Item2}");
            }
        }

        return new DataModelKey(key.Id, new Tuple<long?, long?>(id1, id2));
    }
}
