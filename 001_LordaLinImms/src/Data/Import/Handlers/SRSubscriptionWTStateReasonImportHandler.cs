/*
 * Loads SRSubscriptionWTStateReason_DTO objects into the SRSubscriptionWTStateReason table; each
 * row links a subscription to a StateReason entry. The handler builds either an INSERT OR REPLACE
 * or a change-only UPDATE, both with the same @0–@4 parameters. BindParameters then sets the key,
 * the sync id, the sync status and the two resolved references for one DTO.
 */
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

#nullable enable

[assembly: InternalsVisibleTo("LordaLin.Imms.ImportExportTests")]

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionWTStateReasonImportHandler : SyncIdImportHandler
{
	internal SRSubscriptionWTStateReasonImportHandler() : base("SRSubscriptionWTStateReason",
		[typeof(SRSubscriptionWTStateReason_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// If the key already exists, the old row is deleted and this one is written in its place.
		cmd.CommandText =
			"INSERT OR REPLACE INTO SRSubscriptionWTStateReason (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"ReasonId\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Worked case: SyncId 10, SyncStatus 1, SubscriptionId 4 and ReasonId NULL are stored, and
		// 10, 1, 4, NULL are bound. EXCEPT drops the matching tuple, EXISTS is false, and nothing
		// is written. Binding ReasonId 5 instead updates the row.
		cmd.CommandText =
			"UPDATE OR REPLACE SRSubscriptionWTStateReason SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"ReasonId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"ReasonId\" EXCEPT SELECT @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <summary>
	/// Positions here must line up with the indexes used in BindParameters.
	/// </summary>
	private static void CreateCommandParameters(DbCommand cmd)
	{
		// Id
		var paramId = cmd.CreateParameter();
		paramId.ParameterName = "@0";
		paramId.Direction = ParameterDirection.Input;
		paramId.DbType = DbType.Int64;
		paramId.IsNullable = false;
		cmd.Parameters.Add(paramId);

		// SyncId
		var paramSyncId = cmd.CreateParameter();
		paramSyncId.ParameterName = "@1";
		paramSyncId.Direction = ParameterDirection.Input;
		paramSyncId.DbType = DbType.Int64;
		paramSyncId.IsNullable = true;
		cmd.Parameters.Add(paramSyncId);

		// SyncStatus
		var paramSyncStatus = cmd.CreateParameter();
		paramSyncStatus.ParameterName = "@2";
		paramSyncStatus.Direction = ParameterDirection.Input;
		paramSyncStatus.DbType = DbType.Int32;
		paramSyncStatus.IsNullable = false;
		cmd.Parameters.Add(paramSyncStatus);

		// SubscriptionId
		var paramSubscriptionId = cmd.CreateParameter();
		paramSubscriptionId.ParameterName = "@3";
		paramSubscriptionId.Direction = ParameterDirection.Input;
		paramSubscriptionId.DbType = DbType.Int64;
		paramSubscriptionId.IsNullable = true;
		cmd.Parameters.Add(paramSubscriptionId);

		// ReasonId
		var paramReasonId = cmd.CreateParameter();
		paramReasonId.ParameterName = "@4";
		paramReasonId.Direction = ParameterDirection.Input;
		paramReasonId.DbType = DbType.Int64;
		paramReasonId.IsNullable = true;
		cmd.Parameters.Add(paramReasonId);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		var dto = (model as SRSubscriptionWTStateReason_DTO);
		// Returns early, binding nothing, when the model is not this DTO type.
		if (dto is null) { return; }
		// id is the local key passed in by the caller; dto.Id is stored as SyncId.
		BindId(cmd.Parameters[0], id);
		BindSyncId(cmd.Parameters[1], dto.Id);
		BindSyncStatus(cmd.Parameters[2], dto);
		BindForeignKey(
			cmd.Parameters[3],
			"SubscriptionId",
			"SRSubscription",
			dto.Subscription,
			modelSet,
			idSet);
		// ReasonId comes from dto.Reason and is resolved in the StateReason table.
		BindForeignKey(
			cmd.Parameters[4],
			"ReasonId",
			"StateReason",
			dto.Reason,
			modelSet,
			idSet);
	}
}
