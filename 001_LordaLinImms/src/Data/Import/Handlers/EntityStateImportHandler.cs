/*
 * Writes state rows of seven DTO kinds into the single EntityState table, telling them apart
 * through DTYPE. The insert and update commands share one positional list of 13 parameters, which
 * BindParameters fills by index. The EntityState_DTO branch binds the key, the sync fields and the
 * common columns, and sets the two required-state columns to null. Later branches then overwrite
 * the discriminator and, for SRState_MDTO, those two columns.
 */
using System.Data.Common;
using System.Linq;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Imports rows into the 'EntityState' table by binding IClassCode implementations.
/// </summary>
internal sealed class EntityStateImportHandler : SyncIdImportHandler {

	/// <inheritdoc/>
	internal EntityStateImportHandler () : base ("EntityState", typeof (AssetState_DTO), typeof (DeviceState_DTO), typeof (EntityState_DTO), typeof (InvoiceState_DTO), typeof (SRState_DTO), typeof (SRState_MDTO), typeof (WTState_DTO)) { }

	/// <inheritdoc/>
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory ();
		// INSERT OR REPLACE replaces a conflicting row instead of failing. Columns follow the
		// order of parameters @0 to @12.
		cmd.CommandText = "INSERT OR REPLACE INTO EntityState (\"Id\", \"SyncId\", \"SyncStatus\", \"Color\", \"Description\", \"Name\", \"Order\", \"RequiresReason\", \"DTYPE\", \"RequiredPmTaskStates\", \"RequiredWtStateIds\", \"LastModified\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
		CreateCommandParameters (cmd);
		return cmd;
	}

	/// <inheritdoc/>
	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory ();
		// The update writes only when at least one of columns @1 to @12 differs from its new
		// value. EXCEPT treats NULLs as equal, so unchanged nulls do not trigger a write.
		cmd.CommandText = "UPDATE OR REPLACE EntityState SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Color\" = @3, \"Description\" = @4, \"Name\" = @5, \"Order\" = @6, \"RequiresReason\" = @7, \"DTYPE\" = @8, \"RequiredPmTaskStates\" = @9, \"RequiredWtStateIds\" = @10, \"LastModified\" = @11, \"Uuid\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Color\", \"Description\", \"Name\", \"Order\", \"RequiresReason\", \"DTYPE\", \"RequiredPmTaskStates\", \"RequiredWtStateIds\", \"LastModified\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
		CreateCommandParameters (cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd) {
		var id = cmd.CreateParameter ();
		id.ParameterName = "@0";
		id.Direction = System.Data.ParameterDirection.Input;
		id.DbType = System.Data.DbType.Int64;
		id.IsNullable = false;
		cmd.Parameters.Add (id);
		var syncId = cmd.CreateParameter ();
		syncId.ParameterName = "@1";
		syncId.Direction = System.Data.ParameterDirection.Input;
		syncId.DbType = System.Data.DbType.Int64;
		syncId.IsNullable = true;
		cmd.Parameters.Add (syncId);
		var syncStatus = cmd.CreateParameter ();
		syncStatus.ParameterName = "@2";
		syncStatus.Direction = System.Data.ParameterDirection.Input;
		syncStatus.DbType = System.Data.DbType.Int32;
		syncStatus.IsNullable = false;
		cmd.Parameters.Add (syncStatus);
		var prop_Color = cmd.CreateParameter ();
		prop_Color.ParameterName = "@3";
		prop_Color.Direction = System.Data.ParameterDirection.Input;
		prop_Color.DbType = System.Data.DbType.Int32;
		// Color and RequiresReason are non-nullable here, alongside Id, SyncStatus and the
		// discriminator.
		prop_Color.IsNullable = false;
		cmd.Parameters.Add (prop_Color);
		var prop_Description = cmd.CreateParameter ();
		prop_Description.ParameterName = "@4";
		prop_Description.Direction = System.Data.ParameterDirection.Input;
		prop_Description.IsNullable = true;
		cmd.Parameters.Add (prop_Description);
		var prop_Name = cmd.CreateParameter ();
		prop_Name.ParameterName = "@5";
		prop_Name.Direction = System.Data.ParameterDirection.Input;
		prop_Name.IsNullable = true;
		cmd.Parameters.Add (prop_Name);
		var prop_Order = cmd.CreateParameter ();
		prop_Order.ParameterName = "@6";
		prop_Order.Direction = System.Data.ParameterDirection.Input;
		prop_Order.DbType = System.Data.DbType.Int32;
		prop_Order.IsNullable = true;
		cmd.Parameters.Add (prop_Order);
		var prop_RequiresReason = cmd.CreateParameter ();
		prop_RequiresReason.ParameterName = "@7";
		prop_RequiresReason.Direction = System.Data.ParameterDirection.Input;
		prop_RequiresReason.DbType = System.Data.DbType.Boolean;
		prop_RequiresReason.IsNullable = false;
		cmd.Parameters.Add (prop_RequiresReason);
		var discriminator = cmd.CreateParameter ();
		discriminator.ParameterName = "@8";
		discriminator.Direction = System.Data.ParameterDirection.Input;
		discriminator.IsNullable = false;
		cmd.Parameters.Add (discriminator);
		var prop_RequiredPMTaskStates = cmd.CreateParameter ();
		prop_RequiredPMTaskStates.ParameterName = "@9";
		prop_RequiredPMTaskStates.Direction = System.Data.ParameterDirection.Input;
		prop_RequiredPMTaskStates.IsNullable = true;
		cmd.Parameters.Add (prop_RequiredPMTaskStates);
		var prop_RequiredWTStates = cmd.CreateParameter ();
		prop_RequiredWTStates.ParameterName = "@10";
		prop_RequiredWTStates.Direction = System.Data.ParameterDirection.Input;
		prop_RequiredWTStates.IsNullable = true;
		cmd.Parameters.Add (prop_RequiredWTStates);
		var prop_LastModified = cmd.CreateParameter ();
		prop_LastModified.ParameterName = "@11";
		prop_LastModified.Direction = System.Data.ParameterDirection.Input;
		prop_LastModified.DbType = System.Data.DbType.DateTime;
		prop_LastModified.IsNullable = true;
		cmd.Parameters.Add (prop_LastModified);
		var prop_Uuid = cmd.CreateParameter ();
		prop_Uuid.ParameterName = "@12";
		prop_Uuid.Direction = System.Data.ParameterDirection.Input;
		prop_Uuid.IsNullable = true;
		cmd.Parameters.Add (prop_Uuid);
	}

	/// <inheritdoc/>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
		if (model is EntityState_DTO instance_EntityState_DTO) {
			// @0 gets the caller's local id, while the DTO's own Id is stored as SyncId in @1.
			BindId (cmd.Parameters[0], id);
			BindSyncId (cmd.Parameters[1], instance_EntityState_DTO.Id);
			BindSyncStatus (cmd.Parameters[2], instance_EntityState_DTO);
			BindValue (cmd.Parameters[3], "Color", typeof (int), instance_EntityState_DTO.Color);
			BindValue (cmd.Parameters[4], "Description", typeof (string), instance_EntityState_DTO.Description);
			BindValue (cmd.Parameters[5], "Name", typeof (string), instance_EntityState_DTO.Name);
			BindValue (cmd.Parameters[6], "Order", typeof (int?), instance_EntityState_DTO.Order);
			BindValue (cmd.Parameters[7], "RequiresReason", typeof (bool), instance_EntityState_DTO.RequiresReason);
			BindDiscriminator (cmd.Parameters[8], "EntityState");
			// @9 and @10 are set to null here so that only SRState_MDTO rows carry them.
			BindValue (cmd.Parameters[9], "RequiredPmTaskStates", typeof (string), null);
			BindValue (cmd.Parameters[10], "RequiredWtStateIds", typeof (object), null);
			BindValue (cmd.Parameters[11], "LastModified", typeof (DateTime?), instance_EntityState_DTO.LastModified);
			BindValue (cmd.Parameters[12], "Uuid", typeof (string), instance_EntityState_DTO.Uuid);
		}
		// These are independent ifs, so a matching subtype branch overwrites the "EntityState"
		// discriminator set above.
		if (model is AssetState_DTO) {
			BindDiscriminator (cmd.Parameters[8], "AssetState");
		}
		if (model is DeviceState_DTO) {
			BindDiscriminator (cmd.Parameters[8], "DeviceState");
		}
		if (model is InvoiceState_DTO) {
			BindDiscriminator (cmd.Parameters[8], "InvoiceState");
		}
		if (model is SRState_DTO) {
			BindDiscriminator (cmd.Parameters[8], "SRState");
		}
		if (model is WTState_DTO) {
			BindDiscriminator (cmd.Parameters[8], "WTState");
		}
		// SRState_MDTO rows get the same DTYPE as SRState_DTO rows, plus the two required-state
		// columns.
		if (model is SRState_MDTO instance_SRState_MDTO) {
			BindDiscriminator (cmd.Parameters[8], "SRState");
			BindValue (cmd.Parameters[9], "RequiredPmTaskStates", typeof (string), instance_SRState_MDTO.RequiredPMTaskStates);
			// A null list makes the ?. comparison false, and so does an empty list; in both cases
			// @10 is not rebound here. Otherwise the states' Ids are joined with '|'. Example:
			// states with Id 4 and 9 give "4|9".
			if (instance_SRState_MDTO.RequiredWTStates?.Count > 0) {
				BindValue (cmd.Parameters[10], "RequiredWtStateIds", typeof (string), string.Join ("|", instance_SRState_MDTO.RequiredWTStates.Select (it => it.Id)));
			}
		}
	}
}
