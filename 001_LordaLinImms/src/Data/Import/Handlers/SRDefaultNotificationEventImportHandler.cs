using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRDefaultNotificationEvent table.
/// </summary>
internal sealed class SRDefaultNotificationEventImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRDefaultNotificationEventImportHandler(
        )
        : base("SRDefaultNotificationEvent", new[] { typeof(Client.SRDefaultNotificationEvent_DTO) })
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
        // Here SyncId and SyncStatus come right after Id, so parameter positions differ from the
        // earlier handlers.
        result.CommandText = "INSERT OR REPLACE INTO SRDefaultNotificationEvent (\"Id\", \"SyncId\", \"SyncStatus\", \"Event\", \"NotificationId\") " +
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
        // The row is rewritten only when EXCEPT finds at least one column differing from the new
        // values.
        result.CommandText = "UPDATE OR REPLACE SRDefaultNotificationEvent SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Event\" = @3, \"NotificationId\" = @4 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Event\", \"NotificationId\" EXCEPT SELECT @1, @2, @3, @4)";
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

        // @3 has no DbType, so the string Event value sets its storage type when bound.
        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);

        // NotificationId may be null, so an event need not point at a notification.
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
        // A model of any other type returns without binding anything.
        if (model is not Client.SRDefaultNotificationEvent_DTO obj)
        {
            return;
        }

        // Binding order follows the column order in the command text, where sync fields precede
        // Event.
        BindId(cmd.Parameters[0]!, id);
        BindSyncId(cmd.Parameters[1]!, obj.Id);
        BindSyncStatus(cmd.Parameters[2]!, obj);
        BindValue(cmd.Parameters[3]!, "Event", typeof(string), obj.Event);
        // Notification is resolved against the SRDefaultNotification table, which has its own
        // handler.
        BindForeignKey(cmd.Parameters[4]!, "NotificationId", "SRDefaultNotification", obj.Notification, modelSet, idSet);
    }
}
