/*
 * Writes imported PMPlan rows into the PMPlan table: contract, creation and update stamps with
 * their persons, day interval, description and name. The insert and the update that writes only on
 * change share eleven positional parameters built by CreateCommandParameters. BindParameters fills
 * them in that order from a PMPlan_DTO, sending plain fields through BindValue with their property
 * name and CLR type, and references through BindForeignKey with the target table name.
 */
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMPlanImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Names the PMPlan table and PMPlan_DTO as the only model type for the base handler.
    /// </summary>
    internal PMPlanImportHandler()
        : base(nameof(PMPlan), [typeof(PMPlan_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // If an incoming row collides with an existing key, OR REPLACE swaps the old row out
        // rather than raising a constraint error.
        cmd.CommandText = "INSERT OR REPLACE INTO PMPlan (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"Created\", \"CreatedById\", \"DaysInterval\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Writes only when at least one of the ten data columns differs from @1 to @10. Because
        // EXCEPT treats NULLs as equal, re-importing a plan whose Description is still NULL and
        // whose other fields are unchanged makes EXISTS false, and nothing is written.
        cmd.CommandText = "UPDATE OR REPLACE PMPlan SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"Created\" = @4, \"CreatedById\" = @5, \"DaysInterval\" = @6, \"Description\" = @7, \"Name\" = @8, \"Updated\" = @9, \"UpdatedById\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"Created\", \"CreatedById\", \"DaysInterval\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Slot order must stay aligned with both SQL strings and with the indexes in BindParameters,
    /// so a new column needs a parameter at the same position in all three.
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
        // Created here and Updated at @9 are typed as DateTime and may be null.
        p_4.DbType = DbType.DateTime;
        p_4.IsNullable = true;
        cmd.Parameters.Add(p_4);
        var p_5 = cmd.CreateParameter();
        p_5.ParameterName = "@5";
        p_5.Direction = ParameterDirection.Input;
        p_5.DbType = DbType.Int64;
        p_5.IsNullable = true;
        cmd.Parameters.Add(p_5);
        var p_6 = cmd.CreateParameter();
        p_6.ParameterName = "@6";
        p_6.Direction = ParameterDirection.Input;
        // DaysInterval is the only data column besides SyncStatus that is marked non-nullable,
        // matching the int type it is bound with.
        p_6.DbType = DbType.Int32;
        p_6.IsNullable = false;
        cmd.Parameters.Add(p_6);
        var p_7 = cmd.CreateParameter();
        p_7.ParameterName = "@7";
        p_7.Direction = ParameterDirection.Input;
        // No DbType is set for @7 and @8; they carry Description and Name, which BindParameters
        // binds as strings.
        p_7.IsNullable = true;
        cmd.Parameters.Add(p_7);
        var p_8 = cmd.CreateParameter();
        p_8.ParameterName = "@8";
        p_8.Direction = ParameterDirection.Input;
        p_8.IsNullable = true;
        cmd.Parameters.Add(p_8);
        var p_9 = cmd.CreateParameter();
        p_9.ParameterName = "@9";
        p_9.Direction = ParameterDirection.Input;
        p_9.DbType = DbType.DateTime;
        p_9.IsNullable = true;
        cmd.Parameters.Add(p_9);
        var p_10 = cmd.CreateParameter();
        p_10.ParameterName = "@10";
        p_10.Direction = ParameterDirection.Input;
        p_10.DbType = DbType.Int64;
        p_10.IsNullable = true;
        cmd.Parameters.Add(p_10);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is PMPlan_DTO dto)
        {
            // The caller's local id keys the row, while the DTO's Id is kept separately as SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], nameof(PMPlan.ContractId), nameof(Contract), dto.Contract, modelSet, idSet);
            BindValue(cmd.Parameters[4], nameof(PMPlan.Created), typeof(DateTime?), dto.Created);
            // CreatedBy and UpdatedBy both point at Person, so the same target table name is
            // passed for @5 and @10.
            BindForeignKey(cmd.Parameters[5], nameof(PMPlan.CreatedById), nameof(Person), dto.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[6], nameof(PMPlan.DaysInterval), typeof(int), dto.DaysInterval);
            BindValue(cmd.Parameters[7], nameof(PMPlan.Description), typeof(string), dto.Description);
            BindValue(cmd.Parameters[8], nameof(PMPlan.Name), typeof(string), dto.Name);
            BindValue(cmd.Parameters[9], nameof(PMPlan.Updated), typeof(DateTime?), dto.Updated);
            BindForeignKey(cmd.Parameters[10], nameof(PMPlan.UpdatedById), nameof(Person), dto.UpdatedBy, modelSet, idSet);
        }
    }
}
