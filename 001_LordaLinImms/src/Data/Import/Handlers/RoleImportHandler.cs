/*
 * Imports Role_DTO records into the SQLite Role table using eight positional parameters. The
 * constructor registers the table name and DTO type with SyncIdImportHandler. The insert and
 * update overrides take a command from a caller-supplied factory, set the SQL and attach one
 * shared parameter layout. BindParameters fills that layout from a DTO and a local id using plain
 * values only, since no column here is a foreign key.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class RoleImportHandler
        : SyncIdImportHandler
    {
        internal RoleImportHandler()
            : base("Role",typeof(Role_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // The command object comes from the factory; only its text and parameters are set
            // here.
            var cmd = dbCommandFactory();
            // OR REPLACE makes SQLite delete a row that clashes on a unique key, such as the same
            // Id, before inserting, instead of failing.
            cmd.CommandText
                = "INSERT OR REPLACE INTO Role (\"Id\", \"SyncId\", \"SyncStatus\", \"ContainerRole\", \"Created\", \"Description\", \"LastModified\", \"Name\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) test keeps the update from writing an unchanged row. For
            // example, if a role already stored with the same Name, Description and other values
            // is imported again, EXCEPT yields no row and nothing is written. A renamed role
            // yields one row and is updated. NULLs on both sides compare as equal here.
            cmd.CommandText
                = "UPDATE OR REPLACE Role SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContainerRole\" = @3, \"Created\" = @4, \"Description\" = @5, \"LastModified\" = @6, \"Name\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContainerRole\", \"Created\", \"Description\", \"LastModified\", \"Name\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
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
            // ContainerRole is a non-nullable Boolean because the DTO property is a plain bool.
            var containerRole = cmd.CreateParameter();
            containerRole.ParameterName = "@3";
            containerRole.Direction = ParameterDirection.Input;
            containerRole.DbType = DbType.Boolean;
            containerRole.IsNullable = false;
            cmd.Parameters.Add(containerRole);
            var created = cmd.CreateParameter();
            created.ParameterName = "@4";
            created.Direction = ParameterDirection.Input;
            created.DbType = DbType.DateTime;
            created.IsNullable = true;
            cmd.Parameters.Add(created);
            // Description and Name have no DbType and take their type from the bound value.
            var description = cmd.CreateParameter();
            description.ParameterName = "@5";
            description.Direction = ParameterDirection.Input;
            description.IsNullable = true;
            cmd.Parameters.Add(description);
            var lastModified = cmd.CreateParameter();
            lastModified.ParameterName = "@6";
            lastModified.Direction = ParameterDirection.Input;
            lastModified.DbType = DbType.DateTime;
            lastModified.IsNullable = true;
            cmd.Parameters.Add(lastModified);
            var name = cmd.CreateParameter();
            name.ParameterName = "@7";
            name.Direction = ParameterDirection.Input;
            name.IsNullable = true;
            cmd.Parameters.Add(name);
        }

        protected override void BindParameters(
            DbCommand cmd,long id,IClassCode model,
            IDataModelMapSet modelSet,IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // Only a Role_DTO is bound; any other model leaves the parameters unchanged.
            if (model is Role_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                // SyncId receives the DTO's Id, kept apart from the local id at @0.
                this.BindSyncId(cmd.Parameters[1],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[2],unpacked);
                this.BindValue(cmd.Parameters[3],nameof(unpacked.ContainerRole),typeof(bool),unpacked.ContainerRole);
                this.BindValue(cmd.Parameters[4],nameof(unpacked.Created),typeof(System.DateTime?),unpacked.Created);
                this.BindValue(cmd.Parameters[5],nameof(unpacked.Description),typeof(string),unpacked.Description);
                this.BindValue(cmd.Parameters[6],nameof(unpacked.LastModified),typeof(System.DateTime?),unpacked.LastModified);
                this.BindValue(cmd.Parameters[7],nameof(unpacked.Name),typeof(string),unpacked.Name);
            }
        }
    }

}
