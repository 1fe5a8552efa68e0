/*
 * Writes LocationAttributeChoice DTOs into the LocationAttributeChoice table. Its base is
 * UuidImportHandler rather than SyncIdImportHandler, and each row carries a Uuid column besides Id
 * and SyncId. The insert and update commands share seven positional parameters from
 * CreateCommandParameters. BindParameters fills them by index from one DTO and links the row to an
 * attribute, a chosen value and a location through three foreign keys.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers {
    /// <summary>
    /// Import handler for the domain table LocationAttributeChoice
    /// </summary>
    internal sealed class LocationAttributeChoiceImportHandler : UuidImportHandler {

        internal LocationAttributeChoiceImportHandler() : base("LocationAttributeChoice", new[] {
            typeof(Client.LocationAttributeChoice_DTO),
        }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // INSERT OR REPLACE deletes any existing row that clashes on Id or another unique key
            // and inserts this one, so the import does not fail on such a clash.
            cmd.CommandText = "INSERT OR REPLACE INTO LocationAttributeChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"LocationId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();

            // *NOTE* The "... AND EXISTS..." part checks if the data is different, and only update if it is.
            cmd.CommandText = "UPDATE OR REPLACE LocationAttributeChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"LocationId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// Uuid is the only column without a DbType here. The three foreign key columns are
        /// nullable Int64, and Id and SyncStatus are the only non-nullable parameters.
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

            // @4 = "Uuid"
            var p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = System.Data.ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // @5 = "ValueId"
            var p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = System.Data.ParameterDirection.Input;
            p5.DbType = System.Data.DbType.Int64;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

            // @6 = "LocationId"
            var p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = System.Data.ParameterDirection.Input;
            p6.DbType = System.Data.DbType.Int64;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);

        }

        /// <summary>
        /// A model that is not a LocationAttributeChoice_DTO leaves the parameters unbound. The
        /// Uuid is bound as a plain string value.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            var mappedModel = model as Client.LocationAttributeChoice_DTO;
            if(mappedModel != null) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], mappedModel.Id);
                BindSyncStatus(cmd.Parameters[2], mappedModel);
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", mappedModel.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Uuid", typeof(string), mappedModel.Uuid);
                // The ValueId column is passed the table name AttributeChoice, and AttributeId the
                // table EavAttribute, so a column name and its referenced table differ here.
                BindForeignKey(cmd.Parameters[5], "ValueId", "AttributeChoice", mappedModel.Value, modelSet, idSet);
                BindForeignKey(cmd.Parameters[6], "LocationId", "Location", mappedModel.Location, modelSet, idSet);

            }
        }

    }
}
