/*
 * Writes imported DeviceAttributeContract records, which link an attribute to a contract, into the
 * DeviceAttributeContract table. The constructor registers the table name and its one DTO type.
 * Both command builders take a command from the factory and attach the five parameters @0 to @4
 * from CreateCommandParameters. BindParameters fills the key, the sync fields and two foreign keys
 * from one DTO. Placeholder numbers must match across both SQL strings, the parameter definitions
 * and the bind calls.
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
    internal sealed class DeviceAttributeContractImportHandler : SyncIdImportHandler
    {
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        internal DeviceAttributeContractImportHandler() :
            base("DeviceAttributeContract",
                [typeof(DeviceAttributeContract_DTO)]) { }
        
        #endregion
        
        #region Overrides
        
        /// <inheritdoc/>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE makes SQLite delete a row clashing on a primary or unique key
            // before inserting, so a repeated Id overwrites the stored link.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeContract (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\") VALUES(@0, @1, @2, @3, @4)";
            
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
            // Row @0 is rewritten only when a column differs from @1 to @4; the row's columns
            // EXCEPT the parameter tuple is empty when all values match, with NULLs treated as
            // equal. Example: stored AttributeId 7 and ContractId 9 against the same values
            // changes zero rows, while @4 = 10 updates the row.
            cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeContract SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"ContractId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\" EXCEPT SELECT @1, @2, @3, @4)";
            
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
            // @0 is the local key used as Id on insert and in the WHERE clause on update, and is
            // declared not nullable.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);
            
            // @1 carries the DTO's Id through BindSyncId.
            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);
            
            // @2 is the sync status, a non-nullable Int32.
            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);
            
            // @3 and @4 receive the EavAttribute and Contract keys resolved by BindForeignKey, and
            // are nullable Int64.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            
            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int64;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);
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
            // A model of any other type binds nothing and leaves the parameters as they were.
            var fullModel = model as DeviceAttributeContract_DTO;
            if (fullModel != null) 
            {
                // The caller's id becomes the row key, separate from the DTO's Id in @1.
                BindId(cmd.Parameters["@0"],
                    id);
                BindSyncId(cmd.Parameters["@1"],
                    fullModel.Id);
                BindSyncStatus(
                    cmd.Parameters["@2"],
                    fullModel);
                // Attribute is a related object. BindForeignKey gets the column, the EavAttribute
                // table, modelSet and idSet to turn it into the key for @3.
                BindForeignKey(
                    cmd.Parameters["@3"],
                    "AttributeId",
                    "EavAttribute",
                    fullModel.Attribute,
                    modelSet,
                    idSet);
                // Contract resolves the same way into @4, the last placeholder in both statements.
                BindForeignKey(
                    cmd.Parameters["@4"],
                    "ContractId",
                    "Contract",
                    fullModel.Contract,
                    modelSet,
                    idSet);
            }
        }
        
        #endregion
    }
    
}
