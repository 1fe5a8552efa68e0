/*
 * Writes date-time-valued device history entries into the DeviceHistoryDatetime table through the
 * UUID-based base handler. Insert and update commands share the seven-parameter layout from
 * CreateCommandParameters. BindParameters fills it by index with the local Id, the DTO's Id as
 * SyncId, a DTO-derived status, the Uuid, the DateTime value, and foreign keys resolved through
 * the EavAttribute and DeviceHistory id maps. The SQL placeholders, parameter creation order and
 * bind indexes must stay aligned.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Inserts or updates <c>Imms.DeviceHistoryDatetime</c> records.
/// </summary>
internal sealed class DeviceHistoryDatetimeImportHandler : UuidImportHandler
{
	internal DeviceHistoryDatetimeImportHandler() : base("DeviceHistoryDatetime", [ typeof(DeviceHistoryDatetime_DTO) ])
	{
	}

	/// <inheritdoc />
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = @"INSERT OR REPLACE INTO DeviceHistoryDatetime (""Id"", ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""HistoryId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The EXISTS/EXCEPT guard skips the write when the stored SyncId, SyncStatus, AttributeId,
		// Uuid, Value and HistoryId already equal the new values, nulls compared as equal.
		cmd.CommandText = @"UPDATE OR REPLACE DeviceHistoryDatetime SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AttributeId"" = @3, ""Uuid"" = @4, ""Value"" = @5, ""HistoryId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""HistoryId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// 0: Id; 1: SyncId; 2: SyncStatus; 3: AttributeId; 4: Uuid; 5: Value; 6: HistoryId
		var cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@0";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = false;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@1";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@2";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int32;
		cmd_parameter.IsNullable = false;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@3";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@4";
		cmd_parameter.Direction = ParameterDirection.Input;
		// Uuid keeps the provider's default DbType; a string is bound into it.
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@5";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.DateTime;
		// Value is the only payload column marked non-nullable, while the foreign keys and Uuid
		// are nullable.
		cmd_parameter.IsNullable = false;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@6";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);
	}

	/// <inheritdoc />
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet,
		IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is not DeviceHistoryDatetime_DTO history_dto)
		{
			// type mismatch
			return;
		}

		this.BindId(cmd.Parameters[0], id);
		// SyncId takes the DTO's own Id, so a later import can tie the row back to its source
		// record.
		this.BindSyncId(cmd.Parameters[1], history_dto.Id);
		this.BindSyncStatus(cmd.Parameters[2], history_dto);
		this.BindForeignKey(cmd.Parameters[3], "AttributeId", nameof(Data.Entities.EavAttribute), history_dto.Attribute, modelSet, idSet);
		this.BindValue(cmd.Parameters[4], "Uuid", typeof(string), history_dto.Uuid);
		// The value is bound as DateTime, matching the DbType.DateTime set on parameter 5.
		this.BindValue(cmd.Parameters[5], "Value", typeof(DateTime), history_dto.Value);
		this.BindForeignKey(cmd.Parameters[6], "HistoryId", nameof(Data.Entities.DeviceHistory), history_dto.History, modelSet, idSet);
	}
}
