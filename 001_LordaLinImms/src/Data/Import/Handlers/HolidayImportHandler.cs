/*
 * Writes imported Holiday records into the Holiday table, with the sync-id base handler deciding
 * when the commands are built and bound. The insert and update commands share one ten-parameter
 * layout from CreateCommandParameters. BindParameters fills that layout by position from a
 * Holiday_DTO, so the column lists, the parameter order and the bind indices must change together.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class HolidayImportHandler : SyncIdImportHandler
{
    internal HolidayImportHandler() : base("Holiday", new[] { typeof(Holiday_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // Each holiday is stored with its calendar reference and description, plus day, month,
        // year and start and end minutes as separate integer columns. INSERT OR REPLACE overwrites
        // a row that collides on a unique key.
        cmd.CommandText = "INSERT OR REPLACE INTO Holiday (\"Id\", \"SyncId\", \"SyncStatus\", \"CalendarId\", \"Description\", \"HolidayDay\", \"HolidayMinutesEnd\", \"HolidayMinutesStart\", \"HolidayMonth\", \"HolidayYear\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // Skips the write when nothing changed: when every stored column equals @1 to @9 (NULLs
        // counted equal), the EXCEPT subquery is empty and EXISTS is false. A holiday whose
        // HolidayMinutesEnd moves from 600 to 720 differs in one column, so the row is updated. An
        // identical re-import updates nothing.
        cmd.CommandText = "UPDATE OR REPLACE Holiday SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"CalendarId\" = @3, \"Description\" = @4, \"HolidayDay\" = @5, \"HolidayMinutesEnd\" = @6, \"HolidayMinutesStart\" = @7, \"HolidayMonth\" = @8, \"HolidayYear\" = @9 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"CalendarId\", \"Description\", \"HolidayDay\", \"HolidayMinutesEnd\", \"HolidayMinutesStart\", \"HolidayMonth\", \"HolidayYear\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9)";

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
        p3.DbType = DbType.Int64;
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

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int32;
        p7.IsNullable = false;

        cmd.Parameters.Add(p7);

        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.DbType = DbType.Int32;
        p8.IsNullable = false;

        cmd.Parameters.Add(p8);

        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int32;
        p9.IsNullable = false;

        cmd.Parameters.Add(p9);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // For a model of any other type, this call binds no parameter.
        if (model is Holiday_DTO model2)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], model2.Id);
            BindSyncStatus(cmd.Parameters[2], model2);
            // CalendarId is bound from the Calendar reference. WorkCalendar is named as the target
            // table, and the maps are passed along for resolving it.
            BindForeignKey(cmd.Parameters[3], "CalendarId", "WorkCalendar", model2.Calendar, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Description", typeof(String), model2.Description);
            BindValue(cmd.Parameters[5], "HolidayDay", typeof(Int32), model2.HolidayDay);
            BindValue(cmd.Parameters[6], "HolidayMinutesEnd", typeof(Int32), model2.HolidayMinutesEnd);
            BindValue(cmd.Parameters[7], "HolidayMinutesStart", typeof(Int32), model2.HolidayMinutesStart);
            BindValue(cmd.Parameters[8], "HolidayMonth", typeof(Int32), model2.HolidayMonth);
            BindValue(cmd.Parameters[9], "HolidayYear", typeof(Int32), model2.HolidayYear);
        }
    }
}
