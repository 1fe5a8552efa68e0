/*
 * Writes SRHistoryChoice_DTO records into the SRHistoryChoice table, building on UuidImportHandler
 * rather than SyncIdImportHandler. CreateInsertCommand and CreateUpdateCommand emit SQLite
 * statements that share one parameter list, @0 through @6. BindParameters fills those parameters
 * by index, with three foreign keys (history, attribute and choice value) and a Uuid string.
 * Renaming or reordering a column means changing both SQL strings, CreateCommandParameters and
 * BindParameters together.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRHistoryChoice table.
/// </summary>
internal sealed class SRHistoryChoiceImportHandler
    : UuidImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRHistoryChoiceImportHandler(
        )
        : base("SRHistoryChoice", new[] { typeof(Client.SRHistoryChoice_DTO) })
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
        // If a row with this Id already exists, INSERT OR REPLACE deletes it and inserts a new
        // one. Columns not listed would return to their defaults.
        result.CommandText = "INSERT OR REPLACE INTO SRHistoryChoice (\"Id\", \"HistoryId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\") " +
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
        // The row is rewritten only if EXCEPT finds a difference, with NULL matching NULL.
        // Example: stored ValueId 7 with @6 = 9 updates the row, while all-equal values affect
        // zero rows. OR REPLACE removes any row that clashes on a unique constraint.
        result.CommandText = "UPDATE OR REPLACE SRHistoryChoice SET \"HistoryId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"ValueId\" = @6 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"HistoryId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        // Each parameter is appended in @0..@6 order because BindParameters indexes cmd.Parameters
        // by position. @0 is the non-nullable Int64 key.
        DbParameter parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = System.Data.ParameterDirection.Input;
        parameter0.DbType = System.Data.DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);

        // HistoryId, SyncId, AttributeId and ValueId are all nullable Int64.
        DbParameter parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = System.Data.ParameterDirection.Input;
        parameter1.DbType = System.Data.DbType.Int64;
        parameter1.IsNullable = true;
        cmd.Parameters.Add(parameter1);

        DbParameter parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = System.Data.ParameterDirection.Input;
        parameter2.DbType = System.Data.DbType.Int64;
        parameter2.IsNullable = true;
        cmd.Parameters.Add(parameter2);

        // @3 is the only non-key parameter marked non-nullable; it is an Int32 holding the sync
        // status.
        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int32;
        parameter3.IsNullable = false;
        cmd.Parameters.Add(parameter3);

        DbParameter parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = System.Data.ParameterDirection.Input;
        parameter4.DbType = System.Data.DbType.Int64;
        parameter4.IsNullable = true;
        cmd.Parameters.Add(parameter4);

        // @5 has no DbType here; BindParameters binds it as a string for the Uuid column.
        DbParameter parameter5 = cmd.CreateParameter();
        parameter5.ParameterName = "@5";
        parameter5.Direction = System.Data.ParameterDirection.Input;
        parameter5.IsNullable = true;
        cmd.Parameters.Add(parameter5);

        DbParameter parameter6 = cmd.CreateParameter();
        parameter6.ParameterName = "@6";
        parameter6.Direction = System.Data.ParameterDirection.Input;
        parameter6.DbType = System.Data.DbType.Int64;
        parameter6.IsNullable = true;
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
        // A model of any other type returns without binding, so the parameters keep any earlier
        // values.
        if (model is not Client.SRHistoryChoice_DTO obj)
        {
            return;
        }

        // Index 0 takes the id argument, while the model's own Id is bound at index 2 as SyncId.
        BindId(cmd.Parameters[0]!, id);
        // Each BindForeignKey call gets the column name, the referenced table name, the related
        // model, and the modelSet and idSet maps.
        BindForeignKey(cmd.Parameters[1]!, "HistoryId", "SRHistory", obj.History, modelSet, idSet);
        BindSyncId(cmd.Parameters[2]!, obj.Id);
        BindSyncStatus(cmd.Parameters[3]!, obj);
        BindForeignKey(cmd.Parameters[4]!, "AttributeId", "EavAttribute", obj.Attribute, modelSet, idSet);
        BindValue(cmd.Parameters[5]!, "Uuid", typeof(string), obj.Uuid);
        BindForeignKey(cmd.Parameters[6]!, "ValueId", "AttributeChoice", obj.Value, modelSet, idSet);
    }
}
