/*
 * Writes SRCategoryAttributeStateBehavior rows, each tying an SRCategoryAttribute (AssociationId)
 * to an EntityState (StateId) with a Behavior value and a LastModified time. It follows the same
 * scheme as the other handlers here. A replacing insert and a change-only update share seven
 * positional parameters, @0–@6, which BindParameters fills by index from a
 * SRCategoryAttributeStateBehavior_DTO.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryAttributeStateBehavior"/>.
/// </summary>
internal sealed class SRCategoryAttributeStateBehaviorImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryAttributeStateBehavior),
	typeof(SRCategoryAttributeStateBehavior_DTO))
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryAttributeStateBehavior (\"Id\", \"SyncId\", \"SyncStatus\", \"Behavior\", \"AssociationId\", \"StateId\", \"LastModified\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Matches the row by Id = @0 and writes only if at least one of the six columns differs
		// from @1–@6 under EXCEPT, so re-importing an identical DTO leaves the row alone.
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryAttributeStateBehavior SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Behavior\" = @3, \"AssociationId\" = @4, \"StateId\" = @5, \"LastModified\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Behavior\", \"AssociationId\", \"StateId\", \"LastModified\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@2";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		// Behavior (@3) carries no DbType, so its type comes from the provider and from the value
		// BindValue assigns.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@3";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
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
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@6";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}

	/// <summary>
	/// Indexes follow this table's column order, so SyncId is at index 1 here but at 4 in the
	/// SRCategoryAttribute handler. A binding line copied between handlers must be renumbered, or
	/// its value lands in the wrong column.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryAttributeStateBehavior_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], m.Id);
			BindSyncStatus(cmd.Parameters[2], m);
			// Behavior is passed as FieldBehavior?, the same type used for the Behavior column of
			// SRCategoryAttribute.
			BindValue(cmd.Parameters[3], "Behavior", typeof(FieldBehavior?), m.Behavior);
			BindForeignKey(cmd.Parameters[4], "AssociationId", nameof(SRCategoryAttribute), m.Association, modelSet, idSet);
			BindForeignKey(cmd.Parameters[5], "StateId", nameof(EntityState), m.State, modelSet, idSet);
			BindValue(cmd.Parameters[6], "LastModified", typeof(DateTime?), m.LastModified);
		}
	}
}
