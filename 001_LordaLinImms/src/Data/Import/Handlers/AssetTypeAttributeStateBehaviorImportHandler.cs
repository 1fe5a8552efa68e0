using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AssetTypeAttributeStateBehavior_DTO records from synchronised data onto the local AssetTypeAttributeStateBehavior table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetTypeAttributeStateBehaviorImportHandler : SyncIdImportHandler
    {
        internal AssetTypeAttributeStateBehaviorImportHandler()
            : base("AssetTypeAttributeStateBehavior", typeof(AssetTypeAttributeStateBehavior_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = "INSERT OR REPLACE INTO AssetTypeAttributeStateBehavior (\"Id\", \"SyncId\", \"SyncStatus\", \"AssociationId\", \"Behavior\", \"LastModified\", \"StateId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AssetTypeAttributeStateBehavior SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssociationId\" = @3, \"Behavior\" = @4, \"LastModified\" = @5, \"StateId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssociationId\", \"Behavior\", \"LastModified\", \"StateId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

            DbParameter pAssociationId = cmd.CreateParameter();
            pAssociationId.ParameterName = "@3";
            pAssociationId.Direction = ParameterDirection.Input;
            pAssociationId.DbType = DbType.Int64;
            pAssociationId.IsNullable = true;
            cmd.Parameters.Add(pAssociationId);

            DbParameter pBehavior = cmd.CreateParameter();
            pBehavior.ParameterName = "@4";
            pBehavior.Direction = ParameterDirection.Input;
            pBehavior.IsNullable = true;
            cmd.Parameters.Add(pBehavior);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@5";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            DbParameter pStateId = cmd.CreateParameter();
            pStateId.ParameterName = "@6";
            pStateId.Direction = ParameterDirection.Input;
            pStateId.DbType = DbType.Int64;
            pStateId.IsNullable = true;
            cmd.Parameters.Add(pStateId);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetTypeAttributeStateBehavior_DTO assetTypeAttributeStateBehavior)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], assetTypeAttributeStateBehavior.Id);
                BindSyncStatus(cmd.Parameters[2], assetTypeAttributeStateBehavior);
                BindForeignKey(cmd.Parameters[3], "AssociationId", "AssetTypeAttribute", assetTypeAttributeStateBehavior.Association, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Behavior", typeof(FieldBehavior?), assetTypeAttributeStateBehavior.Behavior);
                BindValue(cmd.Parameters[5], "LastModified", typeof(DateTime?), assetTypeAttributeStateBehavior.LastModified);
                BindForeignKey(cmd.Parameters[6], "StateId", "EntityState", assetTypeAttributeStateBehavior.State, modelSet, idSet);
            }
        }
    }
}
