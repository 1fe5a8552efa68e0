/*
 * Writes SRTaskRuleDeviceTaskSetTemplate_DTO objects into the SRTaskRuleDeviceTaskSetTemplate
 * table, linking an SRTaskRuleDevice row to a TaskSetTemplate row. SyncIdImportHandler is given
 * the table name and DTO type, and it calls the two command factories and BindParameters. Both
 * commands declare the same five positional parameters, so one binding routine serves whichever
 * command is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRTaskRuleDeviceTaskSetTemplateImportHandler : SyncIdImportHandler
{
    internal SRTaskRuleDeviceTaskSetTemplateImportHandler() : base("SRTaskRuleDeviceTaskSetTemplate", [typeof(SRTaskRuleDeviceTaskSetTemplate_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // On a unique-key conflict, SQLite deletes the old row and inserts this one in its place.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRTaskRuleDeviceTaskSetTemplate (""Id"", ""SyncId"", ""SyncStatus"", ""SrTaskRuleDeviceId"", ""TaskSetTemplateId"") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The guard compares the stored tuple with the new one. Example: stored (SyncId 8, status
        // 0, keys 21, 6) against parameters (8, 0, 21, 6) leaves EXCEPT empty, so EXISTS is false
        // and no row changes; a TaskSetTemplateId of 7 makes EXISTS true and the update proceeds.
        cmd.CommandText = @"UPDATE OR REPLACE SRTaskRuleDeviceTaskSetTemplate SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""SrTaskRuleDeviceId"" = @3, ""TaskSetTemplateId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""SrTaskRuleDeviceId"", ""TaskSetTemplateId"" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // The Int64 and Int32 types set here hold for both commands, since both are built through
        // this method.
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

        // Both link keys are nullable, so a row can be written while either side is NULL.
        var srTaskRuleDeviceId = cmd.CreateParameter();
        srTaskRuleDeviceId.ParameterName = "@3";
        srTaskRuleDeviceId.Direction = ParameterDirection.Input;
        srTaskRuleDeviceId.DbType = DbType.Int64;
        srTaskRuleDeviceId.IsNullable = true;
        cmd.Parameters.Add(srTaskRuleDeviceId);

        var taskSetTemplateId = cmd.CreateParameter();
        taskSetTemplateId.ParameterName = "@4";
        taskSetTemplateId.Direction = ParameterDirection.Input;
        taskSetTemplateId.DbType = DbType.Int64;
        taskSetTemplateId.IsNullable = true;
        cmd.Parameters.Add(taskSetTemplateId);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SRTaskRuleDeviceTaskSetTemplate_DTO v)
        {
            // The local key and the DTO's Id go to separate columns, Id and SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], v.Id);
            BindSyncStatus(cmd.Parameters[2], v);
            // The first key points at the SRTaskRuleDevice link table, and the second at
            // TaskSetTemplate; each table name is passed to BindForeignKey with modelSet and
            // idSet.
            BindForeignKey(cmd.Parameters[3], "SrTaskRuleDeviceId", "SRTaskRuleDevice", v.SrTaskRuleDevice, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "TaskSetTemplateId", "TaskSetTemplate", v.TaskSetTemplate, modelSet, idSet);
        }
    }
}
