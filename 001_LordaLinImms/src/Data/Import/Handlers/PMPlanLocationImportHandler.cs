/*
 * Saves imported plan-to-location links in PMPlanLocation. Each row is either inserted or
 * replaced, or updated by local Id when the incoming data differs. Insert and update share the
 * same parameter order, so BindParameters can fill @0 to @4 by index whichever command it
 * receives.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMPlanLocationImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Supplies the base handler with the table name and PMPlanLocation_DTO as its one accepted
    /// model type.
    /// </summary>
    internal PMPlanLocationImportHandler()
        : base(nameof(PMPlanLocation), [typeof(PMPlanLocation_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO PMPlanLocation (\"Id\", \"SyncId\", \"SyncStatus\", \"PlanId\", \"LocationId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Keys on Id @0 and writes only if the stored SyncId, SyncStatus, PlanId and LocationId
        // are not the same tuple as @1 to @4. A changed LocationId makes EXISTS true; a repeat of
        // identical values makes it false.
        cmd.CommandText = "UPDATE OR REPLACE PMPlanLocation SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"PlanId\" = @3, \"LocationId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"PlanId\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4)";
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
        if (model is PMPlanLocation_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            // Each reference goes to BindForeignKey with its column name, the table it points to
            // and the model and id maps.
            BindForeignKey(cmd.Parameters[3], nameof(PMPlanLocation.PlanId), nameof(PMPlan), dto.Plan, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], nameof(PMPlanLocation.LocationId), nameof(Location), dto.Location, modelSet, idSet);
        }
    }
}
