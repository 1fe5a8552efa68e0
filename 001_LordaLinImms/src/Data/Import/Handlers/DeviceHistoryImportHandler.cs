/*
 * Maps a DeviceHistory_DTO onto the 38 columns of the DeviceHistory table through two SQLite
 * statements, an upsert insert and a change-guarded update, that share one parameter layout. Both
 * command builders take a fresh command from the caller's factory, set its text and then call
 * CreateCommandParameters, which appends @0 to @37 in ascending order, so each parameter's index
 * in the collection equals the number in its name. BindParameters then fills those parameters by
 * index for one model at a time. When a column is added or moved, the SQL placeholders, the
 * creation order and the binding indexes must change together. The Id column gets the id argument
 * from the caller, while the model's own Id goes to SyncId.
 */
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

using ClientModel = LordaLin.Imms.Client.DeviceHistory_DTO;

/// <summary>
/// Handler tied to the DeviceHistory table and the DeviceHistory_DTO model; the three overrides
/// below supply the table-specific SQL and the binding.
/// </summary>
internal sealed class DeviceHistoryImportHandler : SyncIdImportHandler {
    /// <summary>
    /// The table name passed to the base must match the table named in both SQL strings, so change
    /// them together.
    /// </summary>
    internal DeviceHistoryImportHandler()
        : base("DeviceHistory", typeof(ClientModel)) {
    }

