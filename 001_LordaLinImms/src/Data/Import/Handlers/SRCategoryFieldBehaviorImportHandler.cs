/*
 * Writes SRCategoryFieldBehavior rows, each giving an EntityCategory (CategoryId) a Behavior for
 * one Field. A replacing insert and a change-only update share six positional parameters, @0–@5,
 * which BindParameters fills by index from a SRCategoryFieldBehavior_DTO.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryFieldBehavior"/>.
/// </summary>
internal sealed class SRCategoryFieldBehaviorImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryFieldBehavior),
	typeof(SRCategoryFieldBehavior_DTO))
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryFieldBehavior (\"Id\", \"Behavior\", \"CategoryId\", \"Field\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Writes only when Behavior, CategoryId, Field, SyncId or SyncStatus differ from @1–@5
		// under EXCEPT. Changing only Field, for example, is enough to rewrite the row with Id =
		// @0.
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryFieldBehavior SET \"Behavior\" = @1, \"CategoryId\" = @2, \"Field\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"Behavior\", \"CategoryId\", \"Field\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var parameter = cmd.CreateParameter();
		parameter.ParameterName = "@0";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		// Behavior (@1) and Field (@3) have no DbType, so their types come from the provider and
		// from what BindValue assigns.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@1";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		// CategoryId is marked non-nullable here, unlike the CategoryId parameters of
		// SRCategoryAttribute and SRCategoryDeviceType.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@2";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@3";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@4";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@5";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}

	/// <summary>
	/// Binds by index and ignores other model types. Behavior and Field go in with their nullable
	/// enum types, CategoryId is resolved through modelSet and idSet, and the DTO's Id goes to
	/// SyncId.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryFieldBehavior_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], "Behavior", typeof(FieldBehavior?), m.Behavior);
			BindForeignKey(cmd.Parameters[2], "CategoryId", nameof(EntityCategory), m.Category, modelSet, idSet);
			BindValue(cmd.Parameters[3], "Field", typeof(SRField?), m.Field);
			BindSyncId(cmd.Parameters[4], m.Id);
			BindSyncStatus(cmd.Parameters[5], m);
		}
	}
}
