/*
 * Imports plan-to-work-form links into PMPlanWorkForm through an insert-or-replace command and an
 * update that writes only on change. Both commands are given the same five parameters.
 * BindParameters fills them by index from a PMPlanWorkForm_DTO, putting the caller's local id in
 * Id and the DTO's Id in SyncId.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMPlanWorkFormImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Hands the base handler the table name and PMPlanWorkForm_DTO as the model type to bind.
    /// </summary>
    internal PMPlanWorkFormImportHandler()
        : base(nameof(PMPlanWorkForm), [typeof(PMPlanWorkForm_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // A key clash replaces the existing row rather than failing.
        cmd.CommandText = "INSERT OR REPLACE INTO PMPlanWorkForm (\"Id\", \"SyncId\", \"SyncStatus\", \"PlanId\", \"FormId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The row with local Id @0 is rewritten only when its stored values differ from @1 to @4
        // under EXCEPT, where NULL matches NULL; an unchanged FormId and PlanId with the same sync
        // data writes nothing.
        cmd.CommandText = "UPDATE OR REPLACE PMPlanWorkForm SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"PlanId\" = @3, \"FormId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"PlanId\", \"FormId\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Adds the slots in the column order the SQL and BindParameters both rely on.
    /// </summary>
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
        if (model is PMPlanWorkForm_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], nameof(PMPlanWorkForm.PlanId), nameof(PMPlan), dto.Plan, modelSet, idSet);
            // The column is FormId but the referenced table is WorkForm, so the two names passed
            // here differ.
            BindForeignKey(cmd.Parameters[4], nameof(PMPlanWorkForm.FormId), nameof(WorkForm), dto.Form, modelSet, idSet);
        }
    }
}
