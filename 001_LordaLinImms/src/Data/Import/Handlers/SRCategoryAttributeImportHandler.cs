/*
 * Writes SRCategoryAttribute rows from SRCategoryAttribute_DTO objects using SQLite-style
 * commands. The base handler gets the table name and two DTO types. This class supplies a
 * replacing insert and a change-only update that share one list of fifteen positional parameters,
 * which BindParameters fills from a DTO. Parameter order ties the three methods together: @0 is
 * the row id and @1–@14 follow the column order of both SQL strings. A new column therefore has to
 * go into the insert, the update, CreateCommandParameters and BindParameters at the same position.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryAttribute"/>.
/// </summary>
internal sealed class SRCategoryAttributeImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryAttribute),
	typeof(SRCategoryAttribute_DTO),
	typeof(SRCategoryAttribute_MDTO))
{
	/// <summary>
	/// OR REPLACE means that a row clashing on the primary key or another unique constraint
	/// replaces the existing row instead of failing the insert.
	/// </summary>
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryAttribute (\"Id\", \"CategoryId\", \"ContractId\", \"SymptomConditionId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"InstanceCountMax\", \"LastModified\", \"Uuid\", \"Formula\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryAttribute SET \"CategoryId\" = @1, \"ContractId\" = @2, \"SymptomConditionId\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5, \"AttributeId\" = @6, \"Behavior\" = @7, \"ChoiceDefaultValueId\" = @8, \"DefaultFileId\" = @9, \"DefaultValue\" = @10, \"InstanceCountMax\" = @11, \"LastModified\" = @12, \"Uuid\" = @13, \"Formula\" = @14 WHERE Id = @0 AND EXISTS (SELECT \"CategoryId\", \"ContractId\", \"SymptomConditionId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Behavior\", \"ChoiceDefaultValueId\", \"DefaultFileId\", \"DefaultValue\", \"InstanceCountMax\", \"LastModified\", \"Uuid\", \"Formula\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14)";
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
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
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
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@5";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = false;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@6";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		// Behavior gets no DbType, like DefaultValue, Uuid and Formula below, so its type is left
		// to the provider and to what BindValue assigns.
		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@7";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@8";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@9";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int64;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@10";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@11";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.Int32;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@12";
		parameter.Direction = ParameterDirection.Input;
		parameter.DbType = DbType.DateTime;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@13";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);

		parameter = cmd.CreateParameter();
		parameter.ParameterName = "@14";
		parameter.Direction = ParameterDirection.Input;
		parameter.IsNullable = true;
		cmd.Parameters.Add(parameter);
	}

	/// <summary>
	/// Binds one DTO by index and does nothing for any other model type. The caller's id fills the
	/// Id column, while the DTO's own Id goes to SyncId, so the two identifiers are kept apart.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryAttribute_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			// Each foreign key is given its column, the referenced table's name and the related
			// DTO, so the base class can resolve it through modelSet and idSet.
			BindForeignKey(cmd.Parameters[1], "CategoryId", nameof(EntityCategory), m.Category, modelSet, idSet);
			BindForeignKey(cmd.Parameters[2], "ContractId", nameof(Contract), m.Contract, modelSet, idSet);
			BindForeignKey(cmd.Parameters[3], "SymptomConditionId", nameof(SRCategoryAttributeSymptomCondition), m.SymptomCondition, modelSet, idSet);
			BindSyncId(cmd.Parameters[4], m.Id);
			BindSyncStatus(cmd.Parameters[5], m);
			BindForeignKey(cmd.Parameters[6], "AttributeId", nameof(EavAttribute), m.Attribute, modelSet, idSet);
			// The declared type is passed separately because a boxed null value carries no type of
			// its own.
			BindValue(cmd.Parameters[7], "Behavior", typeof(FieldBehavior?), m.Behavior);
			BindForeignKey(cmd.Parameters[8], "ChoiceDefaultValueId", nameof(AttributeChoice), m.ChoiceDefaultValue, modelSet, idSet);
			BindForeignKey(cmd.Parameters[9], "DefaultFileId", nameof(FileMetaData), m.DefaultFile, modelSet, idSet);
			BindValue(cmd.Parameters[10], "DefaultValue", typeof(string), m.DefaultValue);
			BindValue(cmd.Parameters[11], "InstanceCountMax", typeof(int?), m.InstanceCountMax);
			BindValue(cmd.Parameters[12], "LastModified", typeof(DateTime?), m.LastModified);
			BindValue(cmd.Parameters[13], "Uuid", typeof(string), m.Uuid);
			BindValue(cmd.Parameters[14], "Formula", typeof(string), m.Formula);
		}
	}
}
