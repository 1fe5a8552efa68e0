/*
 * Maps existing rows of one table to local ids using two keys together: the sync id column and a
 * binary key column chosen by the subclass. LoadIdMap reads every row that carries either key.
 * LoadTargetedIdMap reads only the sync ids and byte-array keys collected in the model set, using
 * chunked IN queries run by RegisterTargetedDataModelKeysAsync. Both fill a DataTableKeyMap with
 * DataModelKey pairs, while subclasses supply the model's key through GetKey.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

internal abstract class BinaryKeyImportHandler : CustomKeyImportHandler
{
    /// <summary>
    /// The column name is placed directly into the SQL text of both loaders, so it must name a real
    /// column of TableName.
    /// </summary>
    private readonly string binaryKeyColumn;

    /// <summary>
    /// A null column name fails here with ArgumentNullException instead of surfacing later when a
    /// query runs.
    /// </summary>
    protected BinaryKeyImportHandler(string tableName, string binaryKeyColumn, params IReadOnlyCollection<Type> inputTypes) : base(tableName, inputTypes)
    {
        this.binaryKeyColumn = binaryKeyColumn ?? throw new ArgumentNullException(nameof(binaryKeyColumn));
    }

    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        var cmd = dbCommandFactory();
        try
        {
            // A row qualifies if either key column is non-null, so the SQL alone does not exclude
            // a stored sync id of 0.
            cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn}, {binaryKeyColumn} " +
                              $" FROM {TableName} WHERE {SyncIdColumn} IS NOT NULL" +
                              $"    OR {binaryKeyColumn} IS NOT NULL";
            var map = new DataTableKeyMap(TableName, idGenerator);
            var reader = await cmd.ExecuteReaderAsync(ct);
            try
            {
                while (await reader.ReadAsync(ct))
                {
                    var id = reader.GetInt64(IdColumn);
                    // A NULL sync id becomes 0L, the same value the check below treats as absent.
                    var syncId = reader.IsDBNull(SyncIdColumn) ? 0L : reader.GetInt64(SyncIdColumn);
                    var binaryKey = reader.IsDBNull(binaryKeyColumn) ? null : reader.GetValue(binaryKeyColumn);
                    // Example: a row (Id 7, sync id 0, key NULL) passes the WHERE clause but fails
                    // this check and is not registered, while (Id 8, sync id 0, key X) is
                    // registered as (0, X).
                    if (syncId != 0L || binaryKey != null)
                    {
                        map.RegisterExisting(id, new DataModelKey(syncId, binaryKey));
                    }
                }

                // Returning inside the try still runs both finally blocks, which dispose the
                // reader before the command that produced it.
                return map;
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

    public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet) => true;

    internal override async Task<IDataTableIdMap> LoadTargetedIdMap(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        var map = new DataTableKeyMap(TableName, idGenerator);

        // The same key collection feeds both the sync-id list and the binary-key list below.
        var dataModelKeys = modelSet.CustomKeyMap(TableName).Keys;

        // Keys without an id and sync ids of 0 are dropped and duplicates removed, so each sync id
        // is sent once.
        var syncIds = dataModelKeys
            .Where(it => it.HasId)
            .Select(it => it.Id)
            .Where(it => it != 0L).Distinct().ToArray();

        var binaryKeys = new List<byte[]>();
        // The set uses StructuralEqualityComparer instead of the HashSet default, and only keys
        // that are byte[] are collected; other key types are skipped.
        var seenBinaryKeys = new HashSet<object>(StructuralEqualityComparer<object>.Default);

        foreach (var key in dataModelKeys)
        {
            if (!key.HasKey) continue;
            if (key.Key is byte[] binaryKey && seenBinaryKeys.Add(binaryKey))
            {
                binaryKeys.Add(binaryKey);
            }
        }

        // These are two separate passes, so a row matching both a sync id and a binary key is read
        // by both and RegisterExisting sees it twice.
        await RegisterTargetedDataModelKeysAsync(map, SyncIdColumn, DbType.Int64,
            syncIds.Cast<object>().ToArray(), dbCommandFactory, ct);

        await RegisterTargetedDataModelKeysAsync(map, binaryKeyColumn, DbType.Binary,
            binaryKeys.Cast<object>().ToArray(), dbCommandFactory, ct);

        return map;
    }

    private async Task RegisterTargetedDataModelKeysAsync(DataTableKeyMap map, string filterColumn, DbType dbType,
        IReadOnlyList<object> values, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        // An empty list would yield no chunks anyway; this returns before Chunk is called.
        if (values.Count == 0) return;

        // Each chunk gets its own command and parameter list, so parameter numbering restarts at
        // @value0 and no IN list exceeds AppConstants.SqliteInChunkSize parameters.
        foreach (var chunk in values.Chunk(AppConstants.SqliteInChunkSize))
        {
            // Cancellation is checked once per chunk, before a command is created; inside a chunk
            // the token reaches only the async reader calls.
            ct.ThrowIfCancellationRequested();
            var cmd = dbCommandFactory();
            try
            {
                var parameterNames = new List<string>();
                var index = 0;
                foreach (var value in chunk)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = $"@value{index++}";
                    parameter.DbType = dbType;
                    parameter.Value = value;
                    cmd.Parameters.Add(parameter);
                    parameterNames.Add(parameter.ParameterName);
                }

                // Both key columns are returned whatever filterColumn is, so a row found by sync
                // id also registers its binary key, and the reverse.
                cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn}, {binaryKeyColumn} FROM {TableName} " +
                                  $"WHERE {filterColumn} IN ({BuildInClause(parameterNames)})";

                var reader = await cmd.ExecuteReaderAsync(ct);
                try
                {
                    while (await reader.ReadAsync(ct))
                    {
                        var id = reader.GetInt64(IdColumn);
                        var syncId = reader.IsDBNull(SyncIdColumn) ? 0L : reader.GetInt64(SyncIdColumn);
                        var binaryKey = reader.IsDBNull(binaryKeyColumn) ? null : reader.GetValue(binaryKeyColumn);
                        // As in LoadIdMap, a row where both keys are absent is skipped.
                        if (syncId != 0L || binaryKey != null)
                        {
                            map.RegisterExisting(id, new DataModelKey(syncId, binaryKey));
                        }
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
    }
}
