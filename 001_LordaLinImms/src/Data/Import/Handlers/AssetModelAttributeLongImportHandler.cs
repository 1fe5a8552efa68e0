/*
 * Loads AssetModelAttributeLong DTOs, integer attribute values for asset models, into the
 * AssetModelAttributeLong table. The base UuidImportHandler takes the insert and update commands
 * built here and calls BindParameters for every model. One parameter list of seven entries serves
 * both SQL texts, and foreign keys to EavAttribute and AssetModel are looked up through modelSet
 * and idSet.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    sealed class AssetModelAttributeLongImportHandler : UuidImportHandler
    {
        internal AssetModelAttributeLongImportHandler() : base("AssetModelAttributeLong", [typeof(AssetModelAttributeLong_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // With OR REPLACE, a new row that collides on a unique key removes the old row first,
            // so repeated imports keep one row per Id.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetModelAttributeLong (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Rows are changed only if the new tuple is not already stored. For example, if the
            // stored Value is 7 and @5 is 7 with the other columns equal, EXCEPT yields nothing
            // and the row is skipped. NULLs compare as equal here.
            cmd.CommandText = "UPDATE OR REPLACE AssetModelAttributeLong SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetModelId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

            // No DbType is given, so the provider infers it from the bound Uuid string.
            DbParameter uuidPrm = cmd.CreateParameter();
            uuidPrm.ParameterName = "@4";
            uuidPrm.Direction = ParameterDirection.Input;
            uuidPrm.IsNullable = true;
            cmd.Parameters.Add(uuidPrm);

            DbParameter valuePrm = cmd.CreateParameter();
            valuePrm.ParameterName = "@5";
            valuePrm.Direction = ParameterDirection.Input;
            // Value is a non-nullable Int64, the same type as the id columns.
            valuePrm.DbType = DbType.Int64;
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
            // Only AssetModelAttributeLong_DTO is bound. Other models leave the parameters
            // unchanged.
            if (model is AssetModelAttributeLong_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // SyncId stores the DTO's own Id, while @0 receives the local id from the caller.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(AssetModelAttributeLong_DTO.Uuid), typeof(string), dto.Uuid);
                BindValue(cmd.Parameters[5], nameof(AssetModelAttributeLong_DTO.Value), typeof(long), dto.Value);
                // Maps the AssetModel reference to a local AssetModel row id through the shared
                // lookups.
                BindForeignKey(cmd.Parameters[6], "AssetModelId", "AssetModel", dto.AssetModel, modelSet, idSet);
            }
        }
    }
}
