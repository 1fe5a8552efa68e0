/*
 * Writes DrawingSet rows into a SQLite database from DrawingSet_DTO models during import. The
 * insert command and the update command are each built from a factory the caller supplies. Both
 * get the same fifteen positional parameters, @0 to @14, so one BindParameters routine can fill
 * either command. BindParameters puts the local row id in @0, plain fields and foreign keys in the
 * middle slots, and the model's own Id and sync status in the last two. The order in which
 * CreateCommandParameters creates parameters, the @N names in both SQL strings and the indices
 * used when binding must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers {
    internal sealed class DrawingSetImportHandler : SyncIdImportHandler {
        /// <summary>
        /// Passes the base handler the target table name and the DTO type this handler accepts.
        /// </summary>
        internal DrawingSetImportHandler()
            : base("DrawingSet", typeof(DrawingSet_DTO)) {
        }

        /// <summary>
        /// Builds the insert command. OR REPLACE means a uniqueness conflict, such as an Id that
        /// already exists, removes the clashing row and inserts the new one instead of failing.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO DrawingSet (\"Id\", \"Created\", \"CreatedById\", \"Description\", \"DesignConnectorId\", \"Disabled\", \"LastModified\", \"LocationId\", \"MarkedForPurge\", \"Name\", \"RootDeviceId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();
            // The correlated SELECT yields the row's current column values, and EXCEPT removes
            // them when they equal the parameter tuple. EXISTS is therefore true only if at least
            // one column changes, so re-importing identical data writes nothing. EXCEPT treats two
            // NULLs as equal, so a NULL column matched by a NULL parameter counts as unchanged.
            cmd.CommandText = "UPDATE OR REPLACE DrawingSet SET \"Created\" = @1, \"CreatedById\" = @2, \"Description\" = @3, \"DesignConnectorId\" = @4, \"Disabled\" = @5, \"LastModified\" = @6, \"LocationId\" = @7, \"MarkedForPurge\" = @8, \"Name\" = @9, \"RootDeviceId\" = @10, \"Updated\" = @11, \"UpdatedById\" = @12, \"SyncId\" = @13, \"SyncStatus\" = @14 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"Description\", \"DesignConnectorId\", \"Disabled\", \"LastModified\", \"LocationId\", \"MarkedForPurge\", \"Name\", \"RootDeviceId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd) {
            // @0 carries the local row id and is declared non-nullable, unlike the foreign keys
            // and timestamps.
            var parmId = cmd.CreateParameter();
            parmId.ParameterName = "@0";
            parmId.Direction = ParameterDirection.Input;
            parmId.DbType = DbType.Int64;
            parmId.IsNullable = false;
            cmd.Parameters.Add(parmId);

            var parmCreated = cmd.CreateParameter();
            parmCreated.ParameterName = "@1";
            parmCreated.Direction = ParameterDirection.Input;
            parmCreated.DbType = DbType.DateTime;
            parmCreated.IsNullable = true;
            cmd.Parameters.Add(parmCreated);

            var parmCreatedById = cmd.CreateParameter();
            parmCreatedById.ParameterName = "@2";
            parmCreatedById.Direction = ParameterDirection.Input;
            parmCreatedById.DbType = DbType.Int64;
            parmCreatedById.IsNullable = true;
            cmd.Parameters.Add(parmCreatedById);

            // No DbType is set for Description, leaving its database type to the provider; Name at
            // @9 is handled the same way.
            var parmDescription = cmd.CreateParameter();
            parmDescription.ParameterName = "@3";
            parmDescription.Direction = ParameterDirection.Input;
            parmDescription.IsNullable = true;
            cmd.Parameters.Add(parmDescription);

            var parmDesignConnectorId = cmd.CreateParameter();
            parmDesignConnectorId.ParameterName = "@4";
            parmDesignConnectorId.Direction = ParameterDirection.Input;
            parmDesignConnectorId.DbType = DbType.Int64;
            parmDesignConnectorId.IsNullable = true;
            cmd.Parameters.Add(parmDesignConnectorId);

            // Disabled, and MarkedForPurge at @8, are Boolean flags declared non-nullable,
            // matching the plain Boolean type they are bound with.
            var parmDisabled = cmd.CreateParameter();
            parmDisabled.ParameterName = "@5";
            parmDisabled.Direction = ParameterDirection.Input;
            parmDisabled.DbType = DbType.Boolean;
            parmDisabled.IsNullable = false;
            cmd.Parameters.Add(parmDisabled);

            var parmLastModified = cmd.CreateParameter();
            parmLastModified.ParameterName = "@6";
            parmLastModified.Direction = ParameterDirection.Input;
            parmLastModified.DbType = DbType.DateTime;
            parmLastModified.IsNullable = true;
            cmd.Parameters.Add(parmLastModified);

            var parmLocationId = cmd.CreateParameter();
            parmLocationId.ParameterName = "@7";
            parmLocationId.Direction = ParameterDirection.Input;
            parmLocationId.DbType = DbType.Int64;
            parmLocationId.IsNullable = true;
            cmd.Parameters.Add(parmLocationId);

            var parmMarkedForPurge = cmd.CreateParameter();
            parmMarkedForPurge.ParameterName = "@8";
            parmMarkedForPurge.Direction = ParameterDirection.Input;
            parmMarkedForPurge.DbType = DbType.Boolean;
            parmMarkedForPurge.IsNullable = false;
            cmd.Parameters.Add(parmMarkedForPurge);

            var parmName = cmd.CreateParameter();
            parmName.ParameterName = "@9";
            parmName.Direction = ParameterDirection.Input;
            parmName.IsNullable = true;
            cmd.Parameters.Add(parmName);

            var parmRootDeviceId = cmd.CreateParameter();
            parmRootDeviceId.ParameterName = "@10";
            parmRootDeviceId.Direction = ParameterDirection.Input;
            parmRootDeviceId.DbType = DbType.Int64;
            parmRootDeviceId.IsNullable = true;
            cmd.Parameters.Add(parmRootDeviceId);

            var parmUpdated = cmd.CreateParameter();
            parmUpdated.ParameterName = "@11";
            parmUpdated.Direction = ParameterDirection.Input;
            parmUpdated.DbType = DbType.DateTime;
            parmUpdated.IsNullable = true;
            cmd.Parameters.Add(parmUpdated);

            var parmUpdatedById = cmd.CreateParameter();
            parmUpdatedById.ParameterName = "@12";
            parmUpdatedById.Direction = ParameterDirection.Input;
            parmUpdatedById.DbType = DbType.Int64;
            parmUpdatedById.IsNullable = true;
            cmd.Parameters.Add(parmUpdatedById);

            // Here the sync fields sit last, at @13 and @14, whereas the DrawingThumbnail handler
            // puts them at @1 and @2; each handler's binding indices follow its own order.
            var parmSyncId = cmd.CreateParameter();
            parmSyncId.ParameterName = "@13";
            parmSyncId.Direction = ParameterDirection.Input;
            parmSyncId.DbType = DbType.Int64;
            parmSyncId.IsNullable = true;
            cmd.Parameters.Add(parmSyncId);

            var parmSyncStatus = cmd.CreateParameter();
            parmSyncStatus.ParameterName = "@14";
            parmSyncStatus.Direction = ParameterDirection.Input;
            parmSyncStatus.DbType = DbType.Int32;
            parmSyncStatus.IsNullable = false;
            cmd.Parameters.Add(parmSyncStatus);
        }

        protected override void BindParameters(DbCommand cmd, Int64 id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            if (model is DrawingSet_DTO dtoModel) {
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "Created", typeof(DateTime?), dtoModel.Created);
                // Each foreign key passes the column name, the referenced table name and the DTO
                // reference, together with modelSet and idSet for resolving it; CreatedBy and
                // UpdatedBy both point at Person.
                BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", dtoModel.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[3], "Description", typeof(String), dtoModel.Description);
                BindForeignKey(cmd.Parameters[4], "DesignConnectorId", "DesignConnectorProfile", dtoModel.DesignConnector, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Disabled", typeof(Boolean), dtoModel.Disabled);
                BindValue(cmd.Parameters[6], "LastModified", typeof(DateTime?), dtoModel.LastModified);
                BindForeignKey(cmd.Parameters[7], "LocationId", "Location", dtoModel.Location, modelSet, idSet);
                BindValue(cmd.Parameters[8], "MarkedForPurge", typeof(Boolean), dtoModel.MarkedForPurge);
                BindValue(cmd.Parameters[9], "Name", typeof(String), dtoModel.Name);
                BindForeignKey(cmd.Parameters[10], "RootDeviceId", "Device", dtoModel.RootDevice, modelSet, idSet);
                BindValue(cmd.Parameters[11], "Updated", typeof(DateTime?), dtoModel.Updated);
                BindForeignKey(cmd.Parameters[12], "UpdatedById", "Person", dtoModel.UpdatedBy, modelSet, idSet);
                BindSyncId(cmd.Parameters[13], dtoModel.Id);
                BindSyncStatus(cmd.Parameters[14], dtoModel);
            }
        }
    }
}
