using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Generated handler for CSV import of StateUpdateRecord data. Do not modify this file directly!</summary>
internal sealed class StateUpdateRecordImportHandler : SyncIdImportHandler
{
	internal StateUpdateRecordImportHandler() : base("StateUpdateRecord", typeof(AssetStateUpdateRecord_DTO), typeof(DeviceStateUpdateRecord_DTO), typeof(InvoiceStateUpdateRecord_DTO), typeof(SRStateUpdateRecord_DTO), typeof(StateUpdateRecord_DTO), typeof(WTStateUpdateRecord_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO StateUpdateRecord (\"Id\", \"SyncId\", \"SyncStatus\", \"EffectiveEnd\", \"ElapsedWorkTime\", \"ExpectedRelease\", \"ReasonId\", \"StateId\", \"TransitionId\", \"TransitionedFromId\", \"Undone\", \"UndoneRecordId\", \"UpdateId\", \"DTYPE\", \"AssetId\", \"DeviceId\", \"InvoiceId\", \"SrId\", \"WtId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE OR REPLACE StateUpdateRecord SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"EffectiveEnd\" = @3, \"ElapsedWorkTime\" = @4, \"ExpectedRelease\" = @5, \"ReasonId\" = @6, \"StateId\" = @7, \"TransitionId\" = @8, \"TransitionedFromId\" = @9, \"Undone\" = @10, \"UndoneRecordId\" = @11, \"UpdateId\" = @12, \"DTYPE\" = @13, \"AssetId\" = @14, \"DeviceId\" = @15, \"InvoiceId\" = @16, \"SrId\" = @17, \"WtId\" = @18 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"EffectiveEnd\", \"ElapsedWorkTime\", \"ExpectedRelease\", \"ReasonId\", \"StateId\", \"TransitionId\", \"TransitionedFromId\", \"Undone\", \"UndoneRecordId\", \"UpdateId\", \"DTYPE\", \"AssetId\", \"DeviceId\", \"InvoiceId\", \"SrId\", \"WtId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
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
		param.DbType = System.Data.DbType.DateTime;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@4";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int32;
		param.IsNullable = false;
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
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@8";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@9";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@10";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Boolean;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@11";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@12";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@13";
		param.Direction = System.Data.ParameterDirection.Input;
		param.IsNullable = false;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@14";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@15";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@16";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@17";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);

		param = cmd.CreateParameter();
		param.ParameterName = "@18";
		param.Direction = System.Data.ParameterDirection.Input;
		param.DbType = System.Data.DbType.Int64;
		param.IsNullable = true;
		cmd.Parameters.Add(param);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is StateUpdateRecord_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], m.Id);
			BindSyncStatus(cmd.Parameters[2], m);

			BindValue(cmd.Parameters[3], "EffectiveEnd", typeof(DateTime?), m.EffectiveEnd);
			BindValue(cmd.Parameters[4], "ElapsedWorkTime", typeof(int), m.ElapsedWorkTime);
			BindValue(cmd.Parameters[5], "ExpectedRelease", typeof(DateTime?), m.ExpectedRelease);

			BindForeignKey(cmd.Parameters[6], "ReasonId", "StateReason", m.Reason, modelSet, idSet);
			BindForeignKey(cmd.Parameters[7], "StateId", "EntityState", m.State, modelSet, idSet);
			BindForeignKey(cmd.Parameters[8], "TransitionId", "MachineTransition", m.Transition, modelSet, idSet);
			BindForeignKey(cmd.Parameters[9], "TransitionedFromId", "StateUpdateRecord", m.TransitionedFrom, modelSet, idSet);
			BindValue(cmd.Parameters[10], "Undone", typeof(bool), m.Undone);
			BindForeignKey(cmd.Parameters[11], "UndoneRecordId", "StateUpdateRecord", m.UndoneRecord, modelSet, idSet);
			BindForeignKey(cmd.Parameters[12], "UpdateId", "EntityUpdate", m.Update, modelSet, idSet);
			BindDiscriminator(cmd.Parameters[13], "StateUpdateRecord");

			BindValue(cmd.Parameters[14], "AssetId", typeof(long?), null);
			BindValue(cmd.Parameters[15], "DeviceId", typeof(long?), null);
			BindValue(cmd.Parameters[16], "InvoiceId", typeof(long?), null);
			BindValue(cmd.Parameters[17], "SrId", typeof(long?), null);
			BindValue(cmd.Parameters[18], "WtId", typeof(long?), null);
		}

		if (model is AssetStateUpdateRecord_DTO a)
		{
			BindDiscriminator(cmd.Parameters[13], "AssetStateUpdateRecord");
			BindForeignKey(cmd.Parameters[14], "AssetId", "Asset", a.Asset, modelSet, idSet);
		}

		if (model is DeviceStateUpdateRecord_DTO d)
		{
			BindDiscriminator(cmd.Parameters[13], "DeviceStateUpdateRecord");
			BindForeignKey(cmd.Parameters[15], "DeviceId", "Device", d.Device, modelSet, idSet);
		}

		if (model is InvoiceStateUpdateRecord_DTO i)
		{
			BindDiscriminator(cmd.Parameters[13], "InvoiceStateUpdateRecord");
			BindForeignKey(cmd.Parameters[16], "InvoiceId", "Invoice", i.Invoice, modelSet, idSet);
		}

		if (model is SRStateUpdateRecord_DTO s)
		{
			BindDiscriminator(cmd.Parameters[13], "SRStateUpdateRecord");
			BindForeignKey(cmd.Parameters[17], "SrId", "SR", s.Sr, modelSet, idSet);
		}

		if (model is WTStateUpdateRecord_DTO w)
		{
			BindDiscriminator(cmd.Parameters[13], "WTStateUpdateRecord");
			BindForeignKey(cmd.Parameters[18], "WtId", "WT", w.Wt, modelSet, idSet);
		}
	}
}
