/*
 * Writes a WorkFormValueString_DTO into the WorkFormValueString table, linking it to the form data
 * that contained it. When a value is added, TryAdd stores the WorkFormData_DTO found directly
 * above it in the import path as state in modelSet. BindParameters retrieves that state for the
 * FormDataId foreign key, so a value must go through TryAdd before it is bound. The insert and
 * update statements use the same seven positional parameters. CreateCommandParameters builds them,
 * and the binder fills them by index.
 */
using System.Data;
using System.Data.Common;
using System.Reactive.Linq;
using LordaLin.Imms.Client;
using Type = System.Type;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for WorkFormValueString.</summary>
internal sealed class WorkFormValueStringImportHandler : UuidImportHandler
{
    /// <summary>
    /// Hands the table name and the one DTO type this handler handles to the base class.
    /// </summary>
    internal WorkFormValueStringImportHandler
        () : base( "WorkFormValueString", new[] { typeof( WorkFormValueString_DTO ) } )
    {
    }

    /// <summary>
    /// When the base refuses the value, the result is false and nothing further happens. When it
    /// accepts the value and the path's parent holds a WorkFormData_DTO, that parent becomes the
    /// value's stored state. Any other parent, or no path, leaves no state but still succeeds.
    /// </summary>
    public override bool TryAdd( IDataModelMapSet modelSet, IClassCode value, DataModelPath path )
    {
        if ( !base.TryAdd( modelSet, value, path ) )
            return false;
        if ( path?.Parent?.Value is WorkFormData_DTO parentState )
            SetState( modelSet, value, parentState );
        return true;
    }

    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // SQLite's INSERT OR REPLACE replaces an existing row that clashes on the Id or another
        // unique key.
        result.CommandText = "INSERT OR REPLACE INTO WorkFormValueString (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters( result );
        return result;
    }

    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // The update writes only if the incoming tuple differs from the stored one in at least one
        // column. EXCEPT counts NULL as equal to NULL. Example: stored Value "open" and incoming
        // "closed" leave one row after EXCEPT, so the update runs. Incoming "open" with all else
        // unchanged leaves an empty result and no write.
        result.CommandText = "UPDATE OR REPLACE WorkFormValueString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"FormDataId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        var param_3        = cmd.CreateParameter();
        param_3.ParameterName = "@3";
        param_3.Direction     = ParameterDirection.Input;
        param_3.DbType        = DbType.Int64;
        param_3.IsNullable    = true;
        cmd.Parameters.Add( param_3 );
        var param_4        = cmd.CreateParameter();
        param_4.ParameterName = "@4";
        param_4.Direction     = ParameterDirection.Input;
        param_4.IsNullable    = true;
        cmd.Parameters.Add( param_4 );
        // The string Value parameter gets no DbType and is nullable, unlike the Int64 Value in the
        // long handler.
        var param_5        = cmd.CreateParameter();
        param_5.ParameterName = "@5";
        param_5.Direction     = ParameterDirection.Input;
        param_5.IsNullable    = true;
        cmd.Parameters.Add( param_5 );
        var param_6        = cmd.CreateParameter();
        param_6.ParameterName = "@6";
        param_6.Direction     = ParameterDirection.Input;
        param_6.DbType        = DbType.Int64;
        param_6.IsNullable    = true;
        cmd.Parameters.Add( param_6 );
    }

    protected override void BindParameters(
        DbCommand                      cmd,
        long                           id,
        IClassCode                     model,
        IDataModelMapSet               modelSet,
        IReadOnlyDictionary<String, IDataTableIdMap> idSet
    )
    {
        // A model of another type binds nothing. @0 takes the caller's local id, and the DTO's Id
        // is bound as SyncId.
        if ( model is WorkFormValueString_DTO typedModel )
        {
            BindId         ( cmd.Parameters[0], id );
            BindSyncId     ( cmd.Parameters[1], typedModel.Id );
            BindSyncStatus ( cmd.Parameters[2], typedModel );
            BindForeignKey ( cmd.Parameters[3], "AttributeId", "EavAttribute", typedModel.Attribute, modelSet, idSet );
            BindValue      ( cmd.Parameters[4], "Uuid", typeof( string ), typedModel.Uuid );
            BindValue      ( cmd.Parameters[5], "Value", typeof( string ), typedModel.Value );
            // FormDataId has no DTO property behind it and comes from the state saved in TryAdd.
            // Without a WorkFormData_DTO parent, the default returned by GetStateOrDefault is
            // passed on as the referenced model.
            BindForeignKey ( cmd.Parameters[6], "FormDataId", "WorkFormData", GetStateOrDefault<WorkFormData_DTO>( modelSet, model ), modelSet, idSet );
        }
    }
}
