/*
 * Writes imported DeviceAssetComplianceJob records into the DeviceAssetComplianceJob table. The
 * constructor registers the table name and its single DTO type. Both command builders take a
 * command from the factory, set SQL using placeholders @0 to @17, and attach the eighteen
 * parameters from CreateCommandParameters; BindParameters then fills them from one DTO. In this
 * table SyncId and SyncStatus sit at @2 and @3, right after DeviceId. Each position must agree
 * across the insert column list, the update SET list, the parameter definitions and the bind
 * calls, or values land in the wrong column.
 */
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Database import handler and mapping methods
    /// </summary>
    internal sealed class DeviceAssetComplianceJobImportHandler : SyncIdImportHandler
    {
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        internal DeviceAssetComplianceJobImportHandler() :
            base("DeviceAssetComplianceJob",
                [typeof(DeviceAssetComplianceJob_DTO)]) { }
        
        #endregion
        
        #region Overrides
        
        /// <inheritdoc/>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE lets SQLite delete a row that clashes on a primary or unique key
            // before inserting. A job re-imported under an existing Id therefore replaces every
            // stored column, including status fields such as Messages, ProcessedCount and Success.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceAssetComplianceJob (\"Id\", \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
            
            // Create the parameters and add them to the command
            CreateCommandParameters(
                cmd);
            
            // The parameters are created without values here, and BindParameters sets them per
            // record.
            return cmd;
        }
        
        /// <inheritdoc/>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // The update affects row @0 only if some stored column differs from @1 to @17. The
            // correlated SELECT of the current row EXCEPT the parameter tuple is empty when all
            // values match, and NULLs compare as equal. Example: stored ProcessedCount 5 with @13
            // = 6 leaves one row, so EXISTS is true and the row is rewritten. A stored NULL
            // Completed with a NULL @8 counts as unchanged, so a fully identical job affects zero
            // rows.
            cmd.CommandText = "UPDATE OR REPLACE DeviceAssetComplianceJob SET \"DeviceId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"Attempt\" = @4, \"CancelRequested\" = @5, \"CancelRequestedAt\" = @6, \"CancelRequestedById\" = @7, \"Completed\" = @8, \"CreatedById\" = @9, \"Created\" = @10, \"LastUpdated\" = @11, \"Messages\" = @12, \"ProcessedCount\" = @13, \"Started\" = @14, \"Status\" = @15, \"Submitted\" = @16, \"Success\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
            
            // Create the parameters and add them to the command
            CreateCommandParameters(
                cmd);
            
            return cmd;
        }
        
        #endregion
        
        #region Private methods
        
        /// <summary>
        /// Creates the input parameters for a database command.
        /// </summary>
        /// <param name="cmd">
        /// Database command.
        /// </param>
        static void CreateCommandParameters(DbCommand cmd)
        {
            // @0 is the local row key, used as Id on insert and in the WHERE clause on update, so
            // it is declared not nullable.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);
            
            // @1 is the Device key that BindForeignKey resolves from the DTO's Device object.
            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);
            
            // @2 carries the DTO's own Id, written by BindSyncId.
            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int64;
            param2.IsNullable = true;
            cmd.Parameters.Add(param2);
            
            // @3 is the sync status and is the only column besides the key that is declared not
            // nullable.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int32;
            param3.IsNullable = false;
            cmd.Parameters.Add(param3);
            
            // @4 is Attempt, bound as int?, so it is declared nullable Int32.
            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int32;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);
            
            // @5 is CancelRequested, bound as bool?.
            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Boolean;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
            
            // @6 is CancelRequestedAt. @8, @10, @11, @14 and @16 are the other nullable DateTime
            // columns (Completed, Created, LastUpdated, Started, Submitted).
            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.DateTime;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);
            
            // @7 and @9 take the Person keys for CancelRequestedBy and CreatedBy from
            // BindForeignKey.
            var param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.DbType = DbType.Int64;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);
            
            var param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.DbType = DbType.DateTime;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);
            
            var param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.DbType = DbType.Int64;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);
            
            var param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.DbType = DbType.DateTime;
            param10.IsNullable = true;
            cmd.Parameters.Add(param10);
            
            var param11 = cmd.CreateParameter();
            param11.ParameterName = "@11";
            param11.Direction = ParameterDirection.Input;
            param11.DbType = DbType.DateTime;
            param11.IsNullable = true;
            cmd.Parameters.Add(param11);
            
            // @12 is Messages, bound as string with no DbType set, so its type follows the
            // provider's handling of the value.
            var param12 = cmd.CreateParameter();
            param12.ParameterName = "@12";
            param12.Direction = ParameterDirection.Input;
            param12.IsNullable = true;
            cmd.Parameters.Add(param12);
            
            // @13 is ProcessedCount, bound as int?.
            var param13 = cmd.CreateParameter();
            param13.ParameterName = "@13";
            param13.Direction = ParameterDirection.Input;
            param13.DbType = DbType.Int32;
            param13.IsNullable = true;
            cmd.Parameters.Add(param13);
            
            var param14 = cmd.CreateParameter();
            param14.ParameterName = "@14";
            param14.Direction = ParameterDirection.Input;
            param14.DbType = DbType.DateTime;
            param14.IsNullable = true;
            cmd.Parameters.Add(param14);
            
            // @15 is declared Int32 for the Status property, which BindParameters binds with the
            // declared type ProcessingStatus?.
            var param15 = cmd.CreateParameter();
            param15.ParameterName = "@15";
            param15.Direction = ParameterDirection.Input;
            param15.DbType = DbType.Int32;
            param15.IsNullable = true;
            cmd.Parameters.Add(param15);
            
            var param16 = cmd.CreateParameter();
            param16.ParameterName = "@16";
            param16.Direction = ParameterDirection.Input;
            param16.DbType = DbType.DateTime;
            param16.IsNullable = true;
            cmd.Parameters.Add(param16);
            
            // @17 is Success, a nullable bool and the last placeholder in both statements.
            var param17 = cmd.CreateParameter();
            param17.ParameterName = "@17";
            param17.Direction = ParameterDirection.Input;
            param17.DbType = DbType.Boolean;
            param17.IsNullable = true;
            cmd.Parameters.Add(param17);
        }
        
        #endregion
        
        #region Protected methods
        
        /// <inheritdoc/>
        protected override void BindParameters(DbCommand cmd,
                                              long id,
                                              IClassCode model,
                                              IDataModelMapSet modelSet,
                                              IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Any other model type binds nothing and leaves every parameter as it was.
            var fullModel = model as DeviceAssetComplianceJob_DTO;
            if (fullModel != null) 
            {
                // The caller's id is the row key. The DTO's Id is stored separately through
                // BindSyncId at @2.
                BindId(cmd.Parameters["@0"],
                    id);
                // Device is a related object, so BindForeignKey receives the column name, the
                // Device table, modelSet and idSet to produce the key.
                BindForeignKey(
                    cmd.Parameters["@1"],
                    "DeviceId",
                    "Device",
                    fullModel.Device,
                    modelSet,
                    idSet);
                BindSyncId(cmd.Parameters["@2"],
                    fullModel.Id);
                // BindSyncStatus is handed the whole DTO, not one property.
                BindSyncStatus(
                    cmd.Parameters["@3"],
                    fullModel);
                // BindValue receives the property name and declared type with each value, here
                // typeof(int?) to match the nullable parameter.
                BindValue(cmd.Parameters["@4"],
                    nameof(DeviceAssetComplianceJob_DTO.Attempt),
                    typeof(int?),
                    fullModel.Attempt);
                BindValue(cmd.Parameters["@5"],
                    nameof(DeviceAssetComplianceJob_DTO.CancelRequested),
                    typeof(bool?),
                    fullModel.CancelRequested);
                BindValue(cmd.Parameters["@6"],
                    nameof(DeviceAssetComplianceJob_DTO.CancelRequestedAt),
                    typeof(DateTime?),
                    fullModel.CancelRequestedAt);
                // CancelRequestedBy and CreatedBy both refer to the Person table but fill separate
                // columns, @7 and @9.
                BindForeignKey(
                    cmd.Parameters["@7"],
                    "CancelRequestedById",
                    "Person",
                    fullModel.CancelRequestedBy,
                    modelSet,
                    idSet);
                BindValue(cmd.Parameters["@8"],
                    nameof(DeviceAssetComplianceJob_DTO.Completed),
                    typeof(DateTime?),
                    fullModel.Completed);
                BindForeignKey(
                    cmd.Parameters["@9"],
                    "CreatedById",
                    "Person",
                    fullModel.CreatedBy,
                    modelSet,
                    idSet);
                BindValue(cmd.Parameters["@10"],
                    nameof(DeviceAssetComplianceJob_DTO.Created),
                    typeof(DateTime?),
                    fullModel.Created);
                BindValue(cmd.Parameters["@11"],
                    nameof(DeviceAssetComplianceJob_DTO.LastUpdated),
                    typeof(DateTime?),
                    fullModel.LastUpdated);
                BindValue(cmd.Parameters["@12"],
                    nameof(DeviceAssetComplianceJob_DTO.Messages),
                    typeof(string),
                    fullModel.Messages);
                BindValue(cmd.Parameters["@13"],
                    nameof(DeviceAssetComplianceJob_DTO.ProcessedCount),
                    typeof(int?),
                    fullModel.ProcessedCount);
                BindValue(cmd.Parameters["@14"],
                    nameof(DeviceAssetComplianceJob_DTO.Started),
                    typeof(DateTime?),
                    fullModel.Started);
                // Status is passed with its enum type ProcessingStatus?, while the parameter it
                // fills is declared Int32.
                BindValue(cmd.Parameters["@15"],
                    nameof(DeviceAssetComplianceJob_DTO.Status),
                    typeof(ProcessingStatus?),
                    fullModel.Status);
                BindValue(cmd.Parameters["@16"],
                    nameof(DeviceAssetComplianceJob_DTO.Submitted),
                    typeof(DateTime?),
                    fullModel.Submitted);
                // Success closes the list; a new column must be added at @18 consistently in both
                // SQL strings, the parameter builder and here.
                BindValue(cmd.Parameters["@17"],
                    nameof(DeviceAssetComplianceJob_DTO.Success),
                    typeof(bool?),
                    fullModel.Success);
            }
        }
        
        #endregion
    }
    
}
