/*
 * Imports DeviceAttributeLocationType_DTO records into the DeviceAttributeLocationType table. The
 * column order differs from the sibling handlers: LocationTypeId comes right after Id, so SyncId,
 * SyncStatus and AttributeId each move one position later. CreateCommandParameters, both SQL
 * strings and BindParameters all follow this shifted order. Mixing up the indexes would put a key
 * or status in the wrong column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceAttributeLocationTypeImportHandler : SyncIdImportHandler
{
	internal DeviceAttributeLocationTypeImportHandler() : base("DeviceAttributeLocationType", new[] { typeof(DeviceAttributeLocationType_DTO) })
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE replaces any existing row that conflicts on a unique key with the
		// incoming values.
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeLocationType (\"Id\", \"LocationTypeId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Because of the shifted layout, @1 here is LocationTypeId and @2 is SyncId. The EXCEPT
		// guard skips the write when all five stored values already match.
		cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeLocationType SET \"LocationTypeId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"WidgetOrder\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"LocationTypeId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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
		p2.DbType = DbType.Int64;
		p2.IsNullable = true;
		cmd.Parameters.Add(p2);

		// Position 3 is SyncStatus (Int32, not nullable) in this table, while the same position
		// holds AttributeId in the other handlers.
		var p3 = cmd.CreateParameter();
		p3.ParameterName = "@3";
		p3.Direction = ParameterDirection.Input;
		p3.DbType = DbType.Int32;
		p3.IsNullable = false;
		cmd.Parameters.Add(p3);

		var p4 = cmd.CreateParameter();
		p4.ParameterName = "@4";
		p4.Direction = ParameterDirection.Input;
		p4.DbType = DbType.Int64;
		p4.IsNullable = true;
		cmd.Parameters.Add(p4);

		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.DbType = DbType.Int32;
		p5.IsNullable = false;
		cmd.Parameters.Add(p5);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is DeviceAttributeLocationType_DTO item)
		{
			BindId(cmd.Parameters[0], id);
			// Index 1 receives the LocationType reference, mapped to a local key, before the sync
			// fields.
			BindForeignKey(cmd.Parameters[1], "LocationTypeId", "LocationType", item.LocationType, modelSet, idSet);
			BindSyncId(cmd.Parameters[2], item.Id);
			BindSyncStatus(cmd.Parameters[3], item);
			BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", item.Attribute, modelSet, idSet);
			BindValue(cmd.Parameters[5], "WidgetOrder", typeof(int), item.WidgetOrder);
		}
	}
}
