/*
 * Writes imported DesignConnectorProfile records into the local DesignConnectorProfile table
 * through the base handler's bind helpers. The constructor registers the table name and the one
 * DTO type this handler accepts. CreateInsertCommand and CreateUpdateCommand each take a command
 * from the supplied factory, set SQL whose placeholders @0 to @10 name the same columns in the
 * same order, and attach the eleven parameters built by CreateCommandParameters. BindParameters
 * then looks those parameters up by name and fills them from one DTO, so the parameters must exist
 * before binding. A placeholder number, its parameter definition and its bind call must stay
 * aligned across all four methods.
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
    internal sealed class DesignConnectorProfileImportHandler : SyncIdImportHandler
    {
        #region Constructors
        
        /// <summary>
        /// Constructor.
        /// </summary>
        internal DesignConnectorProfileImportHandler() :
            base("DesignConnectorProfile",
                [typeof(DesignConnectorProfile_DTO)]) { }
        
        #endregion
        
        #region Overrides
        
        /// <inheritdoc/>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE makes SQLite delete any existing row that clashes on a primary or
            // unique key and insert this one, so re-importing a record with an Id already present
            // overwrites it instead of failing.
            cmd.CommandText = "INSERT OR REPLACE INTO DesignConnectorProfile (\"Id\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
            
            // Create the parameters and add them to the command
            CreateCommandParameters(
                cmd);
            
            // The parameters on the returned command have no values yet; BindParameters supplies
            // them for each record.
            return cmd;
        }
        
        /// <inheritdoc/>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Create the command
            var cmd = dbCommandFactory();
            // The row with key @0 is only rewritten when at least one stored column differs from
            // the bound values. The correlated SELECT of the row's own columns EXCEPT the
            // parameter tuple is empty when every value matches, and EXCEPT counts two NULLs as
            // equal. Example: stored Name "A" with @5 = "B" leaves one row, so EXISTS is true and
            // the update runs; identical values affect zero rows. OR REPLACE settles a unique-key
            // clash by deleting the conflicting row.
            cmd.CommandText = "UPDATE OR REPLACE DesignConnectorProfile SET \"Created\" = @1, \"CreatedById\" = @2, \"Description\" = @3, \"Disabled\" = @4, \"Name\" = @5, \"Updated\" = @6, \"UpdatedById\" = @7, \"Uuid\" = @8, \"SyncId\" = @9, \"SyncStatus\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";
            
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
            // @0 is the local row key. It is the Id column on insert and the WHERE key on update,
            // so it is Int64 and declared not nullable.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);
            
            // @1 and @6 carry the Created and Updated timestamps, which BindParameters binds as
            // DateTime?.
            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.DateTime;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);
            
            // @2 and @7 receive the Person keys resolved by BindForeignKey, and are nullable
            // Int64.
            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int64;
            param2.IsNullable = true;
            cmd.Parameters.Add(param2);
            
            // The text columns (@3 Description, @5 Name, @8 Uuid) set no DbType, so their type
            // follows the provider's handling of the bound string.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            
            // Disabled is bound as a plain bool, so @4 is declared not nullable.
            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Boolean;
            param4.IsNullable = false;
            cmd.Parameters.Add(param4);
            
            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
            
            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.DateTime;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);
            
            var param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.DbType = DbType.Int64;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);
            
            var param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);
            
            // @9 receives the DTO's own Id through BindSyncId, kept apart from the local key in
            // @0.
            var param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.DbType = DbType.Int64;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);
            
            // @10 is the sync status, a non-nullable Int32 written by BindSyncStatus.
            var param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.DbType = DbType.Int32;
            param10.IsNullable = false;
            cmd.Parameters.Add(param10);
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
            var fullModel = model as DesignConnectorProfile_DTO;
            if (fullModel != null) 
            {
                // The id argument becomes the row key, and the DTO's Id goes to SyncId in @9.
                BindId(cmd.Parameters["@0"],
                    id);
                // BindValue receives the property name and its declared type with the value, for
                // example typeof(DateTime?) for Created.
                BindValue(cmd.Parameters["@1"],
                    nameof(DesignConnectorProfile_DTO.Created),
                    typeof(DateTime?),
                    fullModel.Created);
                // CreatedBy is a related object, not a key. BindForeignKey is given the column,
                // the referenced Person table, modelSet and idSet to produce the key for @2.
                BindForeignKey(
                    cmd.Parameters["@2"],
                    "CreatedById",
                    "Person",
                    fullModel.CreatedBy,
                    modelSet,
                    idSet);
                BindValue(cmd.Parameters["@3"],
                    nameof(DesignConnectorProfile_DTO.Description),
                    typeof(string),
                    fullModel.Description);
                BindValue(cmd.Parameters["@4"],
                    nameof(DesignConnectorProfile_DTO.Disabled),
                    typeof(bool),
                    fullModel.Disabled);
                BindValue(cmd.Parameters["@5"],
                    nameof(DesignConnectorProfile_DTO.Name),
                    typeof(string),
                    fullModel.Name);
                BindValue(cmd.Parameters["@6"],
                    nameof(DesignConnectorProfile_DTO.Updated),
                    typeof(DateTime?),
                    fullModel.Updated);
                BindForeignKey(
                    cmd.Parameters["@7"],
                    "UpdatedById",
                    "Person",
                    fullModel.UpdatedBy,
                    modelSet,
                    idSet);
                BindValue(cmd.Parameters["@8"],
                    nameof(DesignConnectorProfile_DTO.Uuid),
                    typeof(string),
                    fullModel.Uuid);
                BindSyncId(cmd.Parameters["@9"],
                    fullModel.Id);
                // BindSyncStatus takes the whole DTO rather than a single property.
                BindSyncStatus(
                    cmd.Parameters["@10"],
                    fullModel);
            }
        }
        
        #endregion
    }
    
}
