/*
 * Writes WorkFormDataDatetime_DTO records into the WorkFormDataDatetime table, and each row ties a
 * WorkFormData snapshot to a WorkFormValueDatetime value with its own Uuid. The insert and update
 * statements use the same six positional parameters, built once by CreateCommandParameters and
 * filled by index in BindParameters. The id supplied by the caller becomes the row Id, and the
 * DTO's Id is kept as SyncId.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormDataDatetimeImportHandler : SyncIdImportHandler
{
    internal WorkFormDataDatetimeImportHandler() : base(
        tableName: "WorkFormDataDatetime",
        [typeof(WorkFormDataDatetime_DTO)])
    { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // If the new row conflicts with an existing one on a unique or primary key, SQLite's
        // INSERT OR REPLACE deletes the old row and inserts this one.
        cmd.CommandText = """
            INSERT OR REPLACE INTO WorkFormDataDatetime ("Id", "SyncId", "SyncStatus", "SnapshotId", "Uuid", "ValueId") VALUES(@0, @1, @2, @3, @4, @5)
            """;

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The WHERE clause skips rows that already hold exactly @1 to @5, because the EXCEPT
        // subquery then returns nothing. NULLs compare equal there, so a stored null ValueId with
        // a null parameter leaves the row untouched.
        cmd.CommandText = """
            UPDATE OR REPLACE WorkFormDataDatetime SET "SyncId" = @1, "SyncStatus" = @2, "SnapshotId" = @3, "Uuid" = @4, "ValueId" = @5 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "SnapshotId", "Uuid", "ValueId" EXCEPT SELECT @1, @2, @3, @4, @5)
            """;

        CreateCommandParameters(cmd);

        return cmd;
    }

    /// <summary>
    /// BindParameters addresses these by index, so the creation order is part of the contract;
    /// SyncId, SnapshotId, Uuid and ValueId accept null.
    /// </summary>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        var param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // No DbType is given for Uuid, unlike its neighbours; BindValue receives its type as
        // string.
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Any other model leaves the parameters as they were.
        if (model is WorkFormDataDatetime_DTO entity)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's own Id is recorded as SyncId, while @0 holds the local id.
            BindSyncId(cmd.Parameters[1], entity.Id);
            BindSyncStatus(cmd.Parameters[2], entity);
            // Both references are turned into local foreign keys, Snapshot through WorkFormData
            // and Value through WorkFormValueDatetime.
            BindForeignKey(cmd.Parameters[3], "SnapshotId", "WorkFormData", entity.Snapshot, modelSet, idSet);
            BindValue(cmd.Parameters[4], nameof(WorkFormDataDatetime_DTO.Uuid), typeof(string), entity.Uuid);
            BindForeignKey(cmd.Parameters[5], "ValueId", "WorkFormValueDatetime", entity.Value, modelSet, idSet);
        }
    }
}
