/*
 * Writes imported ProblemCause records into the local ProblemCause table. The insert and update
 * overrides each take a new command from the supplied factory and attach the same 22 positional
 * parameters from CreateCommandParameters. BindParameters then fills those parameters from one
 * ProblemCause_DTO, so the one binding routine serves both commands. Binding goes by index while
 * the SQL reads parameters by name, so parameter n, the placeholder @n and its column must line up
 * in all three methods. Person references and the parent ProblemCause are written as foreign keys
 * through BindForeignKey.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Rows of this table form a tree: ParentId refers back into ProblemCause itself.
    /// </summary>
    internal sealed class ProblemCauseImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and ProblemCause_DTO, as the only model type, to the base handler.
        /// </summary>
        internal ProblemCauseImportHandler()
            : base("ProblemCause", new Type[] {typeof(ProblemCause_DTO)})
        {}

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite syntax. When the new row clashes with an existing one on
            // a unique constraint, the old row is deleted and this one is inserted, so
            // re-importing a row overwrites it instead of failing.
            cmd.CommandText = "INSERT OR REPLACE INTO ProblemCause (\"Id\", \"Approved\", \"ApprovedById\", \"Category\", \"Created\", \"CreatedById\", \"LastModified\", \"Order\", \"ParentId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21)";
            // Adds @0..@21 in placeholder order; BindParameters later writes them by position.
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS/EXCEPT guard rewrites the row only when at least one stored column
            // differs from its incoming value. If all 21 match, the EXCEPT result is empty, EXISTS
            // is false and no row changes. If only Name differs, the stored tuple survives the
            // EXCEPT and the row is updated. EXCEPT treats NULLs as equal, so a NULL column
            // against a NULL parameter counts as unchanged. OR REPLACE deletes any other row the
            // new values would collide with on a unique constraint.
            cmd.CommandText = "UPDATE OR REPLACE ProblemCause SET \"Approved\" = @1, \"ApprovedById\" = @2, \"Category\" = @3, \"Created\" = @4, \"CreatedById\" = @5, \"LastModified\" = @6, \"Order\" = @7, \"ParentId\" = @8, \"Updated\" = @9, \"UpdatedById\" = @10, \"SyncId\" = @11, \"SyncStatus\" = @12, \"ChildrenCount\" = @13, \"Description\" = @14, \"Disabled\" = @15, \"FullPathName\" = @16, \"MaterializedPath_Path\" = @17, \"Name\" = @18, \"SortFullPathName\" = @19, \"SortName\" = @20, \"Uuid\" = @21 WHERE Id = @0 AND EXISTS (SELECT \"Approved\", \"ApprovedById\", \"Category\", \"Created\", \"CreatedById\", \"LastModified\", \"Order\", \"ParentId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21)";
            // Same layout as the insert: @0 only feeds the WHERE clause, and @1..@21 feed both the
            // SET list and the EXCEPT row.
            CreateCommandParameters(cmd);
            return cmd;
        }
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            // Int64 is used for the row id, every foreign-key column and SyncId.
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
            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            // Category (@3) and the string columns below get no DbType, so the provider default
            // applies unless BindValue sets one.
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);
            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.DateTime;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);
            DbParameter p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.DbType = DbType.Int64;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);
            DbParameter p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.DbType = DbType.DateTime;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);
            DbParameter p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.Int32;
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
            p9.DbType = DbType.DateTime;
            p9.IsNullable = true;
            cmd.Parameters.Add(p9);
            DbParameter p10 = cmd.CreateParameter();
            p10.ParameterName = "@10";
            p10.Direction = ParameterDirection.Input;
            p10.DbType = DbType.Int64;
            p10.IsNullable = true;
            cmd.Parameters.Add(p10);
            DbParameter p11 = cmd.CreateParameter();
            p11.ParameterName = "@11";
            p11.Direction = ParameterDirection.Input;
            p11.DbType = DbType.Int64;
            p11.IsNullable = true;
            cmd.Parameters.Add(p11);
            DbParameter p12 = cmd.CreateParameter();
            p12.ParameterName = "@12";
            p12.Direction = ParameterDirection.Input;
            p12.DbType = DbType.Int32;
            // SyncStatus is a non-nullable Int32.
            p12.IsNullable = false;
            cmd.Parameters.Add(p12);
            DbParameter p13 = cmd.CreateParameter();
            p13.ParameterName = "@13";
            p13.Direction = ParameterDirection.Input;
            p13.DbType = DbType.Int32;
            p13.IsNullable = false;
            cmd.Parameters.Add(p13);
            DbParameter p14 = cmd.CreateParameter();
            p14.ParameterName = "@14";
            p14.Direction = ParameterDirection.Input;
            p14.IsNullable = true;
            cmd.Parameters.Add(p14);
            DbParameter p15 = cmd.CreateParameter();
            p15.ParameterName = "@15";
            p15.Direction = ParameterDirection.Input;
            p15.DbType = DbType.Boolean;
            p15.IsNullable = false;
            cmd.Parameters.Add(p15);
            DbParameter p16 = cmd.CreateParameter();
            p16.ParameterName = "@16";
            p16.Direction = ParameterDirection.Input;
            p16.IsNullable = true;
            cmd.Parameters.Add(p16);
            DbParameter p17 = cmd.CreateParameter();
            p17.ParameterName = "@17";
            p17.Direction = ParameterDirection.Input;
            p17.IsNullable = true;
            cmd.Parameters.Add(p17);
            DbParameter p18 = cmd.CreateParameter();
            p18.ParameterName = "@18";
            p18.Direction = ParameterDirection.Input;
            p18.IsNullable = true;
            cmd.Parameters.Add(p18);
            DbParameter p19 = cmd.CreateParameter();
            p19.ParameterName = "@19";
            p19.Direction = ParameterDirection.Input;
            p19.IsNullable = true;
            cmd.Parameters.Add(p19);
            DbParameter p20 = cmd.CreateParameter();
            p20.ParameterName = "@20";
            p20.Direction = ParameterDirection.Input;
            p20.IsNullable = true;
            cmd.Parameters.Add(p20);
            DbParameter p21 = cmd.CreateParameter();
            p21.ParameterName = "@21";
            p21.Direction = ParameterDirection.Input;
            p21.IsNullable = true;
            cmd.Parameters.Add(p21);
        }
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            ProblemCause_DTO impModel = model as ProblemCause_DTO;
            // A model of any other type binds nothing, and the parameters keep whatever values
            // they already held.
            if (impModel != null) {
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "Approved", typeof(DateTime?), impModel.Approved);
                // References are passed as objects, together with the target table name and both
                // maps, rather than as ids. BindForeignKey works out the key value from these.
                BindForeignKey(cmd.Parameters[2], "ApprovedById", "Person", impModel.ApprovedBy, modelSet, idSet);
                BindValue(cmd.Parameters[3], "Category", typeof(ProblemCauseCategory?), impModel.Category);
                BindValue(cmd.Parameters[4], "Created", typeof(DateTime?), impModel.Created);
                BindForeignKey(cmd.Parameters[5], "CreatedById", "Person", impModel.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[6], "LastModified", typeof(DateTime?), impModel.LastModified);
                BindValue(cmd.Parameters[7], "Order", typeof(int?), impModel.Order);
                // The parent lives in this same table, so the target table passed here is
                // ProblemCause itself.
                BindForeignKey(cmd.Parameters[8], "ParentId", "ProblemCause", impModel.Parent, modelSet, idSet);
                BindValue(cmd.Parameters[9], "Updated", typeof(DateTime?), impModel.Updated);
                BindForeignKey(cmd.Parameters[10], "UpdatedById", "Person", impModel.UpdatedBy, modelSet, idSet);
                // The model's Id is stored as SyncId, not in the Id column.
                BindSyncId(cmd.Parameters[11], impModel.Id);
                // BindSyncStatus takes the whole model rather than a single property.
                BindSyncStatus(cmd.Parameters[12], impModel);
                BindValue(cmd.Parameters[13], "ChildrenCount", typeof(int), impModel.ChildrenCount);
                BindValue(cmd.Parameters[14], "Description", typeof(string), impModel.Description);
                BindValue(cmd.Parameters[15], "Disabled", typeof(bool), impModel.Disabled);
                BindValue(cmd.Parameters[16], "FullPathName", typeof(string), impModel.FullPathName);
                // The ?. operator passes null when MaterializedPath is null, which the nullable
                // @17 accepts. Otherwise the Path string is stored in the flattened
                // MaterializedPath_Path column.
                BindValue(cmd.Parameters[17], "MaterializedPath_Path", typeof(string), impModel.MaterializedPath?.Path);
                BindValue(cmd.Parameters[18], "Name", typeof(string), impModel.Name);
                BindValue(cmd.Parameters[19], "SortFullPathName", typeof(string), impModel.SortFullPathName);
                BindValue(cmd.Parameters[20], "SortName", typeof(string), impModel.SortName);
                BindValue(cmd.Parameters[21], "Uuid", typeof(string), impModel.Uuid);
            }
        }
    }
}
