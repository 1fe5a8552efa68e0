/*
 * Writes each synchronised asset-type-attribute record into a row of the local AssetTypeAttribute
 * table. Both command builders produce SQL over fourteen positional parameters and share one
 * parameter builder, so a command made by either can be filled by BindParameters. BindParameters
 * puts the caller's local key in @0, stores the record's own Id as SyncId, and turns each related
 * record into a local key through the model and id maps. The order in which parameters are built
 * and the indexes BindParameters uses must stay in step.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AssetTypeAttribute_DTO records from synchronised data onto the local AssetTypeAttribute table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetTypeAttributeImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// The table name and the DTO type this handler accepts are handed to the base class.
        /// </summary>
        internal AssetTypeAttributeImportHandler()
            : base("AssetTypeAttribute", typeof(AssetTypeAttribute_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO AssetTypeAttribute (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetTypeId\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"Formula\", \"InstanceCountMax\", \"LastModified\", \"Uuid\", \"ValueOwner\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // In the subquery the bare column names refer to the row being updated. EXCEPT counts
            // two NULLs as equal, so a stored NULL met by a NULL parameter is no change. If all
            // thirteen incoming values match, EXCEPT yields no row, EXISTS is false and zero rows
            // change.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AssetTypeAttribute SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetTypeId\" = @3, \"AttributeId\" = @4, \"Behavior\" = @5, \"ChoiceDefaultValueId\" = @6, \"DefaultFileId\" = @7, \"DefaultValue\" = @8, \"Formula\" = @9, \"InstanceCountMax\" = @10, \"LastModified\" = @11, \"Uuid\" = @12, \"ValueOwner\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetTypeId\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"Formula\", \"InstanceCountMax\", \"LastModified\", \"Uuid\", \"ValueOwner\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // Only @0 and SyncStatus (@2) are declared non-nullable; every other parameter accepts
            // NULL.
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

            DbParameter pAssetTypeId = cmd.CreateParameter();
            pAssetTypeId.ParameterName = "@3";
            pAssetTypeId.Direction = ParameterDirection.Input;
            pAssetTypeId.DbType = DbType.Int64;
            pAssetTypeId.IsNullable = true;
            cmd.Parameters.Add(pAssetTypeId);

            DbParameter pAttributeId = cmd.CreateParameter();
            pAttributeId.ParameterName = "@4";
            pAttributeId.Direction = ParameterDirection.Input;
            pAttributeId.DbType = DbType.Int64;
            pAttributeId.IsNullable = true;
            cmd.Parameters.Add(pAttributeId);

            // Behavior, like DefaultValue, Formula, Uuid and ValueOwner, gets no DbType here, so
            // its DbType stays at the parameter's default.
            DbParameter pBehavior = cmd.CreateParameter();
            pBehavior.ParameterName = "@5";
            pBehavior.Direction = ParameterDirection.Input;
            pBehavior.IsNullable = true;
            cmd.Parameters.Add(pBehavior);

            DbParameter pChoiceDefaultValueId = cmd.CreateParameter();
            pChoiceDefaultValueId.ParameterName = "@6";
            pChoiceDefaultValueId.Direction = ParameterDirection.Input;
            pChoiceDefaultValueId.DbType = DbType.Int64;
            pChoiceDefaultValueId.IsNullable = true;
            cmd.Parameters.Add(pChoiceDefaultValueId);

            DbParameter pDefaultFileId = cmd.CreateParameter();
            pDefaultFileId.ParameterName = "@7";
            pDefaultFileId.Direction = ParameterDirection.Input;
            pDefaultFileId.DbType = DbType.Int64;
            pDefaultFileId.IsNullable = true;
            cmd.Parameters.Add(pDefaultFileId);

            DbParameter pDefaultValue = cmd.CreateParameter();
            pDefaultValue.ParameterName = "@8";
            pDefaultValue.Direction = ParameterDirection.Input;
            pDefaultValue.IsNullable = true;
            cmd.Parameters.Add(pDefaultValue);

            DbParameter pFormula = cmd.CreateParameter();
            pFormula.ParameterName = "@9";
            pFormula.Direction = ParameterDirection.Input;
            pFormula.IsNullable = true;
            cmd.Parameters.Add(pFormula);

            DbParameter pInstanceCountMax = cmd.CreateParameter();
            pInstanceCountMax.ParameterName = "@10";
            pInstanceCountMax.Direction = ParameterDirection.Input;
            pInstanceCountMax.DbType = DbType.Int32;
            pInstanceCountMax.IsNullable = true;
            cmd.Parameters.Add(pInstanceCountMax);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@11";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@12";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            DbParameter pValueOwner = cmd.CreateParameter();
            pValueOwner.ParameterName = "@13";
            pValueOwner.Direction = ParameterDirection.Input;
            pValueOwner.IsNullable = true;
            cmd.Parameters.Add(pValueOwner);

        }

        /// <summary>
        /// A model that is not an AssetTypeAttribute_DTO binds nothing and leaves the parameters as
        /// they were.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetTypeAttribute_DTO assetTypeAttribute)
            {
                // The local key comes from the caller's id, and the record's own Id goes to
                // SyncId. A record with Id 42 and local id 7 gives @0 = 7 and @1 = 42.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], assetTypeAttribute.Id);
                BindSyncStatus(cmd.Parameters[2], assetTypeAttribute);
                // The column and the target table are named separately because they can differ:
                // Attribute resolves against EavAttribute, ChoiceDefaultValue against
                // AttributeChoice and DefaultFile against FileMetaData.
                BindForeignKey(cmd.Parameters[3], "AssetTypeId", "AssetType", assetTypeAttribute.AssetType, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", assetTypeAttribute.Attribute, modelSet, idSet);
                // The type argument is the property's declared type, nullable where the record may
                // lack a value, as with FieldBehavior? here and int? for InstanceCountMax.
                BindValue(cmd.Parameters[5], "Behavior", typeof(FieldBehavior?), assetTypeAttribute.Behavior);
                BindForeignKey(cmd.Parameters[6], "ChoiceDefaultValueId", "AttributeChoice", assetTypeAttribute.ChoiceDefaultValue, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "DefaultFileId", "FileMetaData", assetTypeAttribute.DefaultFile, modelSet, idSet);
                BindValue(cmd.Parameters[8], "DefaultValue", typeof(string), assetTypeAttribute.DefaultValue);
                BindValue(cmd.Parameters[9], "Formula", typeof(string), assetTypeAttribute.Formula);
                BindValue(cmd.Parameters[10], "InstanceCountMax", typeof(int?), assetTypeAttribute.InstanceCountMax);
                BindValue(cmd.Parameters[11], "LastModified", typeof(DateTime?), assetTypeAttribute.LastModified);
                BindValue(cmd.Parameters[12], "Uuid", typeof(string), assetTypeAttribute.Uuid);
                BindValue(cmd.Parameters[13], "ValueOwner", typeof(AssetEavValueOwner?), assetTypeAttribute.ValueOwner);
            }
        }
    }
}
