/*
 * Writes BillableLabor_DTO objects into the BillableLabor table and links each one to an entity
 * update. TryAdd first lets the base handler accept the model. It then looks up the model's path
 * for the nearest enclosing ImmsEntityUpdate_DTO and stores it as state under the model's Id. When
 * BindParameters later runs for that model and the DTO has no Update of its own, it reads that
 * stored state to fill UpdateId. TryAdd must therefore run before binding for the fallback to find
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;
#nullable enable
internal sealed class BillableLaborImportHandler : SyncIdImportHandler
{
	internal BillableLaborImportHandler() : base("BillableLabor", [typeof(BillableLabor_DTO)])
	{
	}

	/// <summary>
	/// Returns false, recording nothing, when the base handler rejects the model.
	/// </summary>
	public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
	{
		if (!base.TryAdd(modelSet, value, path))
		{
			return false;
		}
		ImmsEntityUpdate_DTO? update = null;
		// The search starts at the parent, so the model itself is never taken as its own update.
		DataModelPath? currentPath = path.Parent;
		while (currentPath is not null)
		{
			// The first match wins, so with nested updates the closest ancestor is kept.
			if (currentPath.Value is ImmsEntityUpdate_DTO val)
			{
				update = val;
				break;
			}
			currentPath = currentPath.Parent;
		}
		// With no enclosing update, no state is set and UpdateId depends only on value.Update.
		if (update is not null)
		{
			// The cast requires the value to implement IModelId; otherwise it throws
			// InvalidCastException.
			modelSet.KeyMap(TableName).SetState(((IModelId)value).Id, update);
		}
		return true;
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		// Here SyncId and SyncStatus sit at @1 and @2, unlike the other handlers. Only the
		// placeholder numbers have to match the binding indexes.
		cmd.CommandText = "INSERT OR REPLACE INTO BillableLabor (\"Id\", \"SyncId\", \"SyncStatus\", \"CategoryId\", \"Description\", \"Disabled\", \"Duration\", \"HourlyRate_Amount\", \"HourlyRate_Currency\", \"Rate\", \"UpdateId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		DbCommand cmd = dbCommandFactory();
		// The update applies only if a column differs, with NULLs counted as equal by EXCEPT.
		cmd.CommandText = "UPDATE OR REPLACE BillableLabor SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"CategoryId\" = @3, \"Description\" = @4, \"Disabled\" = @5, \"Duration\" = @6, \"HourlyRate_Amount\" = @7, \"HourlyRate_Currency\" = @8, \"Rate\" = @9, \"UpdateId\" = @10, \"Uuid\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"CategoryId\", \"Description\", \"Disabled\", \"Duration\", \"HourlyRate_Amount\", \"HourlyRate_Currency\", \"Rate\", \"UpdateId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		DbParameter param1 = cmd.CreateParameter();
		param1.ParameterName = "@0";
        param1.Direction = ParameterDirection.Input;
		param1.DbType = DbType.Int64;
		param1.IsNullable = false;
		cmd.Parameters.Add(param1);
		DbParameter param2 = cmd.CreateParameter();
		param2.ParameterName = "@1";
        param2.Direction = ParameterDirection.Input;
		param2.DbType = DbType.Int64;
		param2.IsNullable = true;
		cmd.Parameters.Add(param2);
		DbParameter param3 = cmd.CreateParameter();
		param3.ParameterName = "@2";
        param3.Direction = ParameterDirection.Input;
		param3.DbType = DbType.Int32;
		param3.IsNullable = false;
		cmd.Parameters.Add(param3);
		DbParameter param4 = cmd.CreateParameter();
		param4.ParameterName = "@3";
        param4.Direction = ParameterDirection.Input;
		param4.DbType = DbType.Int64;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		DbParameter param5 = cmd.CreateParameter();
		param5.ParameterName = "@4";
        param5.Direction = ParameterDirection.Input;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
		DbParameter param6 = cmd.CreateParameter();
		param6.ParameterName = "@5";
        param6.Direction = ParameterDirection.Input;
		param6.DbType = DbType.Boolean;
		param6.IsNullable = false;
		cmd.Parameters.Add(param6);
		DbParameter param7 = cmd.CreateParameter();
		param7.ParameterName = "@6";
        param7.Direction = ParameterDirection.Input;
		param7.DbType = DbType.Int32;
		param7.IsNullable = true;
		cmd.Parameters.Add(param7);
		DbParameter param8 = cmd.CreateParameter();
		param8.ParameterName = "@7";
        param8.Direction = ParameterDirection.Input;
		param8.DbType = DbType.Decimal;
		param8.IsNullable = true;
		cmd.Parameters.Add(param8);
		DbParameter param9 = cmd.CreateParameter();
		param9.ParameterName = "@8";
        param9.Direction = ParameterDirection.Input;
		param9.IsNullable = true;
		cmd.Parameters.Add(param9);
		DbParameter param10 = cmd.CreateParameter();
		param10.ParameterName = "@9";
        param10.Direction = ParameterDirection.Input;
		param10.IsNullable = true;
		cmd.Parameters.Add(param10);
		DbParameter param11 = cmd.CreateParameter();
		param11.ParameterName = "@10";
        param11.Direction = ParameterDirection.Input;
		param11.DbType = DbType.Int64;
		param11.IsNullable = true;
		cmd.Parameters.Add(param11);
		DbParameter param12 = cmd.CreateParameter();
		param12.ParameterName = "@11";
        param12.Direction = ParameterDirection.Input;
		param12.IsNullable = true;
		cmd.Parameters.Add(param12);
	}

	/// <summary>
	/// The id argument is the local row id. modelSet and idSet turn Category and the update into
	/// foreign keys.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is BillableLabor_DTO value)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], value.Id);
			BindSyncStatus(cmd.Parameters[2], value);
			BindForeignKey(cmd.Parameters[3], "CategoryId", "LaborCategory", value.Category, modelSet, idSet);
			BindValue(cmd.Parameters[4], "Description", typeof(string), value.Description);
			BindValue(cmd.Parameters[5], "Disabled", typeof(bool), value.Disabled);
			BindValue(cmd.Parameters[6], "Duration", typeof(int?), value.Duration);
			// A null HourlyRate makes both the amount and the currency null through the ?.
			// operator.
			BindValue(cmd.Parameters[7], "HourlyRate_Amount", typeof(decimal?), value.HourlyRate?.Amount);
			BindValue(cmd.Parameters[8], "HourlyRate_Currency", typeof(InternationalCurrency?), value.HourlyRate?.Currency);
			BindValue(cmd.Parameters[9], "Rate", typeof(RateTerm?), value.Rate);
			// An Update set on the DTO takes precedence. Only when it is null does the update
			// stored for this model by TryAdd get used, read back through GetStateOrDefault.
			BindForeignKey(cmd.Parameters[10], "UpdateId", "EntityUpdate", value.Update ?? GetStateOrDefault<ImmsEntityUpdate_DTO>(modelSet, model), modelSet, idSet);
			BindValue(cmd.Parameters[11], "Uuid", typeof(string), value.Uuid);
		}
	}
}
