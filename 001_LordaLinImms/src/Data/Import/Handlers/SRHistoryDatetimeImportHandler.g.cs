using System.Collections.Generic;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
internal sealed class SRHistoryDatetimeImportHandler : UuidImportHandler
{
internal SRHistoryDatetimeImportHandler()
	: base("SRHistoryDatetime", [typeof(SRHistoryDatetime_DTO)])
{}

protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
{
	DbCommand cmd = dbCommandFactory();
	cmd.CommandText = "INSERT OR REPLACE INTO SRHistoryDatetime (\"Id\", \"HistoryId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
	CreateCommandParameters(cmd);
	
	return cmd;
}

protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
{
	DbCommand cmd = dbCommandFactory();
	cmd.CommandText = "UPDATE OR REPLACE SRHistoryDatetime SET \"HistoryId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"Value\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"HistoryId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
	CreateCommandParameters(cmd);
	
	return cmd;
}

private static void CreateCommandParameters(DbCommand cmd)
{
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@0";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@1";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@2";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@3";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@4";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@5";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@6";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}
}

protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
{
	if (model is SRHistoryDatetime_DTO m)
	{
		BindId(cmd.Parameters[0], id);
		BindForeignKey(cmd.Parameters[1], "HistoryId", "SRHistory", m.History, modelSet, idSet);
		BindSyncId(cmd.Parameters[2], m.Id);
		BindSyncStatus(cmd.Parameters[3], m);
		BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", m.Attribute, modelSet, idSet);
		BindValue(cmd.Parameters[5], "Uuid", typeof(string), m.Uuid);
		BindValue(cmd.Parameters[6], "Value", typeof(DateTime), m.Value!);
	}
}
}
}
