/*
 * Writes category rows of four DTO kinds into the single EntityCategory table, telling them apart
 * through the DTYPE column. CreateInsertCommand and CreateUpdateCommand build SQLite commands that
 * share one positional parameter list from CreateCommandParameters. BindParameters fills that list
 * by index for each model. The EntityCategory_DTO branch binds the key, the sync fields and the
 * shared columns, and sets every subtype column to null. Later branches then overwrite the
 * discriminator and their own columns. The parameter order in both SQL strings, in
 * CreateCommandParameters and in BindParameters must stay aligned.
 */
using System.Data.Common;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Imports rows into the 'EntityCategory' table by binding IClassCode implementations.
/// </summary>
internal sealed class EntityCategoryImportHandler : SyncIdImportHandler {

	/// <inheritdoc/>
	internal EntityCategoryImportHandler () : base ("EntityCategory", typeof (AssetCategory_DTO), typeof (DrawingCategory_DTO), typeof (EntityCategory_DTO), typeof (SRCategory_DTO)) { }

	/// <inheritdoc/>
	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
		// The factory supplies the command; the SQL text and all 26 parameters are set on it here,
		// so callers only have to bind values before executing.
		var cmd = dbCommandFactory ();
		// With SQLite's INSERT OR REPLACE, an insert that hits a uniqueness conflict replaces the
		// conflicting row instead of failing. Columns are listed in the same order as parameters
		// @0 to @25.
		cmd.CommandText = "INSERT OR REPLACE INTO EntityCategory (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"MachineId\", \"Type\", \"CreatedManually\", \"Order\", \"PermissionId\", \"SRCategory_Type\", \"BillingType\", \"EstimateColumnOffset\", \"EstimateFieldName\", \"EstimateLookupType\", \"EstimateRowOffset\", \"EstimateType\", \"EstimateWorksheetName\", \"EnforceBudgetFunding\", \"RequireBudget\", \"IncludeMetrics\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25)";
		CreateCommandParameters (cmd);
		return cmd;
	}

	/// <inheritdoc/>
	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory ();
		// The EXISTS ... EXCEPT clause skips rows whose values would not change. The subquery
		// compares the row's current values for @1 to @25 (Id excluded) with the new ones, and
		// EXCEPT yields a row only if at least one differs. EXCEPT treats two NULLs as equal, so a
		// NULL column rebound to NULL counts as unchanged, which a plain = test would not.
		// Example: if only Name changes, the old tuple survives the EXCEPT and the row is updated;
		// if every value matches, nothing survives and no write happens.
		cmd.CommandText = "UPDATE OR REPLACE EntityCategory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"Name\" = @6, \"Updated\" = @7, \"UpdatedById\" = @8, \"DTYPE\" = @9, \"MachineId\" = @10, \"Type\" = @11, \"CreatedManually\" = @12, \"Order\" = @13, \"PermissionId\" = @14, \"SRCategory_Type\" = @15, \"BillingType\" = @16, \"EstimateColumnOffset\" = @17, \"EstimateFieldName\" = @18, \"EstimateLookupType\" = @19, \"EstimateRowOffset\" = @20, \"EstimateType\" = @21, \"EstimateWorksheetName\" = @22, \"EnforceBudgetFunding\" = @23, \"RequireBudget\" = @24, \"IncludeMetrics\" = @25 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"MachineId\", \"Type\", \"CreatedManually\", \"Order\", \"PermissionId\", \"SRCategory_Type\", \"BillingType\", \"EstimateColumnOffset\", \"EstimateFieldName\", \"EstimateLookupType\", \"EstimateRowOffset\", \"EstimateType\", \"EstimateWorksheetName\", \"EnforceBudgetFunding\", \"RequireBudget\", \"IncludeMetrics\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25)";
		// The update reuses the insert's parameter list, so @0 serves as the WHERE key here.
		CreateCommandParameters (cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd) {
		var id = cmd.CreateParameter ();
		id.ParameterName = "@0";
		id.Direction = System.Data.ParameterDirection.Input;
		id.DbType = System.Data.DbType.Int64;
		// Id, SyncStatus (@2) and the discriminator (@9) are the only parameters marked
		// non-nullable. Every other column may be null, because each DTO kind fills only its own
		// columns.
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
		var created = cmd.CreateParameter ();
		created.ParameterName = "@3";
		created.Direction = System.Data.ParameterDirection.Input;
		created.DbType = System.Data.DbType.DateTime;
		created.IsNullable = true;
		cmd.Parameters.Add (created);
		var createdById = cmd.CreateParameter ();
		createdById.ParameterName = "@4";
		createdById.Direction = System.Data.ParameterDirection.Input;
		createdById.DbType = System.Data.DbType.Int64;
		createdById.IsNullable = true;
		cmd.Parameters.Add (createdById);
		// No DbType is set for the text, enum and discriminator parameters, so the provider infers
		// their type from the value bound later.
		var description = cmd.CreateParameter ();
		description.ParameterName = "@5";
		description.Direction = System.Data.ParameterDirection.Input;
		description.IsNullable = true;
		cmd.Parameters.Add (description);
		var name = cmd.CreateParameter ();
		name.ParameterName = "@6";
		name.Direction = System.Data.ParameterDirection.Input;
		name.IsNullable = true;
		cmd.Parameters.Add (name);
		var updated = cmd.CreateParameter ();
		updated.ParameterName = "@7";
		updated.Direction = System.Data.ParameterDirection.Input;
		updated.DbType = System.Data.DbType.DateTime;
		updated.IsNullable = true;
		cmd.Parameters.Add (updated);
		var updatedById = cmd.CreateParameter ();
		updatedById.ParameterName = "@8";
		updatedById.Direction = System.Data.ParameterDirection.Input;
		updatedById.DbType = System.Data.DbType.Int64;
		updatedById.IsNullable = true;
		cmd.Parameters.Add (updatedById);
		// @9 feeds the DTYPE column, which records which DTO kind a row came from.
		var discriminator = cmd.CreateParameter ();
		discriminator.ParameterName = "@9";
		discriminator.Direction = System.Data.ParameterDirection.Input;
		discriminator.IsNullable = false;
		cmd.Parameters.Add (discriminator);
		var prop_MachineId = cmd.CreateParameter ();
		prop_MachineId.ParameterName = "@10";
		prop_MachineId.Direction = System.Data.ParameterDirection.Input;
		prop_MachineId.DbType = System.Data.DbType.Int64;
		prop_MachineId.IsNullable = true;
		cmd.Parameters.Add (prop_MachineId);
		// @11 (Type) receives AssetCategory's Type, while @15 (SRCategory_Type) receives
		// SRCategory's Type. The two DTO properties share a name but go to separate columns.
		var prop_Type = cmd.CreateParameter ();
		prop_Type.ParameterName = "@11";
		prop_Type.Direction = System.Data.ParameterDirection.Input;
		prop_Type.IsNullable = true;
		cmd.Parameters.Add (prop_Type);
		var prop_CreatedManually = cmd.CreateParameter ();
		prop_CreatedManually.ParameterName = "@12";
		prop_CreatedManually.Direction = System.Data.ParameterDirection.Input;
		prop_CreatedManually.DbType = System.Data.DbType.Boolean;
		prop_CreatedManually.IsNullable = true;
		cmd.Parameters.Add (prop_CreatedManually);
		var prop_Order = cmd.CreateParameter ();
		prop_Order.ParameterName = "@13";
		prop_Order.Direction = System.Data.ParameterDirection.Input;
		prop_Order.DbType = System.Data.DbType.Int32;
		prop_Order.IsNullable = true;
		cmd.Parameters.Add (prop_Order);
		var prop_PermissionId = cmd.CreateParameter ();
		prop_PermissionId.ParameterName = "@14";
		prop_PermissionId.Direction = System.Data.ParameterDirection.Input;
		prop_PermissionId.DbType = System.Data.DbType.Int64;
		prop_PermissionId.IsNullable = true;
		cmd.Parameters.Add (prop_PermissionId);
		var prop_SRCategory_Type = cmd.CreateParameter ();
		prop_SRCategory_Type.ParameterName = "@15";
		prop_SRCategory_Type.Direction = System.Data.ParameterDirection.Input;
		prop_SRCategory_Type.IsNullable = true;
		cmd.Parameters.Add (prop_SRCategory_Type);
		var prop_BillingType = cmd.CreateParameter ();
		prop_BillingType.ParameterName = "@16";
		prop_BillingType.Direction = System.Data.ParameterDirection.Input;
		prop_BillingType.IsNullable = true;
		cmd.Parameters.Add (prop_BillingType);
		var prop_EstimateColumnOffset = cmd.CreateParameter ();
		prop_EstimateColumnOffset.ParameterName = "@17";
		prop_EstimateColumnOffset.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateColumnOffset.DbType = System.Data.DbType.Int32;
		prop_EstimateColumnOffset.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateColumnOffset);
		var prop_EstimateFieldName = cmd.CreateParameter ();
		prop_EstimateFieldName.ParameterName = "@18";
		prop_EstimateFieldName.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateFieldName.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateFieldName);
		var prop_EstimateLookupType = cmd.CreateParameter ();
		prop_EstimateLookupType.ParameterName = "@19";
		prop_EstimateLookupType.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateLookupType.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateLookupType);
		var prop_EstimateRowOffset = cmd.CreateParameter ();
		prop_EstimateRowOffset.ParameterName = "@20";
		prop_EstimateRowOffset.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateRowOffset.DbType = System.Data.DbType.Int32;
		prop_EstimateRowOffset.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateRowOffset);
		var prop_EstimateType = cmd.CreateParameter ();
		prop_EstimateType.ParameterName = "@21";
		prop_EstimateType.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateType.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateType);
		var prop_EstimateWorksheetName = cmd.CreateParameter ();
		prop_EstimateWorksheetName.ParameterName = "@22";
		prop_EstimateWorksheetName.Direction = System.Data.ParameterDirection.Input;
		prop_EstimateWorksheetName.IsNullable = true;
		cmd.Parameters.Add (prop_EstimateWorksheetName);
		var prop_EnforceBudgetFunding = cmd.CreateParameter ();
		prop_EnforceBudgetFunding.ParameterName = "@23";
		prop_EnforceBudgetFunding.Direction = System.Data.ParameterDirection.Input;
		prop_EnforceBudgetFunding.DbType = System.Data.DbType.Boolean;
		prop_EnforceBudgetFunding.IsNullable = true;
		cmd.Parameters.Add (prop_EnforceBudgetFunding);
		var prop_RequireBudget = cmd.CreateParameter ();
		prop_RequireBudget.ParameterName = "@24";
		prop_RequireBudget.Direction = System.Data.ParameterDirection.Input;
		prop_RequireBudget.DbType = System.Data.DbType.Boolean;
		prop_RequireBudget.IsNullable = true;
		cmd.Parameters.Add (prop_RequireBudget);
		var prop_IncludeMetrics = cmd.CreateParameter ();
		prop_IncludeMetrics.ParameterName = "@25";
		prop_IncludeMetrics.Direction = System.Data.ParameterDirection.Input;
		prop_IncludeMetrics.DbType = System.Data.DbType.Boolean;
		prop_IncludeMetrics.IsNullable = true;
		cmd.Parameters.Add (prop_IncludeMetrics);
	}

	/// <inheritdoc/>
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
		// This branch binds the key, the sync fields and the common columns. It also binds every
		// subtype-only column to null, so a column that the model's kind does not own is written
		// as null rather than keeping whatever value the parameter held from an earlier bind.
		if (model is EntityCategory_DTO instance_EntityCategory_DTO) {
			// @0 gets the local row id passed in by the caller, while the DTO's own Id is stored
			// as SyncId in @1.
			BindId (cmd.Parameters[0], id);
			BindSyncId (cmd.Parameters[1], instance_EntityCategory_DTO.Id);
			BindSyncStatus (cmd.Parameters[2], instance_EntityCategory_DTO);
			BindValue (cmd.Parameters[3], "Created", typeof (DateTime?), instance_EntityCategory_DTO.Created);
			// Reference columns go through BindForeignKey, which is given the referenced table
			// name and the model and id maps rather than a plain value.
			BindForeignKey (cmd.Parameters[4], "CreatedById", "Person", instance_EntityCategory_DTO.CreatedBy, modelSet, idSet);
			BindValue (cmd.Parameters[5], "Description", typeof (string), instance_EntityCategory_DTO.Description);
			BindValue (cmd.Parameters[6], "Name", typeof (string), instance_EntityCategory_DTO.Name);
			BindValue (cmd.Parameters[7], "Updated", typeof (DateTime?), instance_EntityCategory_DTO.Updated);
			BindForeignKey (cmd.Parameters[8], "UpdatedById", "Person", instance_EntityCategory_DTO.UpdatedBy, modelSet, idSet);
			// This is the default discriminator; a later matching branch overwrites it.
			BindDiscriminator (cmd.Parameters[9], "EntityCategory");
			BindValue (cmd.Parameters[10], "MachineId", typeof (long?), null);
			BindValue (cmd.Parameters[11], "Type", typeof (AssetClass?), null);
			BindValue (cmd.Parameters[12], "CreatedManually", typeof (bool), null);
			BindValue (cmd.Parameters[13], "Order", typeof (int?), null);
			BindValue (cmd.Parameters[14], "PermissionId", typeof (long?), null);
			BindValue (cmd.Parameters[15], "SRCategory_Type", typeof (MaintenanceCategoryType?), null);
			BindValue (cmd.Parameters[16], "BillingType", typeof (SRCategoryBillingType?), null);
			BindValue (cmd.Parameters[17], "EstimateColumnOffset", typeof (int?), null);
			BindValue (cmd.Parameters[18], "EstimateFieldName", typeof (string), null);
			BindValue (cmd.Parameters[19], "EstimateLookupType", typeof (SREstimateLookupType?), null);
			BindValue (cmd.Parameters[20], "EstimateRowOffset", typeof (int?), null);
			BindValue (cmd.Parameters[21], "EstimateType", typeof (SREstimateType?), null);
			BindValue (cmd.Parameters[22], "EstimateWorksheetName", typeof (string), null);
			BindValue (cmd.Parameters[23], "EnforceBudgetFunding", typeof (bool), null);
			BindValue (cmd.Parameters[24], "RequireBudget", typeof (bool), null);
			BindValue (cmd.Parameters[25], "IncludeMetrics", typeof (bool), null);
		}
		// The type checks are independent ifs, not else-ifs. A model matching several of them
		// passes through each in turn, and the last match wins for any shared slot. The subtype
		// branches set only the discriminator and their own columns. Id, the sync fields and the
		// common columns are bound only by the EntityCategory_DTO branch above.
		if (model is AssetCategory_DTO instance_AssetCategory_DTO) {
			BindDiscriminator (cmd.Parameters[9], "AssetCategory");
			// MachineId is a foreign key into EntityStateMachine, bound from the DTO's Machine
			// reference.
			BindForeignKey (cmd.Parameters[10], "MachineId", "EntityStateMachine", instance_AssetCategory_DTO.Machine, modelSet, idSet);
			BindValue (cmd.Parameters[11], "Type", typeof (AssetClass?), instance_AssetCategory_DTO.Type);
		}
		// DrawingCategory has no columns of its own, so only DTYPE changes.
		if (model is DrawingCategory_DTO) {
			BindDiscriminator (cmd.Parameters[9], "DrawingCategory");
		}
		// This branch fills slots 12 to 25, which the base branch left null. The DTO's Type goes
		// to SRCategory_Type (@15), not to Type (@11).
		if (model is SRCategory_DTO instance_SRCategory_DTO) {
			BindDiscriminator (cmd.Parameters[9], "SRCategory");
			BindValue (cmd.Parameters[12], "CreatedManually", typeof (bool), instance_SRCategory_DTO.CreatedManually);
			BindValue (cmd.Parameters[13], "Order", typeof (int?), instance_SRCategory_DTO.Order);
			// PermissionId is a foreign key into the Permission table.
			BindForeignKey (cmd.Parameters[14], "PermissionId", "Permission", instance_SRCategory_DTO.Permission, modelSet, idSet);
			BindValue (cmd.Parameters[15], "SRCategory_Type", typeof (MaintenanceCategoryType?), instance_SRCategory_DTO.Type);
			BindValue (cmd.Parameters[16], "BillingType", typeof (SRCategoryBillingType?), instance_SRCategory_DTO.BillingType);
			BindValue (cmd.Parameters[17], "EstimateColumnOffset", typeof (int?), instance_SRCategory_DTO.EstimateColumnOffset);
			BindValue (cmd.Parameters[18], "EstimateFieldName", typeof (string), instance_SRCategory_DTO.EstimateFieldName);
			BindValue (cmd.Parameters[19], "EstimateLookupType", typeof (SREstimateLookupType?), instance_SRCategory_DTO.EstimateLookupType);
			BindValue (cmd.Parameters[20], "EstimateRowOffset", typeof (int?), instance_SRCategory_DTO.EstimateRowOffset);
			BindValue (cmd.Parameters[21], "EstimateType", typeof (SREstimateType?), instance_SRCategory_DTO.EstimateType);
			BindValue (cmd.Parameters[22], "EstimateWorksheetName", typeof (string), instance_SRCategory_DTO.EstimateWorksheetName);
			BindValue (cmd.Parameters[23], "EnforceBudgetFunding", typeof (bool), instance_SRCategory_DTO.EnforceBudgetFunding);
			BindValue (cmd.Parameters[24], "RequireBudget", typeof (bool), instance_SRCategory_DTO.RequireBudget);
			BindValue (cmd.Parameters[25], "IncludeMetrics", typeof (bool), instance_SRCategory_DTO.IncludeMetrics);
		}
	}
}
