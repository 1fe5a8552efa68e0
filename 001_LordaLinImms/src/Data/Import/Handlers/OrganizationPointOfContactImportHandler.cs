/*
 * Turns OrganizationPointOfContact_DTO models into rows of a link table whose only data columns
 * are two references, one to Organization and one to PointOfContact. The insert and update
 * commands share the five parameters @0 to @4 built by CreateCommandParameters. BindParameters
 * fills them by index, resolving both references to local keys with BindForeignKey.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps OrganizationPointOfContact_DTO records from synchronised data onto the local OrganizationPointOfContact table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class OrganizationPointOfContactImportHandler : SyncIdImportHandler
    {
        internal OrganizationPointOfContactImportHandler()
            : base("OrganizationPointOfContact", typeof(OrganizationPointOfContact_DTO))
        { }

        /// <summary>
        /// INSERT OR REPLACE overwrites a row that clashes on its key instead of failing, so
        /// importing the same local Id again rewrites the link.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO OrganizationPointOfContact (\"Id\", \"SyncId\", \"SyncStatus\", \"OrganizationId\", \"PointOfContactId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Only SyncId, SyncStatus and the two keys can change. EXCEPT counts NULL against NULL as
        /// equal, so a link to the same pair leaves the row untouched and affects zero rows.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE OrganizationPointOfContact SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"OrganizationId\" = @3, \"PointOfContactId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"OrganizationId\", \"PointOfContactId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Positions matter: Parameters[3] must stay OrganizationId and Parameters[4]
        /// PointOfContactId, because BindParameters addresses them by index.
        /// </summary>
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

            DbParameter pPointOfContactId = cmd.CreateParameter();
            pPointOfContactId.ParameterName = "@4";
            pPointOfContactId.Direction = ParameterDirection.Input;
            pPointOfContactId.DbType = DbType.Int64;
            pPointOfContactId.IsNullable = true;
            cmd.Parameters.Add(pPointOfContactId);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is OrganizationPointOfContact_DTO organizationPointOfContact)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], organizationPointOfContact.Id);
                BindSyncStatus(cmd.Parameters[2], organizationPointOfContact);
                // Both ends are looked up by their target table name through modelSet and idSet,
                // so the row stores a local key for each side.
                BindForeignKey(cmd.Parameters[3], "OrganizationId", "Organization", organizationPointOfContact.Organization, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "PointOfContactId", "PointOfContact", organizationPointOfContact.PointOfContact, modelSet, idSet);
            }
        }
    }
}
