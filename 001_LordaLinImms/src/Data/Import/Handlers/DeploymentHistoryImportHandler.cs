/*
 * Writes deployment history records into the local DeploymentHistory table, flattening the DTO's
 * optional install and uninstall data into prefixed columns. The insert and update commands share
 * sixteen parameters created in column order by CreateCommandParameters. BindParameters fills them
 * by index from a single DeploymentHistory_DTO. The local id passed in becomes the Id column, and
 * the DTO's own Id is stored as SyncId. The update writes a row only when some column differs from
 * the bound values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DeploymentHistoryImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Only one DTO type is passed, matching the single cast block in BindParameters.
        /// </summary>
        internal DeploymentHistoryImportHandler() : base("DeploymentHistory", typeof(DeploymentHistory_DTO)) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE removes a row that conflicts on a unique key and inserts the new
            // one, so importing the same Id twice leaves one row holding the latest values.
            // Columns and placeholders @0 to @15 appear in matching order.
            cmd.CommandText = "INSERT OR REPLACE INTO DeploymentHistory (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"InstallData_Category\", \"InstallData_Comment\", \"InstallData_Date\", \"InstallData_SrId\", \"InstallData_WtId\", \"LastActionDate\", \"UninstallData_Category\", \"UninstallData_Comment\", \"UninstallData_Date\", \"UninstallData_SrId\", \"UninstallData_WtId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) clause makes the update a no-op when all fifteen stored
            // values already equal the bound ones, NULLs included, since a compound SELECT
            // compares NULLs as equal. Example: if only LastActionDate moved to a later date, the
            // EXCEPT leaves one row and the update runs; if nothing changed, zero rows are
            // affected.
            cmd.CommandText = "UPDATE OR REPLACE DeploymentHistory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetId\" = @3, \"DeviceId\" = @4, \"InstallData_Category\" = @5, \"InstallData_Comment\" = @6, \"InstallData_Date\" = @7, \"InstallData_SrId\" = @8, \"InstallData_WtId\" = @9, \"LastActionDate\" = @10, \"UninstallData_Category\" = @11, \"UninstallData_Comment\" = @12, \"UninstallData_Date\" = @13, \"UninstallData_SrId\" = @14, \"UninstallData_WtId\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"InstallData_Category\", \"InstallData_Comment\", \"InstallData_Date\", \"InstallData_SrId\", \"InstallData_WtId\", \"LastActionDate\", \"UninstallData_Category\", \"UninstallData_Comment\", \"UninstallData_Date\", \"UninstallData_SrId\", \"UninstallData_WtId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@0";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@1";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // SyncStatus at @2 is the only Int32 slot and, together with @0, the only one
                // marked non-nullable.
                var p = cmd.CreateParameter();
                p.ParameterName = "@2";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int32;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@3";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@4";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // The category and comment slots (@5, @6, @11, @12) get no DbType here; they
                // receive DeploymentCategory? or string values when bound.
                var p = cmd.CreateParameter();
                p.ParameterName = "@5";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@6";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // @7 and @13 hold the install and uninstall dates, and @10 holds the last action
                // date, all as nullable DateTime.
                var p = cmd.CreateParameter();
                p.ParameterName = "@7";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.DateTime;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // The Sr and Wt foreign keys for install (@8, @9) and uninstall (@14, @15) are
                // nullable Int64, like the other key slots.
                var p = cmd.CreateParameter();
                p.ParameterName = "@8";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@9";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@10";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.DateTime;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@11";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@12";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@13";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.DateTime;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@14";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@15";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// Fills all sixteen parameters from the DTO. If the model is not a DeploymentHistory_DTO,
        /// nothing is bound and the parameters keep whatever values they already had.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            {
                var m = model as DeploymentHistory_DTO;
                if (m != null)
                {
                    // Local row id here, while the DTO's m.Id goes to SyncId in the next slot.
                    BindId(cmd.Parameters[0], id);
                    BindSyncId(cmd.Parameters[1], m.Id);
                    BindSyncStatus(cmd.Parameters[2], m);
                    // Asset and Device references go through BindForeignKey with the target table
                    // names "Asset" and "Device", along with modelSet and idSet.
                    BindForeignKey(cmd.Parameters[3], "AssetId", "Asset", m.Asset, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[4], "DeviceId", "Device", m.Device, modelSet, idSet);
                    // The null-conditional access makes every InstallData_ column bind null when
                    // InstallData is absent, which is why Category is passed as a nullable enum
                    // type.
                    BindValue(cmd.Parameters[5], "InstallData_Category", typeof(DeploymentCategory?), m.InstallData?.Category);
                    BindValue(cmd.Parameters[6], "InstallData_Comment", typeof(string), m.InstallData?.Comment);
                    BindValue(cmd.Parameters[7], "InstallData_Date", typeof(DateTime?), m.InstallData?.Date);
                    // With InstallData absent, null is passed as the referenced model for the SR
                    // and WT keys.
                    BindForeignKey(cmd.Parameters[8], "InstallData_SrId", "SR", m.InstallData?.Sr, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[9], "InstallData_WtId", "WT", m.InstallData?.Wt, modelSet, idSet);
                    // LastActionDate sits between the two groups in column order, matching @10 in
                    // both SQL strings.
                    BindValue(cmd.Parameters[10], "LastActionDate", typeof(DateTime?), m.LastActionDate);
                    // The uninstall group mirrors the install group at @11 to @15 and likewise
                    // binds nulls throughout when UninstallData is absent.
                    BindValue(cmd.Parameters[11], "UninstallData_Category", typeof(DeploymentCategory?), m.UninstallData?.Category);
                    BindValue(cmd.Parameters[12], "UninstallData_Comment", typeof(string), m.UninstallData?.Comment);
                    BindValue(cmd.Parameters[13], "UninstallData_Date", typeof(DateTime?), m.UninstallData?.Date);
                    BindForeignKey(cmd.Parameters[14], "UninstallData_SrId", "SR", m.UninstallData?.Sr, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[15], "UninstallData_WtId", "WT", m.UninstallData?.Wt, modelSet, idSet);
                }
            }
        }
    }
}
