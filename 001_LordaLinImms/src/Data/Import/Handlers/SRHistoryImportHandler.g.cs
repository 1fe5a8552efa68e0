using System.Collections.Generic;
using LordaLin.Imms.Client;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
internal sealed class SRHistoryImportHandler : SyncIdImportHandler
{
internal SRHistoryImportHandler()
	: base("SRHistory", [typeof(SRHistory_DTO)])
{}

protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
{
	DbCommand cmd = dbCommandFactory();
	cmd.CommandText = "INSERT OR REPLACE INTO SRHistory (\"Id\", \"CategoryId\", \"ContractId\", \"Created\", \"CreatedById\", \"LastModified\", \"LocationId\", \"Name\", \"Number\", \"PriorityId\", \"ReportedOn\", \"SrId\", \"StateId\", \"Transaction\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
	CreateCommandParameters(cmd);
	
	return cmd;
}

protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
{
	DbCommand cmd = dbCommandFactory();
	cmd.CommandText = "UPDATE OR REPLACE SRHistory SET \"CategoryId\" = @1, \"ContractId\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"LastModified\" = @5, \"LocationId\" = @6, \"Name\" = @7, \"Number\" = @8, \"PriorityId\" = @9, \"ReportedOn\" = @10, \"SrId\" = @11, \"StateId\" = @12, \"Transaction\" = @13, \"SyncId\" = @14, \"SyncStatus\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"CategoryId\", \"ContractId\", \"Created\", \"CreatedById\", \"LastModified\", \"LocationId\", \"Name\", \"Number\", \"PriorityId\", \"ReportedOn\", \"SrId\", \"StateId\", \"Transaction\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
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
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = true;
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
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@6";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@7";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@8";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@9";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@10";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@11";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@12";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@13";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@14";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}
	{
		DbParameter parameter = cmd.CreateParameter();
		parameter.ParameterName = "@15";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}
}

protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
{
	if (model is SRHistory_DTO m)
	{
		BindId(cmd.Parameters[0], id);
		BindForeignKey(cmd.Parameters[1], "CategoryId", "EntityCategory", m.Category, modelSet, idSet);
		BindForeignKey(cmd.Parameters[2], "ContractId", "Contract", m.Contract, modelSet, idSet);
		BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), m.Created);
		BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", m.CreatedBy, modelSet, idSet);
		BindValue(cmd.Parameters[5], "LastModified", typeof(DateTime?), m.LastModified);
		BindForeignKey(cmd.Parameters[6], "LocationId", "Location", m.Location, modelSet, idSet);
		BindValue(cmd.Parameters[7], "Name", typeof(string), m.Name);
		BindValue(cmd.Parameters[8], "Number", typeof(string), m.Number);
		BindForeignKey(cmd.Parameters[9], "PriorityId", "Priority", m.Priority, modelSet, idSet);
		BindValue(cmd.Parameters[10], "ReportedOn", typeof(DateTime?), m.ReportedOn);
		BindForeignKey(cmd.Parameters[11], "SrId", "SR", m.Sr, modelSet, idSet);
		BindForeignKey(cmd.Parameters[12], "StateId", "EntityState", m.State, modelSet, idSet);
		BindValue(cmd.Parameters[13], "Transaction", typeof(SRTransactionType?), m.Transaction);
		BindSyncId(cmd.Parameters[14], m.Id);
		BindSyncStatus(cmd.Parameters[15], m);
	}
}
}
}
