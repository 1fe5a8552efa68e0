/*
 * Writes each synchronised asset-type record into a row of the local AssetType table. The insert
 * and update texts use the same fourteen positional parameters from one shared builder, and
 * BindParameters fills them by index from the record. The local key arrives from the caller, the
 * record's own Id is kept as SyncId, and related budget category, category and person records are
 * resolved to local keys through the model and id maps.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AssetType_DTO records from synchronised data onto the local AssetType table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetTypeImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// The table name and the accepted DTO type are passed to the base class.
        /// </summary>
        internal AssetTypeImportHandler()
            : base("AssetType", typeof(AssetType_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO AssetType (\"Id\", \"SyncId\", \"SyncStatus\", \"BudgetCategoryId\", \"CategoryId\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Unqualified names in the subquery read the row being updated. EXCEPT treats NULLs as
            // equal, so unchanged NULL columns do not trigger a write. If Name, Disabled and every
            // other value match what is stored, the update affects zero rows.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AssetType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"BudgetCategoryId\" = @3, \"CategoryId\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"Updated\" = @11, \"UpdatedById\" = @12, \"Uuid\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"BudgetCategoryId\", \"CategoryId\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // Id (@0), SyncStatus (@2) and Disabled (@8) are the only parameters declared
            // non-nullable.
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

            DbParameter pBudgetCategoryId = cmd.CreateParameter();
            pBudgetCategoryId.ParameterName = "@3";
            pBudgetCategoryId.Direction = ParameterDirection.Input;
            pBudgetCategoryId.DbType = DbType.Int64;
            pBudgetCategoryId.IsNullable = true;
            cmd.Parameters.Add(pBudgetCategoryId);

            DbParameter pCategoryId = cmd.CreateParameter();
            pCategoryId.ParameterName = "@4";
            pCategoryId.Direction = ParameterDirection.Input;
            pCategoryId.DbType = DbType.Int64;
            pCategoryId.IsNullable = true;
            cmd.Parameters.Add(pCategoryId);

            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@5";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@6";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            // Description, Name and Uuid get no DbType here, so theirs stays at the parameter's
            // default.
            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@7";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            // Disabled is a non-nullable Boolean, matching the plain bool bound to it.
            DbParameter pDisabled = cmd.CreateParameter();
            pDisabled.ParameterName = "@8";
            pDisabled.Direction = ParameterDirection.Input;
            pDisabled.DbType = DbType.Boolean;
            pDisabled.IsNullable = false;
            cmd.Parameters.Add(pDisabled);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@9";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@10";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

            DbParameter pUpdated = cmd.CreateParameter();
            pUpdated.ParameterName = "@11";
            pUpdated.Direction = ParameterDirection.Input;
            pUpdated.DbType = DbType.DateTime;
            pUpdated.IsNullable = true;
            cmd.Parameters.Add(pUpdated);

            DbParameter pUpdatedById = cmd.CreateParameter();
            pUpdatedById.ParameterName = "@12";
            pUpdatedById.Direction = ParameterDirection.Input;
            pUpdatedById.DbType = DbType.Int64;
            pUpdatedById.IsNullable = true;
            cmd.Parameters.Add(pUpdatedById);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@13";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

        }

        /// <summary>
        /// Anything other than an AssetType_DTO binds nothing, and the parameters keep whatever
        /// they held before.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetType_DTO assetType)
            {
                // With a local id of 7 and a record Id of 42, @0 becomes 7 and @1 becomes 42.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], assetType.Id);
                BindSyncStatus(cmd.Parameters[2], assetType);
                // Category resolves against the EntityCategory table, not a table named after the
                // property.
                BindForeignKey(cmd.Parameters[3], "BudgetCategoryId", "BudgetCategory", assetType.BudgetCategory, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "CategoryId", "EntityCategory", assetType.Category, modelSet, idSet);
                // Created, LastModified and Updated are bound as DateTime? and may be NULL.
                BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), assetType.Created);
                // CreatedBy and UpdatedBy (@12) both resolve against the Person table, into
                // separate columns.
                BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", assetType.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[7], "Description", typeof(string), assetType.Description);
                BindValue(cmd.Parameters[8], "Disabled", typeof(bool), assetType.Disabled);
                BindValue(cmd.Parameters[9], "LastModified", typeof(DateTime?), assetType.LastModified);
                BindValue(cmd.Parameters[10], "Name", typeof(string), assetType.Name);
                BindValue(cmd.Parameters[11], "Updated", typeof(DateTime?), assetType.Updated);
                BindForeignKey(cmd.Parameters[12], "UpdatedById", "Person", assetType.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[13], "Uuid", typeof(string), assetType.Uuid);
            }
        }
    }
}
