/*
 * Writes SRCategoryAttributeSymptomCondition rows, each linked to one SRCategoryAttribute through
 * AssociationId and holding a Criteria value and an IncludeDescendants flag. A replacing insert
 * and a change-only update share six positional parameters, @0–@5, which BindParameters fills from
 * a SRCategoryAttributeSymptomCondition_DTO in column order.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryAttributeSymptomCondition"/>.
/// </summary>
internal sealed class SRCategoryAttributeSymptomConditionImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryAttributeSymptomCondition),
	typeof(SRCategoryAttributeSymptomCondition_DTO))
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryAttributeSymptomCondition (\"Id\", \"AssociationId\", \"Criteria\", \"IncludeDescendants\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Skips the write when AssociationId, Criteria, IncludeDescendants, SyncId and SyncStatus
		// all equal @1–@5 under EXCEPT. Flipping only IncludeDescendants from false to true is
		// enough to rewrite the row.
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryAttributeSymptomCondition SET \"AssociationId\" = @1, \"Criteria\" = @2, \"IncludeDescendants\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"AssociationId\", \"Criteria\", \"IncludeDescendants\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@1";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		// Criteria (@2) has no DbType set, so the provider types it from what BindValue assigns.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@2";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		// IncludeDescendants is bound with typeof(bool), not a nullable type, matching its
		// non-nullable flag.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@3";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Boolean;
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
	/// Binds by index and ignores any other model type; the caller's id fills Id and the DTO's Id
	/// fills SyncId. Association resolves against the SRCategoryAttribute table, whose rows point
	/// back here through SymptomConditionId.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryAttributeSymptomCondition_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindForeignKey(cmd.Parameters[1], "AssociationId", nameof(SRCategoryAttribute), m.Association, modelSet, idSet);
			BindValue(cmd.Parameters[2], "Criteria", typeof(EavConditionCriteria?), m.Criteria);
			BindValue(cmd.Parameters[3], "IncludeDescendants", typeof(bool), m.IncludeDescendants);
			BindSyncId(cmd.Parameters[4], m.Id);
			BindSyncStatus(cmd.Parameters[5], m);
		}
	}
}
