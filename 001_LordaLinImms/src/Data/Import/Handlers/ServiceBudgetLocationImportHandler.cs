/*
 * Writes ServiceBudgetLocation DTOs into the local ServiceBudgetLocation table; each row pairs a
 * LocationId with a ServiceBudgetId. CreateInsertCommand and CreateUpdateCommand attach the same
 * five positional parameters, and BindParameters fills them from one DTO. The SQL columns, the
 * parameter order and the indexes in BindParameters must stay in step.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class ServiceBudgetLocationImportHandler : SyncIdImportHandler
{
    internal ServiceBudgetLocationImportHandler()
        : base("ServiceBudgetLocation", [
            typeof(ServiceBudgetLocation_DTO)
        ])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE replaces a stored row with the same Id or other unique key instead of
        // failing.
        cmd.CommandText = "INSERT OR REPLACE INTO ServiceBudgetLocation (\"Id\", \"LocationId\", \"ServiceBudgetId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard makes this a no-op when LocationId, ServiceBudgetId, SyncId
        // and SyncStatus already equal @1..@4, with NULLs counted as equal. The Id in @0 is only
        // matched, never changed.
        cmd.CommandText = "UPDATE OR REPLACE ServiceBudgetLocation SET \"LocationId\" = @1, \"ServiceBudgetId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"LocationId\", \"ServiceBudgetId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// BindParameters sets these by index, so the order added here is the contract. Every parameter
    /// has an explicit DbType.
    /// </summary>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@0";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@1";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@2";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@3";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@4";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int32;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
    }

    /// <summary>
    /// Only a ServiceBudgetLocation_DTO is bound. Both link columns go through BindForeignKey with
    /// their target table names. The id argument becomes the key, while the DTO's own Id goes to
    /// SyncId.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is ServiceBudgetLocation_DTO obj)
        {
            BindId(cmd.Parameters[0], id);
            BindForeignKey(cmd.Parameters[1], "LocationId", "Location", obj.Location, modelSet, idSet);
            BindForeignKey(cmd.Parameters[2], "ServiceBudgetId", "ServiceBudget", obj.ServiceBudget, modelSet, idSet);
            BindSyncId(cmd.Parameters[3], obj.Id);
            BindSyncStatus(cmd.Parameters[4], obj);
        }
    }
}
