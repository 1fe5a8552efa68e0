using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps PowerDBDeviceGuid_DTO records from synchronised data onto the local PowerDBDeviceGuid table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class PowerDBDeviceGuidImportHandler : SyncIdImportHandler
    {
        internal PowerDBDeviceGuidImportHandler()
            : base("PowerDBDeviceGuid", typeof(PowerDBDeviceGuid_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO PowerDBDeviceGuid (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetDeleteAttempt\", \"AssetDeletedSuccessfully\", \"Completed\", \"Created\", \"CreatedById\", \"DeviceGuid\", \"FormGuid\", \"PowerDbAssetGuid\", \"PowerDbResultGuid\", \"ResultDeleteAttempt\", \"ResultDeletedSuccessfully\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE PowerDBDeviceGuid SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetDeleteAttempt\" = @3, \"AssetDeletedSuccessfully\" = @4, \"Completed\" = @5, \"Created\" = @6, \"CreatedById\" = @7, \"DeviceGuid\" = @8, \"FormGuid\" = @9, \"PowerDbAssetGuid\" = @10, \"PowerDbResultGuid\" = @11, \"ResultDeleteAttempt\" = @12, \"ResultDeletedSuccessfully\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetDeleteAttempt\", \"AssetDeletedSuccessfully\", \"Completed\", \"Created\", \"CreatedById\", \"DeviceGuid\", \"FormGuid\", \"PowerDbAssetGuid\", \"PowerDbResultGuid\", \"ResultDeleteAttempt\", \"ResultDeletedSuccessfully\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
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

            DbParameter pAssetDeleteAttempt = cmd.CreateParameter();
            pAssetDeleteAttempt.ParameterName = "@3";
            pAssetDeleteAttempt.Direction = ParameterDirection.Input;
            pAssetDeleteAttempt.DbType = DbType.DateTime;
            pAssetDeleteAttempt.IsNullable = true;
            cmd.Parameters.Add(pAssetDeleteAttempt);

            DbParameter pAssetDeletedSuccessfully = cmd.CreateParameter();
            pAssetDeletedSuccessfully.ParameterName = "@4";
            pAssetDeletedSuccessfully.Direction = ParameterDirection.Input;
            pAssetDeletedSuccessfully.DbType = DbType.Boolean;
            pAssetDeletedSuccessfully.IsNullable = false;
            cmd.Parameters.Add(pAssetDeletedSuccessfully);

            DbParameter pCompleted = cmd.CreateParameter();
            pCompleted.ParameterName = "@5";
            pCompleted.Direction = ParameterDirection.Input;
            pCompleted.DbType = DbType.DateTime;
            pCompleted.IsNullable = true;
            cmd.Parameters.Add(pCompleted);

            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@6";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@7";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            DbParameter pDeviceGuid = cmd.CreateParameter();
            pDeviceGuid.ParameterName = "@8";
            pDeviceGuid.Direction = ParameterDirection.Input;
            pDeviceGuid.IsNullable = false;
            cmd.Parameters.Add(pDeviceGuid);

            DbParameter pFormGuid = cmd.CreateParameter();
            pFormGuid.ParameterName = "@9";
            pFormGuid.Direction = ParameterDirection.Input;
            pFormGuid.IsNullable = false;
            cmd.Parameters.Add(pFormGuid);

            DbParameter pPowerDbAssetGuid = cmd.CreateParameter();
            pPowerDbAssetGuid.ParameterName = "@10";
            pPowerDbAssetGuid.Direction = ParameterDirection.Input;
            pPowerDbAssetGuid.IsNullable = false;
            cmd.Parameters.Add(pPowerDbAssetGuid);

            DbParameter pPowerDbResultGuid = cmd.CreateParameter();
            pPowerDbResultGuid.ParameterName = "@11";
            pPowerDbResultGuid.Direction = ParameterDirection.Input;
            pPowerDbResultGuid.IsNullable = true;
            cmd.Parameters.Add(pPowerDbResultGuid);

            DbParameter pResultDeleteAttempt = cmd.CreateParameter();
            pResultDeleteAttempt.ParameterName = "@12";
            pResultDeleteAttempt.Direction = ParameterDirection.Input;
            pResultDeleteAttempt.DbType = DbType.DateTime;
            pResultDeleteAttempt.IsNullable = true;
            cmd.Parameters.Add(pResultDeleteAttempt);

            DbParameter pResultDeletedSuccessfully = cmd.CreateParameter();
            pResultDeletedSuccessfully.ParameterName = "@13";
            pResultDeletedSuccessfully.Direction = ParameterDirection.Input;
            pResultDeletedSuccessfully.DbType = DbType.Boolean;
            pResultDeletedSuccessfully.IsNullable = false;
            cmd.Parameters.Add(pResultDeletedSuccessfully);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is PowerDBDeviceGuid_DTO powerDBDeviceGuid)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], powerDBDeviceGuid.Id);
                BindSyncStatus(cmd.Parameters[2], powerDBDeviceGuid);
                BindValue(cmd.Parameters[3], "AssetDeleteAttempt", typeof(DateTime?), powerDBDeviceGuid.AssetDeleteAttempt);
                BindValue(cmd.Parameters[4], "AssetDeletedSuccessfully", typeof(bool), powerDBDeviceGuid.AssetDeletedSuccessfully);
                BindValue(cmd.Parameters[5], "Completed", typeof(DateTime?), powerDBDeviceGuid.Completed);
                BindValue(cmd.Parameters[6], "Created", typeof(DateTime?), powerDBDeviceGuid.Created);
                BindForeignKey(cmd.Parameters[7], "CreatedById", "Person", powerDBDeviceGuid.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[8], "DeviceGuid", typeof(string), powerDBDeviceGuid.DeviceGuid);
                BindValue(cmd.Parameters[9], "FormGuid", typeof(string), powerDBDeviceGuid.FormGuid);
                BindValue(cmd.Parameters[10], "PowerDbAssetGuid", typeof(string), powerDBDeviceGuid.PowerDBAssetGuid);
                BindValue(cmd.Parameters[11], "PowerDbResultGuid", typeof(string), powerDBDeviceGuid.PowerDBResultGuid);
                BindValue(cmd.Parameters[12], "ResultDeleteAttempt", typeof(DateTime?), powerDBDeviceGuid.ResultDeleteAttempt);
                BindValue(cmd.Parameters[13], "ResultDeletedSuccessfully", typeof(bool), powerDBDeviceGuid.ResultDeletedSuccessfully);
            }
        }
    }
}
