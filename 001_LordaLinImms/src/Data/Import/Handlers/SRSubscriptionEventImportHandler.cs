/*
 * Writes imported SRSubscriptionEvent_DTO records into the SRSubscriptionEvent table, where each
 * row refers to an SRSubscription and carries an EventType value. The insert and update commands
 * share the positional parameters @0 to @4 from CreateCommandParameters. BindParameters fills them
 * by index for each record.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionEventImportHandler : SyncIdImportHandler
{
    internal SRSubscriptionEventImportHandler() : base("SRSubscriptionEvent", [typeof(SRSubscriptionEvent_DTO)])
    { }

    protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // OR REPLACE makes an insert whose Id is already in the table replace that row.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRSubscriptionEvent (""Id"", ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""EventType"") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Unchanged rows are left alone. EXCEPT removes the parameter tuple from the stored one,
        // treating NULLs as equal, so if SyncId, SyncStatus, SubscriptionId and EventType all
        // match, EXISTS is false and nothing updates.
        cmd.CommandText = @"UPDATE OR REPLACE SRSubscriptionEvent SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""SubscriptionId"" = @3, ""EventType"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""EventType"" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    private static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
    {
        System.Data.Common.DbParameter p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        System.Data.Common.DbParameter p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        System.Data.Common.DbParameter p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = System.Data.ParameterDirection.Input;
        p2.DbType = System.Data.DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        System.Data.Common.DbParameter p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.DbType = System.Data.DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        // Unlike the other slots, @4 has no DbType set here; it carries the EventType string,
        // which is bound as a value rather than as a foreign key.
        System.Data.Common.DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
    }

    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Other model types are skipped without binding.
        if (model is SRSubscriptionEvent_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], "SubscriptionId", "SRSubscription", dto.Subscription, modelSet, idSet);
            // EventType goes through BindValue with its column name and the declared type string,
            // instead of through BindForeignKey.
            BindValue(cmd.Parameters[4], "EventType", typeof(string), dto.EventType);
        }
    }
}
