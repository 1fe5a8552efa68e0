/*
 * Writes ServiceBudget DTOs into the local ServiceBudget table using SQLite statements. The base
 * class passes a command factory to CreateInsertCommand or CreateUpdateCommand. Both attach the
 * same fourteen positional parameters, and BindParameters then fills those parameters from one
 * DTO. The order @0 to @13 is shared by both SQL texts and by the indexes in BindParameters, so
 * adding or moving a column means changing all three places together.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class ServiceBudgetImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// The name given to the base is the same table both SQL texts write to, and BindParameters
    /// acts only on the one DTO type listed here.
    /// </summary>
    internal ServiceBudgetImportHandler()
        : base("ServiceBudget", [
            typeof(ServiceBudget_DTO)
        ])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE replaces a stored row that has the same Id or other unique key instead
        // of failing. Every column name is double-quoted so keyword names such as End are read as
        // identifiers.
        cmd.CommandText = "INSERT OR REPLACE INTO ServiceBudget (\"Id\", \"Allotted_Amount\", \"Allotted_Currency\", \"ContractId\", \"Created\", \"CreatedById\", \"End\", \"Name\", \"Start\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"Number\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id appears only in the WHERE clause and is never assigned. The EXISTS ... EXCEPT test
        // lets the update apply only when some column differs. If the stored row equals @1..@13,
        // EXCEPT leaves no row and nothing changes. If only Name differs (stored 'A', new 'B'),
        // one row survives and the update runs. SQLite treats NULLs as equal in EXCEPT, so a
        // stored NULL End and a null @6 count as unchanged.
        cmd.CommandText = "UPDATE OR REPLACE ServiceBudget SET \"Allotted_Amount\" = @1, \"Allotted_Currency\" = @2, \"ContractId\" = @3, \"Created\" = @4, \"CreatedById\" = @5, \"End\" = @6, \"Name\" = @7, \"Start\" = @8, \"Updated\" = @9, \"UpdatedById\" = @10, \"SyncId\" = @11, \"SyncStatus\" = @12, \"Number\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"Allotted_Amount\", \"Allotted_Currency\", \"ContractId\", \"Created\", \"CreatedById\", \"End\", \"Name\", \"Start\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"Number\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        {
            // @0 is the local row id, the only value the update matches on, so it is declared
            // non-nullable.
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
            p.DbType = DbType.Decimal;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            // The currency, Name and Number parameters get no DbType, so their type is left to the
            // provider and the bound value.
            var p = cmd.CreateParameter();
            p.ParameterName = "@2";
            p.Direction = ParameterDirection.Input;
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
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@5";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int64;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@6";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@7";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@8";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@9";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.DateTime;
            p.IsNullable = true;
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
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@12";
            p.Direction = ParameterDirection.Input;
            p.DbType = DbType.Int32;
            p.IsNullable = false;
            cmd.Parameters.Add(p);
        }
        {
            var p = cmd.CreateParameter();
            p.ParameterName = "@13";
            p.Direction = ParameterDirection.Input;
            p.IsNullable = true;
            cmd.Parameters.Add(p);
        }
    }

    /// <summary>
    /// Binds one DTO into a command from either create method; a model that is not a
    /// ServiceBudget_DTO leaves every parameter as it was.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is ServiceBudget_DTO obj)
        {
            // The id argument, not the DTO's own Id, becomes the primary key; obj.Id is kept
            // separately in SyncId at index 11.
            BindId(cmd.Parameters[0], id);
            // When Allotted is null, both the amount here and the currency below bind as null
            // instead of throwing.
            BindValue(cmd.Parameters[1], "Allotted_Amount", typeof(decimal?), obj.Allotted?.Amount);
            BindValue(cmd.Parameters[2], "Allotted_Currency", typeof(InternationalCurrency?), obj.Allotted?.Currency);
            // Foreign keys are bound from the referenced DTO. The call is given the target table
            // name (Contract, Person) together with modelSet and idSet, not a raw id value.
            BindForeignKey(cmd.Parameters[3], "ContractId", "Contract", obj.Contract, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Created", typeof(DateTime?), obj.Created);
            BindForeignKey(cmd.Parameters[5], "CreatedById", "Person", obj.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[6], "End", typeof(DateTime?), obj.End);
            BindValue(cmd.Parameters[7], "Name", typeof(string), obj.Name);
            BindValue(cmd.Parameters[8], "Start", typeof(DateTime?), obj.Start);
            BindValue(cmd.Parameters[9], "Updated", typeof(DateTime?), obj.Updated);
            BindForeignKey(cmd.Parameters[10], "UpdatedById", "Person", obj.UpdatedBy, modelSet, idSet);
            BindSyncId(cmd.Parameters[11], obj.Id);
            // SyncStatus is taken from the whole DTO rather than from a single property, and it
            // fills the non-nullable Int32 slot.
            BindSyncStatus(cmd.Parameters[12], obj);
            BindValue(cmd.Parameters[13], "Number", typeof(string), obj.Number);
        }
    }
}
