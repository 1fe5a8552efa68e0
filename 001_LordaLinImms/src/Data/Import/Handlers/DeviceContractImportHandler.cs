/*
 * Imports device-to-contract link records into the local DeviceContract table, keyed by a pair of
 * Ids instead of a single Id. TryAdd files each DTO in the model set's composite key map under its
 * (Device.Id, Contract.Id) pair. LoadIdMap reads stored rows into an id map keyed by their local
 * (DeviceId, ContractId) pair, and ToLocalKey/TryToLocalKey turn an incoming pair into that local
 * pair through the Device and Contract id maps. Insert and update share one five-parameter layout
 * that BindParameters fills by position, and every row it binds gets a null SyncId and the
 * Synchronized status.
 */
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Inserts or updates <c>Imms.DeviceContract</c> records. Records are keyed on the
/// <c>(DeviceId, ContractId)</c> Id pair, which is translated to the locally persisted PKs
/// through the <c>Device</c>/<c>Contract</c> <see cref="IDataTableIdMap"/>s.
/// </summary>
internal sealed class DeviceContractImportHandler : CompositeKeyImportHandler
{
	/// <summary>
	/// Used both as lookup columns and in the LoadIdMap reader, so these must match the stored
	/// column names exactly.
	/// </summary>
	private const string DeviceIdColumn = "DeviceId";
	private const string ContractIdColumn = "ContractId";

	/// <inheritdoc />
	protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns =>
		new[]
		{
			(ColumnName: DeviceIdColumn, DbType: DbType.Int64),
			(ColumnName: ContractIdColumn, DbType: DbType.Int64),
		};

	internal DeviceContractImportHandler() : base("DeviceContract", [ typeof(DeviceContract_DTO) ])
	{
	}

	/// <summary>
	/// A targeted id map is refused whenever the model set also holds Device or Contract records,
	/// on top of the base conditions; nameof yields the plain keys "Device" and "Contract".
	/// </summary>
	public override bool SupportsTargetedIdMap(IDataModelMapSet modelSet) =>
		base.SupportsTargetedIdMap(modelSet)
		&& !modelSet.Keys.Contains(nameof(Device))
		&& !modelSet.Keys.Contains(nameof(Data.Entities.Contract));

	public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
	{
		// Any other model type is rejected without touching the key map.
		if (value is not DeviceContract_DTO contract_dto)
		{
			// type mismatch
			return false;
		}

		// Device and Contract must be non-null, or reading their Id throws here.
		var key_map = modelSet.CompositeKeyMap(TableName);
		// The key is built from the incoming Ids in device-then-contract order, e.g. device 7 and
		// contract 12 give (7, 12); ToLocalKey relies on the same order.
		key_map.Add(Tuple.Create(contract_dto.Device.Id, contract_dto.Contract.Id), contract_dto);

		return true;
	}

	/// <inheritdoc />
	public override async Task<IDataTableIdMap> LoadIdMap(
		IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
	{
		// Each stored row becomes a (DeviceId, ContractId) Int64 tuple, the same order and shape
		// ToLocalKey produces, so translated keys can be looked up in this map.
		string select_cmd_text = $"SELECT {IdColumn}, {DeviceIdColumn}, {ContractIdColumn} FROM {this.TableName}";
		return await this.LoadIdMap<ITuple>(select_cmd_text, r => Tuple.Create(
			r.GetInt64(DeviceIdColumn), r.GetInt64(ContractIdColumn)), idGenerator, dbCommandFactory, ct);
	}

	/// <summary>
	/// Derives the local composite key from the sync Id pair by mapping each Id
	/// through its respective DataModelType's saved <see cref="IDataTableIdMap"/> in
	/// <paramref name="idSet"/>.
	/// </summary>
	protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet) =>
		CompositeKeyImportHandler.ToLocalKey(nameof(Device), nameof(Data.Entities.Contract), key, idSet);

	/// <summary>
	/// Non-throwing form of ToLocalKey; it passes the Device map first to match the tuple order.
	/// </summary>
	protected override bool TryToLocalKey(ITuple key,
		IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey) =>
		CompositeKeyImportHandler.TryToLocalKey(nameof(Device), nameof(Data.Entities.Contract), key, idSet, out localKey);

	/// <inheritdoc />
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The column list puts ContractId before DeviceId, so @3 is the contract and @4 the
		// device, the reverse of the key tuple order.
		cmd.CommandText = @"INSERT OR REPLACE INTO DeviceContract (""Id"", ""SyncId"", ""SyncStatus"", ""ContractId"", ""DeviceId"") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The row is written only when Id @0 exists and at least one stored value differs from the
		// new ones; EXCEPT treats two NULLs as equal, so a stored null SyncId against a null @1
		// counts as unchanged and leaves the row alone.
		cmd.CommandText = @"UPDATE OR REPLACE DeviceContract SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""ContractId"" = @3, ""DeviceId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""ContractId"", ""DeviceId"" EXCEPT SELECT @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <summary>
	/// Parameters are added in index order 0 to 4 because BindParameters addresses them by
	/// position, not by name.
	/// </summary>
	private static void CreateCommandParameters(DbCommand cmd)
	{
		// 0: Id; 1: SyncId; 2: SyncStatus; 3: ContractId; 4: DeviceId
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
		// SyncId is the only nullable parameter, and BindParameters always binds null to it.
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
		cmd_parameter.IsNullable = false;
		_ = cmd.Parameters.Add(cmd_parameter);

		cmd_parameter = cmd.CreateParameter();
		cmd_parameter.ParameterName = "@4";
		cmd_parameter.Direction = ParameterDirection.Input;
		cmd_parameter.DbType = DbType.Int64;
		cmd_parameter.IsNullable = false;
		_ = cmd.Parameters.Add(cmd_parameter);
	}

	/// <inheritdoc />
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet,
		IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is not DeviceContract_DTO contract_dto)
		{
			// type mismatch
			return;
		}

		this.BindId(cmd.Parameters[0], id);
		this.BindSyncId(cmd.Parameters[1], null);
		this.BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
		// Index 3 is ContractId per the column order above, resolved through the Contract id map;
		// index 4 uses the Device map.
		this.BindForeignKey(cmd.Parameters[3], ContractIdColumn, nameof(Data.Entities.Contract), contract_dto.Contract, modelSet, idSet);
		this.BindForeignKey(cmd.Parameters[4], DeviceIdColumn, nameof(Device), contract_dto.Device, modelSet, idSet);
	}
}
