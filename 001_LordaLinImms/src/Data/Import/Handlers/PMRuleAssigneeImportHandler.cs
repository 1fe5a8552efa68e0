/*
 * Imports rule-assignee rows into PMRuleAssignee, each tying a user to a rule. Insert and update
 * share one five-slot layout that BindParameters fills by index from a PMRuleAssignee_DTO. The
 * caller's local id becomes Id, the DTO's Id becomes SyncId, and the user and rule references
 * become foreign keys.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class PMRuleAssigneeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Tells the base handler which table it writes and that PMRuleAssignee_DTO is its model type.
    /// </summary>
    internal PMRuleAssigneeImportHandler()
        : base(nameof(PMRuleAssignee), [typeof(PMRuleAssignee_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO PMRuleAssignee (\"Id\", \"SyncId\", \"SyncStatus\", \"UserId\", \"RuleId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Runs only when the stored SyncId, SyncStatus, UserId and RuleId, taken together, differ
        // from @1 to @4. Moving an assignee to another rule makes EXISTS true; re-sending the same
        // row makes it false.
        cmd.CommandText = "UPDATE OR REPLACE PMRuleAssignee SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"UserId\" = @3, \"RuleId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"UserId\", \"RuleId\" EXCEPT SELECT @1, @2, @3, @4)";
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
        if (model is PMRuleAssignee_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            // UserId points at the Person table, so the table name passed differs from the column
            // name.
            BindForeignKey(cmd.Parameters[3], nameof(PMRuleAssignee.UserId), nameof(Person), dto.User, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], nameof(PMRuleAssignee.RuleId), nameof(PMRule), dto.Rule, modelSet, idSet);
        }
    }
}
