/*
 * Writes LocationAttributeContract DTOs into the LocationAttributeContract table, a row that links
 * a row of EavAttribute to a row of Contract through two foreign keys. Both commands share five
 * positional parameters from CreateCommandParameters. BindParameters fills them by index from one
 * DTO, so @N, the Nth added parameter and cmd.Parameters[N] must match.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// Import handler for the domain table LocationAttributeContract
    /// </summary>
    internal sealed class LocationAttributeContractImportHandler : SyncIdImportHandler {

        internal LocationAttributeContractImportHandler() : base("LocationAttributeContract", new[] {
            typeof(Client.LocationAttributeContract_DTO),
        }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // INSERT OR REPLACE replaces an existing row that clashes on Id or another unique key
            // instead of raising a constraint error, rewriting all five columns.
            cmd.CommandText = "INSERT OR REPLACE INTO LocationAttributeContract (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\") VALUES(@0, @1, @2, @3, @4)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // *NOTE* The "... AND EXISTS..." part checks if the data is different, and only update if it is.
            cmd.CommandText = "UPDATE OR REPLACE LocationAttributeContract SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"ContractId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\" EXCEPT SELECT @1, @2, @3, @4)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// Both foreign key columns are nullable Int64; only Id and SyncStatus are non-nullable.
        /// </summary>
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

            // @3 = "AttributeId"
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = System.Data.ParameterDirection.Input;
            p3.DbType = System.Data.DbType.Int64;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            // @4 = "ContractId"
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = System.Data.ParameterDirection.Input;
            p4.DbType = System.Data.DbType.Int64;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

        }

        /// <summary>
        /// Binds nothing for a model of another type. AttributeId is passed the table name
        /// EavAttribute and ContractId the table Contract, both with modelSet and idSet. The DTO's
        /// Id goes to SyncId and the local id to Id.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            var mappedModel = model as Client.LocationAttributeContract_DTO;
            if(mappedModel != null) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], mappedModel.Id);
                BindSyncStatus(cmd.Parameters[2], mappedModel);
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", mappedModel.Attribute, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "ContractId", "Contract", mappedModel.Contract, modelSet, idSet);

            }
        }

    }
}
