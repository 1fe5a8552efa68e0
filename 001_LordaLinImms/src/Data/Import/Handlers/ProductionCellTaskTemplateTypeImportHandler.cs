/*
 * Writes imported ProductionCellTaskTemplateType records, each linking a TaskTemplateType to a
 * ProductionCell, into the local table of that name. The insert and update overrides take a new
 * command from the supplied factory and attach the same five positional parameters. BindParameters
 * fills those parameters by index from a ProductionCellTaskTemplateType_DTO. The index of each
 * parameter, its @n name and its column must therefore stay aligned across both SQL strings and
 * the binding.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ProductionCellTaskTemplateTypeImportHandler : SyncIdImportHandler
    {
        internal ProductionCellTaskTemplateTypeImportHandler()
            : base("ProductionCellTaskTemplateType", new Type[] {typeof(ProductionCellTaskTemplateType_DTO)})
        {}

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE lets a re-imported link overwrite a row it clashes with on a
            // unique constraint.
            cmd.CommandText = "INSERT OR REPLACE INTO ProductionCellTaskTemplateType (\"Id\", \"ProductionCellId\", \"TaskTemplateTypeId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update writes only when at least one of the four columns differs from @1..@4.
            // For example, a link re-imported with the same cell, template type, SyncId and
            // SyncStatus leaves the EXCEPT empty, so no row changes.
            cmd.CommandText = "UPDATE OR REPLACE ProductionCellTaskTemplateType SET \"ProductionCellId\" = @1, \"TaskTemplateTypeId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"ProductionCellId\", \"TaskTemplateTypeId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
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
            // Any model of another type binds nothing, leaving earlier parameter values in place.
            ProductionCellTaskTemplateType_DTO impModel = model as ProductionCellTaskTemplateType_DTO;
            if (impModel != null) {
                BindId(cmd.Parameters[0], id);
                // Both links are bound from referenced objects with their table names, not from
                // raw ids.
                BindForeignKey(cmd.Parameters[1], "ProductionCellId", "ProductionCell", impModel.ProductionCell, modelSet, idSet);
                BindForeignKey(cmd.Parameters[2], "TaskTemplateTypeId", "TaskTemplateType", impModel.TaskTemplateType, modelSet, idSet);
                // The model's Id is stored as SyncId, apart from the local Id at @0.
                BindSyncId(cmd.Parameters[3], impModel.Id);
                BindSyncStatus(cmd.Parameters[4], impModel);
            }
        }
    }
}
