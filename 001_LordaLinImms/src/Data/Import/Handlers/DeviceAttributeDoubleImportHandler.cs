/*
 * Loads DeviceAttributeDouble_DTO records into the DeviceAttributeDouble table. It has the same
 * seven-column layout as the other value-typed device attribute handlers, with Value stored as a
 * double. CreateCommandParameters builds one ordered parameter set that both the insert and the
 * update use. BindParameters then writes each model into that set by position: the local id, the
 * DTO Id as SyncId, the sync status, the resolved attribute key, the Uuid, the value and the
 * resolved device key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceAttributeDoubleImportHandler : UuidImportHandler
{
	internal DeviceAttributeDoubleImportHandler() : base("DeviceAttributeDouble", new[] { typeof(DeviceAttributeDouble_DTO) })
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE turns a conflict on a unique key, such as an Id that already exists,
		// into a replacement instead of an error.
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The update applies only when the new tuple @1…@6 differs from the stored tuple. For
		// example, if only Value changes from 1.5 to 2.0, the EXCEPT result is non-empty and the
		// row is written; if nothing changes, the row is skipped.
		cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"DeviceId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		var p4 = cmd.CreateParameter();
		p4.ParameterName = "@4";
		p4.Direction = ParameterDirection.Input;
		p4.IsNullable = true;
		cmd.Parameters.Add(p4);

		// Value is typed Double and marked non-nullable, unlike the nullable key and Uuid
		// parameters around it.
		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.DbType = DbType.Double;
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
		if (model is DeviceAttributeDouble_DTO item)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], item.Id);
			BindSyncStatus(cmd.Parameters[2], item);
			// Foreign keys are not copied from the DTO. They are looked up for the named target
			// table through modelSet and idSet.
			BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", item.Attribute, modelSet, idSet);
			BindValue(cmd.Parameters[4], "Uuid", typeof(string), item.Uuid);
			BindValue(cmd.Parameters[5], "Value", typeof(double), item.Value);
			BindForeignKey(cmd.Parameters[6], "DeviceId", "Device", item.Device, modelSet, idSet);
		}
	}
}
