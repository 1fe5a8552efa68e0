/*
 * Writes SRCategoryDeviceType rows, each linking an EntityCategory (CategoryId) to a DeviceType
 * (DeviceTypeId) with an Enforcement value. A replacing insert and a change-only update share six
 * positional parameters, @0–@5, which BindParameters fills by index from a
 * SRCategoryDeviceType_DTO.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// API import handler for <see cref="SRCategoryDeviceType"/>.
/// </summary>
internal sealed class SRCategoryDeviceTypeImportHandler() : SyncIdImportHandler(
	nameof(SRCategoryDeviceType),
	typeof(SRCategoryDeviceType_DTO))
{
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO SRCategoryDeviceType (\"Id\", \"CategoryId\", \"DeviceTypeId\", \"Enforcement\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Matches by Id = @0 and writes only when one of the five columns differs from @1–@5.
		// EXCEPT treats NULL on both sides as equal, so a CategoryId that is NULL both in the row
		// and in @1 is not a change.
		cmd.CommandText = "UPDATE OR REPLACE SRCategoryDeviceType SET \"CategoryId\" = @1, \"DeviceTypeId\" = @2, \"Enforcement\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"CategoryId\", \"DeviceTypeId\", \"Enforcement\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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

		// Enforcement (@3) has no DbType, so its type comes from the provider and from what
		// BindValue assigns.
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
	/// Binds one DTO by index and leaves the parameters alone for any other model. The order
	/// matches CreateCommandParameters, so index 3 must stay Enforcement and index 4 SyncId.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		if (model is SRCategoryDeviceType_DTO m)
		{
			BindId(cmd.Parameters[0], id);
			BindForeignKey(cmd.Parameters[1], "CategoryId", nameof(EntityCategory), m.Category, modelSet, idSet);
			BindForeignKey(cmd.Parameters[2], "DeviceTypeId", nameof(DeviceType), m.DeviceType, modelSet, idSet);
			// Enforcement is passed with its declared nullable enum type, which BindValue receives
			// even when the value is null.
			BindValue(cmd.Parameters[3], "Enforcement", typeof(SRCategoryDeviceTypeEnforcement?), m.Enforcement);
			BindSyncId(cmd.Parameters[4], m.Id);
			BindSyncStatus(cmd.Parameters[5], m);
		}
	}
}
