/*
 * Imports ServiceBudgetCategory_DTO records, which pair a category with a service budget, into the
 * SQLite ServiceBudgetCategory table. The constructor gives SyncIdImportHandler the table name and
 * DTO type. The insert and update overrides build commands from a caller-supplied factory with one
 * shared five-parameter layout. BindParameters fills that layout from a local id, two references
 * resolved through the model set and id maps, the DTO's Id and its sync status.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ServiceBudgetCategoryImportHandler
        : SyncIdImportHandler
    {
        internal ServiceBudgetCategoryImportHandler()
            : base("ServiceBudgetCategory",typeof(ServiceBudgetCategory_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // The command comes from the factory; only its SQL and parameters are set here.
            var cmd = dbCommandFactory();
            // OR REPLACE deletes a row that clashes on a unique key, such as the same Id, and
            // inserts this one in its place.
            cmd.CommandText
                = "INSERT OR REPLACE INTO ServiceBudgetCategory (\"Id\", \"CategoryId\", \"ServiceBudgetId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) guard skips the write when CategoryId, ServiceBudgetId,
            // SyncId and SyncStatus all already match, with two NULLs treated as equal. A change
            // to any one of them lets the update run.
            cmd.CommandText
                = "UPDATE OR REPLACE ServiceBudgetCategory SET \"CategoryId\" = @1, \"ServiceBudgetId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"CategoryId\", \"ServiceBudgetId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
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
            // CategoryId and ServiceBudgetId are nullable Int64 foreign keys.
            var categoryId = cmd.CreateParameter();
            categoryId.ParameterName = "@1";
            categoryId.Direction = ParameterDirection.Input;
            categoryId.DbType = DbType.Int64;
            categoryId.IsNullable = true;
            cmd.Parameters.Add(categoryId);
            var serviceBudgetId = cmd.CreateParameter();
            serviceBudgetId.ParameterName = "@2";
            serviceBudgetId.Direction = ParameterDirection.Input;
            serviceBudgetId.DbType = DbType.Int64;
            serviceBudgetId.IsNullable = true;
            cmd.Parameters.Add(serviceBudgetId);
            var syncId = cmd.CreateParameter();
            syncId.ParameterName = "@3";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);
            // SyncStatus is the only non-nullable parameter besides Id.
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
            // Only a ServiceBudgetCategory_DTO is bound; other models leave the parameters as they
            // are.
            if (model is ServiceBudgetCategory_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                // The category reference targets the EntityCategory table, not a table named
                // Category.
                this.BindForeignKey(cmd.Parameters[1],"CategoryId","EntityCategory",unpacked.Category,modelSet,idSet);
                this.BindForeignKey(cmd.Parameters[2],"ServiceBudgetId","ServiceBudget",unpacked.ServiceBudget,modelSet,idSet);
                // SyncId takes the DTO's Id at @3, matching the later position of the sync columns
                // in this table's SQL.
                this.BindSyncId(cmd.Parameters[3],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[4],unpacked);
            }
        }
    }

}
