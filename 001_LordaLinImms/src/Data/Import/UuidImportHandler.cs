/*
 * Maps rows of one table to local ids using both the sync id column and a string Uuid column,
 * taking the model's key from IHasUUID.Uuid. LoadIdMap reads every row that has either value.
 * LoadTargetedIdMap looks up only the sync ids and string uuids present in the model set, using
 * chunked IN queries run by RegisterTargetedDataModelKeysAsync. Results go into a DataTableKeyMap
 * keyed by DataModelKey pairs of sync id and uuid.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

internal abstract class UuidImportHandler : CustomKeyImportHandler
{
    /// <summary>
    /// The column name is fixed, so every table handled here needs a column named Uuid.
    /// </summary>
    private const string UuidColumn = "Uuid";

    protected UuidImportHandler(string tableName, params IReadOnlyCollection<Type> inputTypes) : base(tableName, inputTypes) { }

    /// <summary>
    /// Every input type must implement IHasUUID, otherwise this cast throws InvalidCastException.
    /// </summary>
    protected override object GetKey(IModelId value) => ((IHasUUID)value).Uuid;

    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        var cmd = dbCommandFactory();
        try
        {
            // The WHERE clause admits a row with a stored sync id of 0; the check below still
            // skips it when Uuid is NULL.
            cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn}, {UuidColumn} " +
                              $" FROM {TableName} WHERE {SyncIdColumn} IS NOT NULL" +
                              $"    OR {UuidColumn} IS NOT NULL";
            var map = new DataTableKeyMap(TableName, idGenerator);
            var reader = await cmd.ExecuteReaderAsync(ct);
            try
            {
                while (await reader.ReadAsync(ct))
                {
                    var id = reader.GetInt64(IdColumn);
                    var syncId = reader.IsDBNull(SyncIdColumn) ? 0L : reader.GetInt64(SyncIdColumn);
                    // NULL becomes null, and a non-null value is read as a string, matching the
                    // string keys collected in LoadTargetedIdMap.
                    var uuid = reader.IsDBNull(UuidColumn) ? null : reader.GetString(UuidColumn);
                    // Example: (Id 5, sync id NULL, Uuid 'u') is registered as (0, 'u'), while (Id
                    // 6, sync id 0, Uuid NULL) is skipped.
                    if (syncId != 0L || uuid != null)
                    {
                        map.RegisterExisting(id, new DataModelKey(syncId, uuid));
                    }
                }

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

        var dataModelKeys = modelSet.CustomKeyMap(TableName).Keys;

        // Keys without an id and sync ids of 0 are dropped and duplicates removed.
        var syncIds = dataModelKeys
            .Where(it => it.HasId)
            .Select(it => it.Id)
            .Where(it => it != 0L).Distinct().ToArray();

        var uuids = new List<string>();
        var seenUuids = new HashSet<object>(StructuralEqualityComparer<object>.Default);

        foreach (var key in dataModelKeys)
        {
            if (!key.HasKey) continue;
            // Only string keys are queried; keys of any other type are ignored, and each distinct
            // uuid is kept once by seenUuids.
            if (key.Key is string uuid && seenUuids.Add(uuid))
            {
                uuids.Add(uuid);
            }
        }

        // The sync-id pass and the uuid pass run separately, so a row matching both is read twice
        // and registered twice.
        await RegisterTargetedDataModelKeysAsync(map, SyncIdColumn, DbType.Int64,
            syncIds.Cast<object>().ToArray(), dbCommandFactory, ct);

        // Passing null for the DbType leaves the uuid parameters' DbType at whatever the provider
        // assigns.
        await RegisterTargetedDataModelKeysAsync(map, UuidColumn, null,
            uuids.Cast<object>().ToArray(), dbCommandFactory, ct);

        return map;
    }

    private async Task RegisterTargetedDataModelKeysAsync(DataTableKeyMap map, string filterColumn, DbType? dbType,
        IReadOnlyList<object> values, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        if (values.Count == 0) return;

        // One command per chunk keeps each IN list within AppConstants.SqliteInChunkSize
        // parameters, with names restarting at @value0.
        foreach (var chunk in values.Chunk(AppConstants.SqliteInChunkSize))
        {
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
                    // DbType is set only when one was given; the uuid pass passes null to skip
                    // this.
                    if (dbType != null)
                    {
                        parameter.DbType = dbType.Value;
                    }
                    parameter.Value = value;
                    cmd.Parameters.Add(parameter);
                    parameterNames.Add(parameter.ParameterName);
                }

                // Both key columns are selected whatever filterColumn is, so a row found by uuid
                // also brings its sync id into the key.
                cmd.CommandText = $"SELECT {IdColumn}, {SyncIdColumn}, {UuidColumn} FROM {TableName} " +
                                  $"WHERE {filterColumn} IN ({BuildInClause(parameterNames)})";

                var reader = await cmd.ExecuteReaderAsync(ct);
                try
                {
                    while (await reader.ReadAsync(ct))
                    {
                        var id = reader.GetInt64(IdColumn);
                        var syncId = reader.IsDBNull(SyncIdColumn) ? 0L : reader.GetInt64(SyncIdColumn);
                        var uuid = reader.IsDBNull(UuidColumn) ? null : reader.GetString(UuidColumn);
                        // As in LoadIdMap, a row with neither a nonzero sync id nor a uuid is not
                        // registered.
                        if (syncId != 0L || uuid != null)
                        {
                            map.RegisterExisting(id, new DataModelKey(syncId, uuid));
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
