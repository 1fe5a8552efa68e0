/*
 * Writes a WTDeviceIssue_DTO into the WTDeviceIssue table with the same insert, update and binding
 * scheme as the other sync-id handlers. The base class obtains a command from CreateInsertCommand
 * or CreateUpdateCommand and then fills it through BindParameters. Both commands get their six
 * parameters from CreateCommandParameters. BindParameters addresses those parameters purely by
 * index, so the positions in the SQL text, the parameter list and the binding calls must stay
 * aligned.
 */
using System.Data;
using System.Data.Common;
using System.Reactive.Linq;
using LordaLin.Imms.Client;
using Type = System.Type;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for WTDeviceIssue.</summary>
internal sealed class WTDeviceIssueImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the table name and the one accepted DTO type to the base handler.
    /// </summary>
    internal WTDeviceIssueImportHandler
        () : base( "WTDeviceIssue", new[] { typeof( WTDeviceIssue_DTO ) } )
    {
    }

    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // OR REPLACE turns a key conflict on insert into a replacement of the existing row rather
        // than an error.
        result.CommandText = "INSERT OR REPLACE INTO WTDeviceIssue (\"Id\", \"SyncId\", \"SyncStatus\", \"DeviceIssueId\", \"Uuid\", \"WtId\") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters( result );
        return result;
    }

    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // The update changes nothing unless the new tuple differs from the stored one. EXCEPT
        // removes the incoming row when every column matches, with NULL matching NULL, so EXISTS
        // becomes false. For example, changing only DeviceIssueId from 12 to 15 keeps one row
        // after EXCEPT and the update proceeds.
        result.CommandText = "UPDATE OR REPLACE WTDeviceIssue SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DeviceIssueId\" = @3, \"Uuid\" = @4, \"WtId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DeviceIssueId\", \"Uuid\", \"WtId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
        CreateCommandParameters( result );
        return result;
    }

    private static void CreateCommandParameters(
        DbCommand cmd
    )
    {
        var param_0        = cmd.CreateParameter();
        param_0.ParameterName = "@0";
        param_0.Direction     = ParameterDirection.Input;
        param_0.DbType        = DbType.Int64;
        param_0.IsNullable    = false;
        cmd.Parameters.Add( param_0 );
        var param_1        = cmd.CreateParameter();
        param_1.ParameterName = "@1";
        param_1.Direction     = ParameterDirection.Input;
        param_1.DbType        = DbType.Int64;
        param_1.IsNullable    = true;
        cmd.Parameters.Add( param_1 );
        var param_2        = cmd.CreateParameter();
        param_2.ParameterName = "@2";
        param_2.Direction     = ParameterDirection.Input;
        param_2.DbType        = DbType.Int32;
        param_2.IsNullable    = false;
        cmd.Parameters.Add( param_2 );
        // DeviceIssueId here, and WtId at @5, are declared non-nullable. The assignee handler's
        // matching foreign keys allow null.
        var param_3        = cmd.CreateParameter();
        param_3.ParameterName = "@3";
        param_3.Direction     = ParameterDirection.Input;
        param_3.DbType        = DbType.Int64;
        param_3.IsNullable    = false;
        cmd.Parameters.Add( param_3 );
        var param_4        = cmd.CreateParameter();
        param_4.ParameterName = "@4";
        param_4.Direction     = ParameterDirection.Input;
        param_4.IsNullable    = true;
        cmd.Parameters.Add( param_4 );
        var param_5        = cmd.CreateParameter();
        param_5.ParameterName = "@5";
        param_5.Direction     = ParameterDirection.Input;
        param_5.DbType        = DbType.Int64;
        param_5.IsNullable    = false;
        cmd.Parameters.Add( param_5 );
    }

    protected override void BindParameters(
        DbCommand                      cmd,
        long                           id,
        IClassCode                     model,
        IDataModelMapSet               modelSet,
        IReadOnlyDictionary<String, IDataTableIdMap> idSet
    )
    {
        // Each binding call targets the parameter at the same index as its placeholder. A model
        // that is not a WTDeviceIssue_DTO is skipped without binding anything.
        if ( model is WTDeviceIssue_DTO typedModel )
        {
            BindId         ( cmd.Parameters[0], id );
            BindSyncId     ( cmd.Parameters[1], typedModel.Id );
            BindSyncStatus ( cmd.Parameters[2], typedModel );
            BindForeignKey ( cmd.Parameters[3], "DeviceIssueId", "DeviceIssue", typedModel.DeviceIssue, modelSet, idSet );
            BindValue      ( cmd.Parameters[4], "Uuid", typeof( string ), typedModel.Uuid );
            BindForeignKey ( cmd.Parameters[5], "WtId", "WT", typedModel.Wt, modelSet, idSet );
        }
    }
}
