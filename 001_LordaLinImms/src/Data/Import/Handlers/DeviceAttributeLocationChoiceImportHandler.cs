/*
 * Imports DeviceAttributeLocationChoice_DTO records into the DeviceAttributeLocationChoice table
 * through a SyncIdImportHandler base. It has six columns and no Uuid. The insert and the update
 * share one positional parameter set from CreateCommandParameters. BindParameters fills that set
 * in column order, converting the attribute and choice references into local keys through the
 * model and id maps. WidgetOrder is bound directly as an int.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceAttributeLocationChoiceImportHandler : SyncIdImportHandler
{
	internal DeviceAttributeLocationChoiceImportHandler() : base("DeviceAttributeLocationChoice", new[] { typeof(DeviceAttributeLocationChoice_DTO) })
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Replacing on conflict lets a re-imported record overwrite the existing row with the same
		// key.
		cmd.CommandText = "INSERT OR REPLACE INTO DeviceAttributeLocationChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\", \"ChoiceId\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The row is rewritten only if one of SyncId, SyncStatus, AttributeId, WidgetOrder or
		// ChoiceId differs from the stored value; NULLs compare as equal under EXCEPT.
		cmd.CommandText = "UPDATE OR REPLACE DeviceAttributeLocationChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"WidgetOrder\" = @4, \"ChoiceId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"WidgetOrder\", \"ChoiceId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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

		// WidgetOrder is a non-nullable Int32 at position 4, matching @4 in both statements.
		var p4 = cmd.CreateParameter();
		p4.ParameterName = "@4";
		p4.Direction = ParameterDirection.Input;
		p4.DbType = DbType.Int32;
		p4.IsNullable = false;
		cmd.Parameters.Add(p4);

		var p5 = cmd.CreateParameter();
		p5.ParameterName = "@5";
		p5.Direction = ParameterDirection.Input;
		p5.DbType = DbType.Int64;
		p5.IsNullable = true;
		cmd.Parameters.Add(p5);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// Binding happens only for the expected DTO type; any other model leaves the parameters
		// unchanged.
		if (model is DeviceAttributeLocationChoice_DTO item)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], item.Id);
			BindSyncStatus(cmd.Parameters[2], item);
			BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", item.Attribute, modelSet, idSet);
			BindValue(cmd.Parameters[4], "WidgetOrder", typeof(int), item.WidgetOrder);
			// ChoiceId is resolved against the AttributeChoice table, not the EavAttribute table
			// used for index 3.
			BindForeignKey(cmd.Parameters[5], "ChoiceId", "AttributeChoice", item.Choice, modelSet, idSet);
		}
	}
}
