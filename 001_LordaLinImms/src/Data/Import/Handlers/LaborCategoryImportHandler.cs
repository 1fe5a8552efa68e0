/*
 * Writes LaborCategory DTOs into the LaborCategory table. The insert and update commands share six
 * positional parameters built by CreateCommandParameters. BindParameters fills them by index from
 * one DTO, so placeholder @N, the Nth added parameter and cmd.Parameters[N] must stay aligned.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// Import handler for the domain table LaborCategory
    /// </summary>
    internal sealed class LaborCategoryImportHandler : SyncIdImportHandler {

        internal LaborCategoryImportHandler() : base("LaborCategory", new[] {
            typeof(Client.LaborCategory_DTO),
        }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // INSERT OR REPLACE is SQLite syntax. If a row with the same Id or another unique key
            // exists, SQLite deletes it and inserts the new one, so every column of the old row is
            // overwritten instead of the insert failing.
            cmd.CommandText = "INSERT OR REPLACE INTO LaborCategory (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\") VALUES(@0, @1, @2, @3, @4, @5)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // *NOTE* The "... AND EXISTS..." part checks if the data is different, and only update if it is.
            cmd.CommandText = "UPDATE OR REPLACE LaborCategory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"Disabled\" = @4, \"Name\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\" EXCEPT SELECT @1, @2, @3, @4, @5)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// Description and Name get no DbType here; Disabled is a non-nullable Boolean and
        /// SyncStatus a non-nullable Int32.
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

            // @3 = "Description"
            var p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = System.Data.ParameterDirection.Input;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            // @4 = "Disabled"
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = System.Data.ParameterDirection.Input;
            p4.DbType = System.Data.DbType.Boolean;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);

            // @5 = "Name"
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = System.Data.ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

        }

        /// <summary>
        /// Returns without binding when the model is not a LaborCategory_DTO. The local id is bound
        /// to Id and the DTO's Id to SyncId. This table has no foreign key columns, so only
        /// BindValue calls follow the three sync bindings.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            var mappedModel = model as Client.LaborCategory_DTO;
            if(mappedModel != null) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], mappedModel.Id);
                BindSyncStatus(cmd.Parameters[2], mappedModel);
                BindValue(cmd.Parameters[3], "Description", typeof(string), mappedModel.Description);
                BindValue(cmd.Parameters[4], "Disabled", typeof(bool), mappedModel.Disabled);
                BindValue(cmd.Parameters[5], "Name", typeof(string), mappedModel.Name);

            }
        }

    }
}
