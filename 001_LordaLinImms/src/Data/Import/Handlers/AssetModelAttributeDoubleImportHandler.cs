/*
 * Imports AssetModelAttributeDouble DTOs, each giving one floating-point attribute value for an
 * asset model, into the table of the same name. The two Create overrides give the base class an
 * insert-or-replace command and an update that skips unchanged rows. Both commands share one
 * parameter layout, and BindParameters fills that layout by index for each model, resolving the
 * attribute and asset model references through modelSet and idSet.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    sealed class AssetModelAttributeDoubleImportHandler : UuidImportHandler
    {
        internal AssetModelAttributeDoubleImportHandler() : base("AssetModelAttributeDouble", [typeof(AssetModelAttributeDouble_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Uses SQLite's conflict rule: an existing row with the same unique key is replaced
            // instead of making the insert fail.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetModelAttributeDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The update applies only when at least one of the six columns differs. EXCEPT
            // compares the double exactly, so 2.5 stored against 2.5 bound changes nothing, while
            // 2.5 against 2.5000001 rewrites the row.
            cmd.CommandText = "UPDATE OR REPLACE AssetModelAttributeDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetModelId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

            // Uuid is left without a DbType, so the bound string decides its type.
            DbParameter uuidPrm = cmd.CreateParameter();
            uuidPrm.ParameterName = "@4";
            uuidPrm.Direction = ParameterDirection.Input;
            uuidPrm.IsNullable = true;
            cmd.Parameters.Add(uuidPrm);

            DbParameter valuePrm = cmd.CreateParameter();
            valuePrm.ParameterName = "@5";
            valuePrm.Direction = ParameterDirection.Input;
            // The attribute value is a non-nullable Double.
            valuePrm.DbType = DbType.Double;
            valuePrm.IsNullable = false;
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
            if (model is AssetModelAttributeDouble_DTO dto)
            {
                // Id takes the caller's local id. SyncId keeps the DTO's own Id.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Resolves the Attribute reference to a local EavAttribute id through modelSet and
                // idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(AssetModelAttributeDouble_DTO.Uuid), typeof(string), dto.Uuid);
                // BindValue receives the member name and typeof(double) together with the value
                // bound to @5.
                BindValue(cmd.Parameters[5], nameof(AssetModelAttributeDouble_DTO.Value), typeof(double), dto.Value);
                BindForeignKey(cmd.Parameters[6], "AssetModelId", "AssetModel", dto.AssetModel, modelSet, idSet);
            }
        }
    }
}
