/*
 * Writes imported ProductionCellDeviceType records, each linking a DeviceType to a ProductionCell,
 * into the local table of that name. The insert and update overrides take a command from the
 * supplied factory and add the same five positional parameters. BindParameters fills those
 * parameters by index from one ProductionCellDeviceType_DTO, so parameter n must keep the name @n
 * used in both SQL strings. The update rewrites a row only when its stored values differ from the
 * incoming ones.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ProductionCellDeviceTypeImportHandler : SyncIdImportHandler
    {
        internal ProductionCellDeviceTypeImportHandler()
            : base("ProductionCellDeviceType", new Type[] {typeof(ProductionCellDeviceType_DTO)})
        {}

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // SQLite's INSERT OR REPLACE deletes a row that clashes on a unique constraint and
            // inserts this one instead.
            cmd.CommandText = "INSERT OR REPLACE INTO ProductionCellDeviceType (\"Id\", \"DeviceTypeId\", \"ProductionCellId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The write is skipped when DeviceTypeId, ProductionCellId, SyncId and SyncStatus all
            // equal @1..@4. For example, re-importing an unchanged link leaves its row alone,
            // because the EXCEPT result is empty. NULLs compare as equal here.
            cmd.CommandText = "UPDATE OR REPLACE ProductionCellDeviceType SET \"DeviceTypeId\" = @1, \"ProductionCellId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"DeviceTypeId\", \"ProductionCellId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            p0.DbType = DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);
            DbParameter p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);
            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int64;
            p2.IsNullable = true;
            cmd.Parameters.Add(p2);
            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Int64;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);
            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Int32;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
        }
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            ProductionCellDeviceType_DTO impModel = model as ProductionCellDeviceType_DTO;
            if (impModel != null) {
                // @0 takes the local id argument, while the model's Id goes to SyncId at @3.
                BindId(cmd.Parameters[0], id);
                // Both links are bound from referenced objects plus their table names and the two
                // maps, not from raw ids.
                BindForeignKey(cmd.Parameters[1], "DeviceTypeId", "DeviceType", impModel.DeviceType, modelSet, idSet);
                BindForeignKey(cmd.Parameters[2], "ProductionCellId", "ProductionCell", impModel.ProductionCell, modelSet, idSet);
                BindSyncId(cmd.Parameters[3], impModel.Id);
                BindSyncStatus(cmd.Parameters[4], impModel);
            }
        }
    }
}
