/*
 * Stores imported AssetModelAttributeDatetime DTOs, each holding one date-time attribute value for
 * an asset model, in the AssetModelAttributeDatetime table. The base handler builds an
 * insert-or-replace command and a change-only update from the overrides below. For each model it
 * then calls BindParameters, which fills the same seven positional parameters, including a
 * non-nullable DateTime Value.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    sealed class AssetModelAttributeDatetimeImportHandler : UuidImportHandler
    {
        internal AssetModelAttributeDatetimeImportHandler() : base("AssetModelAttributeDatetime", [typeof(AssetModelAttributeDatetime_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // A clash on Id or another unique key makes SQLite drop the old row and write this one
            // in its place.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetModelAttributeDatetime (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The correlated EXCEPT subquery compares the stored row with the new values. If every
            // column is equal, with NULLs treated as equal, EXISTS is false and the row stays
            // untouched. A date that differs in any stored part counts as a change.
            cmd.CommandText = "UPDATE OR REPLACE AssetModelAttributeDatetime SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"AssetModelId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"AssetModelId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
            // Value is declared DateTime and not nullable, unlike the foreign keys around it.
            valuePrm.DbType = DbType.DateTime;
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
            // A model of any other type binds nothing, so the parameters keep their previous
            // values.
            if (model is AssetModelAttributeDatetime_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id is the remote identity and goes to SyncId. The local row id comes
                // from the caller.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(AssetModelAttributeDatetime_DTO.Uuid), typeof(string), dto.Uuid);
                // The name and CLR type passed along with the value are for BindValue, which binds
                // the date to @5.
                BindValue(cmd.Parameters[5], nameof(AssetModelAttributeDatetime_DTO.Value), typeof(DateTime), dto.Value);
                BindForeignKey(cmd.Parameters[6], "AssetModelId", "AssetModel", dto.AssetModel, modelSet, idSet);
            }
        }
    }
}
