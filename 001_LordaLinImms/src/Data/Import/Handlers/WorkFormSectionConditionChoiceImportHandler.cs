using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Provides import support for <see cref="WorkFormSectionConditionChoice_DTO"/> instances.
/// </summary>
internal sealed class WorkFormSectionConditionChoiceImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkFormSectionConditionChoiceImportHandler"/> class.
    /// </summary>
    internal WorkFormSectionConditionChoiceImportHandler()
        : base(
            nameof(WorkFormSectionConditionChoice),
            typeof(WorkFormSectionConditionChoice_DTO))
    { }

    /// <summary>
    /// Creates and returns the insert command for this <see cref="DbCommand"/>.
    /// </summary>
    /// <param name="dbCommandFactory">The command factory.</param>
    /// <returns>A command.</returns>
    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory)
    {
        // This is a link row between a choice and a section condition, with sync columns.
        DbCommand cmd
            = dbCommandFactory();

        // INSERT OR REPLACE replaces any existing row that clashes on Id or a unique key instead
        // of failing.
        cmd.CommandText
            = "INSERT OR REPLACE INTO WorkFormSectionConditionChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"ChoiceId\", \"ConditionId\") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    /// <summary>
    /// Creates and returns the update command for this <see cref="DbCommand"/>.
    /// </summary>
    /// <param name="dbCommandFactory">The command factory.</param>
    /// <returns>A command.</returns>
    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd
            = dbCommandFactory();

        // The row is written only when the sync fields or either link differ, with NULLs compared
        // as equal; an unchanged link affects zero rows.
        cmd.CommandText
            = "UPDATE OR REPLACE WorkFormSectionConditionChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ChoiceId\" = @3, \"ConditionId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ChoiceId\", \"ConditionId\" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter idParameter1
            = cmd.CreateParameter();

        // The local Id is never NULL; both foreign keys and the sync id may be.
        idParameter1.ParameterName = "@0";
        idParameter1.Direction = ParameterDirection.Input;
        idParameter1.DbType = DbType.Int64;
        idParameter1.IsNullable = false;

        cmd.Parameters.Add(idParameter1);

        DbParameter syncIdParameter
            = cmd.CreateParameter();

        syncIdParameter.ParameterName = "@1";
        syncIdParameter.Direction = ParameterDirection.Input;
        syncIdParameter.DbType = DbType.Int64;
        syncIdParameter.IsNullable = true;

        cmd.Parameters.Add(syncIdParameter);

        DbParameter syncStatusParameter
            = cmd.CreateParameter();

        syncStatusParameter.ParameterName = "@2";
        syncStatusParameter.Direction = ParameterDirection.Input;
        syncStatusParameter.DbType = DbType.Int32;
        syncStatusParameter.IsNullable = false;

        cmd.Parameters.Add(syncStatusParameter);

        DbParameter choiceIdParameter
            = cmd.CreateParameter();

        choiceIdParameter.ParameterName = "@3";
        choiceIdParameter.Direction = ParameterDirection.Input;
        choiceIdParameter.DbType = DbType.Int64;
        choiceIdParameter.IsNullable = true;

        cmd.Parameters.Add(choiceIdParameter);

        DbParameter conditionIdParameter
            = cmd.CreateParameter();

        conditionIdParameter.ParameterName = "@4";
        conditionIdParameter.Direction = ParameterDirection.Input;
        conditionIdParameter.DbType = DbType.Int64;
        conditionIdParameter.IsNullable = true;

        cmd.Parameters.Add(conditionIdParameter);
    }

    /// <summary>
    /// Binds given <paramref name="model"/> values to given
    /// <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The command.</param>
    /// <param name="id">The local ID to bind.</param>
    /// <param name="model">The model to use.</param>
    /// <param name="modelSet">The model set.</param>
    /// <param name="idSet">The set of ID maps, by table name.</param>
    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Models of other types bind nothing.
        if (model is WorkFormSectionConditionChoice_DTO dto)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);

            // Both ends are resolved through the id maps. A choice or condition with no local
            // mapping cannot be linked by its local id.
            BindForeignKey(cmd.Parameters[3], nameof(WorkFormSectionConditionChoice.ChoiceId), nameof(AttributeChoice), dto.Choice, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], nameof(WorkFormSectionConditionChoice.ConditionId), nameof(WorkFormSectionCondition), dto.Condition, modelSet, idSet);
        }
    }
}
