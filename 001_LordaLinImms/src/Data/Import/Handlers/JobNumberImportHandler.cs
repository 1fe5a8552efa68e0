/*
 * Writes JobNumber DTOs into the local JobNumber table for the import base class.
 * CreateInsertCommand and CreateUpdateCommand each build a command from the supplied factory and
 * attach the same seventeen positional parameters through CreateCommandParameters. BindParameters
 * then fills those parameters by index from one DTO, so the SQL placeholder @N, the Nth parameter
 * added and cmd.Parameters[N] must all refer to the same column. Plain values, the sync status and
 * foreign keys are bound through base-class helpers, and each foreign key is given the name of the
 * table it points to.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// Import handler for the domain table JobNumber
    /// </summary>
    internal sealed class JobNumberImportHandler : SyncIdImportHandler {

        /// <summary>
        /// Gives the base class the table name and the DTO types this handler accepts;
        /// BindParameters only binds models of the single type listed.
        /// </summary>
        internal JobNumberImportHandler() : base("JobNumber", new[] {
            typeof(Client.JobNumber_DTO),
        }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // This is a plain INSERT without OR REPLACE, unlike the LaborCategory, LaborRate and
            // location attribute handlers. Under SQLite, an existing row with the same Id or
            // another unique key makes this statement fail with a constraint error instead of
            // replacing that row. The column order fixes the meaning of @0 to @16.
            cmd.CommandText = "INSERT INTO JobNumber (\"Id\", \"SyncId\", \"SyncStatus\", \"BusinessUnit\", \"Company\", \"CompositeJobNumber\", \"Created\", \"CreatedById\", \"CustomerId\", \"Disabled\", \"Division\", \"Job\", \"Name\", \"SubJob\", \"Updated\", \"UpdatedById\", \"Federal\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // *NOTE* The "... AND EXISTS..." part checks if the data is different, and only update if it is.
            cmd.CommandText = "UPDATE JobNumber SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"BusinessUnit\" = @3, \"Company\" = @4, \"CompositeJobNumber\" = @5, \"Created\" = @6, \"CreatedById\" = @7, \"CustomerId\" = @8, \"Disabled\" = @9, \"Division\" = @10, \"Job\" = @11, \"Name\" = @12, \"SubJob\" = @13, \"Updated\" = @14, \"UpdatedById\" = @15, \"Federal\" = @16 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"BusinessUnit\", \"Company\", \"CompositeJobNumber\", \"Created\", \"CreatedById\", \"CustomerId\", \"Disabled\", \"Division\", \"Job\", \"Name\", \"SubJob\", \"Updated\", \"UpdatedById\", \"Federal\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        static void CreateCommandParameters(DbCommand cmd) {
            // @0 = "Id"
            var p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = System.Data.ParameterDirection.Input;
            p0.DbType = System.Data.DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);

            // @1 = "SyncId"
            var p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = System.Data.ParameterDirection.Input;
            p1.DbType = System.Data.DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);

            // @2 = "SyncStatus" - enum value ClassCode
            var p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = System.Data.ParameterDirection.Input;
            p2.DbType = System.Data.DbType.Int32;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);

            // @3 = "BusinessUnit"
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = System.Data.ParameterDirection.Input;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            // @4 = "Company"
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = System.Data.ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // @5 = "CompositeJobNumber"
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = System.Data.ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

            // @6 = "Created"
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = System.Data.ParameterDirection.Input;
            p6.DbType = System.Data.DbType.DateTime;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);

            // @7 = "CreatedById"
            var p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = System.Data.ParameterDirection.Input;
            p7.DbType = System.Data.DbType.Int64;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);

            // @8 = "CustomerId"
            var p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = System.Data.ParameterDirection.Input;
            p8.DbType = System.Data.DbType.Int64;
            p8.IsNullable = true;
            cmd.Parameters.Add(p8);

            // @9 = "Disabled"
            var p9 = cmd.CreateParameter();
            p9.ParameterName = "@9";
            p9.Direction = System.Data.ParameterDirection.Input;
            p9.DbType = System.Data.DbType.Boolean;
            p9.IsNullable = false;
            cmd.Parameters.Add(p9);

            // @10 = "Division"
            var p10 = cmd.CreateParameter();
            p10.ParameterName = "@10";
            p10.Direction = System.Data.ParameterDirection.Input;
            p10.IsNullable = true;
            cmd.Parameters.Add(p10);

            // @11 = "Job"
            var p11 = cmd.CreateParameter();
            p11.ParameterName = "@11";
            p11.Direction = System.Data.ParameterDirection.Input;
            p11.IsNullable = true;
            cmd.Parameters.Add(p11);

            // @12 = "Name"
            var p12 = cmd.CreateParameter();
            p12.ParameterName = "@12";
            p12.Direction = System.Data.ParameterDirection.Input;
            p12.IsNullable = true;
            cmd.Parameters.Add(p12);

            // @13 = "SubJob"
            var p13 = cmd.CreateParameter();
            p13.ParameterName = "@13";
            p13.Direction = System.Data.ParameterDirection.Input;
            p13.IsNullable = true;
            cmd.Parameters.Add(p13);

            // @14 = "Updated"
            var p14 = cmd.CreateParameter();
            p14.ParameterName = "@14";
            p14.Direction = System.Data.ParameterDirection.Input;
            p14.DbType = System.Data.DbType.DateTime;
            p14.IsNullable = true;
            cmd.Parameters.Add(p14);

            // @15 = "UpdatedById"
            var p15 = cmd.CreateParameter();
            p15.ParameterName = "@15";
            p15.Direction = System.Data.ParameterDirection.Input;
            p15.DbType = System.Data.DbType.Int64;
            p15.IsNullable = true;
            cmd.Parameters.Add(p15);

            // @16 = "Federal"
            var p16 = cmd.CreateParameter();
            p16.ParameterName = "@16";
            p16.Direction = System.Data.ParameterDirection.Input;
            p16.DbType = System.Data.DbType.Boolean;
            p16.IsNullable = false;
            cmd.Parameters.Add(p16);

        }

        protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            var mappedModel = model as Client.JobNumber_DTO;
            if(mappedModel != null) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], mappedModel.Id);
                BindSyncStatus(cmd.Parameters[2], mappedModel);
                BindValue(cmd.Parameters[3], "BusinessUnit", typeof(string), mappedModel.BusinessUnit);
                BindValue(cmd.Parameters[4], "Company", typeof(string), mappedModel.Company);
                BindValue(cmd.Parameters[5], "CompositeJobNumber", typeof(string), mappedModel.CompositeJobNumber);
                BindValue(cmd.Parameters[6], "Created", typeof(DateTime?), mappedModel.Created);
                BindForeignKey(cmd.Parameters[7], "CreatedById", "Person", mappedModel.CreatedBy, modelSet, idSet);
                BindForeignKey(cmd.Parameters[8], "CustomerId", "Organization", mappedModel.Customer, modelSet, idSet);
                BindValue(cmd.Parameters[9], "Disabled", typeof(bool), mappedModel.Disabled);
                BindValue(cmd.Parameters[10], "Division", typeof(string), mappedModel.Division);
                BindValue(cmd.Parameters[11], "Job", typeof(string), mappedModel.Job);
                BindValue(cmd.Parameters[12], "Name", typeof(string), mappedModel.Name);
                BindValue(cmd.Parameters[13], "SubJob", typeof(string), mappedModel.SubJob);
                BindValue(cmd.Parameters[14], "Updated", typeof(DateTime?), mappedModel.Updated);
                BindForeignKey(cmd.Parameters[15], "UpdatedById", "Person", mappedModel.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[16], "Federal", typeof(bool), mappedModel.Federal);

            }
        }

    }
}
