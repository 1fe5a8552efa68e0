/*
 * Writes imported DeviceAttributeConditionChoice records into the DeviceAttributeConditionChoice
 * table. The constructor registers the table name and its single DTO type. The insert and update
 * builders each take a command from the factory and attach the six parameters @0 to @5 from
 * CreateCommandParameters. BindParameters then fills those parameters from one DTO, turning
 * Attribute and Choice into keys and copying WidgetOrder directly. Each placeholder number must
 * keep the same meaning in both SQL strings, the parameter definitions and the bind calls.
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
    internal sealed class DeviceAttributeConditionChoiceImportHandler : SyncIdImportHandler
    {
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        internal DeviceAttributeConditionChoiceImportHandler() :
            base("DeviceAttributeConditionChoice",
                [typeof(DeviceAttributeConditionChoice_DTO)]) { }
        
        #endregion
        
        #region Overrides
        
        /// <inheritdoc/>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE has SQLite delete any row clashing on a primary or unique key
            // before inserting, so a record re-imported under an existing Id overwrites it.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeConditionChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\", \"ChoiceId\") VALUES(@0, @1, @2, @3, @4, @5)";
            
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
            // The update applies to row @0 only if at least one column differs from @1 to @5. The
            // correlated SELECT EXCEPT the parameter tuple is empty when all values match, and
            // NULLs count as equal. Example: stored WidgetOrder 2 with @4 = 3 leaves one row, so
            // EXISTS is true and the row changes.
            cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeConditionChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"WidgetOrder\" = @4, \"ChoiceId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\", \"ChoiceId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
            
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
            // @0 is the local row key used by both statements, so it is declared not nullable.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);
            
            // @1 takes the DTO's Id through BindSyncId, and @2 the sync status as a non-nullable
            // Int32.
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
            
            // @3 and @5 receive keys from BindForeignKey for the EavAttribute and AttributeChoice
            // references.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            
            // WidgetOrder is bound as a plain int, so @4 is declared not nullable.
            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int32;
            param4.IsNullable = false;
            cmd.Parameters.Add(param4);
            
            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Int64;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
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
            // Any other model type leaves every parameter unbound.
            var fullModel = model as DeviceAttributeConditionChoice_DTO;
            if (fullModel != null) 
            {
                // The id argument is the row key, and the DTO's Id is stored as SyncId in @1.
                BindId(cmd.Parameters["@0"],
                    id);
                BindSyncId(cmd.Parameters["@1"],
                    fullModel.Id);
                BindSyncStatus(
                    cmd.Parameters["@2"],
                    fullModel);
                // Attribute is a related object. BindForeignKey gets the column, the EavAttribute
                // table, modelSet and idSet to produce the key.
                BindForeignKey(
                    cmd.Parameters["@3"],
                    "AttributeId",
                    "EavAttribute",
                    fullModel.Attribute,
                    modelSet,
                    idSet);
                // BindValue receives the property name and its declared type with the value, here
                // a non-nullable int.
                BindValue(cmd.Parameters["@4"],
                    nameof(DeviceAttributeConditionChoice_DTO.WidgetOrder),
                    typeof(int),
                    fullModel.WidgetOrder);
                // Choice resolves into an AttributeChoice key in @5, the last placeholder.
                BindForeignKey(
                    cmd.Parameters["@5"],
                    "ChoiceId",
                    "AttributeChoice",
                    fullModel.Choice,
                    modelSet,
                    idSet);
            }
        }
        
        #endregion
    }
    
}
