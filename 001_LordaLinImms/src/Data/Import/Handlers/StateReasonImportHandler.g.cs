using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Generated handler for CSV import of StateReason data. Do not modify this file directly!</summary>
internal sealed class StateReasonImportHandler : SyncIdImportHandler
{
	internal StateReasonImportHandler() : base("StateReason", typeof(AssetStateReason_DTO), typeof(DeviceStateReason_DTO), typeof(InvoiceStateReason_DTO), typeof(SRStateReason_DTO), typeof(StateReason_DTO), typeof(WTStateReason_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT INTO StateReason (\"Id\", \"SyncId\", \"SyncStatus\", \"Disabled\", \"Name\", \"StateId\", \"DTYPE\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE StateReason SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Disabled\" = @3, \"Name\" = @4, \"StateId\" = @5, \"DTYPE\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Disabled\", \"Name\", \"StateId\", \"DTYPE\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
		param.DbType = System.Data.DbType.Boolean;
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
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@6";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = false;
		cmd.Parameters.Add(param);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is StateReason_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], m.Id);
			BindSyncStatus(cmd.Parameters[2], m);

			BindValue(cmd.Parameters[3], "Disabled", typeof(bool), m.Disabled);
			BindValue(cmd.Parameters[4], "Name", typeof(string), m.Name);

			BindForeignKey(cmd.Parameters[5], "StateId", "EntityState", m.State, modelSet, idSet);
			BindDiscriminator(cmd.Parameters[6], "StateReason");
		}

		if (model is AssetStateReason_DTO)
		{
			BindDiscriminator(cmd.Parameters[6], "AssetStateReason");
		}

		if (model is DeviceStateReason_DTO)
		{
			BindDiscriminator(cmd.Parameters[6], "DeviceStateReason");
		}

		if (model is InvoiceStateReason_DTO)
		{
			BindDiscriminator(cmd.Parameters[6], "InvoiceStateReason");
		}

		if (model is SRStateReason_DTO)
		{
			BindDiscriminator(cmd.Parameters[6], "SRStateReason");
		}

		if (model is WTStateReason_DTO)
		{
			BindDiscriminator(cmd.Parameters[6], "WTStateReason");
		}
	}
}
