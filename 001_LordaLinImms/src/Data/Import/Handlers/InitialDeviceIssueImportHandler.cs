/*
 * Writes imported InitialDeviceIssue records into their table through the sync-id base handler.
 * Most columns reference other tables, so BindParameters hands each one to BindForeignKey with its
 * target table name and the model and id maps. Only the two times and Uuid are bound as plain
 * values. Insert and update share the fourteen-parameter layout from CreateCommandParameters,
 * filled by position, so the SQL column order, the parameter order and the bind indices must stay
 * aligned.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class InitialDeviceIssueImportHandler : SyncIdImportHandler
{
    internal InitialDeviceIssueImportHandler() : base("InitialDeviceIssue", new[] { typeof(InitialDeviceIssue_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // Here SyncId and SyncStatus sit at @4 and @5, after CauseId, DeviceIssueId and
        // ResolutionId. The bind indices follow this column order rather than the SyncId-at-@1
        // layout used by the Holiday and FileMetaData handlers.
        cmd.CommandText = "INSERT OR REPLACE INTO InitialDeviceIssue (\"Id\", \"CauseId\", \"DeviceIssueId\", \"ResolutionId\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"LocationId\", \"ResolveBeforeId\", \"SrId\", \"TimeOccurred\", \"TimeRestored\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // Id (@0) is matched, never changed. EXISTS over SELECT ... EXCEPT SELECT @1..@13 is true
        // only when some stored column differs from the incoming value (NULLs count as equal), so
        // an unchanged issue is not rewritten. A new TimeRestored on an otherwise identical row is
        // enough to make the update run.
        cmd.CommandText = "UPDATE OR REPLACE InitialDeviceIssue SET \"CauseId\" = @1, \"DeviceIssueId\" = @2, \"ResolutionId\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5, \"AssetId\" = @6, \"DeviceId\" = @7, \"LocationId\" = @8, \"ResolveBeforeId\" = @9, \"SrId\" = @10, \"TimeOccurred\" = @11, \"TimeRestored\" = @12, \"Uuid\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"CauseId\", \"DeviceIssueId\", \"ResolutionId\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"LocationId\", \"ResolveBeforeId\", \"SrId\", \"TimeOccurred\", \"TimeRestored\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;

        cmd.Parameters.Add(p0);

        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;

        cmd.Parameters.Add(p1);

        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int64;
        p2.IsNullable = true;

        cmd.Parameters.Add(p2);

        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.DbType = DbType.Int64;
        p3.IsNullable = true;

        cmd.Parameters.Add(p3);

        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Int64;
        p4.IsNullable = true;

        cmd.Parameters.Add(p4);

        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.Int32;
        p5.IsNullable = false;

        cmd.Parameters.Add(p5);

        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.DbType = DbType.Int64;
        p6.IsNullable = true;

        cmd.Parameters.Add(p6);

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int64;
        p7.IsNullable = false;

        cmd.Parameters.Add(p7);

        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.DbType = DbType.Int64;
        p8.IsNullable = true;

        cmd.Parameters.Add(p8);

        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int64;
        p9.IsNullable = true;

        cmd.Parameters.Add(p9);

        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.DbType = DbType.Int64;
        p10.IsNullable = false;

        cmd.Parameters.Add(p10);

        var p11 = cmd.CreateParameter();
        p11.ParameterName = "@11";
        p11.Direction = ParameterDirection.Input;
        p11.DbType = DbType.DateTime;
        p11.IsNullable = true;

        cmd.Parameters.Add(p11);

        var p12 = cmd.CreateParameter();
        p12.ParameterName = "@12";
        p12.Direction = ParameterDirection.Input;
        p12.DbType = DbType.DateTime;
        p12.IsNullable = true;

        cmd.Parameters.Add(p12);

        var p13 = cmd.CreateParameter();
        p13.ParameterName = "@13";
        p13.Direction = ParameterDirection.Input;
        p13.IsNullable = true;

        cmd.Parameters.Add(p13);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // For any other model type, this call changes no parameter.
        if (model is InitialDeviceIssue_DTO model2)
        {
            BindId(cmd.Parameters[0], id);
            BindForeignKey(cmd.Parameters[1], "CauseId", "ProblemCause", model2.Cause, modelSet, idSet);
            BindForeignKey(cmd.Parameters[2], "DeviceIssueId", "DeviceIssue", model2.DeviceIssue, modelSet, idSet);
            BindForeignKey(cmd.Parameters[3], "ResolutionId", "Resolution", model2.Resolution, modelSet, idSet);
            BindSyncId(cmd.Parameters[4], model2.Id);
            BindSyncStatus(cmd.Parameters[5], model2);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", model2.Asset, modelSet, idSet);
            BindForeignKey(cmd.Parameters[7], "DeviceId", "Device", model2.Device, modelSet, idSet);
            BindForeignKey(cmd.Parameters[8], "LocationId", "Location", model2.Location, modelSet, idSet);
            // ResolveBefore is bound as a reference into EntityState and Sr into SR. Both take the
            // same column-name, target-table and map arguments as the other references.
            BindForeignKey(cmd.Parameters[9], "ResolveBeforeId", "EntityState", model2.ResolveBefore, modelSet, idSet);
            BindForeignKey(cmd.Parameters[10], "SrId", "SR", model2.Sr, modelSet, idSet);
            // Both times are described as DateTime?, in line with the nullable DateTime parameters
            // @11 and @12.
            BindValue(cmd.Parameters[11], "TimeOccurred", typeof(DateTime?), model2.TimeOccurred);
            BindValue(cmd.Parameters[12], "TimeRestored", typeof(DateTime?), model2.TimeRestored);
            BindValue(cmd.Parameters[13], "Uuid", typeof(String), model2.Uuid);
        }
    }
}
