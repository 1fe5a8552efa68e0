/*
 * Persists SRSubscriptionSymptom_DTO objects as rows of SRSubscriptionSymptom; each row links a
 * subscription to a Symptom row. The handler provides a SQLite insert command and a change-only
 * update command, both prepared with the same five parameters. BindParameters fills those
 * parameters in index order for one DTO.
 */
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

#nullable enable

[assembly: InternalsVisibleTo("LordaLin.Imms.ImportExportTests")]

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionSymptomImportHandler : SyncIdImportHandler
{
	internal SRSubscriptionSymptomImportHandler() : base("SRSubscriptionSymptom",
		[typeof(SRSubscriptionSymptom_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// OR REPLACE lets a re-imported existing key overwrite that row.
		cmd.CommandText =
			"INSERT OR REPLACE INTO SRSubscriptionSymptom (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"SymptomId\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The WHERE clause needs the key to match and at least one value to differ. Example:
		// stored values (SyncId 3, SyncStatus 2, SubscriptionId 6, SymptomId 8) against bound
		// values (3, 2, 6, 8) leave EXCEPT empty, so no row is touched.
		cmd.CommandText =
			"UPDATE OR REPLACE SRSubscriptionSymptom SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"SymptomId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"SymptomId\" EXCEPT SELECT @1, @2, @3, @4)";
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

		// SymptomId
		var paramSymptomId = cmd.CreateParameter();
		paramSymptomId.ParameterName = "@4";
		paramSymptomId.Direction = ParameterDirection.Input;
		paramSymptomId.DbType = DbType.Int64;
		paramSymptomId.IsNullable = true;
		cmd.Parameters.Add(paramSymptomId);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		var dto = (model as SRSubscriptionSymptom_DTO);
		// A model of an unexpected type returns without binding anything.
		if (dto is null) { return; }
		// The row key comes from the id argument, while dto.Id goes to SyncId.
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
		// SymptomId is resolved from dto.Symptom against the Symptom table.
		BindForeignKey(
			cmd.Parameters[4],
			"SymptomId",
			"Symptom",
			dto.Symptom,
			modelSet,
			idSet);
	}
}
