/*
 * Maps UnavailableScheduleBlock_DTO objects onto rows of the UnavailableScheduleBlock table, with
 * twelve positional parameters from @0 to @11. The insert and update factories share one parameter
 * list from CreateCommandParameters. BindParameters fills that list by index, so the column order
 * in both SQL strings, the add order and the indexes must stay identical. Four of the columns are
 * foreign keys: AssigneeId, CreatedById and UpdatedById all point at the Person table, and
 * CategoryId points at UnavailableBlockCategory. The four timestamps are bound as nullable
 * DateTime values.
 */
using LordaLin.Imms.Client;

using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using UnavailableScheduleBlock_DTO = LordaLin.Imms.Client.UnavailableScheduleBlock_DTO;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class UnavailableScheduleBlockImportHandler : SyncIdImportHandler
{
	internal UnavailableScheduleBlockImportHandler() : base("UnavailableScheduleBlock", typeof(UnavailableScheduleBlock_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE makes SQLite delete any row that clashes on a unique key and insert
		// this one in its place.
		cmd.CommandText = "INSERT OR REPLACE INTO UnavailableScheduleBlock (\"Id\", \"SyncId\", \"SyncStatus\", \"AssigneeId\", \"CategoryId\", \"Created\", \"CreatedById\", \"Description\", \"EndDateTime\", \"StartDateTime\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The guard compares all eleven non-Id columns with the incoming values. For example, if
		// only Updated moved from one time to a later one, EXCEPT yields one row and the update
		// runs. If every column is unchanged, including NULL against NULL, EXCEPT yields nothing
		// and the row is left untouched.
		cmd.CommandText = "UPDATE OR REPLACE UnavailableScheduleBlock SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssigneeId\" = @3, \"CategoryId\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"EndDateTime\" = @8, \"StartDateTime\" = @9, \"Updated\" = @10, \"UpdatedById\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssigneeId\", \"CategoryId\", \"Created\", \"CreatedById\", \"Description\", \"EndDateTime\", \"StartDateTime\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var param = cmd.CreateParameter();
		param.ParameterName = "@0";
		param.Direction = ParameterDirection.Input;
		param.DbType = DbType.Int64;
		param.IsNullable = false;
		cmd.Parameters.Add(param);
		var param1 = cmd.CreateParameter();
		param1.ParameterName = "@1";
		param1.Direction = ParameterDirection.Input;
		param1.DbType = DbType.Int64;
		param1.IsNullable = true;
		cmd.Parameters.Add(param1);
		var param2 = cmd.CreateParameter();
		param2.ParameterName = "@2";
		param2.Direction = ParameterDirection.Input;
		param2.DbType = DbType.Int32;
		param2.IsNullable = false;
		cmd.Parameters.Add(param2);
		var param3 = cmd.CreateParameter();
		param3.ParameterName = "@3";
		param3.Direction = ParameterDirection.Input;
		param3.DbType = DbType.Int64;
		param3.IsNullable = true;
		cmd.Parameters.Add(param3);
		var param4 = cmd.CreateParameter();
		param4.ParameterName = "@4";
		param4.Direction = ParameterDirection.Input;
		param4.DbType = DbType.Int64;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		var param5 = cmd.CreateParameter();
		param5.ParameterName = "@5";
		param5.Direction = ParameterDirection.Input;
		param5.DbType = DbType.DateTime;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
		var param6 = cmd.CreateParameter();
		param6.ParameterName = "@6";
		param6.Direction = ParameterDirection.Input;
		param6.DbType = DbType.Int64;
		param6.IsNullable = true;
		cmd.Parameters.Add(param6);
		var param7 = cmd.CreateParameter();
		param7.ParameterName = "@7";
		param7.Direction = ParameterDirection.Input;
		// @7 holds Description as a string and is given no DbType, so the provider's default
		// applies.
		param7.IsNullable = true;
		cmd.Parameters.Add(param7);
		var param8 = cmd.CreateParameter();
		param8.ParameterName = "@8";
		param8.Direction = ParameterDirection.Input;
		param8.DbType = DbType.DateTime;
		param8.IsNullable = true;
		cmd.Parameters.Add(param8);
		var param9 = cmd.CreateParameter();
		param9.ParameterName = "@9";
		param9.Direction = ParameterDirection.Input;
		param9.DbType = DbType.DateTime;
		param9.IsNullable = true;
		cmd.Parameters.Add(param9);
		var param10 = cmd.CreateParameter();
		param10.ParameterName = "@10";
		param10.Direction = ParameterDirection.Input;
		param10.DbType = DbType.DateTime;
		param10.IsNullable = true;
		cmd.Parameters.Add(param10);
		var param11 = cmd.CreateParameter();
		param11.ParameterName = "@11";
		param11.Direction = ParameterDirection.Input;
		param11.DbType = DbType.Int64;
		param11.IsNullable = true;
		cmd.Parameters.Add(param11);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For any other model type, no parameter is bound.
		if (model is UnavailableScheduleBlock_DTO dto)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dto.Id);
			BindSyncStatus(cmd.Parameters[2], dto);
			// BindForeignKey receives the column name, the name of the referenced table, the
			// referenced DTO, the model set and the id map keyed by table name. Three calls name
			// "Person", so AssigneeId, CreatedById and UpdatedById are all resolved against the
			// same table.
			BindForeignKey(cmd.Parameters[3], "AssigneeId", "Person", dto.Assignee, modelSet, idSet);
			BindForeignKey(cmd.Parameters[4], "CategoryId", "UnavailableBlockCategory", dto.Category, modelSet, idSet);
			// Created, EndDateTime, StartDateTime and Updated are declared as DateTime? to match
			// their nullable DateTime parameters.
			BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), dto.Created);
			BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[7], "Description", typeof(string), dto.Description);
			BindValue(cmd.Parameters[8], "EndDateTime", typeof(DateTime?), dto.EndDateTime);
			BindValue(cmd.Parameters[9], "StartDateTime", typeof(DateTime?), dto.StartDateTime);
			BindValue(cmd.Parameters[10], "Updated", typeof(DateTime?), dto.Updated);
			BindForeignKey(cmd.Parameters[11], "UpdatedById", "Person", dto.UpdatedBy, modelSet, idSet);
		}
	}
}
