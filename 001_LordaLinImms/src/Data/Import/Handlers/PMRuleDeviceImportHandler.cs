/*
 * Imports rule-device rows into PMRuleDevice, each linking a rule, a work form and a device. The
 * insert-or-replace command and the update that writes only on change share six positional
 * parameters. BindParameters fills them by index from a PMRuleDevice_DTO: the local id, the DTO's
 * Id as SyncId, the sync status and three foreign keys.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMRuleDeviceImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the table name and PMRuleDevice_DTO, the only model type handled, to the base
    /// handler.
    /// </summary>
    internal PMRuleDeviceImportHandler()
        : base(nameof(PMRuleDevice), [typeof(PMRuleDevice_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // OR REPLACE lets an incoming row displace an existing row with a clashing key instead of
        // stopping the insert.
        cmd.CommandText = "INSERT OR REPLACE INTO PMRuleDevice (\"Id\", \"SyncId\", \"SyncStatus\", \"RuleId\", \"WorkFormId\", \"DeviceId\") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXCEPT compares five stored values with @1 to @5 as one tuple. For example, stored
        // RuleId 3, WorkFormId NULL, DeviceId 8 against incoming 3, NULL, 8 gives EXISTS false and
        // no write, while a WorkFormId of 4 updates the row.
        cmd.CommandText = "UPDATE OR REPLACE PMRuleDevice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"RuleId\" = @3, \"WorkFormId\" = @4, \"DeviceId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"RuleId\", \"WorkFormId\", \"DeviceId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p_0 = cmd.CreateParameter();
        p_0.ParameterName = "@0";
        p_0.Direction = ParameterDirection.Input;
        p_0.DbType = DbType.Int64;
        p_0.IsNullable = false;
        cmd.Parameters.Add(p_0);
        var p_1 = cmd.CreateParameter();
        p_1.ParameterName = "@1";
        p_1.Direction = ParameterDirection.Input;
        p_1.DbType = DbType.Int64;
        p_1.IsNullable = true;
        cmd.Parameters.Add(p_1);
        var p_2 = cmd.CreateParameter();
        p_2.ParameterName = "@2";
        p_2.Direction = ParameterDirection.Input;
        p_2.DbType = DbType.Int32;
        p_2.IsNullable = false;
        cmd.Parameters.Add(p_2);
        var p_3 = cmd.CreateParameter();
        p_3.ParameterName = "@3";
        p_3.Direction = ParameterDirection.Input;
        p_3.DbType = DbType.Int64;
        p_3.IsNullable = true;
        cmd.Parameters.Add(p_3);
        var p_4 = cmd.CreateParameter();
        p_4.ParameterName = "@4";
        p_4.Direction = ParameterDirection.Input;
        p_4.DbType = DbType.Int64;
        p_4.IsNullable = true;
        cmd.Parameters.Add(p_4);
        var p_5 = cmd.CreateParameter();
        p_5.ParameterName = "@5";
        p_5.Direction = ParameterDirection.Input;
        p_5.DbType = DbType.Int64;
        p_5.IsNullable = true;
        cmd.Parameters.Add(p_5);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // A model of another type leaves the six parameters unbound.
        if (model is PMRuleDevice_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], nameof(PMRuleDevice.RuleId), nameof(PMRule), dto.Rule, modelSet, idSet);
            // WorkFormId refers to the WorkForm table, and DeviceId on the next line refers to
            // Device.
            BindForeignKey(cmd.Parameters[4], nameof(PMRuleDevice.WorkFormId), nameof(WorkForm), dto.WorkForm, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], nameof(PMRuleDevice.DeviceId), nameof(Device), dto.Device, modelSet, idSet);
        }
    }
}
