using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Generated handler for CSV import of SupplyConditionCode data. Do not modify this file directly!</summary>
internal sealed class SupplyConditionCodeImportHandler : SyncIdImportHandler
{
	internal SupplyConditionCodeImportHandler() : base("SupplyConditionCode", typeof(SupplyConditionCode_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SupplyConditionCode (\"Id\", \"SyncId\", \"SyncStatus\", \"Color\", \"Compliance\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Precedence\", \"Title\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE OR REPLACE SupplyConditionCode SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Color\" = @3, \"Compliance\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"LastModified\" = @9, \"Name\" = @10, \"Precedence\" = @11, \"Title\" = @12, \"Updated\" = @13, \"UpdatedById\" = @14 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Color\", \"Compliance\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Precedence\", \"Title\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var param = cmd.CreateParameter();
		param.ParameterName = "@0";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@1";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@2";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int32;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@3";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int32;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@4";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@5";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.DateTime;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@6";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@7";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@8";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Boolean;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@9";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.DateTime;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@10";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@11";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int32;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@12";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@13";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.DateTime;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@14";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SupplyConditionCode_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], m.Id);
			BindSyncStatus(cmd.Parameters[2], m);

			BindValue(cmd.Parameters[3], "Color", typeof(int), m.Color);
			BindValue(cmd.Parameters[4], "Compliance", typeof(AssetConditionCompliance?), m.Compliance);
			BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), m.Created);

			BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", m.CreatedBy, modelSet, idSet);

			BindValue(cmd.Parameters[7], "Description", typeof(string), m.Description);
			BindValue(cmd.Parameters[8], "Disabled", typeof(bool), m.Disabled);
			BindValue(cmd.Parameters[9], "LastModified", typeof(DateTime?), m.LastModified);
			BindValue(cmd.Parameters[10], "Name", typeof(string), m.Name);
			BindValue(cmd.Parameters[11], "Precedence", typeof(int?), m.Precedence);
			BindValue(cmd.Parameters[12], "Title", typeof(string), m.Title);
			BindValue(cmd.Parameters[13], "Updated", typeof(DateTime?), m.Updated);

			BindForeignKey(cmd.Parameters[14], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet);
		}
	}
}
