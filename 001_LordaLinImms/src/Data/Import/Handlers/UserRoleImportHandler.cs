/*
 * Writes user role assignments to the UserRole table on top of SyncIdImportHandler. This handler
 * supplies only the SQL commands and the way a UserRole_DTO fills their parameters. Unlike the
 * composite-key handlers, each row keeps the DTO's own Id as its SyncId and takes its sync status
 * from the DTO. Role and User are stored as foreign keys resolved through the "Role" and "Person"
 * id maps.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class UserRoleImportHandler
        : SyncIdImportHandler
    {
        internal UserRoleImportHandler()
            : base("UserRole", typeof(UserRole_DTO))
        {
        }

        #region fixture configuration

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE replaces any row that conflicts on a unique constraint; @0 to @5
            // follow the column list.
            cmd.CommandText = @"INSERT OR REPLACE INTO UserRole (""Id"", ""SyncId"", ""SyncStatus"", ""ContainerId"", ""RoleId"", ""UserId"") VALUES(@0, @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS … EXCEPT guard skips the update when every column already equals its new
            // value, with NULLs treated as equal.
            cmd.CommandText = @"UPDATE OR REPLACE UserRole SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""ContainerId"" = @3, ""RoleId"" = @4, ""UserId"" = @5 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""ContainerId"", ""RoleId"", ""UserId"" EXCEPT SELECT @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The order must match the indexes used by BindParameters: Id, SyncId, SyncStatus,
        /// ContainerId, RoleId, UserId. Every parameter except Id and SyncStatus is nullable.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@0";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@1";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@2";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int32;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@3";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@4";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@5";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model
            , IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is UserRole_DTO role)
            {
                BindId(cmd.Parameters[0], id);
                // The local row id goes to @0, while SyncId holds the DTO's own Id, so the row
                // keeps the id it was imported under.
                BindSyncId(cmd.Parameters[1], role.Id);
                // The sync status is taken from the role DTO rather than fixed to Synchronized.
                BindSyncStatus(cmd.Parameters[2], role);
                BindValue(cmd.Parameters[3], nameof(UserRole_DTO.ContainerId), typeof(long?), role.ContainerId);
                // The nameof expressions produce "RoleId" and "UserId", matching the SQL columns;
                // users are resolved through the "Person" table.
                BindForeignKey(cmd.Parameters[4], $"{nameof(UserRole_DTO.Role)}Id", "Role", role.Role, modelSet, idSet);
                BindForeignKey(cmd.Parameters[5], $"{nameof(UserRole_DTO.User)}Id", "Person", role.User, modelSet, idSet);
            }
        }

        #endregion
    }
}
