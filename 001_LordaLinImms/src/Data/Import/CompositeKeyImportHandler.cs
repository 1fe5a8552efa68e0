/*
 * Maps rows of one table, each identified by a pair of values, to local ids during import. Model
 * keys come from the model set's composite key map for TableName, and ToLocalKey, which subclasses
 * supply, turns them into local keys, usually through the static helper that replaces each part
 * with a local id from another table's id map. GenerateNewIds needs those other tables' id maps
 * already in idSet, because translation throws when a part has no local id; ToLocalId then reads
 * the id assigned there. When a subclass declares two Int64 lookup columns, LoadTargetedIdMap can
 * fill the id map by querying only the rows that match keys in the model set.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import;

internal abstract class CompositeKeyImportHandler : DataModelImportHandler
{
    protected CompositeKeyImportHandler(string tableName, params IReadOnlyCollection<Type> inputTypes)
        : base(tableName, inputTypes)
    {
    }

    public override int Order => 1000;

    /// <summary>
    /// Columns that hold the two parts of a local key in this table. Targeted loading is offered
    /// only when this lists exactly two columns and both are Int64; the default null turns it off.
    /// </summary>
    protected virtual IReadOnlyList<(string Column, DbType DbType)>? TargetedLookupColumns => null;

    public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet)
        => TryGetTwoInt64LookupColumns(out _, out _);

    private bool TryGetTwoInt64LookupColumns(out string column1, out string column2)
    {
        var columns = TargetedLookupColumns;
        if (columns?.Count == 2
            && columns[0].DbType == DbType.Int64
            && columns[1].DbType == DbType.Int64)
        {
            column1 = columns[0].Column;
            column2 = columns[1].Column;
            return true;
        }

        column1 = null!;
        column2 = null!;
        return false;
    }

    protected override void SetState(IDataModelMapSet modelSet, IClassCode value, object state)
    {
        // Throws KeyNotFoundException when the value has no key in the composite key map, so state
        // can only be attached to values the map already knows; TryGetState reports false in that
        // case instead.
        if (modelSet.CompositeKeyMap(TableName).TryGetKey(value, out var key))
        {
            modelSet.CompositeKeyMap(TableName).SetState(key, state);
        }
        else
        {
            throw new KeyNotFoundException();
        }
    }

    protected override bool TryGetState(IDataModelMapSet modelSet, IClassCode value, out object? state)
    {
        if (modelSet.CompositeKeyMap(TableName).TryGetKey(value, out var key))
        {
            return modelSet.CompositeKeyMap(TableName).TryGetState(key, out state);
        }
        else
        {
            state = null;
            return false;
        }
    }

    internal override async Task<IDataTableIdMap> LoadTargetedIdMap(IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet, IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        // Checked again here, so a handler without two Int64 lookup columns fails before any query
        // runs.
        if (!TryGetTwoInt64LookupColumns(out var lookupColumn1, out var lookupColumn2))
        {
            throw new NotSupportedException(GetType().Name + " does not support targeted id-map loading.");
        }

        // A set, so a pair shared by several model keys is sent to the database only once. Keys
        // whose parts are not yet in idSet are left out, and a key that translates to anything but
        // a Tuple<long, long> stops the load.
        var lookups = new HashSet<Tuple<long, long>>();
        foreach (var key in modelSet.CompositeKeyMap(TableName).Keys)
        {
            if (!TryToLocalKey(key, idSet, out var localKey))
            {
                continue;
            }

            if (localKey is not Tuple<long, long> localKeyAsTuple)
            {
                throw new NotSupportedException(GetType().Name
                    + " targeted lookup requires Tuple<long, long> local keys: "
                    + (localKey?.GetType().Name ?? "null"));
            }

            lookups.Add(localKeyAsTuple);
        }

        var map = new Dictionary<ITuple, long>();

        // Each pair uses two parameters, so halving the chunk size keeps each command within
        // SqliteInChunkSize parameters. For pairs (1, 2) and (3, 4), the filter reads (c1 =
        // @value0_0 AND c2 = @value0_1) OR (c1 = @value1_0 AND c2 = @value1_1).
        foreach (var chunk in lookups.Chunk(AppConstants.SqliteInChunkSize / 2))
        {
            ct.ThrowIfCancellationRequested();

            await using var cmd = dbCommandFactory();
            var parameterClauses = new List<string>(chunk.Length);
            for (var i = 0; i < chunk.Length; ++i)
            {
                var (value1, value2) = chunk[i];
                var param1 = AddInt64Parameter(cmd, $"@value{i}_0", value1);
                var param2 = AddInt64Parameter(cmd, $"@value{i}_1", value2);
                parameterClauses.Add($"({lookupColumn1} = {param1} AND {lookupColumn2} = {param2})");
            }

            cmd.CommandText = $"SELECT {IdColumn}, {lookupColumn1}, {lookupColumn2} FROM {TableName} WHERE {string.Join(" OR ", parameterClauses)}";
            var reader = await cmd.ExecuteReaderAsync(ct);
            await using var _ = reader;
            while (await reader.ReadAsync(ct))
            {
                // Keyed by the pair read back from the row, so it matches the Tuple<long, long>
                // local keys used by GenerateNewIds and ToLocalId. If two rows share a pair, the
                // later row's id replaces the earlier one.
                map[Tuple.Create(
                    reader.GetInt64(lookupColumn1),
                    reader.GetInt64(lookupColumn2))] = reader.GetInt64(IdColumn);
            }
        }

        // Only rows found in the database are in the map; pairs that matched no row are left for
        // GenerateNewIds to add through GetOrAdd.
        return new DataTableIdMap<ITuple>(TableName, idGenerator, map);
    }

    public override void GenerateNewIds(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet,
        CancellationToken ct = default)
    {
        // idSet[TableName] must be an IDataTableIdMap<ITuple>, the kind LoadTargetedIdMap returns.
        // GetOrAdd is called only to register each translated key, and its result is discarded.
        var idMap = (IDataTableIdMap<ITuple>)idSet[TableName];
        foreach (var key in modelSet.CompositeKeyMap(TableName).Keys)
        {
            ct.ThrowIfCancellationRequested();
            _ = idMap.GetOrAdd(ToLocalKey(key, idSet));
        }
    }

    public override long ToLocalId(IClassCode value, IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (!modelSet.CompositeKeyMap(TableName).TryGetKey(value, out var key))
        {
            throw new KeyNotFoundException(value.GetType().Name ?? "");
        }

        var localKey = ToLocalKey(key, idSet);
        
        if (!((IDataTableIdMap<ITuple>)idSet[TableName]).TryGetId(localKey, out var id))
        {
            throw new KeyNotFoundException($"{value.GetType().Name}:{localKey}");
        }

        return id;
    }

    protected abstract ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet);

    /// <summary>
    /// The base version throws, so LoadTargetedIdMap only works in subclasses that override this,
    /// typically by calling the static overload below. Unlike ToLocalKey, it reports a missing part
    /// by returning false instead of throwing.
    /// </summary>
    protected virtual bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
    {
        throw new NotSupportedException(GetType().Name + " does not support targeted id-map loading.");
    }
    
    /// <summary>
    /// Example: with key (7, 9), where table1 maps 7 to 103 and table2 maps 9 to 204, the result is
    /// (103, 204). A key of another shape gives NotSupportedException, and an unmapped part gives
    /// KeyNotFoundException naming the table and value.
    /// </summary>
    protected static ITuple ToLocalKey(string table1, string table2, ITuple key,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (key is not Tuple<long, long> tuple)
        {
            throw new NotSupportedException(key.GetType().Name);
        }

        if (!((IDataTableIdMap<long>)idSet[table1]).TryGetId(tuple.Item1, out var id1))
        {
            throw new KeyNotFoundException($"{table1}:{tuple.Item1}");
        }

        if (!((IDataTableIdMap<long>)idSet[table2]).TryGetId(tuple.Item2, out var id2))
        {
            throw new KeyNotFoundException($"{table2}:{tuple.Item2}");
        }

        return Tuple.Create(id1, id2);
    }

    protected static bool TryToLocalKey(string table1, string table2, ITuple key,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
    {
        if (key is not Tuple<long, long> tuple)
        {
            throw new NotSupportedException(key.GetType().Name);
        }

        var id1Map = (IDataTableIdMap<long>)idSet[table1];
        var id2Map = (IDataTableIdMap<long>)idSet[table2];
        // Both parts must resolve; if either is missing, the key is reported as untranslatable and
        // localKey is left null.
        if (id1Map.TryGetId(tuple.Item1, out var id1) && id2Map.TryGetId(tuple.Item2, out var id2))
        {
            localKey = Tuple.Create(id1, id2);
            return true;
        }

        localKey = null!;
        return false;
    }

    /// <summary>
    /// Returns the name it was given, so callers can place the parameter straight into the SQL text
    /// while the value travels as a typed Int64 parameter.
    /// </summary>
    internal static string AddInt64Parameter(DbCommand cmd, string name, long value)
    {
        var param = cmd.CreateParameter();
        param.ParameterName = name;
        param.DbType = DbType.Int64;
        param.Value = value;
        cmd.Parameters.Add(param);
        return name;
    }
}
