using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRDefaultNotificationState table.
/// </summary>
internal sealed class SRDefaultNotificationStateImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRDefaultNotificationStateImportHandler(
        )
        : base("SRDefaultNotificationState", new[] { typeof(Client.SRDefaultNotificationState_DTO) })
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
        // Columns map to @0 to @4 in the order parameters are created and bound below.
        result.CommandText = "INSERT OR REPLACE INTO SRDefaultNotificationState (\"Id\", \"SyncId\", \"SyncStatus\", \"NotificationId\", \"StateId\") " +
            "VALUES(@0, @1, @2, @3, @4)";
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
        // The update runs only when EXCEPT finds a column whose stored value differs from the
        // bound one.
        result.CommandText = "UPDATE OR REPLACE SRDefaultNotificationState SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"NotificationId\" = @3, \"StateId\" = @4 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"NotificationId\", \"StateId\" EXCEPT SELECT @1, @2, @3, @4)";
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

        // Both foreign keys, @3 and @4, are nullable, so either link may be missing.
        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int64;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);

        DbParameter parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = System.Data.ParameterDirection.Input;
        parameter4.DbType = System.Data.DbType.Int64;
        parameter4.IsNullable = true;
        cmd.Parameters.Add(parameter4);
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
        // A model of another type returns with nothing bound.
        if (model is not Client.SRDefaultNotificationState_DTO obj)
        {
            return;
        }

        // Index order must follow the column order in the command texts.
        BindId(cmd.Parameters[0]!, id);
        BindSyncId(cmd.Parameters[1]!, obj.Id);
        BindSyncStatus(cmd.Parameters[2]!, obj);
        // Notification resolves through SRDefaultNotification and State through EntityState.
        BindForeignKey(cmd.Parameters[3]!, "NotificationId", "SRDefaultNotification", obj.Notification, modelSet, idSet);
        BindForeignKey(cmd.Parameters[4]!, "StateId", "EntityState", obj.State, modelSet, idSet);
    }
}
