/*
 * Writes WorkCalendar_DTO objects into the WorkCalendar table through the SyncIdImportHandler
 * base, binding the DTO's own Id as SyncId. The insert and update commands share a seven-parameter
 * positional layout that CreateCommandParameters builds and BindParameters fills. A column added
 * to either SQL text therefore needs a matching parameter and bind index.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using IClassCode = LordaLin.Imms.Client.IClassCode;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkCalendarImportHandler : SyncIdImportHandler
{
    internal WorkCalendarImportHandler()
        : base("WorkCalendar", [typeof(WorkCalendar_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Column order fixes which placeholder holds which value. BindParameters relies on @5
        // being WorkMinutesEnd and @6 being WorkMinutesStart, which puts end before start.
        cmd.CommandText = """INSERT OR REPLACE INTO WorkCalendar ("Id", "SyncId", "SyncStatus", "TimeZoneId", "Weekend", "WorkMinutesEnd", "WorkMinutesStart") VALUES(@0, @1, @2, @3, @4, @5, @6)""";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard lets the update run only when some column differs from the
        // incoming values, with NULL matching NULL, so re-importing an unchanged calendar leaves
        // its row as it was.
        cmd.CommandText = """UPDATE OR REPLACE WorkCalendar SET "SyncId" = @1, "SyncStatus" = @2, "TimeZoneId" = @3, "Weekend" = @4, "WorkMinutesEnd" = @5, "WorkMinutesStart" = @6 WHERE Id = @0 AND EXISTS (SELECT "SyncId", "SyncStatus", "TimeZoneId", "Weekend", "WorkMinutesEnd", "WorkMinutesStart" EXCEPT SELECT @1, @2, @3, @4, @5, @6)""";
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
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);

        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);

        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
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
        p6.DbType = DbType.Int32;
        p6.IsNullable = false;
        cmd.Parameters.Add(p6);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is WorkCalendar_DTO obj)
        {
            // Indexes 0 to 6 must line up with the placeholders; a model of any other type binds
            // nothing.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], obj.Id);
            // The status comes from the DTO through this overload rather than being fixed, unlike
            // value ranges, which are always bound as Synchronized.
            BindSyncStatus(cmd.Parameters[2], obj);
            BindValue(cmd.Parameters[3], "TimeZoneId", typeof(string), obj.TimeZoneId);
            BindValue(cmd.Parameters[4], "Weekend", typeof(string), obj.Weekend);
            BindValue(cmd.Parameters[5], "WorkMinutesEnd", typeof(int), obj.WorkMinutesEnd);
            BindValue(cmd.Parameters[6], "WorkMinutesStart", typeof(int), obj.WorkMinutesStart);
        }
    }
}
