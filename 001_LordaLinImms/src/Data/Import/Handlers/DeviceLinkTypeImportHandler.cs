/*
 * Maps DeviceLinkType_DTO instances onto rows of the DeviceLinkType table for the
 * SyncIdImportHandler base. One parameter list, @0 to @15, serves both the insert and the update
 * text, and BindParameters fills it by index in that same order. In this table SyncId and
 * SyncStatus sit at @1 and @2, directly after Id, ahead of the data columns. Audit references
 * CreatedBy and UpdatedBy go through BindForeignKey against the Person table. Every other value
 * goes through BindValue with its declared CLR type.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>Import handler for <see cref="DeviceLinkType_DTO"/>.</summary>
internal sealed class DeviceLinkTypeImportHandler : SyncIdImportHandler
{
	/// <summary>Initializes the import handler instance.</summary>
	internal DeviceLinkTypeImportHandler()
		: base("DeviceLinkType", new[] { typeof(DeviceLinkType_DTO) }) { }

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// A plain INSERT with no OR REPLACE clause, so a row that breaks a uniqueness constraint
		// makes the statement fail rather than overwrite the existing row.
		cmd.CommandText = "INSERT INTO DeviceLinkType (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Directed\", \"Disabled\", \"FromLabel\", \"LastModified\", \"LinkByDevice\", \"Name\", \"ToLabel\", \"Updated\", \"UpdatedById\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <inheritdoc/>
	protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Id appears only in the WHERE clause, so an update never changes it. The EXISTS ...
		// EXCEPT test compares the stored fifteen columns with the fifteen incoming values as
		// whole rows. An identical set, with NULL matching NULL, leaves the EXCEPT result empty
		// and nothing is written. Example: only Disabled moving from false to true keeps the
		// stored row in the result, and the update runs. A plain UPDATE also fails on a uniqueness
		// conflict instead of replacing.
		cmd.CommandText = "UPDATE DeviceLinkType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"Directed\" = @6, \"Disabled\" = @7, \"FromLabel\" = @8, \"LastModified\" = @9, \"LinkByDevice\" = @10, \"Name\" = @11, \"ToLabel\" = @12, \"Updated\" = @13, \"UpdatedById\" = @14, \"Uuid\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Directed\", \"Disabled\", \"FromLabel\", \"LastModified\", \"LinkByDevice\", \"Name\", \"ToLabel\", \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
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
		// SyncStatus is the only non-nullable Int32 here. It is filled by BindSyncStatus from the
		// whole DTO rather than from a single property.
		parameter2.DbType = System.Data.DbType.Int32;
		parameter2.IsNullable = false;
		cmd.Parameters.Add(parameter2);

		var parameter3 = cmd.CreateParameter();
		parameter3.ParameterName = "@3";
		parameter3.Direction = System.Data.ParameterDirection.Input;
		// Created, LastModified and Updated (@3, @9, @13) are DateTime parameters that accept
		// null, matching the DateTime? types passed in BindParameters.
		parameter3.DbType = System.Data.DbType.DateTime;
		parameter3.IsNullable = true;
		cmd.Parameters.Add(parameter3);

		var parameter4 = cmd.CreateParameter();
		parameter4.ParameterName = "@4";
		parameter4.Direction = System.Data.ParameterDirection.Input;
		parameter4.DbType = System.Data.DbType.Int64;
		parameter4.IsNullable = true;
		cmd.Parameters.Add(parameter4);

		// Text columns (@5, @8, @11, @12, @15) get no DbType, so their type is taken from the
		// bound string.
		var parameter5 = cmd.CreateParameter();
		parameter5.ParameterName = "@5";
		parameter5.Direction = System.Data.ParameterDirection.Input;
		parameter5.IsNullable = true;
		cmd.Parameters.Add(parameter5);

		var parameter6 = cmd.CreateParameter();
		parameter6.ParameterName = "@6";
		parameter6.Direction = System.Data.ParameterDirection.Input;
		// Directed, Disabled and LinkByDevice are non-nullable Boolean parameters, matching the
		// non-nullable bool type passed for them in BindParameters.
		parameter6.DbType = System.Data.DbType.Boolean;
		parameter6.IsNullable = false;
		cmd.Parameters.Add(parameter6);

		var parameter7 = cmd.CreateParameter();
		parameter7.ParameterName = "@7";
		parameter7.Direction = System.Data.ParameterDirection.Input;
		parameter7.DbType = System.Data.DbType.Boolean;
		parameter7.IsNullable = false;
		cmd.Parameters.Add(parameter7);

		var parameter8 = cmd.CreateParameter();
		parameter8.ParameterName = "@8";
		parameter8.Direction = System.Data.ParameterDirection.Input;
		parameter8.IsNullable = true;
		cmd.Parameters.Add(parameter8);

		var parameter9 = cmd.CreateParameter();
		parameter9.ParameterName = "@9";
		parameter9.Direction = System.Data.ParameterDirection.Input;
		parameter9.DbType = System.Data.DbType.DateTime;
		parameter9.IsNullable = true;
		cmd.Parameters.Add(parameter9);

		var parameter10 = cmd.CreateParameter();
		parameter10.ParameterName = "@10";
		parameter10.Direction = System.Data.ParameterDirection.Input;
		parameter10.DbType = System.Data.DbType.Boolean;
		parameter10.IsNullable = false;
		cmd.Parameters.Add(parameter10);

		var parameter11 = cmd.CreateParameter();
		parameter11.ParameterName = "@11";
		parameter11.Direction = System.Data.ParameterDirection.Input;
		parameter11.IsNullable = true;
		cmd.Parameters.Add(parameter11);

		var parameter12 = cmd.CreateParameter();
		parameter12.ParameterName = "@12";
		parameter12.Direction = System.Data.ParameterDirection.Input;
		parameter12.IsNullable = true;
		cmd.Parameters.Add(parameter12);

		var parameter13 = cmd.CreateParameter();
		parameter13.ParameterName = "@13";
		parameter13.Direction = System.Data.ParameterDirection.Input;
		parameter13.DbType = System.Data.DbType.DateTime;
		parameter13.IsNullable = true;
		cmd.Parameters.Add(parameter13);

		var parameter14 = cmd.CreateParameter();
		parameter14.ParameterName = "@14";
		parameter14.Direction = System.Data.ParameterDirection.Input;
		parameter14.DbType = System.Data.DbType.Int64;
		parameter14.IsNullable = true;
		cmd.Parameters.Add(parameter14);

		var parameter15 = cmd.CreateParameter();
		parameter15.ParameterName = "@15";
		parameter15.Direction = System.Data.ParameterDirection.Input;
		parameter15.IsNullable = true;
		cmd.Parameters.Add(parameter15);
	}

	/// <inheritdoc/>
	protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// Binding happens only when the model is a DeviceLinkType_DTO; otherwise no parameter is
		// set.
		if (model is DeviceLinkType_DTO dtoModel)
		{
			// The local row id and the DTO's Id are kept apart: the former fills Id, the latter
			// fills SyncId.
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dtoModel.Id);
			BindSyncStatus(cmd.Parameters[2], dtoModel);
			BindValue(cmd.Parameters[3], "Created", typeof(System.DateTime?), dtoModel.Created);
			// CreatedById and UpdatedById both reference the Person table; the DTO's CreatedBy and
			// UpdatedBy objects are passed with the lookup maps.
			BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", dtoModel.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[5], "Description", typeof(string), dtoModel.Description);
			BindValue(cmd.Parameters[6], "Directed", typeof(bool), dtoModel.Directed);
			BindValue(cmd.Parameters[7], "Disabled", typeof(bool), dtoModel.Disabled);
			BindValue(cmd.Parameters[8], "FromLabel", typeof(string), dtoModel.FromLabel);
			BindValue(cmd.Parameters[9], "LastModified", typeof(System.DateTime?), dtoModel.LastModified);
			BindValue(cmd.Parameters[10], "LinkByDevice", typeof(bool), dtoModel.LinkByDevice);
			BindValue(cmd.Parameters[11], "Name", typeof(string), dtoModel.Name);
			BindValue(cmd.Parameters[12], "ToLabel", typeof(string), dtoModel.ToLabel);
			BindValue(cmd.Parameters[13], "Updated", typeof(System.DateTime?), dtoModel.Updated);
			BindForeignKey(cmd.Parameters[14], "UpdatedById", "Person", dtoModel.UpdatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[15], "Uuid", typeof(string), dtoModel.Uuid);
		}
	}
}
