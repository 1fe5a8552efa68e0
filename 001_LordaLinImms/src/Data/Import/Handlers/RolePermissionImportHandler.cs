/*
 * Imports RolePermission_DTO records, which link a role to a permission, into the SQLite
 * RolePermission table. The constructor hands the table name and DTO type to SyncIdImportHandler.
 * The insert and update commands come from a caller-supplied factory and share one five-parameter
 * layout. BindParameters fills that layout from a local id, the DTO's Id, its sync status, and two
 * references resolved through the model set and id maps.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class RolePermissionImportHandler
        : SyncIdImportHandler
    {
        internal RolePermissionImportHandler()
            : base("RolePermission",typeof(RolePermission_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // The factory provides the command; this method only fills in SQL and parameters.
            var cmd = dbCommandFactory();
            // OR REPLACE replaces any row that clashes on a unique key, such as the same Id,
            // instead of raising an error.
            cmd.CommandText
                = "INSERT OR REPLACE INTO RolePermission (\"Id\", \"SyncId\", \"SyncStatus\", \"RoleId\", \"PermissionId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The row is rewritten only when the EXCEPT subquery finds some difference.
            // Re-importing a link with the same role, permission and sync values leaves EXISTS
            // false and writes nothing, and NULL references on both sides count as equal.
            cmd.CommandText
                = "UPDATE OR REPLACE RolePermission SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"RoleId\" = @3, \"PermissionId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"RoleId\", \"PermissionId\" EXCEPT SELECT @1, @2, @3, @4)";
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
            // RoleId and PermissionId are nullable Int64 foreign keys.
            var roleId = cmd.CreateParameter();
            roleId.ParameterName = "@3";
            roleId.Direction = ParameterDirection.Input;
            roleId.DbType = DbType.Int64;
            roleId.IsNullable = true;
            cmd.Parameters.Add(roleId);
            var permissionId = cmd.CreateParameter();
            permissionId.ParameterName = "@4";
            permissionId.Direction = ParameterDirection.Input;
            permissionId.DbType = DbType.Int64;
            permissionId.IsNullable = true;
            cmd.Parameters.Add(permissionId);
        }

        protected override void BindParameters(
            DbCommand cmd,long id,IClassCode model,
            IDataModelMapSet modelSet,IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing.
            if (model is RolePermission_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                this.BindSyncId(cmd.Parameters[1],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[2],unpacked);
                // Both columns are references, bound through BindForeignKey with the target tables
                // Role and Permission plus the model set and id maps.
                this.BindForeignKey(cmd.Parameters[3],"RoleId","Role",unpacked.Role,modelSet,idSet);
                this.BindForeignKey(cmd.Parameters[4],"PermissionId","Permission",unpacked.Permission,modelSet,idSet);
            }
        }
    }

}
