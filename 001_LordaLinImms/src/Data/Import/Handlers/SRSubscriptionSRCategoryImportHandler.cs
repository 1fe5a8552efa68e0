/*
 * Stores SRSubscriptionSRCategory_DTO objects as rows of the SRSubscriptionSRCategory table; each
 * row carries a subscription reference and a category reference. One shared five-parameter layout
 * backs both the SQLite insert command and the change-only update command. BindParameters fills it
 * for one object: the caller's id as key, the DTO's Id as SyncId, the sync status, then the two
 * references resolved against the model and id maps.
 */
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

#nullable enable

[assembly: InternalsVisibleTo("LordaLin.Imms.ImportExportTests")]

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionSRCategoryImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// The table name and the accepted DTO type are fixed here.
	/// </summary>
	internal SRSubscriptionSRCategoryImportHandler() : base("SRSubscriptionSRCategory",
		[typeof(SRSubscriptionSRCategory_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText =
			"INSERT OR REPLACE INTO SRSubscriptionSRCategory (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"CategoryId\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// A row is rewritten only when some column differs from @1–@4. An unchanged row makes the
		// EXCEPT empty and EXISTS false, so the statement changes nothing. OR REPLACE resolves a
		// unique-constraint clash by replacing the conflicting row.
		cmd.CommandText =
			"UPDATE OR REPLACE SRSubscriptionSRCategory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"CategoryId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"CategoryId\" EXCEPT SELECT @1, @2, @3, @4)";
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

		// CategoryId
		var paramCategoryId = cmd.CreateParameter();
		paramCategoryId.ParameterName = "@4";
		paramCategoryId.Direction = ParameterDirection.Input;
		paramCategoryId.DbType = DbType.Int64;
		paramCategoryId.IsNullable = true;
		cmd.Parameters.Add(paramCategoryId);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		var dto = (model as SRSubscriptionSRCategory_DTO);
		// A model of another type returns early and leaves every parameter holding whatever it
		// held before.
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
		// CategoryId is resolved from dto.Category against the EntityCategory table, in the same
		// way as the subscription reference.
		BindForeignKey(
			cmd.Parameters[4],
			"CategoryId",
			"EntityCategory",
			dto.Category,
			modelSet,
			idSet);
	}
}
