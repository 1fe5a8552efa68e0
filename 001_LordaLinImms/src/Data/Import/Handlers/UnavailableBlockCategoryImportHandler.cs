/*
 * Maps UnavailableBlockCategory_DTO objects onto rows of the UnavailableBlockCategory table. This
 * table has no foreign keys, only plain values: Description, Disabled and Name. Both command
 * factories share one parameter list built by CreateCommandParameters. BindParameters fills that
 * list by index, so the SQL placeholders @0 to @5, the add order and the bind indexes must match.
 * The update SQL changes a row only when its stored values differ from the incoming ones.
 */
using LordaLin.Imms.Client;

using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using UnavailableBlockCategory_DTO = LordaLin.Imms.Client.UnavailableBlockCategory_DTO;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class UnavailableBlockCategoryImportHandler : SyncIdImportHandler
{
	internal UnavailableBlockCategoryImportHandler() : base("UnavailableBlockCategory", typeof(UnavailableBlockCategory_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO UnavailableBlockCategory (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The row is updated only when the EXCEPT finds a difference. For example, a category
		// stored with Disabled false whose incoming copy also has Disabled false, with the same
		// Name and Description, changes nothing; flipping Disabled to true makes the EXCEPT return
		// a row, so the update proceeds. NULL Description on both sides counts as equal.
		cmd.CommandText = "UPDATE OR REPLACE UnavailableBlockCategory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"Disabled\" = @4, \"Name\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"Disabled\", \"Name\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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
		param3.IsNullable = true;
		cmd.Parameters.Add(param3);
		var param4 = cmd.CreateParameter();
		param4.ParameterName = "@4";
		param4.Direction = ParameterDirection.Input;
		param4.DbType = DbType.Boolean;
		param4.IsNullable = false;
		cmd.Parameters.Add(param4);
		var param5 = cmd.CreateParameter();
		param5.ParameterName = "@5";
		param5.Direction = ParameterDirection.Input;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For any other model type, the method binds nothing.
		if (model is UnavailableBlockCategory_DTO dto)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dto.Id);
			BindSyncStatus(cmd.Parameters[2], dto);
			// Description and Name are bound as strings and may be null, which matches their
			// nullable parameters.
			BindValue(cmd.Parameters[3], "Description", typeof(string), dto.Description);
			BindValue(cmd.Parameters[4], "Disabled", typeof(bool), dto.Disabled);
			BindValue(cmd.Parameters[5], "Name", typeof(string), dto.Name);
		}
	}
}
