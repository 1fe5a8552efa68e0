/*
 * Imports SRTaskRuleDevice_DTO objects into the SRTaskRuleDevice table, a link row that holds a
 * DeviceId and an SrTaskRuleId. The insert and update commands share one set of parameters, @0 to
 * @4, built by CreateCommandParameters. SyncIdImportHandler then has BindParameters fill them by
 * position: the local Id, the DTO's Id as SyncId, the sync status and the two foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRTaskRuleDeviceImportHandler : SyncIdImportHandler
{
    internal SRTaskRuleDeviceImportHandler() : base("SRTaskRuleDevice", [typeof(SRTaskRuleDevice_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // When a row clashes on a unique key, the stored row is replaced instead of the insert
        // raising an error.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRTaskRuleDevice (""Id"", ""SyncId"", ""SyncStatus"", ""DeviceId"", ""SrTaskRuleId"") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT test skips the write when all four stored values equal the new
        // ones, with NULL matching NULL. Re-importing an unchanged link therefore leaves the row
        // as it is, and only a changed device, rule or sync field causes an update.
        cmd.CommandText = @"UPDATE OR REPLACE SRTaskRuleDevice SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""DeviceId"" = @3, ""SrTaskRuleId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""DeviceId"", ""SrTaskRuleId"" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Only the local Id and SyncStatus are declared non-nullable; SyncId and both foreign keys
        // may be NULL.
        var id = cmd.CreateParameter();
        id.ParameterName = "@0";
        id.Direction = ParameterDirection.Input;
        id.DbType = DbType.Int64;
        id.IsNullable = false;
        cmd.Parameters.Add(id);

        var syncId = cmd.CreateParameter();
        syncId.ParameterName = "@1";
        syncId.Direction = ParameterDirection.Input;
        syncId.DbType = DbType.Int64;
        syncId.IsNullable = true;
        cmd.Parameters.Add(syncId);

        var syncStatus = cmd.CreateParameter();
        syncStatus.ParameterName = "@2";
        syncStatus.Direction = ParameterDirection.Input;
        syncStatus.DbType = DbType.Int32;
        syncStatus.IsNullable = false;
        cmd.Parameters.Add(syncStatus);

        var deviceId = cmd.CreateParameter();
        deviceId.ParameterName = "@3";
        deviceId.Direction = ParameterDirection.Input;
        deviceId.DbType = DbType.Int64;
        deviceId.IsNullable = true;
        cmd.Parameters.Add(deviceId);

        var srTaskRuleId = cmd.CreateParameter();
        srTaskRuleId.ParameterName = "@4";
        srTaskRuleId.Direction = ParameterDirection.Input;
        srTaskRuleId.DbType = DbType.Int64;
        srTaskRuleId.IsNullable = true;
        cmd.Parameters.Add(srTaskRuleId);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SRTaskRuleDevice_DTO v)
        {
            // These indexes must match the order in which CreateCommandParameters added @0 to @4.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], v.Id);
            BindSyncStatus(cmd.Parameters[2], v);
            BindForeignKey(cmd.Parameters[3], "DeviceId", "Device", v.Device, modelSet, idSet);
            // The rule key is resolved under the table name SRRule, the same name the other
            // task-rule handlers pass for SrTaskRule.
            BindForeignKey(cmd.Parameters[4], "SrTaskRuleId", "SRRule", v.SrTaskRule, modelSet, idSet);
        }
    }
}
