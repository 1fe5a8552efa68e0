/*
 * Writes BenchmarkTimeMetric_DTO objects into the BenchmarkTimeMetric table with the same scheme
 * as the other import handlers. Parameter @0 carries the local row id, and @1 to @6 hold the
 * columns in the order CreateCommandParameters creates them. BindParameters fills these by index,
 * so the SQL placeholders, the creation order and the binding indexes must match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;
#nullable enable
internal sealed class BenchmarkTimeMetricImportHandler : SyncIdImportHandler
{
	internal BenchmarkTimeMetricImportHandler() : base("BenchmarkTimeMetric", [typeof(BenchmarkTimeMetric_DTO)])
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO BenchmarkTimeMetric (\"Id\", \"Description\", \"Disabled\", \"Name\", \"Type\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		// Updates only when at least one column differs. Any row the EXCEPT leaves means a change,
		// and EXCEPT counts NULL against NULL as equal.
		cmd.CommandText = "UPDATE OR REPLACE BenchmarkTimeMetric SET \"Description\" = @1, \"Disabled\" = @2, \"Name\" = @3, \"Type\" = @4, \"SyncId\" = @5, \"SyncStatus\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"Description\", \"Disabled\", \"Name\", \"Type\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		DbParameter param1 = cmd.CreateParameter();
		param1.ParameterName = "@0";
        param1.Direction = ParameterDirection.Input;
		param1.DbType = DbType.Int64;
		param1.IsNullable = false;
		cmd.Parameters.Add(param1);
		DbParameter param2 = cmd.CreateParameter();
		param2.ParameterName = "@1";
        param2.Direction = ParameterDirection.Input;
		param2.IsNullable = true;
		cmd.Parameters.Add(param2);
		DbParameter param3 = cmd.CreateParameter();
		param3.ParameterName = "@2";
        param3.Direction = ParameterDirection.Input;
		param3.DbType = DbType.Boolean;
		param3.IsNullable = false;
		cmd.Parameters.Add(param3);
		DbParameter param4 = cmd.CreateParameter();
		param4.ParameterName = "@3";
        param4.Direction = ParameterDirection.Input;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		DbParameter param5 = cmd.CreateParameter();
		param5.ParameterName = "@4";
        param5.Direction = ParameterDirection.Input;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
		DbParameter param6 = cmd.CreateParameter();
		param6.ParameterName = "@5";
        param6.Direction = ParameterDirection.Input;
		param6.DbType = DbType.Int64;
		param6.IsNullable = true;
		cmd.Parameters.Add(param6);
		DbParameter param7 = cmd.CreateParameter();
		param7.ParameterName = "@6";
        param7.Direction = ParameterDirection.Input;
		param7.DbType = DbType.Int32;
		param7.IsNullable = false;
		cmd.Parameters.Add(param7);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// A model that is not a BenchmarkTimeMetric_DTO binds nothing.
		if (model is BenchmarkTimeMetric_DTO value)
		{
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], "Description", typeof(string), value.Description);
			// Disabled is bound as a plain bool, which fits the non-nullable flag on @2.
			BindValue(cmd.Parameters[2], "Disabled", typeof(bool), value.Disabled);
			BindValue(cmd.Parameters[3], "Name", typeof(string), value.Name);
			BindValue(cmd.Parameters[4], "Type", typeof(MetricType?), value.Type);
			// The sync id comes from the DTO's Id, separate from the local id in @0.
			BindSyncId(cmd.Parameters[5], value.Id);
			BindSyncStatus(cmd.Parameters[6], value);
		}
	}
}
