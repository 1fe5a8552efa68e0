/*
 * Writes a WorkProgressReport_DTO into the WorkProgressReport table through an insert or update
 * statement with seventeen positional parameters. The base handler takes one of the commands built
 * here and then calls BindParameters, which fills each parameter by index. Unlike the smaller
 * handlers, SyncId and SyncStatus sit at @10 and @11 rather than @1 and @2. The column list in
 * both SQL strings, the order in CreateCommandParameters and the indices in BindParameters must
 * change together. The plain values are bound as carried by the DTO. The four foreign keys go
 * through BindForeignKey with modelSet and idSet.
 */
using System.Data;
using System.Data.Common;
using System.Reactive.Linq;
using LordaLin.Imms.Client;
using Type = System.Type;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for WorkProgressReport.</summary>
internal sealed class WorkProgressReportImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Registers the table name and the single DTO type this handler accepts with the base class.
    /// </summary>
    internal WorkProgressReportImportHandler
        () : base( "WorkProgressReport", new[] { typeof( WorkProgressReport_DTO ) } )
    {
    }

    protected override DbCommand CreateInsertCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // OR REPLACE means an insert that collides with an existing Id or unique key replaces that
        // row instead of failing. Placeholders @0 to @16 follow the column order listed here.
        result.CommandText = "INSERT OR REPLACE INTO WorkProgressReport (\"Id\", \"AllTasks\", \"CompletedPercent\", \"CompletedTasks\", \"Created\", \"CreatedById\", \"DeviceId\", \"StateId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"HoursEstimate\", \"HoursRemaining\", \"Issues\", \"StateCompletion\", \"ActualHours\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16)";
        CreateCommandParameters( result );
        return result;
    }

    protected override DbCommand CreateUpdateCommand(
        Func<DbCommand> dbCommandFactory
    )
    {
        var result = dbCommandFactory.Invoke();
        // The update runs only if at least one of the sixteen columns differs from what is stored.
        // EXCEPT compares NULL with NULL as equal. Example: if only Updated moves to a later time,
        // one row survives EXCEPT and the whole row is rewritten. If every value matches,
        // including both NULL timestamps, nothing is written.
        result.CommandText = "UPDATE OR REPLACE WorkProgressReport SET \"AllTasks\" = @1, \"CompletedPercent\" = @2, \"CompletedTasks\" = @3, \"Created\" = @4, \"CreatedById\" = @5, \"DeviceId\" = @6, \"StateId\" = @7, \"Updated\" = @8, \"UpdatedById\" = @9, \"SyncId\" = @10, \"SyncStatus\" = @11, \"HoursEstimate\" = @12, \"HoursRemaining\" = @13, \"Issues\" = @14, \"StateCompletion\" = @15, \"ActualHours\" = @16 WHERE Id = @0 AND EXISTS (SELECT \"AllTasks\", \"CompletedPercent\", \"CompletedTasks\", \"Created\", \"CreatedById\", \"DeviceId\", \"StateId\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\", \"HoursEstimate\", \"HoursRemaining\", \"Issues\", \"StateCompletion\", \"ActualHours\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16)";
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
        param_1.IsNullable    = false;
        cmd.Parameters.Add( param_1 );
        var param_2        = cmd.CreateParameter();
        param_2.ParameterName = "@2";
        param_2.Direction     = ParameterDirection.Input;
        param_2.DbType        = DbType.Int64;
        param_2.IsNullable    = false;
        cmd.Parameters.Add( param_2 );
        var param_3        = cmd.CreateParameter();
        param_3.ParameterName = "@3";
        param_3.Direction     = ParameterDirection.Input;
        param_3.DbType        = DbType.Int64;
        param_3.IsNullable    = false;
        cmd.Parameters.Add( param_3 );
        // Created, like Updated at @8, is a nullable DateTime parameter matching the DateTime?
        // binding below.
        var param_4        = cmd.CreateParameter();
        param_4.ParameterName = "@4";
        param_4.Direction     = ParameterDirection.Input;
        param_4.DbType        = DbType.DateTime;
        param_4.IsNullable    = true;
        cmd.Parameters.Add( param_4 );
        var param_5        = cmd.CreateParameter();
        param_5.ParameterName = "@5";
        param_5.Direction     = ParameterDirection.Input;
        param_5.DbType        = DbType.Int64;
        param_5.IsNullable    = true;
        cmd.Parameters.Add( param_5 );
        var param_6        = cmd.CreateParameter();
        param_6.ParameterName = "@6";
        param_6.Direction     = ParameterDirection.Input;
        param_6.DbType        = DbType.Int64;
        param_6.IsNullable    = true;
        cmd.Parameters.Add( param_6 );
        var param_7        = cmd.CreateParameter();
        param_7.ParameterName = "@7";
        param_7.Direction     = ParameterDirection.Input;
        param_7.DbType        = DbType.Int64;
        param_7.IsNullable    = true;
        cmd.Parameters.Add( param_7 );
        var param_8        = cmd.CreateParameter();
        param_8.ParameterName = "@8";
        param_8.Direction     = ParameterDirection.Input;
        param_8.DbType        = DbType.DateTime;
        param_8.IsNullable    = true;
        cmd.Parameters.Add( param_8 );
        var param_9        = cmd.CreateParameter();
        param_9.ParameterName = "@9";
        param_9.Direction     = ParameterDirection.Input;
        param_9.DbType        = DbType.Int64;
        param_9.IsNullable    = true;
        cmd.Parameters.Add( param_9 );
        // SyncId is nullable Int64 and SyncStatus at @11 is non-nullable Int32, the same types the
        // other handlers use at @1 and @2.
        var param_10        = cmd.CreateParameter();
        param_10.ParameterName = "@10";
        param_10.Direction     = ParameterDirection.Input;
        param_10.DbType        = DbType.Int64;
        param_10.IsNullable    = true;
        cmd.Parameters.Add( param_10 );
        var param_11        = cmd.CreateParameter();
        param_11.ParameterName = "@11";
        param_11.Direction     = ParameterDirection.Input;
        param_11.DbType        = DbType.Int32;
        param_11.IsNullable    = false;
        cmd.Parameters.Add( param_11 );
        // HoursEstimate, HoursRemaining and ActualHours at @16 are non-nullable Double parameters,
        // bound from Double values.
        var param_12        = cmd.CreateParameter();
        param_12.ParameterName = "@12";
        param_12.Direction     = ParameterDirection.Input;
        param_12.DbType        = DbType.Double;
        param_12.IsNullable    = false;
        cmd.Parameters.Add( param_12 );
        var param_13        = cmd.CreateParameter();
        param_13.ParameterName = "@13";
        param_13.Direction     = ParameterDirection.Input;
        param_13.DbType        = DbType.Double;
        param_13.IsNullable    = false;
        cmd.Parameters.Add( param_13 );
        var param_14        = cmd.CreateParameter();
        param_14.ParameterName = "@14";
        param_14.Direction     = ParameterDirection.Input;
        param_14.DbType        = DbType.Int64;
        param_14.IsNullable    = false;
        cmd.Parameters.Add( param_14 );
        // StateCompletion has no DbType and allows null. It receives a nullable
        // DeviceStateCompletion value in BindParameters.
        var param_15        = cmd.CreateParameter();
        param_15.ParameterName = "@15";
        param_15.Direction     = ParameterDirection.Input;
        param_15.IsNullable    = true;
        cmd.Parameters.Add( param_15 );
        var param_16        = cmd.CreateParameter();
        param_16.ParameterName = "@16";
        param_16.Direction     = ParameterDirection.Input;
        param_16.DbType        = DbType.Double;
        param_16.IsNullable    = false;
        cmd.Parameters.Add( param_16 );
    }

    protected override void BindParameters(
        DbCommand                      cmd,
        long                           id,
        IClassCode                     model,
        IDataModelMapSet               modelSet,
        IReadOnlyDictionary<String, IDataTableIdMap> idSet
    )
    {
        // A model of any other type is ignored, and no parameter receives a value. The binding
        // order mirrors the column list, so each call's index equals its placeholder number.
        if ( model is WorkProgressReport_DTO typedModel )
        {
            BindId         ( cmd.Parameters[0], id );
            BindValue      ( cmd.Parameters[1], "AllTasks", typeof( Int64 ), typedModel.AllTasks );
            // CompletedPercent is bound exactly as supplied. It is not derived here from
            // CompletedTasks and AllTasks, so a report with 3 of 4 tasks done stores whatever
            // percent the DTO carries.
            BindValue      ( cmd.Parameters[2], "CompletedPercent", typeof( Int64 ), typedModel.CompletedPercent );
            BindValue      ( cmd.Parameters[3], "CompletedTasks", typeof( Int64 ), typedModel.CompletedTasks );
            BindValue      ( cmd.Parameters[4], "Created", typeof( DateTime?      ), typedModel.Created );
            // CreatedBy and UpdatedBy at @9 both resolve against Person. The device and state
            // resolve against Device and EntityState.
            BindForeignKey ( cmd.Parameters[5], "CreatedById", "Person", typedModel.CreatedBy, modelSet, idSet );
            BindForeignKey ( cmd.Parameters[6], "DeviceId", "Device", typedModel.Device, modelSet, idSet );
            BindForeignKey ( cmd.Parameters[7], "StateId", "EntityState", typedModel.State, modelSet, idSet );
            BindValue      ( cmd.Parameters[8], "Updated", typeof( DateTime?      ), typedModel.Updated );
            BindForeignKey ( cmd.Parameters[9], "UpdatedById", "Person", typedModel.UpdatedBy, modelSet, idSet );
            // The DTO's Id is the sync id here, while the local row id arrived separately as the
            // id argument bound to @0.
            BindSyncId     ( cmd.Parameters[10], typedModel.Id );
            BindSyncStatus ( cmd.Parameters[11], typedModel );
            BindValue      ( cmd.Parameters[12], "HoursEstimate", typeof( Double ), typedModel.HoursEstimate );
            BindValue      ( cmd.Parameters[13], "HoursRemaining", typeof( Double ), typedModel.HoursRemaining );
            BindValue      ( cmd.Parameters[14], "Issues", typeof( Int64 ), typedModel.Issues );
            BindValue      ( cmd.Parameters[15], "StateCompletion", typeof( DeviceStateCompletion? ), typedModel.StateCompletion );
            BindValue      ( cmd.Parameters[16], "ActualHours", typeof( Double ), typedModel.ActualHours );
        }
    }
}
