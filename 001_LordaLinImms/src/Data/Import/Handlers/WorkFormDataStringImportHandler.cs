/*
 * Imports WorkFormDataString rows, each tying a WorkFormData snapshot to a WorkFormValueString
 * entry under a local id. The insert and update factories share one parameter layout, @0 to @5 in
 * column order. BindParameters fills that layout by index from a WorkFormDataString_DTO and does
 * nothing for other model types.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormDataStringImportHandler : SyncIdImportHandler
{
	internal WorkFormDataStringImportHandler() : base("WorkFormDataString", [typeof(WorkFormDataString_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Replaces any existing row with the same Id. SyncId and SyncStatus sit at @1 and @2,
		// directly after Id, so indexes differ from the WorkFormData layout.
		cmd.CommandText = "INSERT OR REPLACE INTO WorkFormDataString (\"Id\", \"SyncId\", \"SyncStatus\", \"SnapshotId\", \"Uuid\", \"ValueId\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Writes only when the stored SyncId, SyncStatus, SnapshotId, Uuid or ValueId differs from
		// the bound value; the EXCEPT comparison counts two NULLs as equal, so an unchanged row is
		// skipped.
		cmd.CommandText = "UPDATE OR REPLACE WorkFormDataString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"SnapshotId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"SnapshotId\", \"Uuid\", \"ValueId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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

		// @3 => SnapshotId INTEGER NULL
		var snapshotIdParam = cmd.CreateParameter();
		snapshotIdParam.ParameterName = "@3";
		snapshotIdParam.Direction = System.Data.ParameterDirection.Input;
		snapshotIdParam.DbType = System.Data.DbType.Int64;
		snapshotIdParam.IsNullable = true;
		cmd.Parameters.Add(snapshotIdParam);

		// @4 => Uuid TEXT NULL
		var uuidParam = cmd.CreateParameter();
		uuidParam.ParameterName = "@4";
		uuidParam.Direction = System.Data.ParameterDirection.Input;
		uuidParam.IsNullable = true;
		cmd.Parameters.Add(uuidParam);

		// @5 => ValueId INTEGER NULL
		var valueIdParam = cmd.CreateParameter();
		valueIdParam.ParameterName = "@5";
		valueIdParam.Direction = System.Data.ParameterDirection.Input;
		valueIdParam.DbType = System.Data.DbType.Int64;
		valueIdParam.IsNullable = true;
		cmd.Parameters.Add(valueIdParam);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is WorkFormDataString_DTO)
		{
			var value = (WorkFormDataString_DTO)model;
			// The row's Id comes from the id argument, while the DTO's Id is kept as SyncId.
			// Snapshot refers into WorkFormData and Value into WorkFormValueString.
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], value.Id);
			BindSyncStatus(cmd.Parameters[2], value);
			BindForeignKey(cmd.Parameters[3], "SnapshotId", "WorkFormData", value.Snapshot, modelSet, idSet);
			BindValue(cmd.Parameters[4], "Uuid", typeof(string), value.Uuid);
			BindForeignKey(cmd.Parameters[5], "ValueId", "WorkFormValueString", value.Value, modelSet, idSet);
		}
	}
}
