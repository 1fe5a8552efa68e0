/*
 * Imports asset issue job log entity records into a table whose rows are identified by the triple
 * of parent log id, Entity and EntityType. TryAdd records each incoming item once per triple in
 * the model set's composite-key map and stores its parent log alongside it as state. LoadIdMap
 * reads existing rows into a dictionary from the same triple to row id. ToLocalKey swaps the
 * imported parent id for the one in the "AssetIssueJobLog" id map. The insert and update commands
 * share one six-parameter layout that BindParameters fills by position.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class AssetIssueJobLogEntityImportHandler
    : CompositeKeyImportHandler
{
    private const string AssetIssueJobLogIdColumn = "AssetIssueJobLogId";

    private const string EntityColumn = "Entity";

    private const string EntityTypeColumn = "EntityType";

    internal AssetIssueJobLogEntityImportHandler()
        : base(
            "AssetIssueJobLogEntity",
            [typeof(AssetIssueJobLogEntity_DTO)])
    {
    }

    public override bool TryAdd(
        IDataModelMapSet modelSet,
        IClassCode value,
        DataModelPath path)
    {
        // Any other model type returns false and is left unhandled here.
        if (value is not AssetIssueJobLogEntity_DTO item)
            return false;

        AssetIssueJobLog_DTO? parent;

        // The parent is found in one of three ways. An item inside a log's Entities collection
        // uses that log. An item with a null path, or with no parent on its path, uses its own
        // AssetIssueJobLog reference. Any other placement throws.
        if (path?.Parent?.Value is AssetIssueJobLog_DTO owner
            && nameof(AssetIssueJobLog_DTO.Entities).Equals(path.Property))
        {
            parent = owner;
        }
        else if (path?.Parent is null)
        {
            parent = item.AssetIssueJobLog;
        }
        else
        {
            throw new InvalidOperationException(
                $"Unsupported placement for {nameof(AssetIssueJobLogEntity_DTO)} at '{path}', " +
                $"parent '{path.Parent.Value}'.");
        }

        if (parent is null)
        {
            throw new InvalidOperationException(
                $"Missing parent for {nameof(AssetIssueJobLogEntity_DTO)} at '{path}'.");
        }

        var map = modelSet.CompositeKeyMap(this.TableName);

        var key = Tuple.Create(parent.Id, item.Entity, item.EntityType);

        // The first item seen for a triple wins. For example, two items with Entity 5 and
        // EntityType null under log 7 both give the key (7, 5, null), so the second returns true
        // without being added.
        if (map.TryGetValue(key, out _))
            return true;

        // The stored copy carries only Entity and EntityType. The parent link is kept through
        // SetState below, and BindParameters reads it back.
        var model = new AssetIssueJobLogEntity_DTO
        {
            Entity = item.Entity,
            EntityType = item.EntityType
        };

        map.Add(key, model);

        map.SetState(key, parent);

        return true;
    }

    public override async Task<IDataTableIdMap> LoadIdMap(
        IDataTableIdGenerator idGenerator,
        Func<DbCommand> dbCommandFactory,
        CancellationToken ct = default)
    {
        var map =
            new Dictionary<ITuple, long>();

        await using var cmd = dbCommandFactory();

        cmd.CommandText =
            $"SELECT {IdColumn}, {AssetIssueJobLogIdColumn}, {EntityColumn}, {EntityTypeColumn} FROM {this.TableName}";

        await using var reader = await cmd.ExecuteReaderAsync(ct);

        while (await reader.ReadAsync(ct))
        {
            // Rows with no parent id are skipped, so they never enter the key map and cannot be
            // matched.
            if (reader.IsDBNull(AssetIssueJobLogIdColumn))
                continue;

            var id =
                reader.GetInt64(AssetIssueJobLogIdColumn);

            long? entity =
                reader.IsDBNull(EntityColumn)
                    ? null
                    : reader.GetInt64(EntityColumn);

            // EntityType is stored as text. Enum.Parse throws on text it cannot parse, which
            // aborts the whole load.
            AssetIssueJobEntityType? entityType =
                reader.IsDBNull(EntityTypeColumn)
                    ? null
                    : Enum.Parse<AssetIssueJobEntityType>(
                        reader.GetString(EntityTypeColumn));

            var key =
                Tuple.Create(id, entity, entityType);

            // Tuple equality compares the items, so nulls match nulls. A second existing row with
            // the same triple is treated as an error rather than silently picking one.
            if (map.TryAdd(key, reader.GetInt64(IdColumn)))
                continue;

            throw new InvalidOperationException(
                $"Ambiguous existing {this.TableName} rows for key {key}.");
        }

        return new DataTableIdMap<ITuple>(
            this.TableName,
            idGenerator,
            map);
    }

    protected override ITuple ToLocalKey(
        ITuple key,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Only keys of the shape (long, long?, AssetIssueJobEntityType?) are accepted. Any other
        // key throws.
        if (key is not Tuple<long, long?, AssetIssueJobEntityType?> imported)
        {
            throw new NotSupportedException(
                $"Key: {key}");
        }

        var parentIdMap =
            (IDataTableIdMap<long>)idSet["AssetIssueJobLog"];

        // Item1 is the imported parent id. It is replaced by the id from the parent table's map,
        // while Entity and EntityType pass through unchanged.
        if (!parentIdMap.TryGetId(imported.Item1, out var parentId))
        {
            throw new KeyNotFoundException(
                $"AssetIssueJobLog:{imported.Item1}");
        }

        return Tuple.Create(
            parentId,
            imported.Item2,
            imported.Item3);
    }

    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // In SQLite, INSERT OR REPLACE deletes any row that conflicts on a unique constraint and
        // inserts this one in its place.
        cmd.CommandText =
            "INSERT OR REPLACE INTO AssetIssueJobLogEntity " +
            "(\"Id\", \"AssetIssueJobLogId\", \"Entity\", \"EntityType\", \"SyncId\", \"SyncStatus\") " +
            "VALUES(@0, @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // The row is written only when Id matches and at least one of the five columns differs.
        // The EXCEPT subquery is empty when the current and new values are all equal, and unlike
        // "=", EXCEPT treats two NULLs as equal, so unchanged nullable columns do not cause a
        // write.
        cmd.CommandText =
            "UPDATE OR REPLACE AssetIssueJobLogEntity " +
            "SET \"AssetIssueJobLogId\" = @1, \"Entity\" = @2, \"EntityType\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 " +
            "WHERE Id = @0 AND EXISTS (" +
            "SELECT \"AssetIssueJobLogId\", \"Entity\", \"EntityType\", \"SyncId\", \"SyncStatus\" " +
            "EXCEPT SELECT @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(
        DbCommand cmd)
    {
        var idParam = cmd.CreateParameter();

        idParam.ParameterName =
            "@0";

        idParam.Direction =
            ParameterDirection.Input;

        idParam.DbType =
            DbType.Int64;

        idParam.IsNullable = false;

        cmd.Parameters.Add(idParam);

        var assetIssueJobLogIdParam =
            cmd.CreateParameter();

        assetIssueJobLogIdParam.ParameterName =
            "@1";

        assetIssueJobLogIdParam.Direction =
            ParameterDirection.Input;

        assetIssueJobLogIdParam.DbType =
            DbType.Int64;

        assetIssueJobLogIdParam.IsNullable = true;

        cmd.Parameters.Add(assetIssueJobLogIdParam);

        var entityParam = cmd.CreateParameter();

        entityParam.ParameterName =
            "@2";

        entityParam.Direction =
            ParameterDirection.Input;

        entityParam.DbType =
            DbType.Int64;

        entityParam.IsNullable = true;

        cmd.Parameters.Add(entityParam);

        var entityTypeParam =
            cmd.CreateParameter();

        entityTypeParam.ParameterName =
            "@3";

        entityTypeParam.Direction =
            ParameterDirection.Input;

        entityTypeParam.IsNullable = true;

        cmd.Parameters.Add(entityTypeParam);

        var syncIdParam =
            cmd.CreateParameter();

        syncIdParam.ParameterName =
            "@4";

        syncIdParam.Direction =
            ParameterDirection.Input;

        syncIdParam.DbType =
            DbType.Int64;

        syncIdParam.IsNullable = true;

        cmd.Parameters.Add(syncIdParam);

        var syncStatusParam =
            cmd.CreateParameter();

        syncStatusParam.ParameterName =
            "@5";

        syncStatusParam.Direction =
            ParameterDirection.Input;

        syncStatusParam.DbType =
            DbType.Int32;

        syncStatusParam.IsNullable = false;

        cmd.Parameters.Add(syncStatusParam);
    }

    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is not AssetIssueJobLogEntity_DTO entity)
            return;

        BindId(
            cmd.Parameters[0],
            id);

        // The parent is the state saved by TryAdd, or null when none was recorded.
        var parent =
            this.GetStateOrDefault<AssetIssueJobLog_DTO>(
                modelSet,
                model,
                null);

        // The AssetIssueJobLogId column is filled from the recorded parent log, not from any field
        // on the entity DTO, using the "AssetIssueJobLog" entry of the id set.
        BindForeignKey(
            cmd.Parameters[1],
            AssetIssueJobLogIdColumn,
            "AssetIssueJobLog",
            parent,
            modelSet,
            idSet);

        BindValue(
            cmd.Parameters[2],
            EntityColumn,
            typeof(long?),
            entity.Entity);

        BindValue(
            cmd.Parameters[3],
            EntityTypeColumn,
            typeof(AssetIssueJobEntityType?),
            entity.EntityType);

        // Every imported row gets a null SyncId and the Synchronized status, whatever the source
        // held.
        BindSyncId(
            cmd.Parameters[4],
            null);

        BindSyncStatus(
            cmd.Parameters[5],
            DataSyncStatus.Synchronized);
    }
}
