using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Database operations for the SRDefaultNotificationStateReason table.
/// </summary>
internal sealed class SRDefaultNotificationStateReasonImportHandler
    : SyncIdImportHandler
{
    /// <summary>
    /// Constructor.
    /// </summary>
    internal SRDefaultNotificationStateReasonImportHandler(
        )
        : base("SRDefaultNotificationStateReason", new[] { typeof(Client.SRDefaultNotificationStateReason_DTO) })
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
        // Columns map to @0 to @4 in the order the parameters are added and bound.
        result.CommandText = "INSERT OR REPLACE INTO SRDefaultNotificationStateReason (\"Id\", \"SyncId\", \"SyncStatus\", \"NotificationId\", \"ReasonId\") " +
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
        // The row is rewritten only when EXCEPT finds some column that differs from the new
        // values.
        result.CommandText = "UPDATE OR REPLACE SRDefaultNotificationStateReason SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"NotificationId\" = @3, \"ReasonId\" = @4 " +
            "WHERE Id = @0 " +
            "AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"NotificationId\", \"ReasonId\" EXCEPT SELECT @1, @2, @3, @4)";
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

        DbParameter parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = System.Data.ParameterDirection.Input;
        parameter3.DbType = System.Data.DbType.Int64;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);

        // ReasonId is nullable, so a row may have no linked reason.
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
        // Other model types are ignored and leave the command unbound.
        if (model is not Client.SRDefaultNotificationStateReason_DTO obj)
        {
            return;
        }

        // Parameter positions here must match the column order of both command texts.
        BindId(cmd.Parameters[0]!, id);
        BindSyncId(cmd.Parameters[1]!, obj.Id);
        BindSyncStatus(cmd.Parameters[2]!, obj);
        BindForeignKey(cmd.Parameters[3]!, "NotificationId", "SRDefaultNotification", obj.Notification, modelSet, idSet);
        // Reason resolves through the StateReason table to a local id.
        BindForeignKey(cmd.Parameters[4]!, "ReasonId", "StateReason", obj.Reason, modelSet, idSet);
    }
}
