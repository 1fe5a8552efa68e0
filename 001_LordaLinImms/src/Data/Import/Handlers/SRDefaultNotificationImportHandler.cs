using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRDefaultNotification table.
/// </summary>
internal sealed class SRDefaultNotificationImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRDefaultNotificationImportHandler(
        )
        : base("SRDefaultNotification", new[] { typeof(Client.SRDefaultNotification_DTO) })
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
        // Columns map to @0 to @3 in the order parameters are created and bound.
        result.CommandText = "INSERT OR REPLACE INTO SRDefaultNotification (\"Id\", \"SyncId\", \"SyncStatus\", \"UserId\") " +
            "VALUES(@0, @1, @2, @3)";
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
        // Only rows whose SyncId, SyncStatus or UserId differ from the new values are rewritten.
        result.CommandText = "UPDATE OR REPLACE SRDefaultNotification SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"UserId\" = @3 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"UserId\" EXCEPT SELECT @1, @2, @3)";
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
        DbParameter parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = System.Data.ParameterDirection.Input;
        parameter0.DbType = System.Data.DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);

        DbParameter parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = System.Data.ParameterDirection.Input;
        parameter1.DbType = System.Data.DbType.Int64;
        parameter1.IsNullable = true;
        cmd.Parameters.Add(parameter1);

        DbParameter parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = System.Data.ParameterDirection.Input;
        parameter2.DbType = System.Data.DbType.Int32;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);

        // UserId is nullable, so a notification may have no linked person.
        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int64;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);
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
        // Other model types are ignored and leave the command unbound.
        if (model is not Client.SRDefaultNotification_DTO obj)
        {
            return;
        }

        // Parameter indexes must follow the column order in both command texts.
        BindId(cmd.Parameters[0]!, id);
        BindSyncId(cmd.Parameters[1]!, obj.Id);
        BindSyncStatus(cmd.Parameters[2]!, obj);
        // User is resolved against the Person table to get the local foreign key.
        BindForeignKey(cmd.Parameters[3]!, "UserId", "Person", obj.User, modelSet, idSet);
    }
}
