/*
 * Turns LocationTypeAttribute_DTO models into rows of the LocationTypeAttribute table. The insert
 * and update commands each get the thirteen parameters @0 to @12 from CreateCommandParameters, and
 * BindParameters fills them by index from one model. Four columns are references to other tables
 * (AttributeId, ChoiceDefaultValueId, DefaultFileId, LocationTypeId), resolved to local keys with
 * BindForeignKey. The rest are copied as plain values.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps LocationTypeAttribute_DTO records from synchronised data onto the local LocationTypeAttribute table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class LocationTypeAttributeImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Only LocationTypeAttribute_DTO is handed to the base. Any other model that reaches
        /// BindParameters leaves the parameters untouched.
        /// </summary>
        internal LocationTypeAttributeImportHandler()
            : base("LocationTypeAttribute", typeof(LocationTypeAttribute_DTO))
        { }

        /// <summary>
        /// INSERT OR REPLACE overwrites a row that clashes on its key instead of failing, so
        /// importing the same local Id again replaces the whole row.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO LocationTypeAttribute (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"Formula\", \"InstanceCountMax\", \"LastModified\", \"LocationTypeId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Id is only matched, never set. EXCEPT treats NULL as equal to NULL, so a nullable
            // column such as Formula that stays NULL does not count as a change. A fully identical
            // row yields zero affected rows.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE LocationTypeAttribute SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Behavior\" = @4, \"ChoiceDefaultValueId\" = @5, \"DefaultFileId\" = @6, \"DefaultValue\" = @7, \"Formula\" = @8, \"InstanceCountMax\" = @9, \"LastModified\" = @10, \"LocationTypeId\" = @11, \"Uuid\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"Formula\", \"InstanceCountMax\", \"LastModified\", \"LocationTypeId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Order matters here: BindParameters reads Parameters[0] to [12] by position. This list,
        /// both SQL strings and the binding calls must stay aligned.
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

            DbParameter pAttributeId = cmd.CreateParameter();
            pAttributeId.ParameterName = "@3";
            pAttributeId.Direction = ParameterDirection.Input;
            pAttributeId.DbType = DbType.Int64;
            pAttributeId.IsNullable = true;
            cmd.Parameters.Add(pAttributeId);

            // Behavior, DefaultValue, Formula and Uuid have no DbType set. The value BindValue
            // assigns decides how they are sent.
            DbParameter pBehavior = cmd.CreateParameter();
            pBehavior.ParameterName = "@4";
            pBehavior.Direction = ParameterDirection.Input;
            pBehavior.IsNullable = true;
            cmd.Parameters.Add(pBehavior);

            DbParameter pChoiceDefaultValueId = cmd.CreateParameter();
            pChoiceDefaultValueId.ParameterName = "@5";
            pChoiceDefaultValueId.Direction = ParameterDirection.Input;
            pChoiceDefaultValueId.DbType = DbType.Int64;
            pChoiceDefaultValueId.IsNullable = true;
            cmd.Parameters.Add(pChoiceDefaultValueId);

            DbParameter pDefaultFileId = cmd.CreateParameter();
            pDefaultFileId.ParameterName = "@6";
            pDefaultFileId.Direction = ParameterDirection.Input;
            pDefaultFileId.DbType = DbType.Int64;
            pDefaultFileId.IsNullable = true;
            cmd.Parameters.Add(pDefaultFileId);

            DbParameter pDefaultValue = cmd.CreateParameter();
            pDefaultValue.ParameterName = "@7";
            pDefaultValue.Direction = ParameterDirection.Input;
            pDefaultValue.IsNullable = true;
            cmd.Parameters.Add(pDefaultValue);

            DbParameter pFormula = cmd.CreateParameter();
            pFormula.ParameterName = "@8";
            pFormula.Direction = ParameterDirection.Input;
            pFormula.IsNullable = true;
            cmd.Parameters.Add(pFormula);

            // Int32 and nullable, matching the int? it is bound from.
            DbParameter pInstanceCountMax = cmd.CreateParameter();
            pInstanceCountMax.ParameterName = "@9";
            pInstanceCountMax.Direction = ParameterDirection.Input;
            pInstanceCountMax.DbType = DbType.Int32;
            pInstanceCountMax.IsNullable = true;
            cmd.Parameters.Add(pInstanceCountMax);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@10";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            DbParameter pLocationTypeId = cmd.CreateParameter();
            pLocationTypeId.ParameterName = "@11";
            pLocationTypeId.Direction = ParameterDirection.Input;
            pLocationTypeId.DbType = DbType.Int64;
            pLocationTypeId.IsNullable = true;
            cmd.Parameters.Add(pLocationTypeId);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@12";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is LocationTypeAttribute_DTO locationTypeAttribute)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], locationTypeAttribute.Id);
                BindSyncStatus(cmd.Parameters[2], locationTypeAttribute);
                // Reference columns name both the column and the target table; for example,
                // AttributeId resolves against EavAttribute. The stored value is a local key
                // looked up through modelSet and idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", locationTypeAttribute.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Behavior", typeof(FieldBehavior?), locationTypeAttribute.Behavior);
                // ChoiceDefaultValueId and DefaultFileId point at two different tables,
                // AttributeChoice and FileMetaData, even though both are defaults.
                BindForeignKey(cmd.Parameters[5], "ChoiceDefaultValueId", "AttributeChoice", locationTypeAttribute.ChoiceDefaultValue, modelSet, idSet);
                BindForeignKey(cmd.Parameters[6], "DefaultFileId", "FileMetaData", locationTypeAttribute.DefaultFile, modelSet, idSet);
                BindValue(cmd.Parameters[7], "DefaultValue", typeof(string), locationTypeAttribute.DefaultValue);
                BindValue(cmd.Parameters[8], "Formula", typeof(string), locationTypeAttribute.Formula);
                BindValue(cmd.Parameters[9], "InstanceCountMax", typeof(int?), locationTypeAttribute.InstanceCountMax);
                BindValue(cmd.Parameters[10], "LastModified", typeof(DateTime?), locationTypeAttribute.LastModified);
                BindForeignKey(cmd.Parameters[11], "LocationTypeId", "LocationType", locationTypeAttribute.LocationType, modelSet, idSet);
                BindValue(cmd.Parameters[12], "Uuid", typeof(string), locationTypeAttribute.Uuid);
            }
        }
    }
}
