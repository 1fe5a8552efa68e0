/*
 * Writes ActivityCategory rows during an import by building the two SQLite commands the base
 * handler runs for new and existing rows. Both commands share one parameter layout, @0 to @9,
 * created in a fixed order so that BindParameters can fill the parameters by position. @0 holds
 * the local row id, @1 the model's own Id, and the rest the model's fields. The insert replaces
 * any row that conflicts on a unique key, while the update changes a row only when its stored
 * values differ from the incoming ones.
 */
using LordaLin.Imms.Client;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class ActivityCategoryImportHandler() : SyncIdImportHandler("ActivityCategory", typeof(ActivityCategory_DTO))
{
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // With INSERT OR REPLACE, a row that collides on Id or on any other unique constraint is
        // deleted and rewritten instead of failing the insert.
        cmd.CommandText = "INSERT OR REPLACE INTO ActivityCategory (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\", \"Type\", \"WithoutSRWT\", \"Billable\", \"LastModified\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT clause compares the stored columns with the new values as one row
        // and yields a row only when at least one value differs, so an identical row is not
        // rewritten. SQLite's compound SELECT treats two NULLs as equal, so a Description that
        // stays NULL does not count as a change. Example: if only Billable goes from 0 to 1,
        // EXCEPT returns the stored row and the update runs.
        cmd.CommandText = "UPDATE OR REPLACE ActivityCategory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"Disabled\" = @4, \"Name\" = @5, \"Type\" = @6, \"WithoutSRWT\" = @7, \"Billable\" = @8, \"LastModified\" = @9 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\", \"Type\", \"WithoutSRWT\", \"Billable\", \"LastModified\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var type_id = cmd.CreateParameter();
        type_id.ParameterName = "@0";
        type_id.Direction = System.Data.ParameterDirection.Input;
        type_id.DbType = System.Data.DbType.Int64;
        type_id.IsNullable = false;
        cmd.Parameters.Add(type_id);

        var syncId = cmd.CreateParameter();
        syncId.ParameterName = "@1";
        syncId.Direction = System.Data.ParameterDirection.Input;
        syncId.DbType = System.Data.DbType.Int64;
        syncId.IsNullable = true;
        cmd.Parameters.Add(syncId);

        var SyncStatus = cmd.CreateParameter();
        SyncStatus.ParameterName = "@2";
        SyncStatus.Direction = System.Data.ParameterDirection.Input;
        SyncStatus.DbType = System.Data.DbType.Int32;
        SyncStatus.IsNullable = false;
        cmd.Parameters.Add(SyncStatus);

        var Description = cmd.CreateParameter();
        Description.ParameterName = "@3";
        Description.Direction = System.Data.ParameterDirection.Input;
        Description.IsNullable = true;
        cmd.Parameters.Add(Description);

        var Disabled = cmd.CreateParameter();
        Disabled.ParameterName = "@4";
        Disabled.Direction = System.Data.ParameterDirection.Input;
        Disabled.DbType = System.Data.DbType.Boolean;
        Disabled.IsNullable = false;
        cmd.Parameters.Add(Disabled);

        var Name = cmd.CreateParameter();
        Name.ParameterName = "@5";
        Name.Direction = System.Data.ParameterDirection.Input;
        Name.IsNullable = true;
        cmd.Parameters.Add(Name);

        var Type = cmd.CreateParameter();
        Type.ParameterName = "@6";
        Type.Direction = System.Data.ParameterDirection.Input;
        Type.IsNullable = true;
        cmd.Parameters.Add(Type);

        var WithoutSRWT = cmd.CreateParameter();
        WithoutSRWT.ParameterName = "@7";
        WithoutSRWT.Direction = System.Data.ParameterDirection.Input;
        WithoutSRWT.DbType = System.Data.DbType.Boolean;
        WithoutSRWT.IsNullable = false;
        cmd.Parameters.Add(WithoutSRWT);

        var Billable = cmd.CreateParameter();
        Billable.ParameterName = "@8";
        Billable.Direction = System.Data.ParameterDirection.Input;
        Billable.DbType = System.Data.DbType.Boolean;
        Billable.IsNullable = false;
        cmd.Parameters.Add(Billable);

        var LastModified = cmd.CreateParameter();
        LastModified.ParameterName = "@9";
        LastModified.Direction = System.Data.ParameterDirection.Input;
        LastModified.DbType = System.Data.DbType.DateTime;
        LastModified.IsNullable = true;
        cmd.Parameters.Add(LastModified);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Any model that is not an ActivityCategory_DTO leaves the parameters unchanged.
        if (model is ActivityCategory_DTO m)
        {
            // The row is keyed by the local id passed in, while the model's own Id is stored
            // alongside it as the SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindValue(cmd.Parameters[3], "Description", typeof(string), m.Description);
            BindValue(cmd.Parameters[4], "Disabled", typeof(bool), m.Disabled);
            BindValue(cmd.Parameters[5], "Name", typeof(string), m.Name);
            // Type is passed as a nullable enum type and LastModified below as a nullable
            // DateTime, matching the nullable parameters declared for @6 and @9.
            BindValue(cmd.Parameters[6], "Type", typeof(ActivityCategoryType?), m.Type);
            BindValue(cmd.Parameters[7], "WithoutSRWT", typeof(bool), m.WithoutSRWT);
            BindValue(cmd.Parameters[8], "Billable", typeof(bool), m.Billable);
            BindValue(cmd.Parameters[9], "LastModified", typeof(DateTime?), m.LastModified);
        }
    }
}
