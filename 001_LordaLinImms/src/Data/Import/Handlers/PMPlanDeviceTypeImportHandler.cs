/*
 * Stores imported plan-to-device-type links in PMPlanDeviceType. One command inserts or replaces a
 * row, and the other rewrites an existing row, found by local Id, only when its data has changed.
 * A shared five-slot parameter layout lets BindParameters fill either command by position from a
 * PMPlanDeviceType_DTO.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMPlanDeviceTypeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the base handler the table name and the single DTO type this handler binds.
    /// </summary>
    internal PMPlanDeviceTypeImportHandler()
        : base(nameof(PMPlanDeviceType), [typeof(PMPlanDeviceType_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO PMPlanDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"PlanId\", \"DeviceTypeId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The row is matched by local Id @0. The EXISTS clause compares stored SyncId, SyncStatus,
        // PlanId and DeviceTypeId with @1 to @4 as one tuple, so an import that repeats identical
        // values leaves the row unwritten.
        cmd.CommandText = "UPDATE OR REPLACE PMPlanDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"PlanId\" = @3, \"DeviceTypeId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"PlanId\", \"DeviceTypeId\" EXCEPT SELECT @1, @2, @3, @4)";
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
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Any other model type falls through and leaves every parameter unbound.
        if (model is PMPlanDeviceType_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's Id is stored as SyncId, kept apart from the local id bound to @0 just
            // above.
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], nameof(PMPlanDeviceType.PlanId), nameof(PMPlan), dto.Plan, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], nameof(PMPlanDeviceType.DeviceTypeId), nameof(DeviceType), dto.DeviceType, modelSet, idSet);
        }
    }
}
