/*
 * Maps DeviceLinkTypeDeviceType_DTO instances onto rows of the DeviceLinkTypeDeviceType table for
 * the SyncIdImportHandler base. The insert and update commands share one parameter list, @0 to @6,
 * so the positions that BindParameters fills by index match both SQL texts. The row's Id comes
 * from the id argument, while the DTO's own Id is written to SyncId. The three reference columns
 * are filled through BindForeignKey with the model and id lookup maps passed in.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for <see cref="DeviceLinkTypeDeviceType_DTO"/>.</summary>
internal sealed class DeviceLinkTypeDeviceTypeImportHandler : SyncIdImportHandler
{
	/// <summary>Initializes the import handler instance.</summary>
	internal DeviceLinkTypeDeviceTypeImportHandler()
		: base("DeviceLinkTypeDeviceType", new[] { typeof(DeviceLinkTypeDeviceType_DTO) }) { }

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE is SQLite conflict handling: if the new row collides with a uniqueness
		// constraint such as an existing Id, the old row is deleted and this one takes its place,
		// so importing the same id twice does not fail.
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceLinkTypeDeviceType (\"Id\", \"DeviceTypeId\", \"LinkTypeId\", \"Name\", \"PointTypeId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The EXISTS ... EXCEPT clause lets the update touch the row only when at least one stored
		// column differs from the incoming values, and EXCEPT treats two NULLs as equal. Example:
		// stored SyncStatus 1 and incoming 2, all else equal, leaves the stored tuple in the
		// EXCEPT result, so the row is updated; if every value matches, zero rows change.
		cmd.CommandText = "UPDATE OR REPLACE DeviceLinkTypeDeviceType SET \"DeviceTypeId\" = @1, \"LinkTypeId\" = @2, \"Name\" = @3, \"PointTypeId\" = @4, \"SyncId\" = @5, \"SyncStatus\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"DeviceTypeId\", \"LinkTypeId\", \"Name\", \"PointTypeId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		var parameter1 = cmd.CreateParameter();
		parameter1.ParameterName = "@1";
		parameter1.Direction = System.Data.ParameterDirection.Input;
		parameter1.DbType = System.Data.DbType.Int64;
		parameter1.IsNullable = true;
		cmd.Parameters.Add(parameter1);

		var parameter2 = cmd.CreateParameter();
		parameter2.ParameterName = "@2";
		parameter2.Direction = System.Data.ParameterDirection.Input;
		parameter2.DbType = System.Data.DbType.Int64;
		parameter2.IsNullable = true;
		cmd.Parameters.Add(parameter2);

		// No DbType is set, so the provider infers the type from the string bound later.
		var parameter3 = cmd.CreateParameter();
		parameter3.ParameterName = "@3";
		parameter3.Direction = System.Data.ParameterDirection.Input;
		parameter3.IsNullable = true;
		cmd.Parameters.Add(parameter3);

		var parameter4 = cmd.CreateParameter();
		parameter4.ParameterName = "@4";
		parameter4.Direction = System.Data.ParameterDirection.Input;
		parameter4.DbType = System.Data.DbType.Int64;
		parameter4.IsNullable = true;
		cmd.Parameters.Add(parameter4);

		var parameter5 = cmd.CreateParameter();
		parameter5.ParameterName = "@5";
		parameter5.Direction = System.Data.ParameterDirection.Input;
		parameter5.DbType = System.Data.DbType.Int64;
		parameter5.IsNullable = true;
		cmd.Parameters.Add(parameter5);

		var parameter6 = cmd.CreateParameter();
		parameter6.ParameterName = "@6";
		parameter6.Direction = System.Data.ParameterDirection.Input;
		parameter6.DbType = System.Data.DbType.Int32;
		parameter6.IsNullable = false;
		cmd.Parameters.Add(parameter6);
	}

	/// <inheritdoc/>
	protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For any other model type the method returns without setting any parameter.
		if (model is DeviceLinkTypeDeviceType_DTO dtoModel)
		{
			BindId(cmd.Parameters[0], id);
			BindForeignKey(cmd.Parameters[1], "DeviceTypeId", "DeviceType", dtoModel.DeviceType, modelSet, idSet);
			BindForeignKey(cmd.Parameters[2], "LinkTypeId", "DeviceLinkType", dtoModel.LinkType, modelSet, idSet);
			BindValue(cmd.Parameters[3], "Name", typeof(string), dtoModel.Name);
			// PointTypeId is also resolved against the DeviceType table, the same table as
			// DeviceTypeId.
			BindForeignKey(cmd.Parameters[4], "PointTypeId", "DeviceType", dtoModel.PointType, modelSet, idSet);
			BindSyncId(cmd.Parameters[5], dtoModel.Id);
			BindSyncStatus(cmd.Parameters[6], dtoModel);
		}
	}
}
