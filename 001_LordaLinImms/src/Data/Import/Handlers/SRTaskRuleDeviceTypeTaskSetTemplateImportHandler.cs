/*
 * Writes SRTaskRuleDeviceTypeTaskSetTemplate_DTO objects into the
 * SRTaskRuleDeviceTypeTaskSetTemplate table, linking an SRTaskRuleDeviceType row to a
 * TaskSetTemplate row. The base class receives the table name and DTO type, and it uses the two
 * command factories and BindParameters. Both commands get their five parameters from
 * CreateCommandParameters, and BindParameters fills them by index: local Id, the DTO's Id as
 * SyncId, sync status and the two link keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRTaskRuleDeviceTypeTaskSetTemplateImportHandler : SyncIdImportHandler
{
    internal SRTaskRuleDeviceTypeTaskSetTemplateImportHandler() : base("SRTaskRuleDeviceTypeTaskSetTemplate", [typeof(SRTaskRuleDeviceTypeTaskSetTemplate_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // On a unique-key clash, the stored row is removed and this one is written instead.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRTaskRuleDeviceTypeTaskSetTemplate (""Id"", ""SyncId"", ""SyncStatus"", ""SrTaskRuleDeviceTypeId"", ""TaskSetTemplateId"") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id is only the lookup key here. The EXISTS ... EXCEPT check returns a row only when the
        // stored values differ from @1 to @4. Example: stored (SyncId 3, status 2, keys 14, 9)
        // against (3, 2, 14, 9) leaves nothing, so the update is skipped; a SyncStatus of 1 makes
        // it run.
        cmd.CommandText = @"UPDATE OR REPLACE SRTaskRuleDeviceTypeTaskSetTemplate SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""SrTaskRuleDeviceTypeId"" = @3, ""TaskSetTemplateId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""SrTaskRuleDeviceTypeId"", ""TaskSetTemplateId"" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Each parameter's position must match its @N name, because binding is done by index.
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

        // The link to the device-type rule row may be NULL, as may the template key below.
        var srTaskRuleDeviceTypeId = cmd.CreateParameter();
        srTaskRuleDeviceTypeId.ParameterName = "@3";
        srTaskRuleDeviceTypeId.Direction = ParameterDirection.Input;
        srTaskRuleDeviceTypeId.DbType = DbType.Int64;
        srTaskRuleDeviceTypeId.IsNullable = true;
        cmd.Parameters.Add(srTaskRuleDeviceTypeId);

        var taskSetTemplateId = cmd.CreateParameter();
        taskSetTemplateId.ParameterName = "@4";
        taskSetTemplateId.Direction = ParameterDirection.Input;
        taskSetTemplateId.DbType = DbType.Int64;
        taskSetTemplateId.IsNullable = true;
        cmd.Parameters.Add(taskSetTemplateId);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SRTaskRuleDeviceTypeTaskSetTemplate_DTO v)
        {
            // The caller's id fills Id, and the DTO's Id fills SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], v.Id);
            BindSyncStatus(cmd.Parameters[2], v);
            // This key refers to the SRTaskRuleDeviceType link table and the next one to
            // TaskSetTemplate, each named for BindForeignKey.
            BindForeignKey(cmd.Parameters[3], "SrTaskRuleDeviceTypeId", "SRTaskRuleDeviceType", v.SrTaskRuleDeviceType, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "TaskSetTemplateId", "TaskSetTemplate", v.TaskSetTemplate, modelSet, idSet);
        }
    }
}
