/*
 * Imports Resolution_DTO records into the SQLite Resolution table through fourteen positional
 * parameters. The insert and update overrides each take a command from a caller-supplied factory,
 * set the SQL and attach the same parameter list. BindParameters fills that list from one DTO: a
 * local id, the DTO's Id as SyncId, a sync status, plain values and three Person references
 * (approver, creator, updater). The references are resolved through the model set and id maps. The
 * update is written so that an unchanged row is left alone.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ResolutionImportHandler
        : SyncIdImportHandler
    {
        internal ResolutionImportHandler()
            : base("Resolution",typeof(Resolution_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // The factory supplies the command; this method only sets its text and parameters.
            var cmd = dbCommandFactory();
            // OR REPLACE turns a unique-key clash, such as an Id already present, into deletion of
            // the old row followed by this insert.
            cmd.CommandText
                = "INSERT OR REPLACE INTO Resolution (\"Id\", \"SyncId\", \"SyncStatus\", \"Approved\", \"ApprovedById\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The SET list and the EXCEPT tuple name the same thirteen columns in the same order
            // as @1 to @13, so a column added to one must be added to the other. When every stored
            // value already matches, including NULL-to-NULL pairs, EXCEPT returns nothing and the
            // row is not written. A single differing field, such as Disabled going from 0 to 1, is
            // enough for the update to run.
            cmd.CommandText
                = "UPDATE OR REPLACE Resolution SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Approved\" = @3, \"ApprovedById\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"Updated\" = @11, \"UpdatedById\" = @12, \"Uuid\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Approved\", \"ApprovedById\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(
            DbCommand cmd)
        {
            var id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = ParameterDirection.Input;
            id.DbType = DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);
            var syncId = cmd.CreateParameter();
            syncId.ParameterName = "@1";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);
            var syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@2";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);
            // Approved is a nullable DateTime, bound separately from the ApprovedById reference
            // that follows it.
            var approved = cmd.CreateParameter();
            approved.ParameterName = "@3";
            approved.Direction = ParameterDirection.Input;
            approved.DbType = DbType.DateTime;
            approved.IsNullable = true;
            cmd.Parameters.Add(approved);
            // Each *ById column is a nullable Int64 foreign key, filled by BindForeignKey rather
            // than BindValue.
            var approvedById = cmd.CreateParameter();
            approvedById.ParameterName = "@4";
            approvedById.Direction = ParameterDirection.Input;
            approvedById.DbType = DbType.Int64;
            approvedById.IsNullable = true;
            cmd.Parameters.Add(approvedById);
            var created = cmd.CreateParameter();
            created.ParameterName = "@5";
            created.Direction = ParameterDirection.Input;
            created.DbType = DbType.DateTime;
            created.IsNullable = true;
            cmd.Parameters.Add(created);
            var createdById = cmd.CreateParameter();
            createdById.ParameterName = "@6";
            createdById.Direction = ParameterDirection.Input;
            createdById.DbType = DbType.Int64;
            createdById.IsNullable = true;
            cmd.Parameters.Add(createdById);
            // Description, Name and Uuid carry no DbType and are typed from the bound value.
            var description = cmd.CreateParameter();
            description.ParameterName = "@7";
            description.Direction = ParameterDirection.Input;
            description.IsNullable = true;
            cmd.Parameters.Add(description);
            // Apart from Id and SyncStatus, Disabled is the only non-nullable column, because its
            // DTO property is a plain bool.
            var disabled = cmd.CreateParameter();
            disabled.ParameterName = "@8";
            disabled.Direction = ParameterDirection.Input;
            disabled.DbType = DbType.Boolean;
            disabled.IsNullable = false;
            cmd.Parameters.Add(disabled);
            // LastModified, Created and Updated all share the nullable DateTime shape.
            var lastModified = cmd.CreateParameter();
            lastModified.ParameterName = "@9";
            lastModified.Direction = ParameterDirection.Input;
            lastModified.DbType = DbType.DateTime;
            lastModified.IsNullable = true;
            cmd.Parameters.Add(lastModified);
            var name = cmd.CreateParameter();
            name.ParameterName = "@10";
            name.Direction = ParameterDirection.Input;
            name.IsNullable = true;
            cmd.Parameters.Add(name);
            var updated = cmd.CreateParameter();
            updated.ParameterName = "@11";
            updated.Direction = ParameterDirection.Input;
            updated.DbType = DbType.DateTime;
            updated.IsNullable = true;
            cmd.Parameters.Add(updated);
            var updatedById = cmd.CreateParameter();
            updatedById.ParameterName = "@12";
            updatedById.Direction = ParameterDirection.Input;
            updatedById.DbType = DbType.Int64;
            updatedById.IsNullable = true;
            cmd.Parameters.Add(updatedById);
            // Uuid is stored as text without a DbType.
            var uuid = cmd.CreateParameter();
            uuid.ParameterName = "@13";
            uuid.Direction = ParameterDirection.Input;
            uuid.IsNullable = true;
            cmd.Parameters.Add(uuid);
        }

        protected override void BindParameters(
            DbCommand cmd,long id,IClassCode model,
            IDataModelMapSet modelSet,IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // Any model that is not a Resolution_DTO binds nothing.
            if (model is Resolution_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                // The DTO's Id goes to SyncId, and the local id argument fills @0.
                this.BindSyncId(cmd.Parameters[1],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[2],unpacked);
                this.BindValue(cmd.Parameters[3],nameof(unpacked.Approved),typeof(System.DateTime?),unpacked.Approved);
                // ApprovedBy, CreatedBy and UpdatedBy all point at Person. Each call passes its
                // own column name and parameter, so the three references stay distinct.
                this.BindForeignKey(cmd.Parameters[4],"ApprovedById","Person",unpacked.ApprovedBy,modelSet,idSet);
                this.BindValue(cmd.Parameters[5],nameof(unpacked.Created),typeof(System.DateTime?),unpacked.Created);
                this.BindForeignKey(cmd.Parameters[6],"CreatedById","Person",unpacked.CreatedBy,modelSet,idSet);
                this.BindValue(cmd.Parameters[7],nameof(unpacked.Description),typeof(string),unpacked.Description);
                this.BindValue(cmd.Parameters[8],nameof(unpacked.Disabled),typeof(bool),unpacked.Disabled);
                this.BindValue(cmd.Parameters[9],nameof(unpacked.LastModified),typeof(System.DateTime?),unpacked.LastModified);
                this.BindValue(cmd.Parameters[10],nameof(unpacked.Name),typeof(string),unpacked.Name);
                this.BindValue(cmd.Parameters[11],nameof(unpacked.Updated),typeof(System.DateTime?),unpacked.Updated);
                this.BindForeignKey(cmd.Parameters[12],"UpdatedById","Person",unpacked.UpdatedBy,modelSet,idSet);
                // Uuid is the last parameter, @13, closing the list in the same order the SQL
                // expects.
                this.BindValue(cmd.Parameters[13],nameof(unpacked.Uuid),typeof(string),unpacked.Uuid);
            }
        }
    }

}
