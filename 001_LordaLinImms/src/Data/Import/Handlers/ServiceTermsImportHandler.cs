/*
 * Writes service-terms DTOs of three kinds into the single ServiceTerms table and tells them apart
 * by the DTYPE column. ContractId and PriorityId belong to one kind each but live in the shared
 * table, and they stay null unless that kind fills them. CreateInsertCommand and
 * CreateUpdateCommand attach the same twelve positional parameters, which BindParameters fills by
 * index from one DTO.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class ServiceTermsImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// These are the three DTO types BindParameters checks for, all stored in the ServiceTerms
    /// table.
    /// </summary>
    internal ServiceTermsImportHandler()
        : base("ServiceTerms", [
            typeof(ContractServiceTerms_DTO),
            typeof(PriorityServiceTerms_DTO),
            typeof(ServiceTerms_DTO)
        ])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE swaps in the incoming row when its Id or another unique key is already
        // stored; positions @0..@11 follow the column list exactly.
        cmd.CommandText = "INSERT OR REPLACE INTO ServiceTerms (\"Id\", \"SyncId\", \"SyncStatus\", \"InitialTripCost_Amount\", \"InitialTripCost_Currency\", \"EstimatedCost_Amount\", \"EstimatedCost_Currency\", \"PaymentTermsId\", \"PriceMultiplier\", \"DTYPE\", \"ContractId\", \"PriorityId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update runs only if some column differs from @1..@11, because only then does EXCEPT
        // leave a row. NULLs compare equal there, so a null PriceMultiplier over a stored NULL
        // counts as no change. Id stays fixed.
        cmd.CommandText = "UPDATE OR REPLACE ServiceTerms SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"InitialTripCost_Amount\" = @3, \"InitialTripCost_Currency\" = @4, \"EstimatedCost_Amount\" = @5, \"EstimatedCost_Currency\" = @6, \"PaymentTermsId\" = @7, \"PriceMultiplier\" = @8, \"DTYPE\" = @9, \"ContractId\" = @10, \"PriorityId\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"InitialTripCost_Amount\", \"InitialTripCost_Currency\", \"EstimatedCost_Amount\", \"EstimatedCost_Currency\", \"PaymentTermsId\", \"PriceMultiplier\", \"DTYPE\", \"ContractId\", \"PriorityId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Parameters must be added in this order because BindParameters sets them by position.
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
            p.DbType = DbType.Int32;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@3";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Decimal;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@4";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@5";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Decimal;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@6";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@7";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@8";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Decimal;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            // @9 carries the DTYPE text: it has no DbType, is non-nullable, and is filled through
            // BindDiscriminator.
            var p = cmd.CreateParameter();
            p.ParameterName = "@9";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@10";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@11";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
    }

    /// <summary>
    /// The three type checks run one after another, not as else-branches. The first block binds
    /// every parameter, with DTYPE "ServiceTerms" and null ContractId and PriorityId. A later block
    /// overwrites only the discriminator and its own foreign key. A model matching both the first
    /// check and the ContractServiceTerms_DTO check ends with DTYPE "ContractServiceTerms",
    /// ContractId from obj1.Contract, and PriorityId still null.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is ServiceTerms_DTO obj)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], obj.Id);
            BindSyncStatus(cmd.Parameters[2], obj);
            // When InitialTripCost is null, both amount and currency bind as null; the same holds
            // for EstimatedCost below.
            BindValue(cmd.Parameters[3], "InitialTripCost_Amount", typeof(decimal?), obj.InitialTripCost?.Amount);
            BindValue(cmd.Parameters[4], "InitialTripCost_Currency", typeof(InternationalCurrency?), obj.InitialTripCost?.Currency);
            BindValue(cmd.Parameters[5], "EstimatedCost_Amount", typeof(decimal?), obj.EstimatedCost?.Amount);
            BindValue(cmd.Parameters[6], "EstimatedCost_Currency", typeof(InternationalCurrency?), obj.EstimatedCost?.Currency);
            BindForeignKey(cmd.Parameters[7], "PaymentTermsId", "PaymentTerms", obj.PaymentTerms, modelSet, idSet);
            BindValue(cmd.Parameters[8], "PriceMultiplier", typeof(decimal?), obj.PriceMultiplier);
            BindDiscriminator(cmd.Parameters[9], "ServiceTerms");
            // These nulls are defaults that keep the subtype-only columns empty unless a later
            // block replaces them.
            BindValue(cmd.Parameters[10], "ContractId", typeof(long?), null);
            BindValue(cmd.Parameters[11], "PriorityId", typeof(long?), null);
        }
        // This has to follow the first block so that its discriminator and ContractId override the
        // defaults set there.
        if (model is ContractServiceTerms_DTO obj1)
        {
            BindDiscriminator(cmd.Parameters[9], "ContractServiceTerms");
            BindForeignKey(cmd.Parameters[10], "ContractId", "Contract", obj1.Contract, modelSet, idSet);
        }
        // Sets PriorityId at index 11 and leaves ContractId at whatever the earlier blocks bound.
        if (model is PriorityServiceTerms_DTO obj2)
        {
            BindDiscriminator(cmd.Parameters[9], "PriorityServiceTerms");
            BindForeignKey(cmd.Parameters[11], "PriorityId", "Priority", obj2.Priority, modelSet, idSet);
        }
    }
}