    /// <summary>
    /// Builds the insert statement. With OR REPLACE, SQLite deletes any existing row that conflicts
    /// on the primary key or a unique constraint and writes the new values, instead of failing with
    /// a conflict error.
    /// </summary>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        // Columns and placeholders are listed in the same order, column k taking @k, so the Nth
        // column name here must line up with the Nth parameter created in CreateCommandParameters.
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceHistory (\"Id\", \"DeviceId\", \"Journal_Action\", \"Journal_End\", \"Journal_Start\", \"Journal_UserId\", \"PreviousId\", \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\", \"AssetId\", \"BuildId\", \"Created\", \"CreatedById\", \"Criticality\", \"CriticalityNum\", \"DisplayName\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"LeadTimeProfileId\", \"LeadTimeProfileContractId\", \"LocationId\", \"ParentId\", \"StateId\", \"Tag\", \"TemplateId\", \"TypeId\", \"Updated\", \"UpdatedById\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37)";
        // Each call creates a new parameter set on the new command, so the insert and update
        // commands never share parameter objects.
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Builds the update statement on the same parameter layout as the insert, so one
    /// BindParameters serves both. OR REPLACE makes a uniqueness conflict caused by the new values
    /// delete the other row instead of aborting the update.
    /// </summary>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        // Only the row whose Id equals @0 is touched, and only when something differs. The
        // correlated subquery takes the row's 37 stored columns as one row and removes it with
        // EXCEPT if it equals the incoming @1 to @37. For example, if only Name changed, the
        // stored row survives EXCEPT, EXISTS is true and the row is rewritten; if nothing changed,
        // zero rows are affected. SQLite's compound SELECT treats two NULLs as equal, so a column
        // that stays null is not a change. An Id with no row inserts nothing.
        cmd.CommandText = "UPDATE OR REPLACE DeviceHistory SET \"DeviceId\" = @1, \"Journal_Action\" = @2, \"Journal_End\" = @3, \"Journal_Start\" = @4, \"Journal_UserId\" = @5, \"PreviousId\" = @6, \"SyncId\" = @7, \"SyncStatus\" = @8, \"ChildrenCount\" = @9, \"Description\" = @10, \"Disabled\" = @11, \"FullPathName\" = @12, \"MaterializedPath_Path\" = @13, \"Name\" = @14, \"SortFullPathName\" = @15, \"SortName\" = @16, \"Uuid\" = @17, \"AssetId\" = @18, \"BuildId\" = @19, \"Created\" = @20, \"CreatedById\" = @21, \"Criticality\" = @22, \"CriticalityNum\" = @23, \"DisplayName\" = @24, \"LastModified\" = @25, \"LastStateUpdateId\" = @26, \"LastUpdateId\" = @27, \"LeadTimeProfileId\" = @28, \"LeadTimeProfileContractId\" = @29, \"LocationId\" = @30, \"ParentId\" = @31, \"StateId\" = @32, \"Tag\" = @33, \"TemplateId\" = @34, \"TypeId\" = @35, \"Updated\" = @36, \"UpdatedById\" = @37 WHERE Id = @0 AND EXISTS (SELECT \"DeviceId\", \"Journal_Action\", \"Journal_End\", \"Journal_Start\", \"Journal_UserId\", \"PreviousId\", \"SyncId\", \"SyncStatus\", \"ChildrenCount\", \"Description\", \"Disabled\", \"FullPathName\", \"MaterializedPath_Path\", \"Name\", \"SortFullPathName\", \"SortName\", \"Uuid\", \"AssetId\", \"BuildId\", \"Created\", \"CreatedById\", \"Criticality\", \"CriticalityNum\", \"DisplayName\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"LeadTimeProfileId\", \"LeadTimeProfileContractId\", \"LocationId\", \"ParentId\", \"StateId\", \"Tag\", \"TemplateId\", \"TypeId\", \"Updated\", \"UpdatedById\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd) {
        // @0 is the row key and receives the id argument, not the model's Id.
        var paramId = cmd.CreateParameter();
        paramId.ParameterName = "@0";
        paramId.Direction = System.Data.ParameterDirection.Input;
        paramId.DbType = System.Data.DbType.Int64;
        paramId.IsNullable = false;
        cmd.Parameters.Add(paramId);

        // Foreign-key parameters like this one are nullable Int64.
        var paramDeviceId = cmd.CreateParameter();
        paramDeviceId.ParameterName = "@1";
        paramDeviceId.Direction = System.Data.ParameterDirection.Input;
        paramDeviceId.DbType = System.Data.DbType.Int64;
        paramDeviceId.IsNullable = true;
        cmd.Parameters.Add(paramDeviceId);

        // No DbType is set for text columns like this one; the type is left to the provider and
        // the value bound later.
        var paramJournal_Action = cmd.CreateParameter();
        paramJournal_Action.ParameterName = "@2";
        paramJournal_Action.Direction = System.Data.ParameterDirection.Input;
        paramJournal_Action.IsNullable = true;
        cmd.Parameters.Add(paramJournal_Action);

        var paramJournal_End = cmd.CreateParameter();
        paramJournal_End.ParameterName = "@3";
        paramJournal_End.Direction = System.Data.ParameterDirection.Input;
        paramJournal_End.DbType = System.Data.DbType.DateTime;
        paramJournal_End.IsNullable = true;
        cmd.Parameters.Add(paramJournal_End);

        var paramJournal_Start = cmd.CreateParameter();
        paramJournal_Start.ParameterName = "@4";
        paramJournal_Start.Direction = System.Data.ParameterDirection.Input;
        paramJournal_Start.DbType = System.Data.DbType.DateTime;
        paramJournal_Start.IsNullable = true;
        cmd.Parameters.Add(paramJournal_Start);

        var paramJournal_UserId = cmd.CreateParameter();
        paramJournal_UserId.ParameterName = "@5";
        paramJournal_UserId.Direction = System.Data.ParameterDirection.Input;
        paramJournal_UserId.DbType = System.Data.DbType.Int64;
        paramJournal_UserId.IsNullable = true;
        cmd.Parameters.Add(paramJournal_UserId);

        var paramPreviousId = cmd.CreateParameter();
        paramPreviousId.ParameterName = "@6";
        paramPreviousId.Direction = System.Data.ParameterDirection.Input;
        paramPreviousId.DbType = System.Data.DbType.Int64;
        paramPreviousId.IsNullable = true;
        cmd.Parameters.Add(paramPreviousId);

        // @7 holds the model's own Id through BindSyncId, kept apart from the key in @0.
        var paramSyncId = cmd.CreateParameter();
        paramSyncId.ParameterName = "@7";
        paramSyncId.Direction = System.Data.ParameterDirection.Input;
        paramSyncId.DbType = System.Data.DbType.Int64;
        paramSyncId.IsNullable = true;
        cmd.Parameters.Add(paramSyncId);

        // SyncStatus is filled by BindSyncStatus from the whole model rather than from one member,
        // and is marked non-nullable.
        var paramSyncStatus = cmd.CreateParameter();
        paramSyncStatus.ParameterName = "@8";
        paramSyncStatus.Direction = System.Data.ParameterDirection.Input;
        paramSyncStatus.DbType = System.Data.DbType.Int32;
        paramSyncStatus.IsNullable = false;
        cmd.Parameters.Add(paramSyncStatus);

        // ChildrenCount, Disabled and BuildId are bound from non-nullable int and bool members,
        // which is why these three are marked IsNullable = false.
        var paramChildrenCount = cmd.CreateParameter();
        paramChildrenCount.ParameterName = "@9";
        paramChildrenCount.Direction = System.Data.ParameterDirection.Input;
        paramChildrenCount.DbType = System.Data.DbType.Int32;
        paramChildrenCount.IsNullable = false;
        cmd.Parameters.Add(paramChildrenCount);

        var paramDescription = cmd.CreateParameter();
        paramDescription.ParameterName = "@10";
        paramDescription.Direction = System.Data.ParameterDirection.Input;
        paramDescription.IsNullable = true;
        cmd.Parameters.Add(paramDescription);

        var paramDisabled = cmd.CreateParameter();
        paramDisabled.ParameterName = "@11";
        paramDisabled.Direction = System.Data.ParameterDirection.Input;
        paramDisabled.DbType = System.Data.DbType.Boolean;
        paramDisabled.IsNullable = false;
        cmd.Parameters.Add(paramDisabled);

        var paramFullPathName = cmd.CreateParameter();
        paramFullPathName.ParameterName = "@12";
        paramFullPathName.Direction = System.Data.ParameterDirection.Input;
        paramFullPathName.IsNullable = true;
        cmd.Parameters.Add(paramFullPathName);

        // Filled from MaterializedPath?.Path, so a missing MaterializedPath object and a null Path
        // both give null.
        var paramMaterializedPath_Path = cmd.CreateParameter();
        paramMaterializedPath_Path.ParameterName = "@13";
        paramMaterializedPath_Path.Direction = System.Data.ParameterDirection.Input;
        paramMaterializedPath_Path.IsNullable = true;
        cmd.Parameters.Add(paramMaterializedPath_Path);

        var paramName = cmd.CreateParameter();
        paramName.ParameterName = "@14";
        paramName.Direction = System.Data.ParameterDirection.Input;
        paramName.IsNullable = true;
        cmd.Parameters.Add(paramName);

        var paramSortFullPathName = cmd.CreateParameter();
        paramSortFullPathName.ParameterName = "@15";
        paramSortFullPathName.Direction = System.Data.ParameterDirection.Input;
        paramSortFullPathName.IsNullable = true;
        cmd.Parameters.Add(paramSortFullPathName);

        var paramSortName = cmd.CreateParameter();
        paramSortName.ParameterName = "@16";
        paramSortName.Direction = System.Data.ParameterDirection.Input;
        paramSortName.IsNullable = true;
        cmd.Parameters.Add(paramSortName);

        var paramUuid = cmd.CreateParameter();
        paramUuid.ParameterName = "@17";
        paramUuid.Direction = System.Data.ParameterDirection.Input;
        paramUuid.IsNullable = true;
        cmd.Parameters.Add(paramUuid);

        var paramAssetId = cmd.CreateParameter();
        paramAssetId.ParameterName = "@18";
        paramAssetId.Direction = System.Data.ParameterDirection.Input;
        paramAssetId.DbType = System.Data.DbType.Int64;
        paramAssetId.IsNullable = true;
        cmd.Parameters.Add(paramAssetId);

        var paramBuildId = cmd.CreateParameter();
        paramBuildId.ParameterName = "@19";
        paramBuildId.Direction = System.Data.ParameterDirection.Input;
        paramBuildId.DbType = System.Data.DbType.Int32;
        paramBuildId.IsNullable = false;
        cmd.Parameters.Add(paramBuildId);

        var paramCreated = cmd.CreateParameter();
        paramCreated.ParameterName = "@20";
        paramCreated.Direction = System.Data.ParameterDirection.Input;
        paramCreated.DbType = System.Data.DbType.DateTime;
        paramCreated.IsNullable = true;
        cmd.Parameters.Add(paramCreated);

        var paramCreatedById = cmd.CreateParameter();
        paramCreatedById.ParameterName = "@21";
        paramCreatedById.Direction = System.Data.ParameterDirection.Input;
        paramCreatedById.DbType = System.Data.DbType.Int64;
        paramCreatedById.IsNullable = true;
        cmd.Parameters.Add(paramCreatedById);

        var paramCriticality = cmd.CreateParameter();
        paramCriticality.ParameterName = "@22";
        paramCriticality.Direction = System.Data.ParameterDirection.Input;
        paramCriticality.IsNullable = true;
        cmd.Parameters.Add(paramCriticality);

        var paramCriticalityNum = cmd.CreateParameter();
        paramCriticalityNum.ParameterName = "@23";
        paramCriticalityNum.Direction = System.Data.ParameterDirection.Input;
        paramCriticalityNum.DbType = System.Data.DbType.Int32;
        paramCriticalityNum.IsNullable = true;
        cmd.Parameters.Add(paramCriticalityNum);

        var paramDisplayName = cmd.CreateParameter();
        paramDisplayName.ParameterName = "@24";
        paramDisplayName.Direction = System.Data.ParameterDirection.Input;
        paramDisplayName.IsNullable = true;
        cmd.Parameters.Add(paramDisplayName);

        var paramLastModified = cmd.CreateParameter();
        paramLastModified.ParameterName = "@25";
        paramLastModified.Direction = System.Data.ParameterDirection.Input;
        paramLastModified.DbType = System.Data.DbType.DateTime;
        paramLastModified.IsNullable = true;
        cmd.Parameters.Add(paramLastModified);

        var paramLastStateUpdateId = cmd.CreateParameter();
        paramLastStateUpdateId.ParameterName = "@26";
        paramLastStateUpdateId.Direction = System.Data.ParameterDirection.Input;
        paramLastStateUpdateId.DbType = System.Data.DbType.Int64;
        paramLastStateUpdateId.IsNullable = true;
        cmd.Parameters.Add(paramLastStateUpdateId);

        var paramLastUpdateId = cmd.CreateParameter();
        paramLastUpdateId.ParameterName = "@27";
        paramLastUpdateId.Direction = System.Data.ParameterDirection.Input;
        paramLastUpdateId.DbType = System.Data.DbType.Int64;
        paramLastUpdateId.IsNullable = true;
        cmd.Parameters.Add(paramLastUpdateId);

        var paramLeadTimeProfileId = cmd.CreateParameter();
        paramLeadTimeProfileId.ParameterName = "@28";
        paramLeadTimeProfileId.Direction = System.Data.ParameterDirection.Input;
        paramLeadTimeProfileId.DbType = System.Data.DbType.Int64;
        paramLeadTimeProfileId.IsNullable = true;
        cmd.Parameters.Add(paramLeadTimeProfileId);

        var paramLeadTimeProfileContractId = cmd.CreateParameter();
        paramLeadTimeProfileContractId.ParameterName = "@29";
        paramLeadTimeProfileContractId.Direction = System.Data.ParameterDirection.Input;
        paramLeadTimeProfileContractId.DbType = System.Data.DbType.Int64;
        paramLeadTimeProfileContractId.IsNullable = true;
        cmd.Parameters.Add(paramLeadTimeProfileContractId);

        var paramLocationId = cmd.CreateParameter();
        paramLocationId.ParameterName = "@30";
        paramLocationId.Direction = System.Data.ParameterDirection.Input;
        paramLocationId.DbType = System.Data.DbType.Int64;
        paramLocationId.IsNullable = true;
        cmd.Parameters.Add(paramLocationId);

        var paramParentId = cmd.CreateParameter();
        paramParentId.ParameterName = "@31";
        paramParentId.Direction = System.Data.ParameterDirection.Input;
        paramParentId.DbType = System.Data.DbType.Int64;
        paramParentId.IsNullable = true;
        cmd.Parameters.Add(paramParentId);

        var paramStateId = cmd.CreateParameter();
        paramStateId.ParameterName = "@32";
        paramStateId.Direction = System.Data.ParameterDirection.Input;
        paramStateId.DbType = System.Data.DbType.Int64;
        paramStateId.IsNullable = true;
        cmd.Parameters.Add(paramStateId);

        var paramTag = cmd.CreateParameter();
        paramTag.ParameterName = "@33";
        paramTag.Direction = System.Data.ParameterDirection.Input;
        paramTag.IsNullable = true;
        cmd.Parameters.Add(paramTag);

        var paramTemplateId = cmd.CreateParameter();
        paramTemplateId.ParameterName = "@34";
        paramTemplateId.Direction = System.Data.ParameterDirection.Input;
        paramTemplateId.DbType = System.Data.DbType.Int64;
        paramTemplateId.IsNullable = true;
        cmd.Parameters.Add(paramTemplateId);

        var paramTypeId = cmd.CreateParameter();
        paramTypeId.ParameterName = "@35";
        paramTypeId.Direction = System.Data.ParameterDirection.Input;
        paramTypeId.DbType = System.Data.DbType.Int64;
        paramTypeId.IsNullable = true;
        cmd.Parameters.Add(paramTypeId);

        var paramUpdated = cmd.CreateParameter();
        paramUpdated.ParameterName = "@36";
        paramUpdated.Direction = System.Data.ParameterDirection.Input;
        paramUpdated.DbType = System.Data.DbType.DateTime;
        paramUpdated.IsNullable = true;
        cmd.Parameters.Add(paramUpdated);

        // @37 is the last parameter. A new column needs the next number here, in both SQL strings
        // and in BindParameters.
        var paramUpdatedById = cmd.CreateParameter();
        paramUpdatedById.ParameterName = "@37";
        paramUpdatedById.Direction = System.Data.ParameterDirection.Input;
        paramUpdatedById.DbType = System.Data.DbType.Int64;
        paramUpdatedById.IsNullable = true;
        cmd.Parameters.Add(paramUpdatedById);
    }

