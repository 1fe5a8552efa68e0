/*
 * Writes ProductionLine_DTO records into the SQLite ProductionLine table during an import. The
 * constructor gives SyncIdImportHandler the table name and the DTO type. The insert and update
 * overrides each take a command from a caller-supplied factory, set its SQL and attach the same
 * five-parameter layout. BindParameters then fills those parameters from one DTO and a local id,
 * so one binding routine serves either command.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ProductionLineImportHandler
        : SyncIdImportHandler
    {
        internal ProductionLineImportHandler()
            : base("ProductionLine",typeof(ProductionLine_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // The command object comes from the factory; this method only adds SQL text and
            // parameters to it.
            var cmd = dbCommandFactory();
            // OR REPLACE makes SQLite delete an existing row that clashes on a unique key, such as
            // the same Id, and insert this one instead of raising a constraint error.
            cmd.CommandText
                = "INSERT OR REPLACE INTO ProductionLine (\"Id\", \"Description\", \"Name\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) guard lets the update write the row only when at least
            // one stored column differs from the incoming values. EXCEPT treats two NULLs as
            // equal, so a Description that is NULL on both sides does not count as a change.
            cmd.CommandText
                = "UPDATE OR REPLACE ProductionLine SET \"Description\" = @1, \"Name\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"Description\", \"Name\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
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
            // Text columns get no DbType, so the provider infers the type from the bound value.
            var description = cmd.CreateParameter();
            description.ParameterName = "@1";
            description.Direction = ParameterDirection.Input;
            description.IsNullable = true;
            cmd.Parameters.Add(description);
            var name = cmd.CreateParameter();
            name.ParameterName = "@2";
            name.Direction = ParameterDirection.Input;
            name.IsNullable = true;
            cmd.Parameters.Add(name);
            var syncId = cmd.CreateParameter();
            syncId.ParameterName = "@3";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);
            var syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@4";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);
        }

        protected override void BindParameters(
            DbCommand cmd,long id,IClassCode model,
            IDataModelMapSet modelSet,IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing.
            if (model is ProductionLine_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                this.BindValue(cmd.Parameters[1],nameof(unpacked.Description),typeof(string),unpacked.Description);
                this.BindValue(cmd.Parameters[2],nameof(unpacked.Name),typeof(string),unpacked.Name);
                // The DTO's own Id is written to SyncId, while the local id argument goes to @0.
                this.BindSyncId(cmd.Parameters[3],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[4],unpacked);
            }
        }
    }

}
