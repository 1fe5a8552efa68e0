/*
 * Writes imported DeviceAttributeChoice records into the DeviceAttributeChoice table, using
 * UuidImportHandler as the base rather than SyncIdImportHandler. The constructor registers the
 * table name and its one DTO type. Both command builders take a command from the factory and
 * attach the seven parameters @0 to @6 from CreateCommandParameters. BindParameters then fills
 * those parameters from one DTO, resolving the Attribute, Value and Device references into keys.
 * Placeholder numbers must match across the two SQL strings, the parameter definitions and the
 * bind calls.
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
    internal sealed class DeviceAttributeChoiceImportHandler : UuidImportHandler
    {
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        internal DeviceAttributeChoiceImportHandler() :
            base("DeviceAttributeChoice",
                [typeof(DeviceAttributeChoice_DTO)]) { }
        
        #endregion
        
        #region Overrides
        
        /// <inheritdoc/>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE makes SQLite delete a row that clashes on a primary or unique key
            // and insert the new one, so a repeated Id overwrites the stored choice.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"DeviceId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            
            // Create the parameters and add them to the command
            CreateCommandParameters(
                cmd);
            
            return cmd;
        }
        
        /// <inheritdoc/>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // The row with key @0 is rewritten only when some column differs from @1 to @6. The
            // row's columns EXCEPT the parameter tuple yields nothing when they all match, with
            // NULLs treated as equal. Example: stored ValueId 4 with @5 = 8 leaves one row and the
            // update runs; the same values change zero rows.
            cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"DeviceId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"DeviceId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            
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
            // @0 is the local key, the Id on insert and the WHERE key on update, and is declared
            // not nullable.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);
            
            // @1 holds the DTO's Id via BindSyncId, and @2 the non-nullable Int32 sync status.
            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);
            
            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);
            
            // @3, @5 and @6 receive the keys that BindForeignKey resolves for Attribute, Value and
            // Device.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            
            // @4 is the Uuid string and sets no DbType, so its type follows the provider's
            // handling of the bound value.
            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);
            
            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Int64;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
            
            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.Int64;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);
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
            // A model of another type binds nothing and leaves the parameters unchanged.
            var fullModel = model as DeviceAttributeChoice_DTO;
            if (fullModel != null) 
            {
                // The id argument is the row key, separate from the DTO's Id bound to SyncId next.
                BindId(cmd.Parameters["@0"],
                    id);
                BindSyncId(cmd.Parameters["@1"],
                    fullModel.Id);
                BindSyncStatus(
                    cmd.Parameters["@2"],
                    fullModel);
                // Attribute points at the EavAttribute table. BindForeignKey is given that table
                // name with modelSet and idSet to turn the related object into the key for @3.
                BindForeignKey(
                    cmd.Parameters["@3"],
                    "AttributeId",
                    "EavAttribute",
                    fullModel.Attribute,
                    modelSet,
                    idSet);
                // BindValue receives the property name and its declared type, string, along with
                // the value.
                BindValue(cmd.Parameters["@4"],
                    nameof(DeviceAttributeChoice_DTO.Uuid),
                    typeof(string),
                    fullModel.Uuid);
                // The Value property refers to the AttributeChoice table, so the ValueId column
                // holds an AttributeChoice key.
                BindForeignKey(
                    cmd.Parameters["@5"],
                    "ValueId",
                    "AttributeChoice",
                    fullModel.Value,
                    modelSet,
                    idSet);
                // Device resolves into @6, the last placeholder in both statements.
                BindForeignKey(
                    cmd.Parameters["@6"],
                    "DeviceId",
                    "Device",
                    fullModel.Device,
                    modelSet,
                    idSet);
            }
        }
        
        #endregion
    }
    
}
