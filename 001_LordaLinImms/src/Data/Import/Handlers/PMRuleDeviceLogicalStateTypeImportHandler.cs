/*
 * Turns PMRuleDeviceLogicalStateType DTOs into rows of the local PMRuleDeviceLogicalStateType
 * table. The insert and update commands share the same five positional parameters, and
 * BindParameters fills them for each record by index. The command text, the parameter list and the
 * binding order therefore have to stay in step. The Bind helpers come from SyncIdImportHandler.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMRuleDeviceLogicalStateTypeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Registers the table name and the DTO type the base class works with.
    /// </summary>
    internal PMRuleDeviceLogicalStateTypeImportHandler() : base("PMRuleDeviceLogicalStateType", typeof(PMRuleDeviceLogicalStateType_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // With INSERT OR REPLACE, a row whose key is already present is deleted and written again
        // instead of failing the insert.
        cmd.CommandText = "INSERT OR REPLACE INTO PMRuleDeviceLogicalStateType (\"Id\", \"SyncId\", \"SyncStatus\", \"LogicalStateType\", \"RuleId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT test lets the update run only when some stored column differs from
        // the bound values, with NULL counting as equal to NULL. For example, stored and bound
        // (sync 5, status 1, null, rule 7) writes nothing, while a bound rule 8 lets the update
        // through.
        cmd.CommandText = "UPDATE OR REPLACE PMRuleDeviceLogicalStateType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"LogicalStateType\" = @3, \"RuleId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"LogicalStateType\", \"RuleId\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = System.Data.ParameterDirection.Input;
        p2.DbType = System.Data.DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        // @3 gets no DbType, so its type is left to the enum value bound into it.
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var rec = model as PMRuleDeviceLogicalStateType_DTO;
        // Any other model type returns without binding a parameter.
        if (rec == null)
            return;

        // @0 takes the local id argument, while the DTO's Id goes to SyncId.
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], rec.Id);
        BindSyncStatus(cmd.Parameters[2], rec);
        BindValue(cmd.Parameters[3], "LogicalStateType", typeof(DeviceLogicalStateType?), rec.LogicalStateType);
        BindForeignKey(cmd.Parameters[4], "RuleId", "PMRule", rec.Rule, modelSet, idSet);
    }
}
