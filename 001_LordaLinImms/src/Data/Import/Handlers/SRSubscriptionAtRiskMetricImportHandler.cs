/*
 * Writes imported SRSubscriptionAtRiskMetric_DTO records into the SRSubscriptionAtRiskMetric
 * table, pairing a row of SRSubscription with a row of BenchmarkTimeMetric. The base class
 * supplies a command factory for the insert and update commands and then binds each record through
 * BindParameters. Both commands use the same five positional parameters, @0 to @4.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionAtRiskMetricImportHandler : SyncIdImportHandler
{
    internal SRSubscriptionAtRiskMetricImportHandler() : base("SRSubscriptionAtRiskMetric", [typeof(SRSubscriptionAtRiskMetric_DTO)])
    { }

    protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // OR REPLACE turns a clash on an existing Id into a replacement of that row.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRSubscriptionAtRiskMetric (""Id"", ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""MetricId"") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS over SELECT ... EXCEPT SELECT keeps the update from rewriting an unchanged
        // row. If the stored SyncId, SyncStatus, SubscriptionId and MetricId equal @1..@4, with
        // NULL matching NULL, the subquery is empty and no row is touched.
        cmd.CommandText = @"UPDATE OR REPLACE SRSubscriptionAtRiskMetric SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""SubscriptionId"" = @3, ""MetricId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""SubscriptionId"", ""MetricId"" EXCEPT SELECT @1, @2, @3, @4)";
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
        System.Data.Common.DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
    }

    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Models of another type fall through without anything being bound.
        if (model is SRSubscriptionAtRiskMetric_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            // Both foreign keys are handed to the base class with the target table name, the DTO
            // reference, modelSet and idSet.
            BindForeignKey(cmd.Parameters[3], "SubscriptionId", "SRSubscription", dto.Subscription, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "MetricId", "BenchmarkTimeMetric", dto.Metric, modelSet, idSet);
        }
    }
}
