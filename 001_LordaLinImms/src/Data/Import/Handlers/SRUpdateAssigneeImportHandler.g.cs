using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Generated handler for CSV import of SRUpdateAssignee data. Do not modify this file directly!</summary>
internal sealed class SRUpdateAssigneeImportHandler : SyncIdImportHandler
{
	internal SRUpdateAssigneeImportHandler() : base("SRUpdateAssignee", typeof(SRUpdateAssignee_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRUpdateAssignee (\"Id\", \"SyncId\", \"SyncStatus\", \"UpdateId\", \"UserId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE OR REPLACE SRUpdateAssignee SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"UpdateId\" = @3, \"UserId\" = @4, \"Uuid\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"UpdateId\", \"UserId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@4";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@5";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = true;
		cmd.Parameters.Add(param);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRUpdateAssignee_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], m.Id);
			BindSyncStatus(cmd.Parameters[2], m);

			BindForeignKey(cmd.Parameters[3], "UpdateId", "EntityUpdate", m.Update, modelSet, idSet);
			BindForeignKey(cmd.Parameters[4], "UserId", "Person", m.User, modelSet, idSet);
			BindValue(cmd.Parameters[5], "Uuid", typeof(string), m.Uuid);
		}
	}
}
