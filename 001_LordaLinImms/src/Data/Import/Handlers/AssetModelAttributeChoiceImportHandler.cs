/*
 * Writes imported AssetModelAttributeChoice DTOs into the AssetModelAttributeChoice table, either
 * as an upsert or as an update that only fires on a real change. UuidImportHandler gets the two
 * commands from the Create overrides and calls BindParameters for each model, so the seven
 * parameters built by CreateCommandParameters are refilled for each row. The DTO's attribute,
 * value and asset model references become local foreign keys through the shared modelSet and idSet
 * lookups.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    sealed class AssetModelAttributeChoiceImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the table name and the single DTO type this handler accepts to the base class.
        /// </summary>
        internal AssetModelAttributeChoiceImportHandler() : base("AssetModelAttributeChoice", [typeof(AssetModelAttributeChoice_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite syntax: a row that clashes on a unique key such as Id is
            // deleted and written again, so importing the same Id twice overwrites it.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetModelAttributeChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"AssetModelId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause lets the update run only when at least one column
            // differs from the new values. EXCEPT treats two NULLs as equal, so a stored NULL
            // ValueId and a NULL @5 count as unchanged. If all six columns match, no row is
            // touched.
            cmd.CommandText = "UPDATE OR REPLACE AssetModelAttributeChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"AssetModelId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"AssetModelId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

            // No DbType is set here, so the provider takes the type from the string bound later.
            DbParameter uuidPrm = cmd.CreateParameter();
            uuidPrm.ParameterName = "@4";
            uuidPrm.Direction = ParameterDirection.Input;
            uuidPrm.IsNullable = true;
            cmd.Parameters.Add(uuidPrm);

            DbParameter valueIdPrm = cmd.CreateParameter();
            valueIdPrm.ParameterName = "@5";
            valueIdPrm.Direction = ParameterDirection.Input;
            valueIdPrm.DbType = DbType.Int64;
            valueIdPrm.IsNullable = true;
            cmd.Parameters.Add(valueIdPrm);

            DbParameter assetModelIdPrm = cmd.CreateParameter();
            assetModelIdPrm.ParameterName = "@6";
            assetModelIdPrm.Direction = ParameterDirection.Input;
            assetModelIdPrm.DbType = DbType.Int64;
            assetModelIdPrm.IsNullable = true;
            cmd.Parameters.Add(assetModelIdPrm);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetModelAttributeChoice_DTO dto)
            {
                // The caller's local id goes to Id, while the DTO's own Id is kept in SyncId.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Turns the DTO's Attribute reference into a row id of the EavAttribute table,
                // using modelSet and idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(AssetModelAttributeChoice_DTO.Uuid), typeof(string), dto.Uuid);
                BindForeignKey(cmd.Parameters[5], "ValueId", "AttributeChoice", dto.Value, modelSet, idSet);
                BindForeignKey(cmd.Parameters[6], "AssetModelId", "AssetModel", dto.AssetModel, modelSet, idSet);
            }
        }
    }
}
