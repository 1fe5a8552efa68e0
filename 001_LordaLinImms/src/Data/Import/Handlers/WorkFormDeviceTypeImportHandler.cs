/*
 * Imports the WorkFormDeviceType link table, where each row joins one device type to one work form
 * and is identified by that pair of ids rather than by a sync id. TryAdd files each DTO in the
 * model set under a (DeviceType.Id, WorkForm.Id) tuple. LoadIdMap reads the rows already in the
 * table, keyed by their stored (DeviceTypeId, WorkFormId) pair. ToLocalKey and TryToLocalKey hand
 * the key, idSet and the DeviceType and WorkForm table names to the base class. The insert and
 * update commands use the same positional layout as the other handlers, @0 to @4.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormDeviceTypeImportHandler : CompositeKeyImportHandler
{
	private const string DeviceTypeIdColumn = "DeviceTypeId";
	private const string WorkFormIdColumn = "WorkFormId";

	/// <summary>
	/// Both lookup columns are 64-bit ids, listed in the same order as the items of the key tuple:
	/// DeviceTypeId first, WorkFormId second.
	/// </summary>
	protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns => [(DeviceTypeIdColumn, System.Data.DbType.Int64), (WorkFormIdColumn, System.Data.DbType.Int64)];

	internal WorkFormDeviceTypeImportHandler() : base("WorkFormDeviceType", [typeof(WorkFormDeviceType_DTO)]) { }

	public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
	{
		// Returns false for any other model type. For a match, DeviceType and WorkForm must both
		// be non-null, since their Ids form the key.
		if (value is not WorkFormDeviceType_DTO dto) return false;
		modelSet.CompositeKeyMap(TableName).Add(Tuple.Create(dto.DeviceType.Id, dto.WorkForm.Id), dto);
		return true;
	}

	public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, System.Threading.CancellationToken ct = default)
	{
		// Each stored row is keyed by the pair read from its DeviceTypeId and WorkFormId columns.
		// Example: a row with DeviceTypeId 3 and WorkFormId 8 yields the key (3, 8) alongside its
		// Id.
		return await LoadIdMap<ITuple>($"SELECT {IdColumn}, {DeviceTypeIdColumn}, {WorkFormIdColumn} FROM {TableName}", r => Tuple.Create(r.GetInt64(DeviceTypeIdColumn), r.GetInt64(WorkFormIdColumn)), idGenerator, dbCommandFactory, ct);
	}

	protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// The two table names give the meaning of each tuple item in order, DeviceType for Item1
		// and WorkForm for Item2. This order must agree with TryAdd and LoadIdMap.
		return ToLocalKey("DeviceType", "WorkForm", key, idSet);
	}

	protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
	{
		return TryToLocalKey("DeviceType", "WorkForm", key, idSet, out localKey);
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO WorkFormDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"DeviceTypeId\", \"WorkFormId\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE OR REPLACE WorkFormDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DeviceTypeId\" = @3, \"WorkFormId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DeviceTypeId\", \"WorkFormId\" EXCEPT SELECT @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// @0 => Id INTEGER NOT NULL PRIMARY KEY
		var idParam = cmd.CreateParameter();
		idParam.ParameterName = "@0";
		idParam.Direction = System.Data.ParameterDirection.Input;
		idParam.DbType = System.Data.DbType.Int64;
		idParam.IsNullable = false;
		cmd.Parameters.Add(idParam);

		// @1 => SyncId INTEGER NULL
		var syncIdParam = cmd.CreateParameter();
		syncIdParam.ParameterName = "@1";
		syncIdParam.Direction = System.Data.ParameterDirection.Input;
		syncIdParam.DbType = System.Data.DbType.Int64;
		syncIdParam.IsNullable = true;
		cmd.Parameters.Add(syncIdParam);

		// @2 => SyncStatus INTEGER NOT NULL
		var syncStatusParam = cmd.CreateParameter();
		syncStatusParam.ParameterName = "@2";
		syncStatusParam.Direction = System.Data.ParameterDirection.Input;
		syncStatusParam.DbType = System.Data.DbType.Int32;
		syncStatusParam.IsNullable = false;
		cmd.Parameters.Add(syncStatusParam);

		// @3 => DeviceTypeId INTEGER NOT NULL
		var deviceTypeIdParam = cmd.CreateParameter();
		deviceTypeIdParam.ParameterName = "@3";
		deviceTypeIdParam.Direction = System.Data.ParameterDirection.Input;
		deviceTypeIdParam.DbType = System.Data.DbType.Int64;
		deviceTypeIdParam.IsNullable = false;
		cmd.Parameters.Add(deviceTypeIdParam);

		// @4 => WorkFormId INTEGER NOT NULL
		var workFormIdParam = cmd.CreateParameter();
		workFormIdParam.ParameterName = "@4";
		workFormIdParam.Direction = System.Data.ParameterDirection.Input;
		workFormIdParam.DbType = System.Data.DbType.Int64;
		workFormIdParam.IsNullable = false;
		cmd.Parameters.Add(workFormIdParam);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is WorkFormDeviceType_DTO)
		{
			var value = (WorkFormDeviceType_DTO)model;
			BindId(cmd.Parameters[0], id);
			// Link rows carry no sync id of their own and are always written as Synchronized. The
			// device type and work form pair identifies them instead.
			BindSyncId(cmd.Parameters[1], null);
			BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
			BindForeignKey(cmd.Parameters[3], DeviceTypeIdColumn, "DeviceType", value.DeviceType, modelSet, idSet);
			BindForeignKey(cmd.Parameters[4], WorkFormIdColumn, "WorkForm", value.WorkForm, modelSet, idSet);
		}
	}
}
