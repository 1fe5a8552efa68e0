/*
 * Writes SRCategoryStateFieldBehavior_DTO records into the SRCategoryStateFieldBehavior table
 * using SQLite insert and update commands. The two command builders share one parameter list from
 * CreateCommandParameters, and BindParameters fills that list by position. The SQL column order,
 * the parameter order and the bind calls must therefore stay aligned.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRCategoryStateFieldBehavior table.
/// </summary>
internal sealed class SRCategoryStateFieldBehaviorImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRCategoryStateFieldBehaviorImportHandler(
        )
        : base("SRCategoryStateFieldBehavior", new[] { typeof(Client.SRCategoryStateFieldBehavior_DTO) })
    {
    }

    /// <summary>
    /// Create an SQL insert record command.
    /// </summary>
    /// <remarks>
    /// Use INSERT OR REPLACE SQL command so that the Create function does both create and update operations based on primary key value.
    /// </remarks>
    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory
        )
    {
        DbCommand result = dbCommandFactory();
        // Columns follow @0–@6 order. If a row with the same Id exists, SQLite deletes it and
        // inserts this one, so any column missing from this list falls back to its default.
        result.CommandText = "INSERT OR REPLACE INTO SRCategoryStateFieldBehavior (\"Id\", \"Behavior\", \"Field\", \"StateId\", \"StateMachineLinkId\", \"SyncId\", \"SyncStatus\") " +
            "VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(result);
        return result;
    }

    /// <summary>
    /// Create an SQL update record command.
    /// </summary>
    /// <remarks>
    /// Use UPDATE OR REPLACE SQL command so that a record is only updated when one of its values differs.
    /// </remarks>
    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory
        )
    {
        DbCommand result = dbCommandFactory();
        // EXISTS is true only when the row's current values differ from the new ones in at least
        // one column. EXCEPT treats NULLs as equal, so a NULL SyncId bound over a NULL SyncId
        // counts as unchanged. Example: stored SyncStatus 0 and @6 = 1 updates the row, while
        // identical values affect zero rows. OR REPLACE settles a unique-constraint clash by
        // removing the conflicting row.
        result.CommandText = "UPDATE OR REPLACE SRCategoryStateFieldBehavior SET \"Behavior\" = @1, \"Field\" = @2, \"StateId\" = @3, \"StateMachineLinkId\" = @4, \"SyncId\" = @5, \"SyncStatus\" = @6 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"Behavior\", \"Field\", \"StateId\", \"StateMachineLinkId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(result);
        return result;
    }

    /// <summary>
    /// Creates parameter objects for parameters in create/update commands.
    /// </summary>
    private static void CreateCommandParameters(
        DbCommand cmd
        )
    {
        // The parameters are added in @0..@6 order because BindParameters reaches them by index,
        // not by name.
        DbParameter parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = System.Data.ParameterDirection.Input;
        parameter0.DbType = System.Data.DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);

        // @1 and @2 get no DbType here, unlike the key, foreign-key and status parameters.
        DbParameter parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = System.Data.ParameterDirection.Input;
        parameter1.IsNullable = false;
        cmd.Parameters.Add(parameter1);

        DbParameter parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = System.Data.ParameterDirection.Input;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);

        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int64;
        parameter3.IsNullable = false;
        cmd.Parameters.Add(parameter3);

        DbParameter parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = System.Data.ParameterDirection.Input;
        parameter4.DbType = System.Data.DbType.Int64;
        parameter4.IsNullable = false;
        cmd.Parameters.Add(parameter4);

        // @5 is the only nullable parameter in this command; it takes the model's own Id as
        // SyncId.
        DbParameter parameter5 = cmd.CreateParameter();
        parameter5.ParameterName = "@5";
        parameter5.Direction = System.Data.ParameterDirection.Input;
        parameter5.DbType = System.Data.DbType.Int64;
        parameter5.IsNullable = true;
        cmd.Parameters.Add(parameter5);

        // @6 is Int32 and holds the value set by BindSyncStatus.
        DbParameter parameter6 = cmd.CreateParameter();
        parameter6.ParameterName = "@6";
        parameter6.Direction = System.Data.ParameterDirection.Input;
        parameter6.DbType = System.Data.DbType.Int32;
        parameter6.IsNullable = false;
        cmd.Parameters.Add(parameter6);
    }

    /// <summary>
    /// Binds values to create/update command text parameters.
    /// </summary>
    protected override void BindParameters(
        DbCommand cmd,
        long id,
        Client.IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet
        )
    {
        // A model of any other type returns early and leaves the parameters holding whatever they
        // had before.
        if (model is not Client.SRCategoryStateFieldBehavior_DTO obj)
        {
            return;
        }

        // The Id column takes the id argument, while the model's own Id goes to SyncId at index 5.
        BindId(cmd.Parameters[0]!, id);
        BindValue(cmd.Parameters[1]!, "Behavior", typeof(LordaLin.Imms.Client.FieldBehavior?), obj.Behavior);
        BindValue(cmd.Parameters[2]!, "Field", typeof(LordaLin.Imms.Client.SRField?), obj.Field);
        // A foreign key is bound from the referenced model object, together with the target table
        // name and the modelSet and idSet maps.
        BindForeignKey(cmd.Parameters[3]!, "StateId", "EntityState", obj.State, modelSet, idSet);
        BindForeignKey(cmd.Parameters[4]!, "StateMachineLinkId", "SRStateMachineLink", obj.StateMachineLink, modelSet, idSet);
        BindSyncId(cmd.Parameters[5]!, obj.Id);
        BindSyncStatus(cmd.Parameters[6]!, obj);
    }
}
