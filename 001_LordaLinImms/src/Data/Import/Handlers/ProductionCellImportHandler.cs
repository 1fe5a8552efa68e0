/*
 * Writes imported ProductionCell records into the local ProductionCell table. Both command
 * overrides take a new command from the factory and share the eleven parameters built by
 * CreateCommandParameters, so one BindParameters call fills either command from a
 * ProductionCell_DTO. Parameters are bound by index and read by the SQL by name, so index, @n and
 * column must match across the two SQL strings, the parameter list and the binding. The production
 * line and the creating and updating persons are stored as foreign keys through BindForeignKey.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ProductionCellImportHandler : SyncIdImportHandler
    {
        internal ProductionCellImportHandler()
            : base("ProductionCell", new Type[] {typeof(ProductionCell_DTO)})
        {}

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // With INSERT OR REPLACE, a clash on a unique constraint replaces the existing row
            // instead of failing the import.
            cmd.CommandText = "INSERT OR REPLACE INTO ProductionCell (\"Id\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Name\", \"ProductionLineId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update only fires when some stored column differs from @1..@10. For example, if
            // only Disabled changes from false to true, the stored tuple survives the EXCEPT,
            // EXISTS is true and the row is rewritten. An identical re-import changes nothing.
            // EXCEPT counts a stored NULL Description against a null parameter as equal. OR
            // REPLACE removes any row the new values would collide with on a unique constraint.
            cmd.CommandText = "UPDATE OR REPLACE ProductionCell SET \"Created\" = @1, \"CreatedById\" = @2, \"Description\" = @3, \"Disabled\" = @4, \"Name\" = @5, \"ProductionLineId\" = @6, \"Updated\" = @7, \"UpdatedById\" = @8, \"SyncId\" = @9, \"SyncStatus\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Name\", \"ProductionLineId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
            // The update uses the insert's layout, with @0 used only in the WHERE clause.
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
            p1.DbType = DbType.DateTime;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);
            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int64;
            p2.IsNullable = true;
            cmd.Parameters.Add(p2);
            // Description (@3) and Name (@5) get no DbType, so the provider default applies unless
            // BindValue sets one.
            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);
            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Boolean;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
            DbParameter p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
            DbParameter p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.DbType = DbType.Int64;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);
            DbParameter p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.DateTime;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);
            DbParameter p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = ParameterDirection.Input;
            p8.DbType = DbType.Int64;
            p8.IsNullable = true;
            cmd.Parameters.Add(p8);
            DbParameter p9 = cmd.CreateParameter();
            p9.ParameterName = "@9";
            p9.Direction = ParameterDirection.Input;
            p9.DbType = DbType.Int64;
            p9.IsNullable = true;
            cmd.Parameters.Add(p9);
            DbParameter p10 = cmd.CreateParameter();
            p10.ParameterName = "@10";
            p10.Direction = ParameterDirection.Input;
            p10.DbType = DbType.Int32;
            p10.IsNullable = false;
            cmd.Parameters.Add(p10);
        }
        /// <summary>
        /// Fills one row's values into whichever of the two commands is passed. The id argument
        /// becomes the local Id, and the DTO's own Id becomes SyncId.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // If the model is not a ProductionCell_DTO, nothing is bound and the parameters keep
            // their earlier values.
            ProductionCell_DTO impModel = model as ProductionCell_DTO;
            if (impModel != null) {
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "Created", typeof(DateTime?), impModel.Created);
                // The creator is passed as a Person object with the Person table name, and
                // BindForeignKey derives the key from the maps.
                BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", impModel.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[3], "Description", typeof(string), impModel.Description);
                // Disabled is bound as a non-nullable bool, matching @4's IsNullable = false.
                BindValue(cmd.Parameters[4], "Disabled", typeof(bool), impModel.Disabled);
                BindValue(cmd.Parameters[5], "Name", typeof(string), impModel.Name);
                // The owning production line is bound the same way, against the ProductionLine
                // table.
                BindForeignKey(cmd.Parameters[6], "ProductionLineId", "ProductionLine", impModel.ProductionLine, modelSet, idSet);
                BindValue(cmd.Parameters[7], "Updated", typeof(DateTime?), impModel.Updated);
                BindForeignKey(cmd.Parameters[8], "UpdatedById", "Person", impModel.UpdatedBy, modelSet, idSet);
                // SyncId carries the model's Id, separate from the local Id bound at @0.
                BindSyncId(cmd.Parameters[9], impModel.Id);
                BindSyncStatus(cmd.Parameters[10], impModel);
            }
        }
    }
}
