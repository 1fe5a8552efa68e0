/*
 * Writes BenchmarkTime_DTO objects into the BenchmarkTime table during import by giving the base
 * handler two prepared SQL commands and a binder. The insert and update commands share one
 * parameter layout: @0 is the local row id and @1 to @19 are the columns, all created by
 * CreateCommandParameters. BindParameters then fills those parameters by position for each model.
 * Because binding goes by index, the placeholder numbers in both SQL strings, the order in which
 * parameters are created and the indexes used in BindParameters must always stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;
#nullable enable
internal sealed class BenchmarkTimeImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Passes the base handler the table name used in the SQL and a one-element array holding
	/// BenchmarkTime_DTO as the model type.
	/// </summary>
	internal BenchmarkTimeImportHandler() : base("BenchmarkTime", [typeof(BenchmarkTime_DTO)])
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		// INSERT OR REPLACE is SQLite conflict syntax: when the new row would break a uniqueness
		// constraint, the conflicting row is removed first. A repeated import of the same record
		// therefore replaces the row instead of failing.
		cmd.CommandText = "INSERT OR REPLACE INTO BenchmarkTime (\"Id\", \"AtRiskNotified\", \"Compliance\", \"Milestone\", \"MilestoneDate\", \"NetCalendarTime\", \"NetWorkTime\", \"PastDueNotified\", \"SrId\", \"Status\", \"TargetDate\", \"TimerFirstStart\", \"TimerStart\", \"TotalCalendarTime\", \"TotalWorkTime\", \"Type\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"CalendarMilestone\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		// The row is touched only when a stored column differs from the incoming values. The
		// subquery selects the row's current columns and removes that row with EXCEPT if it equals
		// the parameter row, so EXISTS is true only when something changed. EXCEPT treats two
		// NULLs as equal, so a column that stays NULL does not count as a change. Example: if only
		// TargetDate moved, the row survives the EXCEPT and is updated; if nothing moved, zero
		// rows are affected.
		cmd.CommandText = "UPDATE OR REPLACE BenchmarkTime SET \"AtRiskNotified\" = @1, \"Compliance\" = @2, \"Milestone\" = @3, \"MilestoneDate\" = @4, \"NetCalendarTime\" = @5, \"NetWorkTime\" = @6, \"PastDueNotified\" = @7, \"SrId\" = @8, \"Status\" = @9, \"TargetDate\" = @10, \"TimerFirstStart\" = @11, \"TimerStart\" = @12, \"TotalCalendarTime\" = @13, \"TotalWorkTime\" = @14, \"Type\" = @15, \"Uuid\" = @16, \"SyncId\" = @17, \"SyncStatus\" = @18, \"CalendarMilestone\" = @19 WHERE Id = @0 AND EXISTS (SELECT \"AtRiskNotified\", \"Compliance\", \"Milestone\", \"MilestoneDate\", \"NetCalendarTime\", \"NetWorkTime\", \"PastDueNotified\", \"SrId\", \"Status\", \"TargetDate\", \"TimerFirstStart\", \"TimerStart\", \"TotalCalendarTime\", \"TotalWorkTime\", \"Type\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"CalendarMilestone\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// @0 is the local row id and the only key in the update's WHERE clause. It is marked
		// non-nullable, as is @18 for the sync status.
		DbParameter param1 = cmd.CreateParameter();
		param1.ParameterName = "@0";
        param1.Direction = ParameterDirection.Input;
		param1.DbType = DbType.Int64;
		param1.IsNullable = false;
		cmd.Parameters.Add(param1);
		DbParameter param2 = cmd.CreateParameter();
		param2.ParameterName = "@1";
        param2.Direction = ParameterDirection.Input;
		param2.DbType = DbType.Boolean;
		param2.IsNullable = true;
		cmd.Parameters.Add(param2);
		DbParameter param3 = cmd.CreateParameter();
		param3.ParameterName = "@2";
        param3.Direction = ParameterDirection.Input;
		param3.IsNullable = true;
		cmd.Parameters.Add(param3);
		DbParameter param4 = cmd.CreateParameter();
		param4.ParameterName = "@3";
        param4.Direction = ParameterDirection.Input;
		param4.DbType = DbType.Int32;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		DbParameter param5 = cmd.CreateParameter();
		param5.ParameterName = "@4";
        param5.Direction = ParameterDirection.Input;
		param5.DbType = DbType.DateTime;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
		DbParameter param6 = cmd.CreateParameter();
		param6.ParameterName = "@5";
        param6.Direction = ParameterDirection.Input;
		param6.DbType = DbType.Int32;
		param6.IsNullable = true;
		cmd.Parameters.Add(param6);
		DbParameter param7 = cmd.CreateParameter();
		param7.ParameterName = "@6";
        param7.Direction = ParameterDirection.Input;
		param7.DbType = DbType.Int32;
		param7.IsNullable = true;
		cmd.Parameters.Add(param7);
		DbParameter param8 = cmd.CreateParameter();
		param8.ParameterName = "@7";
        param8.Direction = ParameterDirection.Input;
		param8.DbType = DbType.Boolean;
		param8.IsNullable = true;
		cmd.Parameters.Add(param8);
		DbParameter param9 = cmd.CreateParameter();
		param9.ParameterName = "@8";
        param9.Direction = ParameterDirection.Input;
		param9.DbType = DbType.Int64;
		param9.IsNullable = true;
		cmd.Parameters.Add(param9);
		DbParameter param10 = cmd.CreateParameter();
		param10.ParameterName = "@9";
        param10.Direction = ParameterDirection.Input;
		param10.IsNullable = true;
		cmd.Parameters.Add(param10);
		DbParameter param11 = cmd.CreateParameter();
		param11.ParameterName = "@10";
        param11.Direction = ParameterDirection.Input;
		param11.DbType = DbType.DateTime;
		param11.IsNullable = true;
		cmd.Parameters.Add(param11);
		DbParameter param12 = cmd.CreateParameter();
		param12.ParameterName = "@11";
        param12.Direction = ParameterDirection.Input;
		param12.DbType = DbType.Int64;
		param12.IsNullable = true;
		cmd.Parameters.Add(param12);
		DbParameter param13 = cmd.CreateParameter();
		param13.ParameterName = "@12";
        param13.Direction = ParameterDirection.Input;
		param13.DbType = DbType.Int64;
		param13.IsNullable = true;
		cmd.Parameters.Add(param13);
		DbParameter param14 = cmd.CreateParameter();
		param14.ParameterName = "@13";
        param14.Direction = ParameterDirection.Input;
		param14.DbType = DbType.Int32;
		param14.IsNullable = true;
		cmd.Parameters.Add(param14);
		DbParameter param15 = cmd.CreateParameter();
		param15.ParameterName = "@14";
        param15.Direction = ParameterDirection.Input;
		param15.DbType = DbType.Int32;
		param15.IsNullable = true;
		cmd.Parameters.Add(param15);
		DbParameter param16 = cmd.CreateParameter();
		param16.ParameterName = "@15";
        param16.Direction = ParameterDirection.Input;
		param16.IsNullable = true;
		cmd.Parameters.Add(param16);
		DbParameter param17 = cmd.CreateParameter();
		param17.ParameterName = "@16";
        param17.Direction = ParameterDirection.Input;
		param17.IsNullable = true;
		cmd.Parameters.Add(param17);
		DbParameter param18 = cmd.CreateParameter();
		param18.ParameterName = "@17";
        param18.Direction = ParameterDirection.Input;
		param18.DbType = DbType.Int64;
		param18.IsNullable = true;
		cmd.Parameters.Add(param18);
		DbParameter param19 = cmd.CreateParameter();
		param19.ParameterName = "@18";
        param19.Direction = ParameterDirection.Input;
		param19.DbType = DbType.Int32;
		param19.IsNullable = false;
		cmd.Parameters.Add(param19);
		DbParameter param20 = cmd.CreateParameter();
		param20.ParameterName = "@19";
        param20.Direction = ParameterDirection.Input;
		param20.DbType = DbType.Int32;
		param20.IsNullable = true;
		cmd.Parameters.Add(param20);
	}

	/// <summary>
	/// Fills the prepared parameters for one model. The id argument is the local row id from the
	/// caller. modelSet and idSet are used only for the foreign key built from value.Sr.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// A model of any other type binds nothing and leaves the parameters as they were.
		if (model is BenchmarkTime_DTO value)
		{
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], "AtRiskNotified", typeof(bool?), value.AtRiskNotified);
			// Each typeof argument gives the property's declared nullable type, so BindValue gets
			// the type even when the value itself is null.
			BindValue(cmd.Parameters[2], "Compliance", typeof(SLACompliance?), value.Compliance);
			BindValue(cmd.Parameters[3], "Milestone", typeof(int?), value.Milestone);
			BindValue(cmd.Parameters[4], "MilestoneDate", typeof(DateTime?), value.MilestoneDate);
			BindValue(cmd.Parameters[5], "NetCalendarTime", typeof(int?), value.NetCalendarTime);
			BindValue(cmd.Parameters[6], "NetWorkTime", typeof(int?), value.NetWorkTime);
			BindValue(cmd.Parameters[7], "PastDueNotified", typeof(bool?), value.PastDueNotified);
			// SrId is not a DTO field copied across. BindForeignKey receives the target table name
			// SR and the referenced object value.Sr, together with modelSet and idSet, rather than
			// a ready column value.
			BindForeignKey(cmd.Parameters[8], "SrId", "SR", value.Sr, modelSet, idSet);
			BindValue(cmd.Parameters[9], "Status", typeof(SLAStatus?), value.Status);
			BindValue(cmd.Parameters[10], "TargetDate", typeof(DateTime?), value.TargetDate);
			BindValue(cmd.Parameters[11], "TimerFirstStart", typeof(long?), value.TimerFirstStart);
			BindValue(cmd.Parameters[12], "TimerStart", typeof(long?), value.TimerStart);
			BindValue(cmd.Parameters[13], "TotalCalendarTime", typeof(int?), value.TotalCalendarTime);
			BindValue(cmd.Parameters[14], "TotalWorkTime", typeof(int?), value.TotalWorkTime);
			BindValue(cmd.Parameters[15], "Type", typeof(MetricType?), value.Type);
			BindValue(cmd.Parameters[16], "Uuid", typeof(string), value.Uuid);
			// The sync id comes from the DTO's own Id and is kept apart from the local row id
			// bound to @0.
			BindSyncId(cmd.Parameters[17], value.Id);
			BindSyncStatus(cmd.Parameters[18], value);
			BindValue(cmd.Parameters[19], "CalendarMilestone", typeof(int?), value.CalendarMilestone);
		}
	}
}
