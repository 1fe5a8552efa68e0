/*
 * Imports AutoProcessor and SRProcessor DTOs into the shared AutoProcessor table. Each DTO becomes
 * one row with a local Id, the DTO's Id as SyncId, and DTYPE naming the type. BindParameters fills
 * the plain processor columns first. For an SRProcessor_DTO it then overrides the type name and
 * the two contract columns. The CreatedBy and UpdatedBy references and the SRProcessor contract
 * are bound as foreign keys, resolved through the model set and id maps passed in by the base
 * class.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class AutoProcessorImportHandler
    : SyncIdImportHandler
{
    internal AutoProcessorImportHandler()
        : base("AutoProcessor", 
            typeof(AutoProcessor_DTO),
            typeof(SRProcessor_DTO))
    {
    }

protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // Unlike the other handlers shown, SyncId and SyncStatus sit at @11 and @12 here, so
            // the indexes in BindParameters cannot be copied from another handler. Column,
            // parameter and index order must still match one to one.
            result.CommandText = "INSERT OR REPLACE INTO AutoProcessor (\"Id\", \"Active\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"Rank\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"SyncId\", \"SyncStatus\", \"ContractTemplate\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(result);
            return result;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var result = dbCommandFactory();
            // Rewrites the row only if at least one of the thirteen columns differs from its
            // parameter; EXCEPT yields nothing when all are equal, with NULLs treated as equal. So
            // a processor re-imported with only Rank changed from 1 to 2 is updated, while an
            // identical one leaves the row untouched.
            result.CommandText = "UPDATE OR REPLACE AutoProcessor SET \"Active\" = @1, \"Created\" = @2, \"CreatedById\" = @3, \"Description\" = @4, \"Name\" = @5, \"Rank\" = @6, \"Updated\" = @7, \"UpdatedById\" = @8, \"DTYPE\" = @9, \"ContractId\" = @10, \"SyncId\" = @11, \"SyncStatus\" = @12, \"ContractTemplate\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"Active\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"Rank\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"SyncId\", \"SyncStatus\", \"ContractTemplate\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(result);
            return result;
        }
        
        private static void CreateCommandParameters(DbCommand cmd) {
            var p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            p0.DbType = DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);
            
            var p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Boolean;
            p1.IsNullable = false;
            cmd.Parameters.Add(p1);
            
            var p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.DateTime;
            p2.IsNullable = true;
            cmd.Parameters.Add(p2);
            
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Int64;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);
            
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);
            
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
            
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.DbType = DbType.Int32;
            p6.IsNullable = false;
            cmd.Parameters.Add(p6);
            
            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.DateTime;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);
            
            var p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = ParameterDirection.Input;
            p8.DbType = DbType.Int64;
            p8.IsNullable = true;
            cmd.Parameters.Add(p8);
            
            var p9 = cmd.CreateParameter();
            p9.ParameterName = "@9";
            p9.Direction = ParameterDirection.Input;
            p9.IsNullable = false;
            cmd.Parameters.Add(p9);
            
            var p10 = cmd.CreateParameter();
            p10.ParameterName = "@10";
            p10.Direction = ParameterDirection.Input;
            p10.DbType = DbType.Int64;
            p10.IsNullable = true;
            cmd.Parameters.Add(p10);
            
            var p11 = cmd.CreateParameter();
            p11.ParameterName = "@11";
            p11.Direction = ParameterDirection.Input;
            p11.DbType = DbType.Int64;
            p11.IsNullable = true;
            cmd.Parameters.Add(p11);
            
            var p12 = cmd.CreateParameter();
            p12.ParameterName = "@12";
            p12.Direction = ParameterDirection.Input;
            p12.DbType = DbType.Int32;
            p12.IsNullable = false;
            cmd.Parameters.Add(p12);
            
            var p13 = cmd.CreateParameter();
            p13.ParameterName = "@13";
            p13.Direction = ParameterDirection.Input;
            p13.DbType = DbType.Boolean;
            p13.IsNullable = false;
            cmd.Parameters.Add(p13);
        }
        
        protected override void BindParameters(DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        ) {
            // Binds every column for the plain processor form.
            if (model is AutoProcessor_DTO autoProcessorDto) {
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "Active", typeof(bool), autoProcessorDto.Active);
                BindValue(cmd.Parameters[2], "Created", typeof(DateTime?), autoProcessorDto.Created);
                // CreatedBy and UpdatedBy are resolved against the Person table's id map and bound
                // as CreatedById and UpdatedById.
                BindForeignKey(cmd.Parameters[3], "CreatedById", "Person", autoProcessorDto.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Description", typeof(string), autoProcessorDto.Description);
                BindValue(cmd.Parameters[5], "Name", typeof(string), autoProcessorDto.Name);
                BindValue(cmd.Parameters[6], "Rank", typeof(int), autoProcessorDto.Rank);
                BindValue(cmd.Parameters[7], "Updated", typeof(DateTime?), autoProcessorDto.Updated);
                BindForeignKey(cmd.Parameters[8], "UpdatedById", "Person", autoProcessorDto.UpdatedBy, modelSet, idSet);
                BindDiscriminator(cmd.Parameters[9], "AutoProcessor");
                // A plain processor has no contract, so ContractId and ContractTemplate are bound
                // with null here. The SRProcessor block below replaces both, together with DTYPE.
                BindValue(cmd.Parameters[10], "ContractId", typeof(long?), null);
                BindSyncId(cmd.Parameters[11], autoProcessorDto.Id);
                BindSyncStatus(cmd.Parameters[12], autoProcessorDto);
                BindValue(cmd.Parameters[13], "ContractTemplate", typeof(bool), null);
            }
            
            // Runs after the block above as a separate if and sets only @9, @10 and @13. An
            // SRProcessor_DTO therefore gets its other columns from that block only when it also
            // passes the AutoProcessor_DTO test. For such a model DTYPE ends as 'SRProcessor'.
            if (model is SRProcessor_DTO srProcessorDto) {
                BindDiscriminator(cmd.Parameters[9], "SRProcessor");
                // The contract reference is resolved against the Contract table's id map and bound
                // as ContractId.
                BindForeignKey(cmd.Parameters[10], "ContractId", "Contract", srProcessorDto.Contract, modelSet, idSet);
                BindValue(cmd.Parameters[13], "ContractTemplate", typeof(bool), srProcessorDto.ContractTemplate);
            }
        }
}
