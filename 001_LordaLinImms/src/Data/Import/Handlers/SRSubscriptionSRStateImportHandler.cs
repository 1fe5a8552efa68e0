/*
 * Writes SRSubscriptionSRState_DTO objects into the SRSubscriptionSRState table; each row pairs a
 * subscription with an EntityState reference. The handler supplies a SQLite insert command and an
 * update command that carry the same five positional parameters, and BindParameters fills them for
 * one DTO. The DTO's Id lands in SyncId, while the row key is the id passed in by the caller.
 */
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

#nullable enable

[assembly: InternalsVisibleTo("LordaLin.Imms.ImportExportTests")]

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionSRStateImportHandler : SyncIdImportHandler
{
	internal SRSubscriptionSRStateImportHandler() : base("SRSubscriptionSRState",
		[typeof(SRSubscriptionSRState_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText =
			"INSERT OR REPLACE INTO SRSubscriptionSRState (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"StateId\") VALUES(@0, @1, @2, @3, @4)";
		// Both command builders call this helper, so BindParameters works with either command.
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Example: SyncId 4, SyncStatus 0, SubscriptionId 9 and StateId 2 are stored. Binding
		// SyncStatus 1 instead leaves one row after EXCEPT, so EXISTS holds and the row is
		// updated. Binding identical values leaves the row untouched.
		cmd.CommandText =
			"UPDATE OR REPLACE SRSubscriptionSRState SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"StateId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"StateId\" EXCEPT SELECT @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// Id
		var paramId = cmd.CreateParameter();
		paramId.ParameterName = "@0";
		paramId.Direction = ParameterDirection.Input;
		paramId.DbType = DbType.Int64;
		// Id and SyncStatus are marked non-nullable; the sync id and both references are marked
		// nullable.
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

		// StateId
		var paramStateId = cmd.CreateParameter();
		paramStateId.ParameterName = "@4";
		paramStateId.Direction = ParameterDirection.Input;
		paramStateId.DbType = DbType.Int64;
		paramStateId.IsNullable = true;
		cmd.Parameters.Add(paramStateId);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		var dto = (model as SRSubscriptionSRState_DTO);
		// Parameters stay as they were when the model is not this DTO type.
		if (dto is null) { return; }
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
		// StateId refers into EntityState and is resolved from dto.State.
		BindForeignKey(
			cmd.Parameters[4],
			"StateId",
			"EntityState",
			dto.State,
			modelSet,
			idSet);
	}
}
