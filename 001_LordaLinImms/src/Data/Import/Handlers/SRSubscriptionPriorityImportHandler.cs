/*
 * Maps each SRSubscriptionPriority_DTO onto a row of the SRSubscriptionPriority table using SQLite
 * statements. The handler hands its base class an insert command and a change-only update command,
 * both built on one five-parameter layout, and BindParameters fills that layout for one object.
 * The caller's id becomes the row key, while the DTO's own Id is kept as SyncId.
 */
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;

#nullable enable

[assembly: InternalsVisibleTo("LordaLin.Imms.ImportExportTests")]

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSubscriptionPriorityImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Registers the table name and the only DTO type this handler accepts.
	/// </summary>
	internal SRSubscriptionPriorityImportHandler() : base("SRSubscriptionPriority",
		[typeof(SRSubscriptionPriority_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// OR REPLACE makes a clashing existing row be overwritten instead of making the insert
		// fail.
		cmd.CommandText =
			"INSERT OR REPLACE INTO SRSubscriptionPriority (\"Id\", \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"PriorityEnum\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The EXISTS clause limits the update to rows whose stored values differ from the bound
		// ones. Example: SyncId 5, SyncStatus 1, SubscriptionId 7 and PriorityEnum 2 are stored,
		// and the same four values are bound; EXCEPT yields no row and nothing changes. Binding
		// PriorityEnum 3 instead leaves one row, so the update runs. EXCEPT also treats two NULLs
		// as equal.
		cmd.CommandText =
			"UPDATE OR REPLACE SRSubscriptionPriority SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SubscriptionId\" = @3, \"PriorityEnum\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SubscriptionId\", \"PriorityEnum\" EXCEPT SELECT @1, @2, @3, @4)";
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

		// PriorityEnum
		var paramPriorityEnum = cmd.CreateParameter();
		paramPriorityEnum.ParameterName = "@4";
		paramPriorityEnum.Direction = ParameterDirection.Input;
		paramPriorityEnum.IsNullable = true;
		cmd.Parameters.Add(paramPriorityEnum);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		var dto = (model as SRSubscriptionPriority_DTO);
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
		// PriorityEnum is bound as a nullable enum value through the generic value binder, not as
		// a foreign key.
		BindValue(cmd.Parameters[4], nameof(SRSubscriptionPriority_DTO.PriorityEnum),
			typeof(PriorityEnum?), dto.PriorityEnum);
	}
}
