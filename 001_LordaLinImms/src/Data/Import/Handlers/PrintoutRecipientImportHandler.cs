/*
 * Writes PrintoutRecipient rows into a SQLite table during import. The constructor gives the base
 * SyncIdImportHandler the table name and the DTO type. This class supplies an insert command, an
 * update command that only fires on a real change, and the binding of one DTO onto either command.
 * Both commands share a single parameter list built in a fixed order, so BindParameters can reach
 * each parameter by index. The caller's local id goes into Id, the DTO's own Id goes into SyncId,
 * and the Contract and User references go through BindForeignKey together with the model and id
 * maps.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.Json;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
internal sealed class PrintoutRecipientImportHandler : SyncIdImportHandler
{
    #region Constructor

    /// <summary>
    /// The DTO type handed to the base here is the same type BindParameters casts each model to.
    /// </summary>
    internal PrintoutRecipientImportHandler() :
    base("PrintoutRecipient", typeof(PrintoutRecipient_DTO))
    {
        
    }

    #endregion

    #region Methods

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // In SQLite, OR REPLACE makes a row whose key already exists be deleted and re-inserted
        // with these values, instead of failing on the conflict.
        cmd.CommandText = "INSERT OR REPLACE INTO PrintoutRecipient " + 
                          "(\"Id\", \"ContractId\", \"Entity\", \"SyncId\", \"SyncStatus\", \"UserId\") " + 
                          "VALUES(@0, @1, @2, @3, @4, @5)";
        
        CreateCommandParameters(cmd);
        
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // The EXISTS subquery compares the stored columns with the new values through EXCEPT. It
        // yields a row, and so allows the update, only when at least one value differs. EXCEPT
        // treats two NULLs as equal. So a stored NULL ContractId with a NULL @1 counts as
        // unchanged, where a plain <> test would give NULL. Id is not in the SET list; @0 only
        // picks the row. OR REPLACE lets SQLite delete a row that would clash with the updated
        // values.
        cmd.CommandText = "UPDATE OR REPLACE PrintoutRecipient SET " + 
                          "\"ContractId\" = @1, " + 
                          "\"Entity\" = @2, " + 
                          "\"SyncId\" = @3, " + 
                          "\"SyncStatus\" = @4, " + 
                          "\"UserId\" = @5 " +                           
                          "WHERE Id = @0 AND "       +  
                          "EXISTS (SELECT \"ContractId\", " +
                          "\"Entity\", " +
                          "\"SyncId\", " +
                          "\"SyncStatus\", " +
                          "\"UserId\" " +
                          "EXCEPT " +
                          "SELECT @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);
        
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter idParam = cmd.CreateParameter();

        idParam.ParameterName = "@0";
        idParam.Direction     = ParameterDirection.Input;
        idParam.DbType        = DbType.Int64;
        idParam.IsNullable    = false;

        cmd.Parameters.Add(idParam);

        DbParameter contractIdParam = cmd.CreateParameter();

        contractIdParam.ParameterName = "@1";
        contractIdParam.Direction     = ParameterDirection.Input;
        contractIdParam.DbType        = DbType.Int64;
        contractIdParam.IsNullable    = true;

        cmd.Parameters.Add(contractIdParam);

        DbParameter entityParam = cmd.CreateParameter();

        entityParam.ParameterName = "@2";
        entityParam.Direction     = ParameterDirection.Input;
        // Unlike the other parameters, Entity gets no DbType, so its database type is left to the
        // provider.
        entityParam.IsNullable    = true;

        cmd.Parameters.Add(entityParam);
        
        DbParameter syncIdParam = cmd.CreateParameter();

        syncIdParam.ParameterName = "@3";
        syncIdParam.Direction     = ParameterDirection.Input;
        syncIdParam.DbType        = DbType.Int64;
        syncIdParam.IsNullable    = true;

        cmd.Parameters.Add(syncIdParam);
        
        DbParameter syncStatusParam = cmd.CreateParameter();

        syncStatusParam.ParameterName = "@4";
        syncStatusParam.Direction     = ParameterDirection.Input;
        syncStatusParam.DbType        = DbType.Int32;
        syncStatusParam.IsNullable    = false;

        cmd.Parameters.Add(syncStatusParam);
        
        DbParameter userIdParam = cmd.CreateParameter();

        userIdParam.ParameterName = "@5";
        userIdParam.Direction     = ParameterDirection.Input;
        userIdParam.DbType        = DbType.Int64;
        userIdParam.IsNullable    = true;

        cmd.Parameters.Add(userIdParam);
                
    }

    protected override void BindParameters(DbCommand cmd,
                                           long      id,
                                           IClassCode  model,
                                           IDataModelMapSet modelSet,
                                           IReadOnlyDictionary<string,IDataTableIdMap> idSet)
    {
        var dto = model as PrintoutRecipient_DTO;

        // A model of any other type returns before anything is bound, and the parameters keep
        // whatever values they held before.
        if (dto == null) return;

        // @0 receives the id passed in by the caller, while the DTO's own Id is bound separately
        // to SyncId in @3.
        BindId(cmd.Parameters[0], id);

        // BindForeignKey receives the target column, the referenced table name and both map sets
        // along with dto.Contract, and fills the Int64 ContractId parameter.
        BindForeignKey(cmd.Parameters[1], 
                       "ContractId",
                       "Contract",
                       dto.Contract,
                       modelSet,
                       idSet
                      );

        BindValue(cmd.Parameters[2],
                  "Entity",
                  typeof(ImmsEntity?),
                  dto.Entity
                 );

        // BindSyncStatus takes the whole DTO rather than one property.
        BindSyncId(cmd.Parameters[3], dto.Id);

        BindSyncStatus(cmd.Parameters[4], dto);
        
        // The User reference points at the Person table, not a table named after the property.
        BindForeignKey(cmd.Parameters[5], 
                       "UserId",
                       "Person",
                       dto.User,
                       modelSet,
                       idSet
                      );

    }

    #endregion
    
}    

} // Namespace LordaLin.Imms.Data.Import.Handlers.
