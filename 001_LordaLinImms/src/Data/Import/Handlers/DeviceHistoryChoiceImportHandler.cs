/*
 * Writes choice-valued device history entries into the DeviceHistoryChoice table, matched through
 * the UUID-based base handler. Insert and update commands share the seven-parameter layout from
 * CreateCommandParameters. BindParameters fills it by index with the local Id, the DTO's own Id as
 * SyncId, a status derived from the DTO, the Uuid, and three foreign keys resolved through the
 * EavAttribute, AttributeChoice and DeviceHistory id maps. The SQL placeholders, parameter
 * creation order and bind indexes must stay aligned.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Inserts or updates <c>Imms.DeviceHistoryChoice</c> records.
/// </summary>
internal sealed class DeviceHistoryChoiceImportHandler : UuidImportHandler
{
	internal DeviceHistoryChoiceImportHandler() : base("DeviceHistoryChoice", [ typeof(DeviceHistoryChoice_DTO) ])
	{
	}

	/// <inheritdoc />
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = @"INSERT OR REPLACE INTO DeviceHistoryChoice (""Id"", ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""ValueId"", ""HistoryId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Updates only an existing row whose stored values differ from the new ones; identical
		// rows, nulls included, give an empty EXCEPT and are left untouched.
		cmd.CommandText = @"UPDATE OR REPLACE DeviceHistoryChoice SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AttributeId"" = @3, ""Uuid"" = @4, ""ValueId"" = @5, ""HistoryId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""ValueId"", ""HistoryId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// 0: Id; 1: SyncId; 2: SyncStatus; 3: AttributeId; 4: Uuid; 5: ValueId; 6: HistoryId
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
		// Unlike DeviceContract, every foreign key column here accepts null.
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@4";
		cmd_parameter.Direction = ParameterDirection.Input;
		// No DbType is set for Uuid, so the parameter keeps the provider's default; BindParameters
		// binds it as a string.
		cmd_parameter.IsNullable = true;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@5";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = true;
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
		if (model is not DeviceHistoryChoice_DTO history_dto)
		{
			// type mismatch
			return;
		}

		this.BindId(cmd.Parameters[0], id);
		// Here SyncId carries the DTO's Id, whereas DeviceContract binds null.
		this.BindSyncId(cmd.Parameters[1], history_dto.Id);
		this.BindSyncStatus(cmd.Parameters[2], history_dto);
		this.BindForeignKey(cmd.Parameters[3], "AttributeId", nameof(Data.Entities.EavAttribute), history_dto.Attribute, modelSet, idSet);
		this.BindValue(cmd.Parameters[4], "Uuid", typeof(string), history_dto.Uuid);
		// The stored value is a foreign key to an AttributeChoice row, resolved through that
		// table's id map, rather than a literal value.
		this.BindForeignKey(cmd.Parameters[5], "ValueId", nameof(Data.Entities.AttributeChoice), history_dto.Value, modelSet, idSet);
		this.BindForeignKey(cmd.Parameters[6], "HistoryId", nameof(Data.Entities.DeviceHistory), history_dto.History, modelSet, idSet);
	}
}
