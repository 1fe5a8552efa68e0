/*
 * Imports in-memory model sets into SQLite tables through one handler per table, with subclasses
 * supplying the SQL, the id mapping and the parameter binding. A static constructor builds
 * registries of every concrete handler in the assembly, keyed by table name and by input type.
 * Import collects a table's models by local id, drops or replaces reference-only and duplicate
 * entries, sorts them, and runs updates first and then inserts. Inserts go either row by row
 * through prepared commands or as multi-row INSERT batches sized to stay within a parameter
 * ceiling. Constraint failures reach an overridable hook that can let a row be retried once, and a
 * failed batch falls back to single-row inserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LordaLin.Imms.Data.Import;

[RequiresUnreferencedCode("Uses Activator.CreateInstance to instantiate handler types from assembly scanning")]
internal abstract class DataModelImportHandler : IDataModelImportHandler
{
    /// <summary>
    /// One shared instance per concrete handler, keyed by its TableName; ToDictionary throws while
    /// the type is initialized if two handlers report the same table name.
    /// </summary>
    internal static readonly IReadOnlyDictionary<string, IDataModelImportHandler> ByTable;
    /// <summary>
    /// Lists every handler that declares a given model type among its InputTypes, so one type can
    /// feed several tables.
    /// </summary>
    internal static readonly IReadOnlyDictionary<Type, IReadOnlyList<IDataModelImportHandler>> ByType;

    private const int DefaultBatchSize = 50;
    /// <summary>
    /// Upper bound on bound parameters in one batched INSERT; rows per batch times columns per row
    /// stays at or below it.
    /// </summary>
    private const int SqliteMaxParameterCount = 999;
    /// <summary>
    /// Primary SQLite result code shared by every constraint kind (unique, not-null, foreign key,
    /// check), so the catch filters below react to all of them alike.
    /// </summary>
    private const int SqliteConstraintErrorCode = SQLitePCL.raw.SQLITE_CONSTRAINT;
    protected const string IdColumn = "Id";
    protected const string SyncIdColumn = "SyncId";

    private readonly ILogger logger;
    private readonly IComparer<IClassCode> recordComparer;
    /// <summary>
    /// Filled on first use by GetColumnCount; handlers are created once in the static constructor,
    /// so the value is kept for every later import through that instance.
    /// </summary>
    private int? cachedColumnCount;

    /// <summary>
    /// Boxed defaults used by BindValue when a null must go into a non-nullable value-type column;
    /// types missing here fall back to Activator.CreateInstance.
    /// </summary>
    private static readonly IDictionary<Type, object> DefaultByType;

    public abstract int Order { get; }

    public abstract bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path);

    protected abstract void SetState(IDataModelMapSet modelSet, IClassCode value, object state);

    protected abstract bool TryGetState(IDataModelMapSet modelSet, IClassCode value, out object state);

    public abstract Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default);

    public abstract void GenerateNewIds(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, CancellationToken ct = default);

    public abstract long ToLocalId(IClassCode value, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet);

    protected abstract DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory);

    protected abstract DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory);

    protected abstract void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet);

    static DataModelImportHandler()
    {
        DefaultByType = new Dictionary<Type, object>
        {
            { typeof(int), 0 },
            { typeof(Guid), default(Guid) },
            { typeof(DateTime), default(DateTime) },
            { typeof(DateTimeOffset), default(DateTimeOffset) },
            { typeof(long), 0L },
            { typeof(bool), false },
            { typeof(double), 0d },
            { typeof(short), (short)0 },
            { typeof(float), 0f },
            { typeof(byte), (byte)0 },
            { typeof(char), '\0' },
            { typeof(uint), 0u },
            { typeof(ushort), (ushort)0 },
            { typeof(ulong), 0ul },
            { typeof(sbyte), (sbyte)0 },
        };

        Type handlerType = typeof(IDataModelImportHandler);
        // Passing true lets Activator use non-public parameterless constructors, so handlers can
        // keep their constructors private or internal.
        ByTable = handlerType.Assembly.GetTypes()
            .Where(it => handlerType.IsAssignableFrom(it) && !it.IsAbstract)
            .Select(it => (IDataModelImportHandler)Activator.CreateInstance(it, true))
            .ToDictionary(it => it.TableName);

        // Flattens each handler's input types into (type, handler) pairs and groups them, e.g. a
        // type listed by handlers for two tables maps to a two-element array.
        ByType = ByTable.Values
            .SelectMany(it => it.InputTypes.Select(x => KeyValuePair.Create(x, it)))
            .GroupBy(it => it.Key)
            .ToDictionary(
                it => it.Key,
                it => (IReadOnlyList<IDataModelImportHandler>)it.Select(x => x.Value).ToArray());
    }

    protected DataModelImportHandler(string tableName, IReadOnlyCollection<Type> inputTypes)
    {
        TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        InputTypes = inputTypes ?? throw new ArgumentNullException(nameof(inputTypes));
        logger = Logging.GetLogger(GetType());
        // The comparer decides once, from the input types, whether records can be ordered by
        // LastModified and Id; Import reuses it for every sort.
        recordComparer = new RecordComparer(inputTypes);
    }

    public string TableName { get; }

    public IReadOnlyCollection<Type> InputTypes { get; }

    protected T GetStateOrDefault<T>(IDataModelMapSet modelSet, IClassCode value, T @default = default)
    {
        // Yields @default both when no state is stored and when the stored state is not a T.
        return TryGetState(modelSet, value, out var state) && state is T typed ? typed : @default;
    }

    /// <summary>
    /// Handlers that return true from SupportsTargetedIdMap are expected to override this; callers
    /// should check that method first, since the base version always throws.
    /// </summary>
    internal virtual Task<IDataTableIdMap> LoadTargetedIdMap(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        throw new NotSupportedException(GetType().Name + " does not support targeted id-map loading.");
    }

    public virtual bool SupportsTargetedIdMap(IDataModelMapSet modelSet)
    {
        return false;
    }

    protected Task<IDataTableIdMap<TKey>> LoadIdMap<TKey>(string query, Func<DbDataReader, TKey> keyFn, IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        return LoadIdMap(query, keyFn, idGenerator, dbCommandFactory, null, ct);
    }

    /// <summary>
    /// Reads every row of the query into key to Id; if two rows produce the same key, the later row
    /// wins. A null comparer gives the dictionary's default equality.
    /// </summary>
    protected async Task<IDataTableIdMap<TKey>> LoadIdMap<TKey>(string query, Func<DbDataReader, TKey> keyFn, IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, IEqualityComparer<TKey> comparer, CancellationToken ct)
    {
        await using DbCommand cmd = dbCommandFactory();
        cmd.CommandText = query;
        var map = new Dictionary<TKey, long>(comparer);
        await using DbDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            long id = reader.GetInt64(IdColumn);
            TKey key = keyFn(reader);
            map[key] = id;
        }

        return new DataTableIdMap<TKey>(TableName, idGenerator, map);
    }

    protected static string BuildInClause(IReadOnlyList<string> parameterNames)
    {
        // Joins parameter names for an SQL IN list, e.g. ["@p0", "@p1"] gives "@p0, @p1"; callers
        // add the parentheses and bind the values.
        return string.Join(", ", parameterNames);
    }

    /// <summary>
    /// Returns the summed rows-affected count reported by the executed commands, not the number of
    /// models in the map; an empty map returns 0 before any telemetry or logging.
    /// </summary>
    public async Task<int> Import(IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        IDataModelMap map = modelSet[TableName];
        if (map.Count == 0)
        {
            return 0;
        }

        using System.Diagnostics.Activity activity = Telemetry.ActivitySource.StartActivity(TableName + "Import", ActivityKind.Internal);
        var sw = Stopwatch.StartNew();
        logger.LogDebug("Saving {Count} entities ...", map.Count);

        IDataTableIdMap idMap = idSet[TableName];
        var records = new Dictionary<long, IClassCode>(map.Count);
        var stepWatch = Stopwatch.StartNew();
        int skippedExisting = 0;
        int skippedDuplicate = 0;
        int overwritten = 0;

        foreach (IClassCode model in map)
        {
            ct.ThrowIfCancellationRequested();
            long localId = ToLocalId(model, modelSet, idSet);
            // A reference-only model whose id already exists in the database carries nothing to
            // write, so it is counted and skipped.
            if (!idMap.IsNewId(localId) && model is IModelId { ReferenceOnly: true })
            {
                skippedExisting++;
                continue;
            }

            // Several models can map to one local id. A reference-only duplicate is dropped so
            // earlier data stays; a full model replaces whatever came before it, so the last full
            // model for an id wins.
            if (!records.TryAdd(localId, model))
            {
                if (model is IModelId { ReferenceOnly: true })
                {
                    skippedDuplicate++;
                }
                else
                {
                    overwritten++;
                    records[localId] = model;
                }
            }
        }

        // The detailed message is logged for the Task table always and for other tables only when
        // something was skipped or overwritten.
        if (TableName == "Task" || skippedExisting > 0 || skippedDuplicate > 0 || overwritten > 0)
        {
            logger.LogDebug("[{Table}] Built records: {Records} from {MapCount} items. SkippedExistingRefOnly: {SkippedExisting}, SkippedDuplicateRefOnly: {SkippedDuplicate}, DuplicateOverwritten: {Overwritten}. Elapsed: {Elapsed}",
                TableName, records.Count, map.Count, skippedExisting, skippedDuplicate, overwritten, stepWatch.Elapsed);
        }
        else
        {
            logger.LogDebug("Built records map: {Count} records (from {MapCount} items). Elapsed: {Elapsed}", records.Count, map.Count, stepWatch.Elapsed);
        }

        var sorted = new List<KeyValuePair<long, IClassCode>>(records);
        // With LastModified on every input type, older records run first and Id breaks ties;
        // otherwise the comparer may return 0 for every pair and the order is whatever the sort
        // leaves.
        sorted.Sort((a, b) => recordComparer.Compare(a.Value, b.Value));

        var insertRecords = new List<KeyValuePair<long, IClassCode>>();
        var updateRecords = new List<KeyValuePair<long, IClassCode>>();
        foreach (KeyValuePair<long, IClassCode> record in sorted)
        {
            // The split uses the id map's view of which ids are newly generated, so GenerateNewIds
            // must have run for this table before Import.
            if (idMap.IsNewId(record.Key))
            {
                insertRecords.Add(record);
            }
            else
            {
                updateRecords.Add(record);
            }
        }

        if (TableName == "Task" && logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("[Task Import] Records: {Records}, Inserts: {Inserts}, Updates: {Updates}, IdMapCount: {IdMapCount}", records.Count, insertRecords.Count, updateRecords.Count, idMap.Count);
        }

        int changes = 0;
        stepWatch.Restart();

        // Updates run before inserts, and each group reuses one prepared command whose parameters
        // are rebound per record.
        if (updateRecords.Count > 0)
        {
            await using DbCommand updateCmd = await CreateCommand(false, dbCommandFactory, ct);
            foreach (KeyValuePair<long, IClassCode> record in updateRecords)
            {
                changes += await Execute(record, updateCmd, dbCommandFactory, modelSet, idSet, ct);
            }
        }

        // Batched inserts are opt-in through a branch switch; the else branch is the per-row path
        // with one prepared insert command.
        if (BranchBehaviors.IsUsingBatchedInserts && insertRecords.Count > 0)
        {
            changes += await ExecuteBatchedInserts(insertRecords, dbCommandFactory, modelSet, idSet, ct);
        }
        else if (insertRecords.Count > 0)
        {
            await using DbCommand insertCmd = await CreateCommand(true, dbCommandFactory, ct);
            foreach (KeyValuePair<long, IClassCode> record in insertRecords)
            {
                changes += await Execute(record, insertCmd, dbCommandFactory, modelSet, idSet, ct);
            }
        }

        logger.LogDebug("Finished executing records. Elapsed: {Elapsed}", stepWatch.Elapsed);

        if (activity?.IsAllDataRequested ?? false)
        {
            activity.SetTag("Models.Count", map.Count);
            activity.SetTag("Models.New", insertRecords.Count);
            activity.SetTag("Models.Existing", updateRecords.Count);
            activity.SetTag("Models.Imported", changes);
        }

        logger.LogDebug("Saved {Changes} of {Count} entities. Elapsed: {Elapsed}", changes, map.Count, sw.Elapsed);
        return changes;
    }

    private async Task<int> ExecuteBatchedInserts(List<KeyValuePair<long, IClassCode>> records, Func<DbCommand> dbCommandFactory, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, CancellationToken ct)
    {
        if (records.Count == 0)
        {
            return 0;
        }

        // Example: 12 columns gives 999 / 12 = 83 rows, capped to 50; 30 columns gives 33 rows per
        // batch; 150 records at 33 then run as 33, 33, 33, 33 and 18.
        int columnCount = GetColumnCount(dbCommandFactory);
        int batchSize = CalculateBatchSize(columnCount);
        int changes = 0;
        for (int startIndex = 0; startIndex < records.Count; startIndex += batchSize)
        {
            ct.ThrowIfCancellationRequested();
            int batchCount = Math.Min(batchSize, records.Count - startIndex);
            changes += await ExecuteSingleBatch(records, startIndex, batchCount, columnCount, dbCommandFactory, modelSet, idSet, ct);
        }

        return changes;
    }

    private int CalculateBatchSize(int columnCount)
    {
        // A handler whose insert command has no parameters gets one row per batch instead of a
        // division by zero.
        if (columnCount <= 0)
        {
            return 1;
        }

        int maxRows = SqliteMaxParameterCount / columnCount;
        return Math.Max(1, Math.Min(maxRows, DefaultBatchSize));
    }

    private int GetColumnCount(Func<DbCommand> dbCommandFactory)
    {
        if (cachedColumnCount.HasValue)
        {
            return cachedColumnCount.Value;
        }

        using DbCommand cmd = CreateInsertCommand(dbCommandFactory);
        // The column count is taken from the handler's own insert command, so that command must
        // declare exactly one parameter per VALUES column.
        cachedColumnCount = cmd.Parameters.Count;
        return cachedColumnCount.Value;
    }

    private async Task<int> ExecuteSingleBatch(List<KeyValuePair<long, IClassCode>> records, int startIndex, int batchCount, int columnCount, Func<DbCommand> dbCommandFactory, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, CancellationToken ct)
    {
        if (batchCount <= 0)
        {
            return 0;
        }

        await using DbCommand cmd = dbCommandFactory();
        // The prefix is the handler's INSERT text up to and including VALUES; only the value
        // tuples are rebuilt here.
        var sql = new StringBuilder(GetBaseInsertSqlPrefix(dbCommandFactory));
        for (int row = 0; row < batchCount; row++)
        {
            if (row > 0)
            {
                sql.Append(", ");
            }

            sql.Append('(');
            for (int column = 0; column < columnCount; column++)
            {
                if (column > 0)
                {
                    sql.Append(", ");
                }

                // Parameters are numbered across the whole statement, e.g. with 5 columns, row 2
                // column 3 is @13; row 0 uses @0 to @4.
                sql.Append('@').Append(row * columnCount + column);
            }

            sql.Append(')');
        }

        cmd.CommandText = sql.ToString();

        for (int row = 0; row < batchCount; row++)
        {
            for (int column = 0; column < columnCount; column++)
            {
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = $"@{row * columnCount + column}";
                cmd.Parameters.Add(parameter);
            }
        }

        using DbCommand binderCmd = CreateInsertCommand(() => new SqliteCommand());
        for (int row = 0; row < batchCount; row++)
        {
            KeyValuePair<long, IClassCode> record = records[startIndex + row];
            int paramOffset = row * columnCount;
            // paramOffset picks the row's slice of the flat parameter list, e.g. row 3 with 4
            // columns starts at index 12.
            BindBatchRowParameters(cmd, binderCmd, paramOffset, record.Key, record.Value, modelSet, idSet, columnCount);
        }

        try
        {
            await cmd.PrepareAsync(ct);
            return await cmd.ExecuteNonQueryAsync(ct);
        }
        catch (SqliteException e) when (e.SqliteErrorCode == SqliteConstraintErrorCode)
        {
            logger.LogDebug("Batch insert constraint violation for {Table}, falling back to single-row inserts", TableName);
            // The whole batch is re-run one row at a time through Execute, where each row gets the
            // constraint hook and the error logging.
            return await FallbackToSingleRowInserts(records, startIndex, batchCount, dbCommandFactory, modelSet, idSet, ct);
        }
    }

    private string GetBaseInsertSqlPrefix(Func<DbCommand> dbCommandFactory)
    {
        using DbCommand cmd = CreateInsertCommand(dbCommandFactory);
        string sql = cmd.CommandText;
        // Both "VALUES(" and "VALUES (" spellings are accepted; any other layout of the insert SQL
        // throws.
        int index = sql.IndexOf(" VALUES(", StringComparison.OrdinalIgnoreCase);
        if (index < 0)
        {
            index = sql.IndexOf(" VALUES (", StringComparison.OrdinalIgnoreCase);
        }

        if (index < 0)
        {
            throw new InvalidOperationException("Cannot find VALUES in INSERT SQL for " + TableName);
        }

        // index points at the space before VALUES and " VALUES" is 7 characters, so "INSERT INTO T
        // (A, B) VALUES(@a, @b)" becomes "INSERT INTO T (A, B) VALUES ".
        return sql.Substring(0, index + 7) + " ";
    }

    private void BindBatchRowParameters(DbCommand batchCmd, DbCommand binderCmd, int paramOffset, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, int columnCount)
    {
        BindParameters(binderCmd, id, model, modelSet, idSet);
        for (int column = 0; column < columnCount; column++)
        {
            // The copy is purely positional, so the binder command's parameter order must match
            // the column order of the VALUES list.
            batchCmd.Parameters[paramOffset + column].Value = binderCmd.Parameters[column].Value;
        }
    }

    private async Task<int> FallbackToSingleRowInserts(List<KeyValuePair<long, IClassCode>> records, int startIndex, int count, Func<DbCommand> dbCommandFactory, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, CancellationToken ct)
    {
        await using DbCommand insertCmd = await CreateCommand(true, dbCommandFactory, ct);
        int changes = 0;
        for (int i = 0; i < count; i++)
        {
            changes += await Execute(records[startIndex + i], insertCmd, dbCommandFactory, modelSet, idSet, ct);
        }

        return changes;
    }

    private async Task<DbCommand> CreateCommand(bool forInsert, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        DbCommand cmd = forInsert ? CreateInsertCommand(dbCommandFactory) : CreateUpdateCommand(dbCommandFactory);
        // Preparing once up front lets the loops only rebind parameter values for each record.
        await cmd.PrepareAsync(ct);
        return cmd;
    }

    private async Task<int> Execute(KeyValuePair<long, IClassCode> record, DbCommand cmd, Func<DbCommand> dbCommandFactory, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, CancellationToken ct)
    {
        try
        {
            BindParameters(cmd, record.Key, record.Value, modelSet, idSet);
            try
            {
                return await cmd.ExecuteNonQueryAsync(ct);
            }
            catch (SqliteException e) when (e.SqliteErrorCode == SqliteConstraintErrorCode)
            {
                // If the hook returns true, the same bound command is run once more; a second
                // constraint failure goes to the outer catch and is rethrown.
                if (!await HandleConstraintViolation(e, record.Value, modelSet, idSet, dbCommandFactory, ct))
                {
                    throw;
                }

                return await cmd.ExecuteNonQueryAsync(ct);
            }
        }
        catch when (!ct.IsCancellationRequested)
        {
            logger.LogError("Command: {Command}, Table: {Table}, Id: {Id}, Type: {Type}, Data: {Data}",
                cmd.CommandText.Substring(0, Math.Max(cmd.CommandText.IndexOf(' '), 0)),
                TableName,
                record.Key,
                record.Value.GetType().Name,
                JsonConvert.SerializeObject(record.Value, new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Converters = new List<JsonConverter>(1) { new StringEnumConverter() },
                }));
            throw;
        }
    }

    /// <summary>
    /// Subclasses can override this to repair data for a known constraint and return true to ask
    /// for a retry; the base version declines, so the exception is rethrown.
    /// </summary>
    protected virtual Task<bool> HandleConstraintViolation(SqliteException e, IClassCode record, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, Func<DbCommand> dbCommandFactory, CancellationToken ct)
    {
        return Task.FromResult(false);
    }

    protected static string GetConstraintName(SqliteException e)
    {
        // Takes the text between " constraint failed: " and the last apostrophe, e.g. "...'UNIQUE
        // constraint failed: Task.SyncId'." yields "Task.SyncId"; messages without that shape give
        // null.
        var regex = new Regex(" constraint failed: (.+)'");
        Match match = regex.Match(e.Message);
        if (!match.Success)
        {
            return null;
        }

        return match.Groups[1].Value;
    }

    protected virtual void BindValue(DbParameter p, string column, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type type, object value)
    {
        // NaN is never written: it becomes NULL in a nullable parameter and 0 otherwise.
        if (value is double d && double.IsNaN(d))
        {
            value = p.IsNullable ? (double?)null : 0d;
        }

        if (value is float f && float.IsNaN(f))
        {
            value = p.IsNullable ? (float?)null : 0f;
        }

        if (value == null)
        {
            if (p.IsNullable)
            {
                p.Value = DBNull.Value;
                return;
            }

            // Nullable wrappers are unwrapped so that a null long? in a non-nullable parameter
            // gets the long default 0 from DefaultByType.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (!type.IsValueType)
            {
                logger.LogWarning("{Table}.{Column} -- attempting to set non-nullable column to NULL", TableName, column);
                p.Value = DBNull.Value;
                return;
            }

            // A null in a non-nullable value-type column gets that type's default, e.g. false for
            // bool or Guid.Empty.
            p.Value = DefaultByType.TryGetValue(type, out var defaultValue) ? defaultValue : Activator.CreateInstance(type);
            return;
        }

        type = Nullable.GetUnderlyingType(type) ?? type;
        // The value must already be of the declared type or a subtype; no conversion is attempted,
        // e.g. an int passed for typeof(long) throws.
        if (!type.IsInstanceOfType(value))
        {
            throw new InvalidOperationException($"Incompatible types: {type} and {value.GetType()}");
        }

        if (type.IsEnum)
        {
            if (type.IsDefined(typeof(FlagsAttribute), false))
            {
                // Flags enums are stored as their integer value, since a combined value may have
                // no single name; other enums are stored by member name.
                p.Value = (int)value;
                return;
            }

            p.Value = Enum.GetName(type, value);
            return;
        }

        p.Value = value switch
        {
            DateTime dateTime => dateTime.ToUniversalTime(),
            DateTimeOffset dateTimeOffset => dateTimeOffset.ToUniversalTime(),
            _ => value,
        };
    }

    protected void BindId(DbParameter p, long id)
    {
        BindValue(p, IdColumn, typeof(long), id);
    }

    protected void BindSyncId(DbParameter p, long? syncId)
    {
        BindValue(p, SyncIdColumn, typeof(long?), syncId);
    }

    protected void BindSyncStatus(DbParameter p, DataSyncStatus status)
    {
        BindValue(p, "SyncStatus", typeof(DataSyncStatus), status);
    }

    protected void BindSyncStatus(DbParameter p, IClassCode model)
    {
        // Reference-only models are marked IsReference. Every other model is marked Synchronized.
        BindSyncStatus(p, model is IModelId { ReferenceOnly: true } ? DataSyncStatus.IsReference : DataSyncStatus.Synchronized);
    }

    protected void BindDiscriminator(DbParameter p, string type)
    {
        BindValue(p, DataEntity.DiscriminatorColumn, typeof(string), type);
    }

    protected void BindForeignKey(DbParameter p, string column, string targetTable, IClassCode target, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        Type type = p.IsNullable ? typeof(long?) : typeof(long);
        // A null target binds NULL in a nullable column and 0 in a non-nullable one; otherwise the
        // target table's handler turns the model into that table's local id.
        long? localId = target == null ? null : ByTable[targetTable].ToLocalId(target, modelSet, idSet);
        BindValue(p, column, type, localId);
    }

    private sealed class RecordComparer : IComparer<IClassCode>
    {
        private readonly bool typeHasId;
        private readonly bool typeHasLastModified;

        public RecordComparer(IReadOnlyCollection<Type> inputTypes)
        {
            // Each flag is true only when all input types implement the interface, so the casts in
            // Compare cannot fail for this handler's records.
            typeHasId = inputTypes.All(it => typeof(IHasId).IsAssignableFrom(it));
            typeHasLastModified = inputTypes.All(it => typeof(IHasLastModified).IsAssignableFrom(it));
        }

        public int Compare(IClassCode x, IClassCode y)
        {
            if (x == null || y == null)
            {
                // Comparer<object>.Default puts a null before any non-null value and treats two
                // nulls as equal.
                return Comparer<object>.Default.Compare(x, y);
            }

            int result = 0;
            if (typeHasLastModified)
            {
                // Comparer<DateTime?> sorts a missing LastModified before any set value.
                result = Comparer<DateTime?>.Default.Compare(((IHasLastModified)x).LastModified, ((IHasLastModified)y).LastModified);
            }

            if (result == 0 && typeHasId)
            {
                result = Comparer<long>.Default.Compare(((IHasId)x).Id, ((IHasId)y).Id);
            }

            return result;
        }
    }
}