    /// <summary>
    /// Fills the command's parameters by index for one model. It works for both the insert and the
    /// update command because they share the layout. When the model is not a DeviceHistory_DTO, no
    /// parameter is touched.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
        if (model is ClientModel m) {
            // Index 0 gets the id argument supplied by the caller, so the database key comes from
            // outside the model.
            BindId(cmd.Parameters[0], id);
            // Each BindForeignKey call passes the column name, the name of the table the column
            // points to, the referenced object and both map sets; here DeviceId points at Device.
            BindForeignKey(cmd.Parameters[1], "DeviceId", "Device", m.Device, modelSet, idSet);
            // The three journal values and the journal user are read through m.Journal?., so a
            // model with no Journal passes null for parameters 2 to 5.
            BindValue(cmd.Parameters[2], "Journal_Action", typeof(string), m.Journal?.Action);
            BindValue(cmd.Parameters[3], "Journal_End", typeof(DateTime?), m.Journal?.End);
            BindValue(cmd.Parameters[4], "Journal_Start", typeof(DateTime?), m.Journal?.Start);
            BindForeignKey(cmd.Parameters[5], "Journal_UserId", "Person", m.Journal?.User, modelSet, idSet);
            // PreviousId refers back to DeviceHistory itself, and ParentId further down refers to
            // Device, so rows can point at other rows of the same kind.
            BindForeignKey(cmd.Parameters[6], "PreviousId", "DeviceHistory", m.Previous, modelSet, idSet);
            // BindSyncId takes m.Id, the model's identifier, which lands in the SyncId column
            // while the Id column holds the id argument.
            BindSyncId(cmd.Parameters[7], m.Id);
            // BindSyncStatus receives the whole model, not a single member.
            BindSyncStatus(cmd.Parameters[8], m);
            BindValue(cmd.Parameters[9], "ChildrenCount", typeof(int), m.ChildrenCount);
            BindValue(cmd.Parameters[10], "Description", typeof(string), m.Description);
            BindValue(cmd.Parameters[11], "Disabled", typeof(bool), m.Disabled);
            BindValue(cmd.Parameters[12], "FullPathName", typeof(string), m.FullPathName);
            BindValue(cmd.Parameters[13], "MaterializedPath_Path", typeof(string), m.MaterializedPath?.Path);
            BindValue(cmd.Parameters[14], "Name", typeof(string), m.Name);
            BindValue(cmd.Parameters[15], "SortFullPathName", typeof(string), m.SortFullPathName);
            BindValue(cmd.Parameters[16], "SortName", typeof(string), m.SortName);
            BindValue(cmd.Parameters[17], "Uuid", typeof(string), m.Uuid);
            BindForeignKey(cmd.Parameters[18], "AssetId", "Asset", m.Asset, modelSet, idSet);
            // Each BindValue call passes the column name and a declared type next to the value,
            // and the type mirrors the member: typeof(int) for BuildId here, typeof(DateTime?) for
            // Created next.
            BindValue(cmd.Parameters[19], "BuildId", typeof(int), m.BuildId);
            BindValue(cmd.Parameters[20], "Created", typeof(DateTime?), m.Created);
            BindForeignKey(cmd.Parameters[21], "CreatedById", "Person", m.CreatedBy, modelSet, idSet);
            // Criticality is bound with typeof(Client.Criticality?) into a parameter that has no
            // DbType; CriticalityNum follows as a separate int? value.
            BindValue(cmd.Parameters[22], "Criticality", typeof(Client.Criticality?), m.Criticality);
            BindValue(cmd.Parameters[23], "CriticalityNum", typeof(int?), m.CriticalityNum);
            BindValue(cmd.Parameters[24], "DisplayName", typeof(string), m.DisplayName);
            BindValue(cmd.Parameters[25], "LastModified", typeof(DateTime?), m.LastModified);
            BindForeignKey(cmd.Parameters[26], "LastStateUpdateId", "StateUpdateRecord", m.LastStateUpdate, modelSet, idSet);
            BindForeignKey(cmd.Parameters[27], "LastUpdateId", "EntityUpdate", m.LastUpdate, modelSet, idSet);
            // LeadTimeProfileId points at DefaultLeadTimeProfile and LeadTimeProfileContractId at
            // Contract, so a column name does not always match the name of the table it refers to.
            BindForeignKey(cmd.Parameters[28], "LeadTimeProfileId", "DefaultLeadTimeProfile", m.LeadTimeProfile, modelSet, idSet);
            BindForeignKey(cmd.Parameters[29], "LeadTimeProfileContractId", "Contract", m.LeadTimeProfileContract, modelSet, idSet);
            BindForeignKey(cmd.Parameters[30], "LocationId", "Location", m.Location, modelSet, idSet);
            BindForeignKey(cmd.Parameters[31], "ParentId", "Device", m.Parent, modelSet, idSet);
            BindForeignKey(cmd.Parameters[32], "StateId", "EntityState", m.State, modelSet, idSet);
            BindValue(cmd.Parameters[33], "Tag", typeof(string), m.Tag);
            BindForeignKey(cmd.Parameters[34], "TemplateId", "AssemblyTemplateElement", m.Template, modelSet, idSet);
            BindForeignKey(cmd.Parameters[35], "TypeId", "DeviceType", m.Type, modelSet, idSet);
            BindValue(cmd.Parameters[36], "Updated", typeof(DateTime?), m.Updated);
            // This is the last binding; for a matching model, every index from 0 to 37 is bound
            // exactly once.
            BindForeignKey(cmd.Parameters[37], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet);
        }
    }
}
