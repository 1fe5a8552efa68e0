/*
 * Turns PMRuleDeviceType DTOs into rows of the local PMRuleDeviceType table, which holds three
 * references: to a rule, a work form and a device type. The insert and update commands share six
 * positional parameters, each set created once per command and filled per record by BindParameters
 * through its index. The column lists, the parameter list and the binding calls therefore have to
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMRuleDeviceTypeImportHandler : SyncIdImportHandler
{
    internal PMRuleDeviceTypeImportHandler() : base("PMRuleDeviceType", typeof(PMRuleDeviceType_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE deletes and rewrites a row whose key is already present instead of
        // failing.
        cmd.CommandText = "INSERT OR REPLACE INTO PMRuleDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"RuleId\", \"WorkFormId\", \"DeviceTypeId\") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update writes only when some column differs from the bound values. An identical row
        // is removed by the EXCEPT, so EXISTS then finds nothing, and NULL counts as equal to NULL
        // in that comparison.
        cmd.CommandText = "UPDATE OR REPLACE PMRuleDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"RuleId\" = @3, \"WorkFormId\" = @4, \"DeviceTypeId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"RuleId\", \"WorkFormId\", \"DeviceTypeId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.DbType = System.Data.DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = System.Data.ParameterDirection.Input;
        p5.DbType = System.Data.DbType.Int64;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var rec = model as PMRuleDeviceType_DTO;
        // Models of other types are skipped with nothing bound.
        if (rec == null)
            return;

        BindId(cmd.Parameters[0], id);
        // SyncId takes the DTO's Id, while the local row id arrives separately as id.
        BindSyncId(cmd.Parameters[1], rec.Id);
        BindSyncStatus(cmd.Parameters[2], rec);
        // Each reference is passed with its column name and the referenced table's name so the
        // base class can resolve it against the model set and the id maps.
        BindForeignKey(cmd.Parameters[3], "RuleId", "PMRule", rec.Rule, modelSet, idSet);
        BindForeignKey(cmd.Parameters[4], "WorkFormId", "WorkForm", rec.WorkForm, modelSet, idSet);
        BindForeignKey(cmd.Parameters[5], "DeviceTypeId", "DeviceType", rec.DeviceType, modelSet, idSet);
    }
}
