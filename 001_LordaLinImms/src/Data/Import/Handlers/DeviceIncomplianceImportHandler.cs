/*
 * Writes device incompliance records, including the field-formula variant, into the single
 * DeviceIncompliance table, where the DTYPE column tells the two apart. Both the insert and the
 * update use SQLite's OR REPLACE conflict clause. Both also get the same ten positional
 * parameters, which BindParameters fills by index.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for device incompliance records.
/// </summary>
internal sealed class DeviceIncomplianceImportHandler : SyncIdImportHandler
{
	internal DeviceIncomplianceImportHandler() : base("DeviceIncompliance", 
		typeof(DeviceFieldFormulaIncompliance_DTO), typeof(DeviceIncompliance_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// With OR REPLACE, a row that conflicts on a uniqueness constraint, such as an existing
		// Id, is deleted and replaced by this one instead of raising an error.
		cmd.CommandText = 
			"INSERT OR REPLACE INTO DeviceIncompliance ("
			+ "\"Id\", \"DeviceId\", \"Message\", \"Type\", \"Updated\", \"DTYPE\", \"Fields\", \"Tokens\", " 
			+ "\"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// As with the Device update, the EXISTS and EXCEPT test skips a row whose stored values
		// already equal the new ones, with NULLs counted as equal. OR REPLACE removes any other
		// row that the new values would conflict with.
		cmd.CommandText = 
			$"UPDATE OR REPLACE DeviceIncompliance SET \"DeviceId\" = @1, \"Message\" = @2, "
			+ $"\"Type\" = @3, \"Updated\" = @4, \"DTYPE\" = @5, \"Fields\" = @6, \"Tokens\" = @7, "
			+ $"\"SyncId\" = @8, \"SyncStatus\" = @9 WHERE Id = @0"
			+ $" AND EXISTS (SELECT \"DeviceId\", \"Message\", \"Type\", \"Updated\", \"DTYPE\", "
			+ $"\"Fields\", \"Tokens\", \"SyncId\", \"SyncStatus\""
			+ $" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var pId = cmd.CreateParameter();	// @0
		pId.ParameterName = "@0";
		pId.Direction	  = ParameterDirection.Input;
		pId.DbType		  = DbType.Int64;
		pId.IsNullable	  = false;
		cmd.Parameters.Add(pId);

		var pDeviceId = cmd.CreateParameter();	// @1
		pDeviceId.ParameterName = "@1";
		pDeviceId.Direction		= ParameterDirection.Input;
		pDeviceId.DbType		= DbType.Int64;
		pDeviceId.IsNullable	= true;
		cmd.Parameters.Add(pDeviceId);

		var pMessage = cmd.CreateParameter();	// @2
		pMessage.ParameterName = "@2";
		pMessage.Direction	   = ParameterDirection.Input;
		pMessage.IsNullable	   = true;
		cmd.Parameters.Add(pMessage);

		var pType = cmd.CreateParameter();	// @3
		pType.ParameterName = "@3";
		pType.Direction		= ParameterDirection.Input;
		pType.IsNullable	= false;
		cmd.Parameters.Add(pType);

		var pUpdated = cmd.CreateParameter();	// @4
		pUpdated.ParameterName = "@4";
		pUpdated.Direction	   = ParameterDirection.Input;
		pUpdated.DbType		   = DbType.DateTime;
		pUpdated.IsNullable	   = true;
		cmd.Parameters.Add(pUpdated);

		var pDTYPE = cmd.CreateParameter();	// @5
		pDTYPE.ParameterName = "@5";
		pDTYPE.Direction	 = ParameterDirection.Input;
		pDTYPE.IsNullable	 = false;
		cmd.Parameters.Add(pDTYPE);

		var pFields = cmd.CreateParameter();	// @6
		pFields.ParameterName = "@6";
		pFields.Direction	  = ParameterDirection.Input;
		pFields.IsNullable	  = true;
		cmd.Parameters.Add(pFields);

		var pTokens = cmd.CreateParameter();	// @7
		pTokens.ParameterName = "@7";
		pTokens.Direction	  = ParameterDirection.Input;
		pTokens.IsNullable	  = true;
		cmd.Parameters.Add(pTokens);

		var pSyncId = cmd.CreateParameter();	// @8
		pSyncId.ParameterName = "@8";
		pSyncId.Direction	  = ParameterDirection.Input;
		pSyncId.DbType		  = DbType.Int64;
		pSyncId.IsNullable	  = true;
		cmd.Parameters.Add(pSyncId);

		var pSyncStatus = cmd.CreateParameter();	// @9
		pSyncStatus.ParameterName = "@9";
		pSyncStatus.Direction	  = ParameterDirection.Input;
		pSyncStatus.DbType		  = DbType.Int32;
		pSyncStatus.IsNullable	  = false;
		cmd.Parameters.Add(pSyncStatus);
	}

	/// <summary>
	/// The DeviceIncompliance_DTO block binds every slot, setting DTYPE to DeviceIncompliance and
	/// Fields and Tokens to null. The formula block then overwrites only slots 5 to 7, so it must
	/// stay second for a model that passes both tests to be stored as the formula variant.
	/// </summary>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet,
		IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// DataModel properties
		if (model is DeviceIncompliance_DTO dev)
		{
			BindId(cmd.Parameters[0], id);
			BindForeignKey(cmd.Parameters[1], "DeviceId", "Device",
				dev.Device, modelSet, idSet);
			BindValue(cmd.Parameters[2], nameof(DeviceIncompliance_DTO.Message), typeof(string), 
				dev.Message);
			BindValue(cmd.Parameters[3], nameof(DeviceIncompliance_DTO.Type), 
				typeof(DeviceIncomplianceType?), dev.Type);
			BindValue(cmd.Parameters[4], nameof(DeviceIncompliance_DTO.Updated), typeof(DateTime?),
				dev.Updated);
			BindDiscriminator(cmd.Parameters[5], "DeviceIncompliance");
			BindValue(cmd.Parameters[6], nameof(DeviceFieldFormulaIncompliance_DTO.Fields),
				typeof(string), null);
			BindValue(cmd.Parameters[7], nameof(DeviceFieldFormulaIncompliance_DTO.Tokens),
				typeof(string), null);
			// SyncId is the model's own Id, while @0 holds the local id argument.
			BindSyncId(cmd.Parameters[8], dev.Id);
			BindSyncStatus(cmd.Parameters[9], dev);
		}
		// A formula model that is not also a DeviceIncompliance_DTO gets only these three slots
		// bound here.
		if (model is DeviceFieldFormulaIncompliance_DTO formula)
		{
			BindDiscriminator(cmd.Parameters[5], "DeviceFieldFormulaIncompliance");
			BindValue(cmd.Parameters[6], nameof(DeviceFieldFormulaIncompliance_DTO.Fields),
				typeof(string), formula.Fields);
			BindValue(cmd.Parameters[7], nameof(DeviceFieldFormulaIncompliance_DTO.Tokens),
				typeof(string), formula.Tokens);
		}
	}
}
