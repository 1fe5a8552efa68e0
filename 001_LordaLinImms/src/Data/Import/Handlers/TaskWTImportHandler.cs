/*
 * Maps TaskWT_DTO objects onto rows of the TaskWT table. The insert and update factories each
 * write SQL with placeholders @0 to @5 and attach one shared parameter set through
 * CreateCommandParameters. BindParameters then fills those parameters by position. The placeholder
 * order, the order parameters are added and the indexes used in BindParameters must therefore stay
 * aligned. The local row id goes into Id, the DTO's own Id into SyncId, and the Task and Wt
 * references become the TaskId and WtId foreign keys.
 */
using LordaLin.Imms.Client;

using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using TaskWT_DTO = LordaLin.Imms.Client.TaskWT_DTO;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class TaskWTImportHandler : SyncIdImportHandler
{
	internal TaskWTImportHandler() : base("TaskWT", typeof(TaskWT_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE is SQLite syntax: a row that clashes on a unique key is deleted and
		// the new one is inserted in its place.
		cmd.CommandText = "INSERT OR REPLACE INTO TaskWT (\"Id\", \"SyncId\", \"SyncStatus\", \"OrderNum\", \"TaskId\", \"WtId\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The EXISTS … EXCEPT guard writes the row only when some column differs from the incoming
		// values. Example: if the stored OrderNum is 3, the incoming value is 3 and every other
		// column matches, EXCEPT returns nothing and zero rows change; an incoming 4 makes it
		// return a row, so the update runs. EXCEPT treats two NULLs as equal, so NULL against NULL
		// counts as no change.
		cmd.CommandText = "UPDATE OR REPLACE TaskWT SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"OrderNum\" = @3, \"TaskId\" = @4, \"WtId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"OrderNum\", \"TaskId\", \"WtId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <summary>
	/// The parameters are added in placeholder order. Only Id, SyncStatus and OrderNum are marked
	/// not nullable; SyncId and both foreign keys may be NULL.
	/// </summary>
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
		param3.DbType = DbType.Int32;
		param3.IsNullable = false;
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
		param5.DbType = DbType.Int64;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For a model of any other type, nothing is bound.
		if (model is TaskWT_DTO dto)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dto.Id);
			BindSyncStatus(cmd.Parameters[2], dto);
			BindValue(cmd.Parameters[3], "OrderNum", typeof(int), dto.OrderNum);
			BindForeignKey(cmd.Parameters[4], "TaskId", "Task", dto.Task, modelSet, idSet);
			BindForeignKey(cmd.Parameters[5], "WtId", "WT", dto.Wt, modelSet, idSet);
		}
	}
}
