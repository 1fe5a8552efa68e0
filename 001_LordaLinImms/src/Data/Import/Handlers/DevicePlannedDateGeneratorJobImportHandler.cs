/*
 * Maps DevicePlannedDateGeneratorJob_DTO instances onto rows of the DevicePlannedDateGeneratorJob
 * table for the SyncIdImportHandler base. The insert and update texts share eighteen parameters,
 * @0 to @17, which BindParameters fills by index from the DTO. The row Id is the id argument and
 * the DTO's Id goes to SyncId. Three columns are foreign keys to Person: CancelRequestedById,
 * CreatedById and CancelRequestedBy's sibling CreatedBy. Unlike most tables here, nearly every job
 * column accepts null, so the change test in the update has to treat NULL values consistently.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for <see cref="DevicePlannedDateGeneratorJob_DTO"/>.</summary>
internal sealed class DevicePlannedDateGeneratorJobImportHandler : SyncIdImportHandler
{
	/// <summary>Initializes the import handler instance.</summary>
	internal DevicePlannedDateGeneratorJobImportHandler()
		: base("DevicePlannedDateGeneratorJob", new[] { typeof(DevicePlannedDateGeneratorJob_DTO) }) { }

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE makes SQLite delete any row that conflicts on a uniqueness constraint,
		// such as the same Id, and store this one in its place.
		cmd.CommandText = "INSERT OR REPLACE INTO DevicePlannedDateGeneratorJob (\"Id\", \"DeviceIds\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// UPDATE OR REPLACE applies the same replace rule when the updated row conflicts with
		// another. The EXISTS ... EXCEPT guard skips the write when all seventeen non-Id columns
		// already hold the incoming values. Because EXCEPT treats NULLs as equal, a job whose
		// Completed is still NULL on both sides counts as unchanged for that column. Example:
		// ProcessedCount stored 10 and incoming 25, rest equal, leaves one row in the EXCEPT
		// result, so the update runs.
		cmd.CommandText = "UPDATE OR REPLACE DevicePlannedDateGeneratorJob SET \"DeviceIds\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"Attempt\" = @4, \"CancelRequested\" = @5, \"CancelRequestedAt\" = @6, \"CancelRequestedById\" = @7, \"Completed\" = @8, \"CreatedById\" = @9, \"Created\" = @10, \"LastUpdated\" = @11, \"Messages\" = @12, \"ProcessedCount\" = @13, \"Started\" = @14, \"Status\" = @15, \"Submitted\" = @16, \"Success\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"DeviceIds\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
	{
		var parameter0 = cmd.CreateParameter();
		parameter0.ParameterName = "@0";
		parameter0.Direction = System.Data.ParameterDirection.Input;
		parameter0.DbType = System.Data.DbType.Int64;
		parameter0.IsNullable = false;
		cmd.Parameters.Add(parameter0);

		// DeviceIds has no DbType; it is bound as a single string value, so the provider infers a
		// text type.
		var parameter1 = cmd.CreateParameter();
		parameter1.ParameterName = "@1";
		parameter1.Direction = System.Data.ParameterDirection.Input;
		parameter1.IsNullable = true;
		cmd.Parameters.Add(parameter1);

		var parameter2 = cmd.CreateParameter();
		parameter2.ParameterName = "@2";
		parameter2.Direction = System.Data.ParameterDirection.Input;
		parameter2.DbType = System.Data.DbType.Int64;
		parameter2.IsNullable = true;
		cmd.Parameters.Add(parameter2);

		// SyncStatus is the only non-nullable column besides Id.
		var parameter3 = cmd.CreateParameter();
		parameter3.ParameterName = "@3";
		parameter3.Direction = System.Data.ParameterDirection.Input;
		parameter3.DbType = System.Data.DbType.Int32;
		parameter3.IsNullable = false;
		cmd.Parameters.Add(parameter3);

		// Attempt, ProcessedCount and Status use nullable Int32 parameters to match the int? and
		// ProcessingStatus? values bound to them.
		var parameter4 = cmd.CreateParameter();
		parameter4.ParameterName = "@4";
		parameter4.Direction = System.Data.ParameterDirection.Input;
		parameter4.DbType = System.Data.DbType.Int32;
		parameter4.IsNullable = true;
		cmd.Parameters.Add(parameter4);

		// CancelRequested and Success are nullable Boolean parameters, matching the bool? values
		// bound to them.
		var parameter5 = cmd.CreateParameter();
		parameter5.ParameterName = "@5";
		parameter5.Direction = System.Data.ParameterDirection.Input;
		parameter5.DbType = System.Data.DbType.Boolean;
		parameter5.IsNullable = true;
		cmd.Parameters.Add(parameter5);

		var parameter6 = cmd.CreateParameter();
		parameter6.ParameterName = "@6";
		parameter6.Direction = System.Data.ParameterDirection.Input;
		parameter6.DbType = System.Data.DbType.DateTime;
		parameter6.IsNullable = true;
		cmd.Parameters.Add(parameter6);

		var parameter7 = cmd.CreateParameter();
		parameter7.ParameterName = "@7";
		parameter7.Direction = System.Data.ParameterDirection.Input;
		parameter7.DbType = System.Data.DbType.Int64;
		parameter7.IsNullable = true;
		cmd.Parameters.Add(parameter7);

		var parameter8 = cmd.CreateParameter();
		parameter8.ParameterName = "@8";
		parameter8.Direction = System.Data.ParameterDirection.Input;
		parameter8.DbType = System.Data.DbType.DateTime;
		parameter8.IsNullable = true;
		cmd.Parameters.Add(parameter8);

		var parameter9 = cmd.CreateParameter();
		parameter9.ParameterName = "@9";
		parameter9.Direction = System.Data.ParameterDirection.Input;
		parameter9.DbType = System.Data.DbType.Int64;
		parameter9.IsNullable = true;
		cmd.Parameters.Add(parameter9);

		var parameter10 = cmd.CreateParameter();
		parameter10.ParameterName = "@10";
		parameter10.Direction = System.Data.ParameterDirection.Input;
		parameter10.DbType = System.Data.DbType.DateTime;
		parameter10.IsNullable = true;
		cmd.Parameters.Add(parameter10);

		var parameter11 = cmd.CreateParameter();
		parameter11.ParameterName = "@11";
		parameter11.Direction = System.Data.ParameterDirection.Input;
		parameter11.DbType = System.Data.DbType.DateTime;
		parameter11.IsNullable = true;
		cmd.Parameters.Add(parameter11);

		// Messages is untyped, like DeviceIds, and takes its type from the string bound later.
		var parameter12 = cmd.CreateParameter();
		parameter12.ParameterName = "@12";
		parameter12.Direction = System.Data.ParameterDirection.Input;
		parameter12.IsNullable = true;
		cmd.Parameters.Add(parameter12);

		var parameter13 = cmd.CreateParameter();
		parameter13.ParameterName = "@13";
		parameter13.Direction = System.Data.ParameterDirection.Input;
		parameter13.DbType = System.Data.DbType.Int32;
		parameter13.IsNullable = true;
		cmd.Parameters.Add(parameter13);

		var parameter14 = cmd.CreateParameter();
		parameter14.ParameterName = "@14";
		parameter14.Direction = System.Data.ParameterDirection.Input;
		parameter14.DbType = System.Data.DbType.DateTime;
		parameter14.IsNullable = true;
		cmd.Parameters.Add(parameter14);

		// Status is declared Int32, and BindParameters binds a ProcessingStatus? value into it.
		var parameter15 = cmd.CreateParameter();
		parameter15.ParameterName = "@15";
		parameter15.Direction = System.Data.ParameterDirection.Input;
		parameter15.DbType = System.Data.DbType.Int32;
		parameter15.IsNullable = true;
		cmd.Parameters.Add(parameter15);

		var parameter16 = cmd.CreateParameter();
		parameter16.ParameterName = "@16";
		parameter16.Direction = System.Data.ParameterDirection.Input;
		parameter16.DbType = System.Data.DbType.DateTime;
		parameter16.IsNullable = true;
		cmd.Parameters.Add(parameter16);

		var parameter17 = cmd.CreateParameter();
		parameter17.ParameterName = "@17";
		parameter17.Direction = System.Data.ParameterDirection.Input;
		parameter17.DbType = System.Data.DbType.Boolean;
		parameter17.IsNullable = true;
		cmd.Parameters.Add(parameter17);
	}

	/// <inheritdoc/>
	protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// Parameters are set only when the model is a DevicePlannedDateGeneratorJob_DTO; any other
		// model leaves them as they were.
		if (model is DevicePlannedDateGeneratorJob_DTO dtoModel)
		{
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], "DeviceIds", typeof(string), dtoModel.DeviceIds);
			// The DTO's Id goes to SyncId at @2, while @0 received the separate id argument.
			BindSyncId(cmd.Parameters[2], dtoModel.Id);
			BindSyncStatus(cmd.Parameters[3], dtoModel);
			BindValue(cmd.Parameters[4], "Attempt", typeof(int?), dtoModel.Attempt);
			BindValue(cmd.Parameters[5], "CancelRequested", typeof(bool?), dtoModel.CancelRequested);
			BindValue(cmd.Parameters[6], "CancelRequestedAt", typeof(System.DateTime?), dtoModel.CancelRequestedAt);
			// CancelRequestedBy and, two lines below, CreatedBy are both resolved against the
			// Person table through BindForeignKey and the lookup maps.
			BindForeignKey(cmd.Parameters[7], "CancelRequestedById", "Person", dtoModel.CancelRequestedBy, modelSet, idSet);
			BindValue(cmd.Parameters[8], "Completed", typeof(System.DateTime?), dtoModel.Completed);
			BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", dtoModel.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[10], "Created", typeof(System.DateTime?), dtoModel.Created);
			BindValue(cmd.Parameters[11], "LastUpdated", typeof(System.DateTime?), dtoModel.LastUpdated);
			BindValue(cmd.Parameters[12], "Messages", typeof(string), dtoModel.Messages);
			BindValue(cmd.Parameters[13], "ProcessedCount", typeof(int?), dtoModel.ProcessedCount);
			BindValue(cmd.Parameters[14], "Started", typeof(System.DateTime?), dtoModel.Started);
			// The declared type passed here is ProcessingStatus?, while the parameter it fills was
			// created as Int32.
			BindValue(cmd.Parameters[15], "Status", typeof(ProcessingStatus?), dtoModel.Status);
			BindValue(cmd.Parameters[16], "Submitted", typeof(System.DateTime?), dtoModel.Submitted);
			BindValue(cmd.Parameters[17], "Success", typeof(bool?), dtoModel.Success);
		}
	}
}
