/*
 * Writes imported device records into the SQLite Device table as a SyncIdImportHandler. The insert
 * and update commands each get the same 38 positional parameters, so BindParameters can fill
 * either statement by index. BindParameters copies a device model's scalar values, sync data and
 * foreign keys into those slots, then makes a second pass for Device_MDTO models. When a write
 * fails on the LastStateUpdateId or LastUpdateId constraint, HandleConstraintViolation detaches
 * those references from device rows that already hold them.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for device records.
/// </summary>
internal sealed class DeviceImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Registers the handler for the Device table with three model types. BindParameters itself
	/// tests only for Device_DTO and Device_MDTO.
	/// </summary>
	internal DeviceImportHandler() : base("Device", typeof(Device_DTO), typeof(Device_MDTO),
		typeof(DeviceForPowerDB_MDTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		// The factory supplies a new command, and the returned command belongs to the caller.
		var cmd = dbCommandFactory();
		// Hand-tuned from the EF Core-generated INSERT.
		cmd.CommandText =
			"INSERT INTO Device (\"Id\", \"CompositionValidationDate\", \"MarkedForPurge\", " +
			"\"ProblemSRs\", \"NotPermittedAttributesWithValues\", \"SyncId\", " +
			"\"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", " +
			"\"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", " +
			"\"Uuid\", \"AssetId\", \"BuildId\", \"Created\", \"CreatedById\", \"Criticality\", " +
			"\"CriticalityNum\", \"DisplayName\", \"LastModified\", \"LastStateUpdateId\", " +
			"\"LastUpdateId\", \"LeadTimeProfileId\", \"LeadTimeProfileContractId\", " +
			"\"LocationId\", \"ParentId\", \"StateId\", \"Tag\", \"TemplateId\", \"TypeId\", " +
			"\"Updated\", \"UpdatedById\", \"PreventCompositionValidation\", " +
			"\"AccModelViewerUrl\") " +
			"VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, " +
			"@17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, " +
			"@33, @34, @35, @36, @37)";
		// The column list and @0 to @37 must stay in the same order as the parameters added by
		// CreateCommandParameters, because BindParameters fills them by index. @0 is the local Id
		// and @37 is AccModelViewerUrl.
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		// The WHERE clause matches only when the stored values differ from the new ones. EXCEPT
		// removes the stored tuple if it equals the parameter tuple, treating two NULLs as equal,
		// so EXISTS is false and an unchanged row is left untouched with zero rows affected. For
		// example, re-importing a device whose Name alone changed passes the test, while an
		// identical re-import does not.
		var cmd = dbCommandFactory();
		// Hand-tuned from the EF Core-generated UPDATE.
		cmd.CommandText =
			"UPDATE Device SET \"CompositionValidationDate\" = @1, \"MarkedForPurge\" = @2, " +
			"\"ProblemSRs\" = @3, \"NotPermittedAttributesWithValues\" = @4, \"SyncId\" = @5, " +
			"\"SyncStatus\" = @6, \"ChildrenCount\" = @7, \"Description\" = @8, \"Disabled\" = @9, " +
			"\"FullPathName\" = @10, \"MaterializedPath_Path\" = @11, \"Name\" = @12, " +
			"\"SortFullPathName\" = @13, \"SortName\" = @14, \"Uuid\" = @15, \"AssetId\" = @16, " +
			"\"BuildId\" = @17, \"Created\" = @18, \"CreatedById\" = @19, \"Criticality\" = @20, " +
			"\"CriticalityNum\" = @21, \"DisplayName\" = @22, \"LastModified\" = @23, " +
			"\"LastStateUpdateId\" = @24, \"LastUpdateId\" = @25, \"LeadTimeProfileId\" = @26, " +
			"\"LeadTimeProfileContractId\" = @27, \"LocationId\" = @28, \"ParentId\" = @29, " +
			"\"StateId\" = @30, \"Tag\" = @31, \"TemplateId\" = @32, \"TypeId\" = @33, " +
			"\"Updated\" = @34, \"UpdatedById\" = @35, \"PreventCompositionValidation\" = @36 " +
			"WHERE Id = @0 AND EXISTS (SELECT \"CompositionValidationDate\", \"MarkedForPurge\", " +
			"\"ProblemSRs\", \"NotPermittedAttributesWithValues\", \"SyncId\", \"SyncStatus\", " +
			"\"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", " +
			"\"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\", " +
			"\"AssetId\", \"BuildId\", \"Created\", \"CreatedById\", \"Criticality\", " +
			"\"CriticalityNum\", \"DisplayName\", \"LastModified\", \"LastStateUpdateId\", " +
			"\"LastUpdateId\", \"LeadTimeProfileId\", \"LeadTimeProfileContractId\", " +
			"\"LocationId\", \"ParentId\", \"StateId\", \"Tag\", \"TemplateId\", \"TypeId\", " +
			"\"Updated\", \"UpdatedById\", \"PreventCompositionValidation\" EXCEPT SELECT @1, @2, " +
			"@3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, " +
			"@21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36)";
		// Reuses the full 38-parameter list even though this statement stops at @36, so the same
		// BindParameters indices work for both commands. As a result, an update never changes
		// AccModelViewerUrl.
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters( DbCommand cmd )
	{
		var pId = cmd.CreateParameter();	// @0
		pId.ParameterName = "@0";
		pId.Direction	  = ParameterDirection.Input;
		pId.DbType		  = DbType.Int64;
		pId.IsNullable	  = false;
		cmd.Parameters.Add(pId);

		var pCompositionValidationDate = cmd.CreateParameter();	// @1
		pCompositionValidationDate.ParameterName = "@1";
		pCompositionValidationDate.Direction	   = ParameterDirection.Input;
		pCompositionValidationDate.DbType		   = DbType.DateTime;
		pCompositionValidationDate.IsNullable	   = true;
		cmd.Parameters.Add(pCompositionValidationDate);

		var pMarkedForPurge = cmd.CreateParameter();	// @2
		pMarkedForPurge.ParameterName = "@2";
		pMarkedForPurge.Direction	   = ParameterDirection.Input;
		pMarkedForPurge.DbType		   = DbType.Boolean;
		pMarkedForPurge.IsNullable	   = false;
		cmd.Parameters.Add(pMarkedForPurge);

		var pProblemSRs = cmd.CreateParameter();	// @3
		pProblemSRs.ParameterName = "@3";
		pProblemSRs.Direction		= ParameterDirection.Input;
		pProblemSRs.DbType		= DbType.Int64;
		pProblemSRs.IsNullable	= false;
		cmd.Parameters.Add(pProblemSRs);

		// No DbType is set here because this slot receives either null or a comma-joined string.
		var pNotPermittedAttributesWithValues = cmd.CreateParameter();	// @4
		pNotPermittedAttributesWithValues.ParameterName = "@4";
		pNotPermittedAttributesWithValues.Direction	 = ParameterDirection.Input;
		pNotPermittedAttributesWithValues.IsNullable	 = true;
		cmd.Parameters.Add(pNotPermittedAttributesWithValues);

		// SyncId may be null, unlike the local Id at @0.
		var pSyncId = cmd.CreateParameter();	// @5
		pSyncId.ParameterName = "@5";
		pSyncId.Direction	  = ParameterDirection.Input;
		pSyncId.DbType		  = DbType.Int64;
		pSyncId.IsNullable	  = true;
		cmd.Parameters.Add(pSyncId);

		var pSyncStatus = cmd.CreateParameter();	// @6
		pSyncStatus.ParameterName = "@6";
		pSyncStatus.Direction	  = ParameterDirection.Input;
		pSyncStatus.DbType		  = DbType.Int32;
		pSyncStatus.IsNullable	  = false;
		cmd.Parameters.Add(pSyncStatus);

		var pChildrenCount = cmd.CreateParameter();	// @7
		pChildrenCount.ParameterName = "@7";
		pChildrenCount.Direction	  = ParameterDirection.Input;
		pChildrenCount.DbType		  = DbType.Int32;
		pChildrenCount.IsNullable	  = false;
		cmd.Parameters.Add(pChildrenCount);

		var pDesc = cmd.CreateParameter();	// @8
		pDesc.ParameterName = "@8";
		pDesc.Direction		= ParameterDirection.Input;
		pDesc.IsNullable	= true;
		cmd.Parameters.Add(pDesc);

		var pDisabled = cmd.CreateParameter();	// @9
		pDisabled.ParameterName = "@9";
		pDisabled.Direction		= ParameterDirection.Input;
		pDisabled.DbType		= DbType.Boolean;
		pDisabled.IsNullable	= false;
		cmd.Parameters.Add(pDisabled);

		var pFullPathName = cmd.CreateParameter();	// @10
		pFullPathName.ParameterName = "@10";
		pFullPathName.Direction	   = ParameterDirection.Input;
		pFullPathName.IsNullable	   = true;
		cmd.Parameters.Add(pFullPathName);

		var pMaterializedPath = cmd.CreateParameter();	// @11
		pMaterializedPath.ParameterName = "@11";
		pMaterializedPath.Direction	   = ParameterDirection.Input;
		pMaterializedPath.IsNullable	   = true;
		cmd.Parameters.Add(pMaterializedPath);

		var pName = cmd.CreateParameter();	// @12
		pName.ParameterName = "@12";
		pName.Direction		= ParameterDirection.Input;
		pName.IsNullable	= true;
		cmd.Parameters.Add(pName);

		var pSortFullPathName = cmd.CreateParameter();	// @13
		pSortFullPathName.ParameterName = "@13";
		pSortFullPathName.Direction	   = ParameterDirection.Input;
		pSortFullPathName.IsNullable	   = true;
		cmd.Parameters.Add(pSortFullPathName);

		var pSortName = cmd.CreateParameter();	// @14
		pSortName.ParameterName = "@14";
		pSortName.Direction		= ParameterDirection.Input;
		pSortName.IsNullable	= true;
		cmd.Parameters.Add(pSortName);

		var pUuid = cmd.CreateParameter();	// @15
		pUuid.ParameterName = "@15";
		pUuid.Direction		= ParameterDirection.Input;
		pUuid.IsNullable	= true;
		cmd.Parameters.Add(pUuid);

		var pAssetId = cmd.CreateParameter();	// @16
		pAssetId.ParameterName = "@16";
		pAssetId.Direction	   = ParameterDirection.Input;
		pAssetId.DbType		   = DbType.Int64;
		pAssetId.IsNullable	   = true;
		cmd.Parameters.Add(pAssetId);

		var pBuildId = cmd.CreateParameter();	// @17
		pBuildId.ParameterName = "@17";
		pBuildId.Direction	   = ParameterDirection.Input;
		pBuildId.DbType		   = DbType.Int32;
		pBuildId.IsNullable	   = false;
		cmd.Parameters.Add(pBuildId);

		var pCreated = cmd.CreateParameter();	// @18
		pCreated.ParameterName = "@18";
		pCreated.Direction	   = ParameterDirection.Input;
		pCreated.DbType		   = DbType.DateTime;
		pCreated.IsNullable	   = true;
		cmd.Parameters.Add(pCreated);

		var pCreatedById = cmd.CreateParameter(); // @19
		pCreatedById.ParameterName = "@19";
		pCreatedById.Direction	   = ParameterDirection.Input;
		pCreatedById.DbType		   = DbType.Int64;
		pCreatedById.IsNullable	   = true;
		cmd.Parameters.Add(pCreatedById);

		// Criticality is an enum, so no DbType is fixed for it here.
		var pCriticality = cmd.CreateParameter();	// @20
		pCriticality.ParameterName = "@20";
		pCriticality.Direction	   = ParameterDirection.Input;
		pCriticality.IsNullable	   = true;
		cmd.Parameters.Add(pCriticality);

		var pCritNum = cmd.CreateParameter();	// @21
		pCritNum.ParameterName = "@21";
		pCritNum.Direction	   = ParameterDirection.Input;
		pCritNum.DbType		   = DbType.Int32;
		pCritNum.IsNullable	   = true;
		cmd.Parameters.Add(pCritNum);

		var pDisplayName = cmd.CreateParameter();	// @22
		pDisplayName.ParameterName = "@22";
		pDisplayName.Direction	   = ParameterDirection.Input;
		pDisplayName.IsNullable	   = true;
		cmd.Parameters.Add(pDisplayName);

		var pLastModified = cmd.CreateParameter(); // @23
		pLastModified.ParameterName = "@23";
		pLastModified.Direction		= ParameterDirection.Input;
		pLastModified.DbType		= DbType.DateTime;
		pLastModified.IsNullable	= true;
		cmd.Parameters.Add(pLastModified);

		var pLastStateUpdateId = cmd.CreateParameter(); // @24
		pLastStateUpdateId.ParameterName = "@24";
		pLastStateUpdateId.Direction	 = ParameterDirection.Input;
		pLastStateUpdateId.DbType		 = DbType.Int64;
		pLastStateUpdateId.IsNullable	 = true;
		cmd.Parameters.Add(pLastStateUpdateId);

		var pLastUpdateId = cmd.CreateParameter();	// @25
		pLastUpdateId.ParameterName = "@25";
		pLastUpdateId.Direction		= ParameterDirection.Input;
		pLastUpdateId.DbType		= DbType.Int64;
		pLastUpdateId.IsNullable	= true;
		cmd.Parameters.Add(pLastUpdateId);

		var pLeadTimeProfileId = cmd.CreateParameter(); // @26
		pLeadTimeProfileId.ParameterName = "@26";
		pLeadTimeProfileId.Direction	 = ParameterDirection.Input;
		pLeadTimeProfileId.DbType		 = DbType.Int64;
		pLeadTimeProfileId.IsNullable	 = true;
		cmd.Parameters.Add(pLeadTimeProfileId);

		var pLeadTimeProfileContractId = cmd.CreateParameter(); // @27
		pLeadTimeProfileContractId.ParameterName = "@27";
		pLeadTimeProfileContractId.Direction	 = ParameterDirection.Input;
		pLeadTimeProfileContractId.DbType		 = DbType.Int64;
		pLeadTimeProfileContractId.IsNullable	 = true;
		cmd.Parameters.Add(pLeadTimeProfileContractId);

		var pLocationId = cmd.CreateParameter();	// @28
		pLocationId.ParameterName = "@28";
		pLocationId.Direction	  = ParameterDirection.Input;
		pLocationId.DbType		  = DbType.Int64;
		pLocationId.IsNullable	  = true;
		cmd.Parameters.Add(pLocationId);

		var pParentId = cmd.CreateParameter();	// @29
		pParentId.ParameterName = "@29";
		pParentId.Direction		= ParameterDirection.Input;
		pParentId.DbType		= DbType.Int64;
		pParentId.IsNullable	= true;
		cmd.Parameters.Add(pParentId);

		var pStateId = cmd.CreateParameter();	// @30
		pStateId.ParameterName = "@30";
		pStateId.Direction	   = ParameterDirection.Input;
		pStateId.DbType		   = DbType.Int64;
		pStateId.IsNullable	   = true;
		cmd.Parameters.Add(pStateId);

		var pTag = cmd.CreateParameter();	// @31
		pTag.ParameterName = "@31";
		pTag.Direction	   = ParameterDirection.Input;
		pTag.IsNullable	   = true;
		cmd.Parameters.Add(pTag);

		var pTemplateId = cmd.CreateParameter();	// @32
		pTemplateId.ParameterName = "@32";
		pTemplateId.Direction	  = ParameterDirection.Input;
		pTemplateId.DbType		  = DbType.Int64;
		pTemplateId.IsNullable	  = true;
		cmd.Parameters.Add(pTemplateId);

		var pTypeId = cmd.CreateParameter();	// @33
		pTypeId.ParameterName = "@33";
		pTypeId.Direction	  = ParameterDirection.Input;
		pTypeId.DbType		  = DbType.Int64;
		pTypeId.IsNullable	  = true;
		cmd.Parameters.Add(pTypeId);

		var pUpdated = cmd.CreateParameter();	// @34
		pUpdated.ParameterName = "@34";
		pUpdated.Direction	   = ParameterDirection.Input;
		pUpdated.DbType		   = DbType.DateTime;
		pUpdated.IsNullable	   = true;
		cmd.Parameters.Add(pUpdated);

		var pUpdatedById = cmd.CreateParameter(); // @35
		pUpdatedById.ParameterName = "@35";
		pUpdatedById.Direction	   = ParameterDirection.Input;
		pUpdatedById.DbType		   = DbType.Int64;
		pUpdatedById.IsNullable	   = true;
		cmd.Parameters.Add(pUpdatedById);

		var pPreventCompositionValidation = cmd.CreateParameter();	// @36
		pPreventCompositionValidation.ParameterName = "@36";
		pPreventCompositionValidation.Direction	   = ParameterDirection.Input;
		pPreventCompositionValidation.DbType		   = DbType.Boolean;
		pPreventCompositionValidation.IsNullable	   = false;
		cmd.Parameters.Add(pPreventCompositionValidation);

		// Only the INSERT text names @37; the parameter is still created for the UPDATE so the
		// indices line up.
		var pAccUrl = cmd.CreateParameter();	// @37
		pAccUrl.ParameterName = "@37";
		pAccUrl.Direction	  = ParameterDirection.Input;
		pAccUrl.IsNullable	  = true;
		cmd.Parameters.Add(pAccUrl);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet,
		IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// DataModel properties
		if (model is Device_DTO deviceDTO)
		{
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], nameof(Device_DTO.CompositionValidationDate), 
				typeof(DateTime?), deviceDTO.CompositionValidationDate);
			BindValue(cmd.Parameters[2], nameof(Device_DTO.MarkedForPurge), typeof(bool),
				deviceDTO.MarkedForPurge);
			BindValue(cmd.Parameters[3], nameof(Device_DTO.ProblemSRs), typeof(long), deviceDTO.ProblemSRs);
			// Bound null by default; the Device_MDTO block below replaces it when that list has
			// entries.
			BindValue(cmd.Parameters[4], nameof(Device_MDTO.NotPermittedAttributesWithValues), typeof(string),
				null);
			// SyncId comes from the DTO's Id, which is separate from the local id bound to @0.
			BindSyncId(cmd.Parameters[5], deviceDTO.Id);
			BindSyncStatus(cmd.Parameters[6], deviceDTO);
			BindValue(cmd.Parameters[7], nameof(Device_DTO.ChildrenCount), typeof(int),
				deviceDTO.ChildrenCount);
			BindValue(cmd.Parameters[8], nameof(Device_DTO.Description), typeof(string),
				deviceDTO.Description);
			BindValue(cmd.Parameters[9], nameof(Device_DTO.Disabled), typeof(bool) , deviceDTO.Disabled);
			BindValue(cmd.Parameters[10], nameof(Device_DTO.FullPathName), typeof(string), 
				deviceDTO.FullPathName);
			// The MaterializedPath object is flattened to its Path string, and a null
			// MaterializedPath binds null instead of throwing.
			BindValue(cmd.Parameters[11], "MaterializedPath_Path", typeof(string), 
				deviceDTO.MaterializedPath?.Path);
			BindValue(cmd.Parameters[12], nameof(Device_DTO.Name), typeof(string),
				deviceDTO.Name);
			BindValue(cmd.Parameters[13], nameof(Device_DTO.SortFullPathName), typeof(string), 
				deviceDTO.SortFullPathName);
			BindValue(cmd.Parameters[14], nameof(Device_DTO.SortName), typeof(string),
				deviceDTO.SortName);
			BindValue(cmd.Parameters[15], nameof(Device_DTO.Uuid), typeof(string), 
				deviceDTO.Uuid);
			// Each foreign key passes the column name, the referenced table name and the related
			// object, which BindForeignKey resolves against modelSet and idSet.
			BindForeignKey(cmd.Parameters[16], "AssetId", "Asset",
				deviceDTO.Asset, modelSet, idSet);
			BindValue(cmd.Parameters[17], nameof(Device_DTO.BuildId), typeof(int), 
				deviceDTO.BuildId);
			BindValue(cmd.Parameters[18], nameof(Device_DTO.Created), typeof(DateTime?),
				deviceDTO.Created);
			BindForeignKey(cmd.Parameters[19], "CreatedById", "Person",
				deviceDTO.CreatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[20], nameof(Device_DTO.Criticality), typeof(Criticality?), 
				deviceDTO.Criticality);
			BindValue(cmd.Parameters[21], nameof(Device_DTO.CriticalityNum), typeof(int?), 
				deviceDTO.CriticalityNum);
			BindValue(cmd.Parameters[22], nameof(Device_DTO.DisplayName), typeof(string),
				deviceDTO.DisplayName);
			BindValue(cmd.Parameters[23], nameof(Device_DTO.LastModified), typeof(DateTime?),
				deviceDTO.LastModified);
			BindForeignKey(cmd.Parameters[24], 
				"LastStateUpdateId", "StateUpdateRecord",
				deviceDTO.LastStateUpdate, modelSet, idSet);
			BindForeignKey(cmd.Parameters[25], "LastUpdateId", 
				"EntityUpdate", deviceDTO.LastUpdate, modelSet, idSet);
			BindForeignKey(cmd.Parameters[26], "LeadTimeProfileId", 
				"DefaultLeadTimeProfile", deviceDTO.LeadTimeProfile, modelSet,
				idSet);
			BindForeignKey(cmd.Parameters[27], "LeadTimeProfileContractId", 
				"Contract", deviceDTO.LeadTimeProfileContract, modelSet, idSet);
			BindForeignKey(cmd.Parameters[28], "LocationId", "Location",
				deviceDTO.Location, modelSet, idSet);
			// ParentId refers back to the Device table itself, linking a device to its parent
			// device.
			BindForeignKey(cmd.Parameters[29], "ParentId", "Device",
				deviceDTO.Parent, modelSet, idSet);
			BindForeignKey(cmd.Parameters[30], "StateId", "EntityState",
				deviceDTO.State, modelSet, idSet);
			BindValue(cmd.Parameters[31], nameof(Device_DTO.Tag), typeof(string),
				deviceDTO.Tag);
			BindForeignKey(cmd.Parameters[32], "TemplateId", 
				"AssemblyTemplateElement", deviceDTO.Template, modelSet, idSet);
			BindForeignKey(cmd.Parameters[33], "TypeId", "DeviceType", 
				deviceDTO.Type, modelSet, idSet);
			BindValue(cmd.Parameters[34], nameof(Device_DTO.Updated), typeof(DateTime?),
				deviceDTO.Updated);
			BindForeignKey(cmd.Parameters[35], "UpdatedById", "Person",
				deviceDTO.UpdatedBy, modelSet, idSet);
			BindValue(cmd.Parameters[36], nameof(Device_DTO.PreventCompositionValidation), typeof(bool),
				deviceDTO.PreventCompositionValidation);
			// Always bound null. Since only the INSERT uses @37, new rows start with no URL and
			// updates keep the stored one.
			BindValue(cmd.Parameters[37], "AccModelViewerUrl", typeof(string),
				null);
		}
		if (model is Device_MDTO deviceMDTO)
		{
			// Null and empty lists both fail this test, which leaves slot 4 as it was bound
			// before. Entries are joined with commas, so a list of A and B is stored as A,B.
			if ((deviceMDTO.NotPermittedAttributesWithValues?.Count ?? 0) > 0)
			{
				BindValue(cmd.Parameters[4], nameof(Device_MDTO.NotPermittedAttributesWithValues), 
					typeof(string), string.Join(',', deviceMDTO.NotPermittedAttributesWithValues!));
			}
		}
	}

	/// <summary>
	/// Handles a constraint failure on either last-update reference by clearing that reference from
	/// device rows that already hold it. It returns false, leaving the failure unhandled, if the
	/// constraint is any other, if the record is not a Device_DTO, or if neither reference has a
	/// local id. Otherwise it returns true after the clearing statement runs, even if that
	/// statement changed no rows.
	/// </summary>
	protected override async Task<bool> HandleConstraintViolation(SqliteException e, IClassCode record,
		IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, 
		Func<DbCommand> dbCommandFactory, CancellationToken ct)
	{
		// Constraint names are compared in table.column form, so only these two Device columns
		// qualify.
		var constraintName = DataModelImportHandler.GetConstraintName(e);
		if (!string.Equals(constraintName, "Device.LastStateUpdateId") 
			&& !string.Equals(constraintName, "Device.LastUpdateId"))
			return false;

		var device = record as Device_DTO;
		if (device == null)
			return false;

		// Each reference is translated to a local id through the handler registered for its table;
		// an absent reference stays null.
		long? lastStateUpdateLocalId = device.LastStateUpdate == null
			? null
			: DataModelImportHandler.ByTable["StateUpdateRecord"].ToLocalId(device.LastStateUpdate, modelSet,
				idSet);
		long? lastUpdateLocalId = device.LastUpdate == null
			? null
			: DataModelImportHandler.ByTable["EntityUpdate"].ToLocalId(device.LastUpdate, modelSet, idSet);

		// With both ids null, the clearing statement could match nothing, so the failure is left
		// to the caller.
		if (!lastStateUpdateLocalId.HasValue && !lastUpdateLocalId.HasValue)
			return false;

		await using var clearCmd = dbCommandFactory();
		// Each CASE sets a column to NULL only when it equals its id and otherwise writes back the
		// current value, so one statement releases both references. Comparing with NULL is never
		// true, so a null id leaves its column alone: with @0 = 7 and @1 null, rows whose
		// LastStateUpdateId is 7 lose it but keep their LastUpdateId. No Id filter is applied, so
		// any Device row holding either id is changed.
		clearCmd.CommandText =
			$"UPDATE Device SET \"LastStateUpdateId\" = CASE WHEN \"LastStateUpdateId\" = @0 THEN NULL "
			+ $"ELSE \"LastStateUpdateId\" END, \"LastUpdateId\" = CASE WHEN \"LastUpdateId\" = @1 THEN NULL "
			+ $"ELSE \"LastUpdateId\" END WHERE \"LastStateUpdateId\" = @0 OR \"LastUpdateId\" = @1";
		var pLastStateUpdateId  = clearCmd.CreateParameter();
		pLastStateUpdateId.ParameterName = "@0";
		pLastStateUpdateId.Direction	   = ParameterDirection.Input;
		pLastStateUpdateId.DbType		   = DbType.Int64;
		pLastStateUpdateId.IsNullable	   = true;
		// A missing id is passed as DBNull.Value, the ADO.NET marker for SQL NULL.
		pLastStateUpdateId.Value		   = lastStateUpdateLocalId ?? (object)DBNull.Value;
		clearCmd.Parameters.Add(pLastStateUpdateId);
		var pLastUpdateId   = clearCmd.CreateParameter();
		pLastUpdateId.ParameterName = "@1";
		pLastUpdateId.Direction	  = ParameterDirection.Input;
		pLastUpdateId.DbType		  = DbType.Int64;
		pLastUpdateId.IsNullable	  = true;
		pLastUpdateId.Value		  = lastUpdateLocalId ?? (object)DBNull.Value;
		clearCmd.Parameters.Add(pLastUpdateId);
		await clearCmd.ExecuteNonQueryAsync(ct);
		return true;
	}
}
