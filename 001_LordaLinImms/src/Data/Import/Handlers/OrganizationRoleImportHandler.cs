/*
 * Builds the two statements that write synchronised organisation-role records into the local
 * OrganizationRole table, and fills their parameters from one record at a time. The insert and the
 * update both get the same five parameters from CreateCommandParameters, so BindParameters can
 * fill either command by position. @0 is the local row key, @1 the record's own id, @2 its sync
 * status, @3 the key bound from its Organization reference and @4 its Role.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps OrganizationRole_DTO records from synchronised data onto the local OrganizationRole table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class OrganizationRoleImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Hands the base class the table name and the one DTO type this handler binds.
        /// </summary>
        internal OrganizationRoleImportHandler()
            : base("OrganizationRole", typeof(OrganizationRole_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Under SQLite's OR REPLACE, a row that clashes on the primary key or a unique column
            // is deleted before the new one goes in, so importing the same Id twice overwrites
            // instead of failing.
            cmd.CommandText = "INSERT OR REPLACE INTO OrganizationRole (\"Id\", \"SyncId\", \"SyncStatus\", \"OrganizationId\", \"Role\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example: the stored row holds SyncId 9, SyncStatus 1, OrganizationId 4 and Role 2, and
        /// the same four values are bound. The EXCEPT then returns nothing, EXISTS is false and no
        /// row is written. EXCEPT counts two NULLs as equal, so a column that is null and stays
        /// null also counts as unchanged.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE OrganizationRole SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"OrganizationId\" = @3, \"Role\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"OrganizationId\", \"Role\" EXCEPT SELECT @1, @2, @3, @4)";
            // Shares the insert's parameter list, so one BindParameters works for both commands.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            DbParameter pOrganizationId = cmd.CreateParameter();
            pOrganizationId.ParameterName = "@3";
            pOrganizationId.Direction = ParameterDirection.Input;
            pOrganizationId.DbType = DbType.Int64;
            pOrganizationId.IsNullable = true;
            cmd.Parameters.Add(pOrganizationId);

            DbParameter pRole = cmd.CreateParameter();
            pRole.ParameterName = "@4";
            pRole.Direction = ParameterDirection.Input;
            pRole.IsNullable = true;
            cmd.Parameters.Add(pRole);

        }

        /// <summary>
        /// The local key comes from the caller, while the record's own Id goes to the SyncId
        /// column, so local and synchronised ids stay in separate columns.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing and leaves the parameters as they were.
            if (model is OrganizationRole_DTO organizationRole)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], organizationRole.Id);
                BindSyncStatus(cmd.Parameters[2], organizationRole);
                // The Organization reference is resolved against the Organization table through
                // modelSet and idSet before it lands in @3.
                BindForeignKey(cmd.Parameters[3], "OrganizationId", "Organization", organizationRole.Organization, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Role", typeof(OrganizationRoleEnum?), organizationRole.Role);
            }
        }
    }
}
