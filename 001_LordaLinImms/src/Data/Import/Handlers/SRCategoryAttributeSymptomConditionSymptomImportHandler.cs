/*
 * Writes SRCategoryAttributeSymptomConditionSymptom rows, each pairing one
 * SRCategoryAttributeSymptomCondition (ConditionId) with one Symptom (SymptomId). A replacing
 * insert and a change-only update share five positional parameters, @0–@4, which BindParameters
 * fills by index from the matching DTO.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryAttributeSymptomConditionSymptom"/>.
/// </summary>
internal sealed class SRCategoryAttributeSymptomConditionSymptomImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryAttributeSymptomConditionSymptom),
	typeof(SRCategoryAttributeSymptomConditionSymptom_DTO))
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryAttributeSymptomConditionSymptom (\"Id\", \"ConditionId\", \"SymptomId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Writes only when ConditionId, SymptomId, SyncId or SyncStatus differ from @1–@4 under
		// EXCEPT, so a repeated import of the same pair leaves the row untouched.
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryAttributeSymptomConditionSymptom SET \"ConditionId\" = @1, \"SymptomId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"ConditionId\", \"SymptomId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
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

		// ConditionId (@1) and SymptomId (@2) are both marked non-nullable, unlike most foreign
		// key parameters in these handlers.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@1";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@2";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@3";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@4";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);
	}

	/// <summary>
	/// Binds by index and skips any other model type. BindForeignKey gets the condition and symptom
	/// table names so that each reference is resolved through modelSet and idSet. The DTO's Id goes
	/// to SyncId, while the caller's id fills Id.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryAttributeSymptomConditionSymptom_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindForeignKey(cmd.Parameters[1], "ConditionId", nameof(SRCategoryAttributeSymptomCondition), m.Condition, modelSet, idSet);
			BindForeignKey(cmd.Parameters[2], "SymptomId", nameof(Symptom), m.Symptom, modelSet, idSet);
			BindSyncId(cmd.Parameters[3], m.Id);
			BindSyncStatus(cmd.Parameters[4], m);
		}
	}
}
