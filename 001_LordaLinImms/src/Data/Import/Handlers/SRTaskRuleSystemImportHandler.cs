/*
 * Imports SRTaskRuleSystem_DTO objects into the SRTaskRuleSystem table, pairing a DeviceId with an
 * SrTaskRuleId. Unlike the sibling task-rule handlers, it orders its columns with the two foreign
 * keys first (@1 and @2) and the sync fields last (@3 and @4). The SQL, the Add order in
 * CreateCommandParameters and the indexes in BindParameters all follow that same order, and
 * changing any one of them alone would misplace values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRTaskRuleSystemImportHandler : SyncIdImportHandler
{
    internal SRTaskRuleSystemImportHandler() : base("SRTaskRuleSystem", [typeof(SRTaskRuleSystem_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // A row that clashes on a unique key replaces the stored row instead of raising an error.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRTaskRuleSystem (""Id"", ""DeviceId"", ""SrTaskRuleId"", ""SyncId"", ""SyncStatus"") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // SET follows this table's column order. The EXISTS ... EXCEPT test writes only if some
        // value differs. Example: stored (DeviceId 4, rule 11, SyncId 60, status 0) against (4,
        // 11, 60, 0) is skipped; a SyncStatus of 1 updates the row.
        cmd.CommandText = @"UPDATE OR REPLACE SRTaskRuleSystem SET ""DeviceId"" = @1, ""SrTaskRuleId"" = @2, ""SyncId"" = @3, ""SyncStatus"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""DeviceId"", ""SrTaskRuleId"", ""SyncId"", ""SyncStatus"" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var id = cmd.CreateParameter();
        id.ParameterName = "@0";
        id.Direction = ParameterDirection.Input;
        id.DbType = DbType.Int64;
        id.IsNullable = false;
        cmd.Parameters.Add(id);

        // Here both foreign-key parameters are declared non-nullable, unlike the nullable link
        // keys in the other task-rule handlers.
        var deviceId = cmd.CreateParameter();
        deviceId.ParameterName = "@1";
        deviceId.Direction = ParameterDirection.Input;
        deviceId.DbType = DbType.Int64;
        deviceId.IsNullable = false;
        cmd.Parameters.Add(deviceId);

        var srTaskRuleId = cmd.CreateParameter();
        srTaskRuleId.ParameterName = "@2";
        srTaskRuleId.Direction = ParameterDirection.Input;
        srTaskRuleId.DbType = DbType.Int64;
        srTaskRuleId.IsNullable = false;
        cmd.Parameters.Add(srTaskRuleId);

        // SyncId stays nullable, and it comes after the keys at @3.
        var syncId = cmd.CreateParameter();
        syncId.ParameterName = "@3";
        syncId.Direction = ParameterDirection.Input;
        syncId.DbType = DbType.Int64;
        syncId.IsNullable = true;
        cmd.Parameters.Add(syncId);

        var syncStatus = cmd.CreateParameter();
        syncStatus.ParameterName = "@4";
        syncStatus.Direction = ParameterDirection.Input;
        syncStatus.DbType = DbType.Int32;
        syncStatus.IsNullable = false;
        cmd.Parameters.Add(syncStatus);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SRTaskRuleSystem_DTO v)
        {
            BindId(cmd.Parameters[0], id);
            // The foreign keys are bound at indexes 1 and 2 to match @1 and @2; the rule reference
            // is resolved under the table name SRRule.
            BindForeignKey(cmd.Parameters[1], "DeviceId", "Device", v.Device, modelSet, idSet);
            BindForeignKey(cmd.Parameters[2], "SrTaskRuleId", "SRRule", v.SrTaskRule, modelSet, idSet);
            // The DTO's own Id goes into SyncId at index 3, and the sync status goes to index 4.
            BindSyncId(cmd.Parameters[3], v.Id);
            BindSyncStatus(cmd.Parameters[4], v);
        }
    }
}
