/*
 * Imports DeviceAttributeString_DTO records into the DeviceAttributeString table. Its layout is
 * the same as the other value-typed device attribute handlers, but Value holds text.
 * CreateCommandParameters builds one seven-parameter set used by both the insert and the update
 * statements. BindParameters writes each model into that set by index, resolving the attribute and
 * device references to local keys and passing Uuid and Value through as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceAttributeStringImportHandler : UuidImportHandler
{
	internal DeviceAttributeStringImportHandler() : base("DeviceAttributeString", new[] { typeof(DeviceAttributeString_DTO) })
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// A row that clashes on a unique key, such as the same Id, is replaced instead of causing
		// the insert to fail.
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeString (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The write happens only when some column differs. For example, changing Value from "a" to
		// "b" passes the EXCEPT test, while re-importing identical data does not.
		cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"DeviceId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"DeviceId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		// Value is the only nullable, untyped value parameter in this family of handlers; its type
		// is left to the provider.
		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.IsNullable = true;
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
		if (model is DeviceAttributeString_DTO item)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], item.Id);
			BindSyncStatus(cmd.Parameters[2], item);
			BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", item.Attribute, modelSet, idSet);
			BindValue(cmd.Parameters[4], "Uuid", typeof(string), item.Uuid);
			// Uuid and Value are both bound as strings at indexes 4 and 5, matching @4 and @5.
			BindValue(cmd.Parameters[5], "Value", typeof(string), item.Value);
			BindForeignKey(cmd.Parameters[6], "DeviceId", "Device", item.Device, modelSet, idSet);
		}
	}
}
