/*
 * Stores imported SRSubscriptionDevice_DTO records in SRSubscriptionDevice, where each row links
 * an SRSubscription to a Device. The base class obtains the insert and update commands through the
 * factories. It then hands each record to BindParameters, which fills the shared parameters @0 to
 * @4 by index.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionDeviceImportHandler : SyncIdImportHandler
{
    internal SRSubscriptionDeviceImportHandler() : base("SRSubscriptionDevice", [typeof(SRSubscriptionDevice_DTO)])
    { }

    protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE overwrites any row that already has this Id.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRSubscriptionDevice (""Id"", ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""DeviceId"") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS guard uses EXCEPT to compare the stored SyncId, SyncStatus, SubscriptionId
        // and DeviceId with @1..@4, counting NULL as equal to NULL. An identical row makes EXISTS
        // false, so the update skips it.
        cmd.CommandText = @"UPDATE OR REPLACE SRSubscriptionDevice SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""SubscriptionId"" = @3, ""DeviceId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""DeviceId"" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    /// <summary>
    /// Both commands depend on this exact order, since binding addresses cmd.Parameters[0] to [4].
    /// Id and SyncStatus are non-nullable; SyncId and both foreign keys are nullable.
    /// </summary>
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
        System.Data.Common.DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
    }

    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // If the model is of another type, the method returns with nothing bound.
        if (model is SRSubscriptionDevice_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            // The caller's id goes to the Id column, and the DTO's Id becomes SyncId.
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], "SubscriptionId", "SRSubscription", dto.Subscription, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "DeviceId", "Device", dto.Device, modelSet, idSet);
        }
    }
}
