/*
 * Imports ValueRange_DTO objects that hang off a WorkFormAttribute_DTO's PassCondition property
 * into the ValueRange table. Rows are keyed by the owning attribute's Id in a one-element tuple,
 * not by a sync id of their own. TryAdd registers each such object in the composite-key map and
 * stores the owner Id as its state. LoadIdMap rebuilds the same tuple keys from stored OwnerSyncId
 * values so existing rows can be matched, and ToLocalKey checks that the owner is known before a
 * row is written. The insert and update commands share one positional parameter layout that
 * BindParameters fills, so the SQL placeholders, CreateCommandParameters and the bind indexes must
 * change together.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using IClassCode = LordaLin.Imms.Client.IClassCode;
using ITuple = System.Runtime.CompilerServices.ITuple;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class ValueRangeImportHandler : CompositeKeyImportHandler
{
    /// <summary>
    /// Column that ties each row to its owning WorkFormAttribute; the id-map query and the owner
    /// binding both use it.
    /// </summary>
    private const string OwnerSyncIdColumn = "OwnerSyncId";

    internal ValueRangeImportHandler()
        : base("ValueRange", [typeof(ValueRange_DTO)])
    {
    }

    /// <summary>
    /// Claims a value only when three things hold: it is a ValueRange_DTO, its path parent's value
    /// is a WorkFormAttribute_DTO, and the property is exactly "PassCondition", compared ordinally
    /// so case matters. In every other case it returns false without touching the map.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        if (value is ValueRange_DTO valueRange && path is
            {
                Parent.Value: WorkFormAttribute_DTO parent
            } && string.Equals(path.Property, "PassCondition", StringComparison.Ordinal))
        {
            var map = modelSet.CompositeKeyMap(TableName);
            // Key and state both carry the parent Id: the key identifies the row, and the state is
            // what BindParameters later reads back as OwnerSyncId. For a parent with Id 42 the key
            // is Tuple<long>(42) and the state is 42.
            var key = Tuple.Create(parent.Id);
            map.Add(key, valueRange);
            map.SetState(key, parent.Id);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads each existing row's Id together with its OwnerSyncId and keys it as
    /// Tuple.Create(OwnerSyncId), the same shape TryAdd builds, so a stored row with OwnerSyncId 42
    /// matches the incoming value owned by attribute 42.
    /// </summary>
    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        return await LoadIdMap<ITuple>($$"""SELECT {{IdColumn}}, {{OwnerSyncIdColumn}} FROM {{TableName}}""",
            r => Tuple.Create(r.GetInt64(OwnerSyncIdColumn)),
            idGenerator, dbCommandFactory, ct);
    }

    /// <summary>
    /// Only Tuple&lt;long&gt; keys are accepted. The owner's sync id is looked up in the
    /// WorkFormAttribute id map purely as an existence check: an owner with no local id throws
    /// KeyNotFoundException, and the key returned is still the sync-id tuple, not the local id.
    /// </summary>
    protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (key is not Tuple<long> syncKey)
        {
            throw new NotSupportedException($"Key: {key}");
        }

        if (!((IDataTableIdMap<long>)idSet["WorkFormAttribute"]).TryGetId(syncKey.Item1, out long _localId))
        {
            throw new KeyNotFoundException($"WorkFormAttribute:{syncKey.Item1}");
        }

        return syncKey;
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE replaces a row that conflicts on a unique key instead of failing; @0
        // to @7 follow the column list in order.
        cmd.CommandText = """INSERT OR REPLACE INTO ValueRange ("Id", "SyncId", "SyncStatus", "OwnerSyncId", "Max", "Min", "Regex", "RegexMessage") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard writes only when at least one column differs from the
        // incoming values, and EXCEPT counts two NULLs as equal. A Regex that stays null therefore
        // is no change, while a Max that moves from "10" to "12" makes the update run.
        cmd.CommandText = """UPDATE OR REPLACE ValueRange SET "SyncId" = @1, "SyncStatus" = @2, "OwnerSyncId" = @3, "Max" = @4, "Min" = @5, "Regex" = @6, "RegexMessage" = @7 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "OwnerSyncId", "Max", "Min", "Regex", "RegexMessage" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);

        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);

        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);

        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int64;
        p3.IsNullable = false;
        cmd.Parameters.Add(p3);

        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);

        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);

        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.IsNullable = true;
        cmd.Parameters.Add(p6);

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.IsNullable = true;
        cmd.Parameters.Add(p7);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is ValueRange_DTO obj)
        {
            BindId(cmd.Parameters[0], id);
            // A value range has no sync id of its own, so SyncId is bound as null and the status
            // is fixed at Synchronized.
            BindSyncId(cmd.Parameters[1], null);
            BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
            // OwnerSyncId is the state TryAdd stored, which is the owning attribute's Id.
            BindValue(cmd.Parameters[3], OwnerSyncIdColumn, typeof(long), GetStateOrDefault<long?>(modelSet, model));
            BindValue(cmd.Parameters[4], "Max", typeof(string), obj.Max);
            BindValue(cmd.Parameters[5], "Min", typeof(string), obj.Min);
            BindValue(cmd.Parameters[6], "Regex", typeof(string), obj.Regex);
            BindValue(cmd.Parameters[7], "RegexMessage", typeof(string), obj.RegexMessage);
        }
    }
}
