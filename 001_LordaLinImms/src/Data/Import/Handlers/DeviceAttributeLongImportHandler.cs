/*
 * Stores DeviceAttributeLong_DTO records in the DeviceAttributeLong table with seven columns,
 * where Value is a 64-bit integer. CreateCommandParameters adds the @0…@6 parameters once per
 * command. BindParameters overwrites them for each model in the same order as the SQL column
 * lists. Attribute and device references are translated into local row ids through the model set
 * and id dictionaries rather than copied from the DTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceAttributeLongImportHandler : UuidImportHandler
{
	internal DeviceAttributeLongImportHandler() : base("DeviceAttributeLong", new[] { typeof(DeviceAttributeLong_DTO) })
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeLong (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// WHERE Id = @0 selects the row to change. The EXISTS … EXCEPT clause passes only when the
		// stored tuple differs from @1…@6, so unchanged rows are not rewritten.
		cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeLong SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"DeviceId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var p0 = cmd.CreateParameter();
		p0.ParameterName = "@0";
		p0.Direction = ParameterDirection.Input;
		p0.DbType = DbType.Int64;
		p0.IsNullable = false;
		cmd.Parameters.Add(p0);

		var p1 = cmd.CreateParameter();
		p1.ParameterName = "@1";
		p1.Direction = ParameterDirection.Input;
		p1.DbType = DbType.Int64;
		p1.IsNullable = true;
		cmd.Parameters.Add(p1);

		var p2 = cmd.CreateParameter();
		p2.ParameterName = "@2";
		p2.Direction = ParameterDirection.Input;
		p2.DbType = DbType.Int32;
		p2.IsNullable = false;
		cmd.Parameters.Add(p2);

		var p3 = cmd.CreateParameter();
		p3.ParameterName = "@3";
		p3.Direction = ParameterDirection.Input;
		p3.DbType = DbType.Int64;
		p3.IsNullable = true;
		cmd.Parameters.Add(p3);

		// No DbType is set for the Uuid, so the provider decides its type from the bound string.
		var p4 = cmd.CreateParameter();
		p4.ParameterName = "@4";
		p4.Direction = ParameterDirection.Input;
		p4.IsNullable = true;
		cmd.Parameters.Add(p4);

		// Value is Int64 and non-nullable here, matching the long passed at index 5 in
		// BindParameters.
		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.DbType = DbType.Int64;
		p5.IsNullable = false;
		cmd.Parameters.Add(p5);

		var p6 = cmd.CreateParameter();
		p6.ParameterName = "@6";
		p6.Direction = ParameterDirection.Input;
		p6.DbType = DbType.Int64;
		p6.IsNullable = true;
		cmd.Parameters.Add(p6);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is DeviceAttributeLong_DTO item)
		{
			BindId(cmd.Parameters[0], id);
			// The DTO's Id goes into SyncId, and the local id passed in goes into the Id column.
			BindSyncId(cmd.Parameters[1], item.Id);
			BindSyncStatus(cmd.Parameters[2], item);
			BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", item.Attribute, modelSet, idSet);
			BindValue(cmd.Parameters[4], "Uuid", typeof(string), item.Uuid);
			BindValue(cmd.Parameters[5], "Value", typeof(long), item.Value);
			BindForeignKey(cmd.Parameters[6], "DeviceId", "Device", item.Device, modelSet, idSet);
		}
	}
}
