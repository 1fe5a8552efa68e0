/*
 * Writes AssetModelAttributeString DTOs, text attribute values of asset models, into the
 * AssetModelAttributeString table. The base handler uses the insert-or-replace and change-only
 * update commands built here and, for each model, calls BindParameters to refill the seven shared
 * parameters. Unlike the numeric attribute handlers, Value here is nullable and has no fixed
 * DbType.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    sealed class AssetModelAttributeStringImportHandler : UuidImportHandler
    {
        internal AssetModelAttributeStringImportHandler() : base("AssetModelAttributeString", [typeof(AssetModelAttributeString_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // SQLite's INSERT OR REPLACE deletes any row clashing on a unique key before
            // inserting, so an Id seen again is overwritten.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetModelAttributeString (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // EXISTS over SELECT stored columns EXCEPT SELECT new values is true only if something
            // differs. A NULL Value stored and a NULL @5 count as equal, and so does "abc" against
            // "abc". Identical rows are left as they are.
            cmd.CommandText = "UPDATE OR REPLACE AssetModelAttributeString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetModelId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter idPrm = cmd.CreateParameter();
            idPrm.ParameterName = "@0";
            idPrm.Direction = ParameterDirection.Input;
            idPrm.DbType = DbType.Int64;
            idPrm.IsNullable = false;
            cmd.Parameters.Add(idPrm);

            DbParameter syncIdPrm = cmd.CreateParameter();
            syncIdPrm.ParameterName = "@1";
            syncIdPrm.Direction = ParameterDirection.Input;
            syncIdPrm.DbType = DbType.Int64;
            syncIdPrm.IsNullable = true;
            cmd.Parameters.Add(syncIdPrm);

            DbParameter syncStatusPrm = cmd.CreateParameter();
            syncStatusPrm.ParameterName = "@2";
            syncStatusPrm.Direction = ParameterDirection.Input;
            syncStatusPrm.DbType = DbType.Int32;
            syncStatusPrm.IsNullable = false;
            cmd.Parameters.Add(syncStatusPrm);

            DbParameter attributeIdPrm = cmd.CreateParameter();
            attributeIdPrm.ParameterName = "@3";
            attributeIdPrm.Direction = ParameterDirection.Input;
            attributeIdPrm.DbType = DbType.Int64;
            attributeIdPrm.IsNullable = true;
            cmd.Parameters.Add(attributeIdPrm);

            DbParameter uuidPrm = cmd.CreateParameter();
            uuidPrm.ParameterName = "@4";
            uuidPrm.Direction = ParameterDirection.Input;
            uuidPrm.IsNullable = true;
            cmd.Parameters.Add(uuidPrm);

            DbParameter valuePrm = cmd.CreateParameter();
            valuePrm.ParameterName = "@5";
            valuePrm.Direction = ParameterDirection.Input;
            // Value has no DbType and accepts NULL, so both its type and nullability come from
            // what BindValue supplies.
            valuePrm.IsNullable = true;
            cmd.Parameters.Add(valuePrm);

            DbParameter assetModelIdPrm = cmd.CreateParameter();
            assetModelIdPrm.ParameterName = "@6";
            assetModelIdPrm.Direction = ParameterDirection.Input;
            assetModelIdPrm.DbType = DbType.Int64;
            assetModelIdPrm.IsNullable = true;
            cmd.Parameters.Add(assetModelIdPrm);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetModelAttributeString_DTO dto)
            {
                // Id is the caller's local id. The DTO's Id goes to SyncId.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Resolves the Attribute reference to an EavAttribute row id through modelSet and
                // idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(AssetModelAttributeString_DTO.Uuid), typeof(string), dto.Uuid);
                // Uuid and Value are both bound as strings through BindValue, each with its member
                // name.
                BindValue(cmd.Parameters[5], nameof(AssetModelAttributeString_DTO.Value), typeof(string), dto.Value);
                BindForeignKey(cmd.Parameters[6], "AssetModelId", "AssetModel", dto.AssetModel, modelSet, idSet);
            }
        }
    }
}
