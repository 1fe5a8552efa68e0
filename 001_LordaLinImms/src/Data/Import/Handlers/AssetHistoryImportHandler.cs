/*
 * Writes synchronised asset history records into the local AssetHistory table, using SQLite's OR
 * REPLACE conflict clause. The two command overrides take a command from the supplied factory, set
 * its SQL and call CreateCommandParameters, so both commands carry the same 73 positional
 * parameters @0 to @72. BindParameters then fills those parameters from one AssetHistory_DTO: @0
 * gets the local key passed in, @1 the DTO's own Id, and each reference to another record goes
 * through BindForeignKey so that it is stored as a local key. The column lists, the parameter
 * names and the Parameters indexes used in BindParameters must stay aligned, because binding is by
 * index.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AssetHistory_DTO records from synchronised data onto the local AssetHistory table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetHistoryImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Pairs this handler with the AssetHistory table and the AssetHistory_DTO record type. The
        /// same table name is also written into both SQL texts below and used as the target of
        /// PreviousId, so renaming the table means changing all of those places together.
        /// </summary>
        internal AssetHistoryImportHandler()
            : base("AssetHistory", typeof(AssetHistory_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // The command comes from the caller's factory. Here it only gets its SQL text and its
            // parameter declarations; the values arrive later through BindParameters.
            DbCommand cmd = dbCommandFactory();
            // Column k in this list takes parameter @k, from Id at @0 to
            // Warranty_WarrantyCost_Currency at @72. A column added or moved here must be added or
            // moved at the same position in the UPDATE text, in CreateCommandParameters and in
            // BindParameters.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetHistory (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"AssignedToId\", \"ChildrenCount\", \"ConditionCodeId\", \"ConfirmById\", \"Confirmed\", \"CostCode\", \"Created\", \"CreatedById\", \"CustomFieldsMissing\", \"Description\", \"Disabled\", \"Expires\", \"FullPathName\", \"Job\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Leased\", \"LocationId\", \"Manufactured\", \"ModelId\", \"Name\", \"OwnerId\", \"ParentId\", \"PerSKURemain\", \"PreviousId\", \"Purchased\", \"SerialNum\", \"ServiceHours\", \"SkuCount\", \"SkuFraction\", \"SortFullPathName\", \"SortName\", \"StateId\", \"Tag\", \"UnderWarranty\", \"Updated\", \"UpdatedById\", \"UpdateNotes\", \"UsefulHours\", \"Uuid\", \"Journal_Action\", \"Journal_End\", \"Journal_Start\", \"Journal_UserId\", \"Lease_Defined\", \"Lease_LeaseCycle\", \"Lease_LeaseEnd\", \"Lease_LeaseNotes\", \"Lease_LeaseStart\", \"Lease_LeaseVendorId\", \"Lease_LeaseCost_Amount\", \"Lease_LeaseCost_Currency\", \"MaterializedPath_Path\", \"Purchase_Defined\", \"Purchase_PurchaseDate\", \"Purchase_PurchaseNotes\", \"Purchase_PurchaseOrder\", \"Purchase_PurchaseVendorId\", \"Purchase_PurchasePrice_Amount\", \"Purchase_PurchasePrice_Currency\", \"Warranty_Defined\", \"Warranty_WarrantyEnd\", \"Warranty_WarrantyNotes\", \"Warranty_WarrantyRMA\", \"Warranty_WarrantyStart\", \"Warranty_WarrantyVendorId\", \"Warranty_WarrantyCost_Amount\", \"Warranty_WarrantyCost_Currency\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66, @67, @68, @69, @70, @71, @72)";
            // Declares the parameters in @0..@72 order. The VALUES list refers to them by name,
            // while BindParameters reaches them by index, and that works only because the order of
            // the Add calls equals the order of the names.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Id itself is never in the SET list. It is only matched in WHERE, so @0 here picks
            // the row rather than changing it. OR REPLACE means that if the new values clash with
            // a unique constraint held by another row, SQLite deletes that other row and the
            // update goes ahead.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AssetHistory SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetId\" = @3, \"AssignedToId\" = @4, \"ChildrenCount\" = @5, \"ConditionCodeId\" = @6, \"ConfirmById\" = @7, \"Confirmed\" = @8, \"CostCode\" = @9, \"Created\" = @10, \"CreatedById\" = @11, \"CustomFieldsMissing\" = @12, \"Description\" = @13, \"Disabled\" = @14, \"Expires\" = @15, \"FullPathName\" = @16, \"Job\" = @17, \"LastModified\" = @18, \"LastStateUpdateId\" = @19, \"LastUpdateId\" = @20, \"Leased\" = @21, \"LocationId\" = @22, \"Manufactured\" = @23, \"ModelId\" = @24, \"Name\" = @25, \"OwnerId\" = @26, \"ParentId\" = @27, \"PerSKURemain\" = @28, \"PreviousId\" = @29, \"Purchased\" = @30, \"SerialNum\" = @31, \"ServiceHours\" = @32, \"SkuCount\" = @33, \"SkuFraction\" = @34, \"SortFullPathName\" = @35, \"SortName\" = @36, \"StateId\" = @37, \"Tag\" = @38, \"UnderWarranty\" = @39, \"Updated\" = @40, \"UpdatedById\" = @41, \"UpdateNotes\" = @42, \"UsefulHours\" = @43, \"Uuid\" = @44, \"Journal_Action\" = @45, \"Journal_End\" = @46, \"Journal_Start\" = @47, \"Journal_UserId\" = @48, \"Lease_Defined\" = @49, \"Lease_LeaseCycle\" = @50, \"Lease_LeaseEnd\" = @51, \"Lease_LeaseNotes\" = @52, \"Lease_LeaseStart\" = @53, \"Lease_LeaseVendorId\" = @54, \"Lease_LeaseCost_Amount\" = @55, \"Lease_LeaseCost_Currency\" = @56, \"MaterializedPath_Path\" = @57, \"Purchase_Defined\" = @58, \"Purchase_PurchaseDate\" = @59, \"Purchase_PurchaseNotes\" = @60, \"Purchase_PurchaseOrder\" = @61, \"Purchase_PurchaseVendorId\" = @62, \"Purchase_PurchasePrice_Amount\" = @63, \"Purchase_PurchasePrice_Currency\" = @64, \"Warranty_Defined\" = @65, \"Warranty_WarrantyEnd\" = @66, \"Warranty_WarrantyNotes\" = @67, \"Warranty_WarrantyRMA\" = @68, \"Warranty_WarrantyStart\" = @69, \"Warranty_WarrantyVendorId\" = @70, \"Warranty_WarrantyCost_Amount\" = @71, \"Warranty_WarrantyCost_Currency\" = @72 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetId\", \"AssignedToId\", \"ChildrenCount\", \"ConditionCodeId\", \"ConfirmById\", \"Confirmed\", \"CostCode\", \"Created\", \"CreatedById\", \"CustomFieldsMissing\", \"Description\", \"Disabled\", \"Expires\", \"FullPathName\", \"Job\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Leased\", \"LocationId\", \"Manufactured\", \"ModelId\", \"Name\", \"OwnerId\", \"ParentId\", \"PerSKURemain\", \"PreviousId\", \"Purchased\", \"SerialNum\", \"ServiceHours\", \"SkuCount\", \"SkuFraction\", \"SortFullPathName\", \"SortName\", \"StateId\", \"Tag\", \"UnderWarranty\", \"Updated\", \"UpdatedById\", \"UpdateNotes\", \"UsefulHours\", \"Uuid\", \"Journal_Action\", \"Journal_End\", \"Journal_Start\", \"Journal_UserId\", \"Lease_Defined\", \"Lease_LeaseCycle\", \"Lease_LeaseEnd\", \"Lease_LeaseNotes\", \"Lease_LeaseStart\", \"Lease_LeaseVendorId\", \"Lease_LeaseCost_Amount\", \"Lease_LeaseCost_Currency\", \"MaterializedPath_Path\", \"Purchase_Defined\", \"Purchase_PurchaseDate\", \"Purchase_PurchaseNotes\", \"Purchase_PurchaseOrder\", \"Purchase_PurchaseVendorId\", \"Purchase_PurchasePrice_Amount\", \"Purchase_PurchasePrice_Currency\", \"Warranty_Defined\", \"Warranty_WarrantyEnd\", \"Warranty_WarrantyNotes\", \"Warranty_WarrantyRMA\", \"Warranty_WarrantyStart\", \"Warranty_WarrantyVendorId\", \"Warranty_WarrantyCost_Amount\", \"Warranty_WarrantyCost_Currency\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66, @67, @68, @69, @70, @71, @72)";
            // Uses the same declaration routine as the insert, so BindParameters can fill either
            // command. @0 is declared even though the update uses it only in WHERE.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // The local primary key of the row. It is declared first so that it becomes
            // Parameters[0], which BindParameters fills with the id passed in, not with the DTO's
            // own Id.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            // Holds the DTO's Id, which goes into the SyncId column beside the local key held in
            // @0.
            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            // Uses Int32 rather than Int64, because this parameter holds the value produced by
            // BindSyncStatus and not a key.
            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            DbParameter pAssetId = cmd.CreateParameter();
            pAssetId.ParameterName = "@3";
            pAssetId.Direction = ParameterDirection.Input;
            pAssetId.DbType = DbType.Int64;
            pAssetId.IsNullable = true;
            cmd.Parameters.Add(pAssetId);

            DbParameter pAssignedToId = cmd.CreateParameter();
            pAssignedToId.ParameterName = "@4";
            pAssignedToId.Direction = ParameterDirection.Input;
            pAssignedToId.DbType = DbType.Int64;
            pAssignedToId.IsNullable = true;
            cmd.Parameters.Add(pAssignedToId);

            // Holds a count, hence Int32. BindParameters binds it with typeof(int) rather than a
            // nullable type.
            DbParameter pChildrenCount = cmd.CreateParameter();
            pChildrenCount.ParameterName = "@5";
            pChildrenCount.Direction = ParameterDirection.Input;
            pChildrenCount.DbType = DbType.Int32;
            pChildrenCount.IsNullable = false;
            cmd.Parameters.Add(pChildrenCount);

            DbParameter pConditionCodeId = cmd.CreateParameter();
            pConditionCodeId.ParameterName = "@6";
            pConditionCodeId.Direction = ParameterDirection.Input;
            pConditionCodeId.DbType = DbType.Int64;
            pConditionCodeId.IsNullable = true;
            cmd.Parameters.Add(pConditionCodeId);

            DbParameter pConfirmById = cmd.CreateParameter();
            pConfirmById.ParameterName = "@7";
            pConfirmById.Direction = ParameterDirection.Input;
            pConfirmById.DbType = DbType.Int64;
            pConfirmById.IsNullable = true;
            cmd.Parameters.Add(pConfirmById);

            // Date columns use DbType.DateTime and are bound as DateTime?. The same applies to
            // Created, Expires, LastModified, Manufactured, Updated and the journal, lease,
            // purchase and warranty dates.
            DbParameter pConfirmed = cmd.CreateParameter();
            pConfirmed.ParameterName = "@8";
            pConfirmed.Direction = ParameterDirection.Input;
            pConfirmed.DbType = DbType.DateTime;
            pConfirmed.IsNullable = true;
            cmd.Parameters.Add(pConfirmed);

            DbParameter pCostCode = cmd.CreateParameter();
            pCostCode.ParameterName = "@9";
            pCostCode.Direction = ParameterDirection.Input;
            pCostCode.IsNullable = true;
            cmd.Parameters.Add(pCostCode);

            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@10";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@11";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            DbParameter pCustomFieldsMissing = cmd.CreateParameter();
            pCustomFieldsMissing.ParameterName = "@12";
            pCustomFieldsMissing.Direction = ParameterDirection.Input;
            pCustomFieldsMissing.DbType = DbType.Boolean;
            pCustomFieldsMissing.IsNullable = false;
            cmd.Parameters.Add(pCustomFieldsMissing);

            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@13";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            DbParameter pDisabled = cmd.CreateParameter();
            pDisabled.ParameterName = "@14";
            pDisabled.Direction = ParameterDirection.Input;
            pDisabled.DbType = DbType.Boolean;
            pDisabled.IsNullable = false;
            cmd.Parameters.Add(pDisabled);

            DbParameter pExpires = cmd.CreateParameter();
            pExpires.ParameterName = "@15";
            pExpires.Direction = ParameterDirection.Input;
            pExpires.DbType = DbType.DateTime;
            pExpires.IsNullable = true;
            cmd.Parameters.Add(pExpires);

            DbParameter pFullPathName = cmd.CreateParameter();
            pFullPathName.ParameterName = "@16";
            pFullPathName.Direction = ParameterDirection.Input;
            pFullPathName.IsNullable = true;
            cmd.Parameters.Add(pFullPathName);

            DbParameter pJob = cmd.CreateParameter();
            pJob.ParameterName = "@17";
            pJob.Direction = ParameterDirection.Input;
            pJob.IsNullable = true;
            cmd.Parameters.Add(pJob);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@18";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            DbParameter pLastStateUpdateId = cmd.CreateParameter();
            pLastStateUpdateId.ParameterName = "@19";
            pLastStateUpdateId.Direction = ParameterDirection.Input;
            pLastStateUpdateId.DbType = DbType.Int64;
            pLastStateUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastStateUpdateId);

            DbParameter pLastUpdateId = cmd.CreateParameter();
            pLastUpdateId.ParameterName = "@20";
            pLastUpdateId.Direction = ParameterDirection.Input;
            pLastUpdateId.DbType = DbType.Int64;
            pLastUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastUpdateId);

            // Leased, Purchased and UnderWarranty are plain bool columns bound with typeof(bool).
            // They are separate from the Lease_Defined, Purchase_Defined and Warranty_Defined
            // flags that head the grouped columns further down.
            DbParameter pLeased = cmd.CreateParameter();
            pLeased.ParameterName = "@21";
            pLeased.Direction = ParameterDirection.Input;
            pLeased.DbType = DbType.Boolean;
            pLeased.IsNullable = false;
            cmd.Parameters.Add(pLeased);

            DbParameter pLocationId = cmd.CreateParameter();
            pLocationId.ParameterName = "@22";
            pLocationId.Direction = ParameterDirection.Input;
            pLocationId.DbType = DbType.Int64;
            pLocationId.IsNullable = true;
            cmd.Parameters.Add(pLocationId);

            DbParameter pManufactured = cmd.CreateParameter();
            pManufactured.ParameterName = "@23";
            pManufactured.Direction = ParameterDirection.Input;
            pManufactured.DbType = DbType.DateTime;
            pManufactured.IsNullable = true;
            cmd.Parameters.Add(pManufactured);

            DbParameter pModelId = cmd.CreateParameter();
            pModelId.ParameterName = "@24";
            pModelId.Direction = ParameterDirection.Input;
            pModelId.DbType = DbType.Int64;
            pModelId.IsNullable = true;
            cmd.Parameters.Add(pModelId);

            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@25";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

            DbParameter pOwnerId = cmd.CreateParameter();
            pOwnerId.ParameterName = "@26";
            pOwnerId.Direction = ParameterDirection.Input;
            pOwnerId.DbType = DbType.Int64;
            pOwnerId.IsNullable = true;
            cmd.Parameters.Add(pOwnerId);

            DbParameter pParentId = cmd.CreateParameter();
            pParentId.ParameterName = "@27";
            pParentId.Direction = ParameterDirection.Input;
            pParentId.DbType = DbType.Int64;
            pParentId.IsNullable = true;
            cmd.Parameters.Add(pParentId);

            // Bound later as float?, like SkuFraction at @34. Neither parameter gets a DbType
            // here.
            DbParameter pPerSKURemain = cmd.CreateParameter();
            pPerSKURemain.ParameterName = "@28";
            pPerSKURemain.Direction = ParameterDirection.Input;
            pPerSKURemain.IsNullable = true;
            cmd.Parameters.Add(pPerSKURemain);

            DbParameter pPreviousId = cmd.CreateParameter();
            pPreviousId.ParameterName = "@29";
            pPreviousId.Direction = ParameterDirection.Input;
            pPreviousId.DbType = DbType.Int64;
            pPreviousId.IsNullable = true;
            cmd.Parameters.Add(pPreviousId);

            DbParameter pPurchased = cmd.CreateParameter();
            pPurchased.ParameterName = "@30";
            pPurchased.Direction = ParameterDirection.Input;
            pPurchased.DbType = DbType.Boolean;
            pPurchased.IsNullable = false;
            cmd.Parameters.Add(pPurchased);

            DbParameter pSerialNum = cmd.CreateParameter();
            pSerialNum.ParameterName = "@31";
            pSerialNum.Direction = ParameterDirection.Input;
            pSerialNum.IsNullable = true;
            cmd.Parameters.Add(pSerialNum);

            // Int32 and bound as int?, as are SkuCount at @33 and UsefulHours at @43.
            DbParameter pServiceHours = cmd.CreateParameter();
            pServiceHours.ParameterName = "@32";
            pServiceHours.Direction = ParameterDirection.Input;
            pServiceHours.DbType = DbType.Int32;
            pServiceHours.IsNullable = true;
            cmd.Parameters.Add(pServiceHours);

            DbParameter pSkuCount = cmd.CreateParameter();
            pSkuCount.ParameterName = "@33";
            pSkuCount.Direction = ParameterDirection.Input;
            pSkuCount.DbType = DbType.Int32;
            pSkuCount.IsNullable = true;
            cmd.Parameters.Add(pSkuCount);

            DbParameter pSkuFraction = cmd.CreateParameter();
            pSkuFraction.ParameterName = "@34";
            pSkuFraction.Direction = ParameterDirection.Input;
            pSkuFraction.IsNullable = true;
            cmd.Parameters.Add(pSkuFraction);

            DbParameter pSortFullPathName = cmd.CreateParameter();
            pSortFullPathName.ParameterName = "@35";
            pSortFullPathName.Direction = ParameterDirection.Input;
            pSortFullPathName.IsNullable = true;
            cmd.Parameters.Add(pSortFullPathName);

            DbParameter pSortName = cmd.CreateParameter();
            pSortName.ParameterName = "@36";
            pSortName.Direction = ParameterDirection.Input;
            pSortName.IsNullable = true;
            cmd.Parameters.Add(pSortName);

            DbParameter pStateId = cmd.CreateParameter();
            pStateId.ParameterName = "@37";
            pStateId.Direction = ParameterDirection.Input;
            pStateId.DbType = DbType.Int64;
            pStateId.IsNullable = true;
            cmd.Parameters.Add(pStateId);

            DbParameter pTag = cmd.CreateParameter();
            pTag.ParameterName = "@38";
            pTag.Direction = ParameterDirection.Input;
            pTag.IsNullable = true;
            cmd.Parameters.Add(pTag);

            DbParameter pUnderWarranty = cmd.CreateParameter();
            pUnderWarranty.ParameterName = "@39";
            pUnderWarranty.Direction = ParameterDirection.Input;
            pUnderWarranty.DbType = DbType.Boolean;
            pUnderWarranty.IsNullable = false;
            cmd.Parameters.Add(pUnderWarranty);

            DbParameter pUpdated = cmd.CreateParameter();
            pUpdated.ParameterName = "@40";
            pUpdated.Direction = ParameterDirection.Input;
            pUpdated.DbType = DbType.DateTime;
            pUpdated.IsNullable = true;
            cmd.Parameters.Add(pUpdated);

            DbParameter pUpdatedById = cmd.CreateParameter();
            pUpdatedById.ParameterName = "@41";
            pUpdatedById.Direction = ParameterDirection.Input;
            pUpdatedById.DbType = DbType.Int64;
            pUpdatedById.IsNullable = true;
            cmd.Parameters.Add(pUpdatedById);

            DbParameter pUpdateNotes = cmd.CreateParameter();
            pUpdateNotes.ParameterName = "@42";
            pUpdateNotes.Direction = ParameterDirection.Input;
            pUpdateNotes.IsNullable = true;
            cmd.Parameters.Add(pUpdateNotes);

            DbParameter pUsefulHours = cmd.CreateParameter();
            pUsefulHours.ParameterName = "@43";
            pUsefulHours.Direction = ParameterDirection.Input;
            pUsefulHours.DbType = DbType.Int32;
            pUsefulHours.IsNullable = true;
            cmd.Parameters.Add(pUsefulHours);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@44";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            // The first of four Journal_ columns, which are flattened from the DTO's Journal
            // object. No flag column is declared for that group.
            DbParameter pJournalAction = cmd.CreateParameter();
            pJournalAction.ParameterName = "@45";
            pJournalAction.Direction = ParameterDirection.Input;
            pJournalAction.IsNullable = false;
            cmd.Parameters.Add(pJournalAction);

            DbParameter pJournalEnd = cmd.CreateParameter();
            pJournalEnd.ParameterName = "@46";
            pJournalEnd.Direction = ParameterDirection.Input;
            pJournalEnd.DbType = DbType.DateTime;
            pJournalEnd.IsNullable = true;
            cmd.Parameters.Add(pJournalEnd);

            DbParameter pJournalStart = cmd.CreateParameter();
            pJournalStart.ParameterName = "@47";
            pJournalStart.Direction = ParameterDirection.Input;
            pJournalStart.DbType = DbType.DateTime;
            pJournalStart.IsNullable = true;
            cmd.Parameters.Add(pJournalStart);

            DbParameter pJournalUserId = cmd.CreateParameter();
            pJournalUserId.ParameterName = "@48";
            pJournalUserId.Direction = ParameterDirection.Input;
            pJournalUserId.DbType = DbType.Int64;
            pJournalUserId.IsNullable = true;
            cmd.Parameters.Add(pJournalUserId);

            // Marks whether the Lease group was present. The Lease, Purchase and Warranty groups
            // each start with such a flag (@49, @58, @65), so a row can tell an absent group apart
            // from a present one whose fields are all null.
            DbParameter pLeaseDefined = cmd.CreateParameter();
            pLeaseDefined.ParameterName = "@49";
            pLeaseDefined.Direction = ParameterDirection.Input;
            pLeaseDefined.DbType = DbType.Boolean;
            pLeaseDefined.IsNullable = false;
            cmd.Parameters.Add(pLeaseDefined);

            DbParameter pLeaseLeaseCycle = cmd.CreateParameter();
            pLeaseLeaseCycle.ParameterName = "@50";
            pLeaseLeaseCycle.Direction = ParameterDirection.Input;
            pLeaseLeaseCycle.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseCycle);

            DbParameter pLeaseLeaseEnd = cmd.CreateParameter();
            pLeaseLeaseEnd.ParameterName = "@51";
            pLeaseLeaseEnd.Direction = ParameterDirection.Input;
            pLeaseLeaseEnd.DbType = DbType.DateTime;
            pLeaseLeaseEnd.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseEnd);

            DbParameter pLeaseLeaseNotes = cmd.CreateParameter();
            pLeaseLeaseNotes.ParameterName = "@52";
            pLeaseLeaseNotes.Direction = ParameterDirection.Input;
            pLeaseLeaseNotes.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseNotes);

            DbParameter pLeaseLeaseStart = cmd.CreateParameter();
            pLeaseLeaseStart.ParameterName = "@53";
            pLeaseLeaseStart.Direction = ParameterDirection.Input;
            pLeaseLeaseStart.DbType = DbType.DateTime;
            pLeaseLeaseStart.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseStart);

            DbParameter pLeaseLeaseVendorId = cmd.CreateParameter();
            pLeaseLeaseVendorId.ParameterName = "@54";
            pLeaseLeaseVendorId.Direction = ParameterDirection.Input;
            pLeaseLeaseVendorId.DbType = DbType.Int64;
            pLeaseLeaseVendorId.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseVendorId);

            // Lease cost is split into an amount column and a currency column (@55, @56). Purchase
            // price (@63, @64) and warranty cost (@71, @72) follow the same layout.
            DbParameter pLeaseLeaseCostAmount = cmd.CreateParameter();
            pLeaseLeaseCostAmount.ParameterName = "@55";
            pLeaseLeaseCostAmount.Direction = ParameterDirection.Input;
            pLeaseLeaseCostAmount.IsNullable = false;
            cmd.Parameters.Add(pLeaseLeaseCostAmount);

            DbParameter pLeaseLeaseCostCurrency = cmd.CreateParameter();
            pLeaseLeaseCostCurrency.ParameterName = "@56";
            pLeaseLeaseCostCurrency.Direction = ParameterDirection.Input;
            pLeaseLeaseCostCurrency.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseCostCurrency);

            // Flattened from MaterializedPath.Path. It is the only column of that group, so no
            // flag goes with it.
            DbParameter pMaterializedPathPath = cmd.CreateParameter();
            pMaterializedPathPath.ParameterName = "@57";
            pMaterializedPathPath.Direction = ParameterDirection.Input;
            pMaterializedPathPath.IsNullable = false;
            cmd.Parameters.Add(pMaterializedPathPath);

            DbParameter pPurchaseDefined = cmd.CreateParameter();
            pPurchaseDefined.ParameterName = "@58";
            pPurchaseDefined.Direction = ParameterDirection.Input;
            pPurchaseDefined.DbType = DbType.Boolean;
            pPurchaseDefined.IsNullable = false;
            cmd.Parameters.Add(pPurchaseDefined);

            DbParameter pPurchasePurchaseDate = cmd.CreateParameter();
            pPurchasePurchaseDate.ParameterName = "@59";
            pPurchasePurchaseDate.Direction = ParameterDirection.Input;
            pPurchasePurchaseDate.DbType = DbType.DateTime;
            pPurchasePurchaseDate.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseDate);

            DbParameter pPurchasePurchaseNotes = cmd.CreateParameter();
            pPurchasePurchaseNotes.ParameterName = "@60";
            pPurchasePurchaseNotes.Direction = ParameterDirection.Input;
            pPurchasePurchaseNotes.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseNotes);

            DbParameter pPurchasePurchaseOrder = cmd.CreateParameter();
            pPurchasePurchaseOrder.ParameterName = "@61";
            pPurchasePurchaseOrder.Direction = ParameterDirection.Input;
            pPurchasePurchaseOrder.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseOrder);

            // Vendor ids are Int64 like every other key column, and they are resolved through
            // BindForeignKey against Organization.
            DbParameter pPurchasePurchaseVendorId = cmd.CreateParameter();
            pPurchasePurchaseVendorId.ParameterName = "@62";
            pPurchasePurchaseVendorId.Direction = ParameterDirection.Input;
            pPurchasePurchaseVendorId.DbType = DbType.Int64;
            pPurchasePurchaseVendorId.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseVendorId);

            DbParameter pPurchasePurchasePriceAmount = cmd.CreateParameter();
            pPurchasePurchasePriceAmount.ParameterName = "@63";
            pPurchasePurchasePriceAmount.Direction = ParameterDirection.Input;
            pPurchasePurchasePriceAmount.IsNullable = false;
            cmd.Parameters.Add(pPurchasePurchasePriceAmount);

            DbParameter pPurchasePurchasePriceCurrency = cmd.CreateParameter();
            pPurchasePurchasePriceCurrency.ParameterName = "@64";
            pPurchasePurchasePriceCurrency.Direction = ParameterDirection.Input;
            pPurchasePurchasePriceCurrency.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchasePriceCurrency);

            DbParameter pWarrantyDefined = cmd.CreateParameter();
            pWarrantyDefined.ParameterName = "@65";
            pWarrantyDefined.Direction = ParameterDirection.Input;
            pWarrantyDefined.DbType = DbType.Boolean;
            pWarrantyDefined.IsNullable = false;
            cmd.Parameters.Add(pWarrantyDefined);

            DbParameter pWarrantyWarrantyEnd = cmd.CreateParameter();
            pWarrantyWarrantyEnd.ParameterName = "@66";
            pWarrantyWarrantyEnd.Direction = ParameterDirection.Input;
            pWarrantyWarrantyEnd.DbType = DbType.DateTime;
            pWarrantyWarrantyEnd.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyEnd);

            DbParameter pWarrantyWarrantyNotes = cmd.CreateParameter();
            pWarrantyWarrantyNotes.ParameterName = "@67";
            pWarrantyWarrantyNotes.Direction = ParameterDirection.Input;
            pWarrantyWarrantyNotes.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyNotes);

            DbParameter pWarrantyWarrantyRMA = cmd.CreateParameter();
            pWarrantyWarrantyRMA.ParameterName = "@68";
            pWarrantyWarrantyRMA.Direction = ParameterDirection.Input;
            pWarrantyWarrantyRMA.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyRMA);

            DbParameter pWarrantyWarrantyStart = cmd.CreateParameter();
            pWarrantyWarrantyStart.ParameterName = "@69";
            pWarrantyWarrantyStart.Direction = ParameterDirection.Input;
            pWarrantyWarrantyStart.DbType = DbType.DateTime;
            pWarrantyWarrantyStart.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyStart);

            DbParameter pWarrantyWarrantyVendorId = cmd.CreateParameter();
            pWarrantyWarrantyVendorId.ParameterName = "@70";
            pWarrantyWarrantyVendorId.Direction = ParameterDirection.Input;
            pWarrantyWarrantyVendorId.DbType = DbType.Int64;
            pWarrantyWarrantyVendorId.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyVendorId);

            DbParameter pWarrantyWarrantyCostAmount = cmd.CreateParameter();
            pWarrantyWarrantyCostAmount.ParameterName = "@71";
            pWarrantyWarrantyCostAmount.Direction = ParameterDirection.Input;
            pWarrantyWarrantyCostAmount.IsNullable = false;
            cmd.Parameters.Add(pWarrantyWarrantyCostAmount);

            // The last parameter, @72. The number of Add calls here must equal the highest @n in
            // both SQL texts plus one; otherwise cmd.Parameters[72] in BindParameters has nothing
            // to refer to.
            DbParameter pWarrantyWarrantyCostCurrency = cmd.CreateParameter();
            pWarrantyWarrantyCostCurrency.ParameterName = "@72";
            pWarrantyWarrantyCostCurrency.Direction = ParameterDirection.Input;
            pWarrantyWarrantyCostCurrency.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyCostCurrency);

        }

        /// <summary>
        /// Fills the 73 parameters of either command for one record. The id argument is the local
        /// key chosen by the caller. modelSet and idSet are passed straight to BindForeignKey,
        /// which turns each referenced DTO into a local key. A model of any type other than
        /// AssetHistory_DTO binds nothing and leaves any earlier values in place.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssetHistory_DTO assetHistory)
            {
                // Parameters are reached by position. Parameters[n] is the one named @n because
                // CreateCommandParameters adds them in that order.
                BindId(cmd.Parameters[0], id);
                // The DTO's own Id becomes SyncId. The local key bound just above comes from the
                // caller, so the two values can differ.
                BindSyncId(cmd.Parameters[1], assetHistory.Id);
                // This helper gets the whole record rather than one property, so the status value
                // comes from its reading of the DTO.
                BindSyncStatus(cmd.Parameters[2], assetHistory);
                // Each BindForeignKey call takes the column name, the name of the table the
                // reference points to, and the referenced DTO. AssetId and ParentId both point at
                // Asset, while AssignedTo, ConfirmBy, CreatedBy, UpdatedBy and the journal user
                // point at Person.
                BindForeignKey(cmd.Parameters[3], "AssetId", "Asset", assetHistory.Asset, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "AssignedToId", "Person", assetHistory.AssignedTo, modelSet, idSet);
                // BindValue gets the column name and the declared type of the value. The type
                // follows the DTO property, so ChildrenCount passes int while Confirmed passes
                // DateTime?.
                BindValue(cmd.Parameters[5], "ChildrenCount", typeof(int), assetHistory.ChildrenCount);
                BindForeignKey(cmd.Parameters[6], "ConditionCodeId", "AssetConditionCode", assetHistory.ConditionCode, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "ConfirmById", "Person", assetHistory.ConfirmBy, modelSet, idSet);
                BindValue(cmd.Parameters[8], "Confirmed", typeof(DateTime?), assetHistory.Confirmed);
                BindValue(cmd.Parameters[9], "CostCode", typeof(string), assetHistory.CostCode);
                BindValue(cmd.Parameters[10], "Created", typeof(DateTime?), assetHistory.Created);
                BindForeignKey(cmd.Parameters[11], "CreatedById", "Person", assetHistory.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[12], "CustomFieldsMissing", typeof(bool), assetHistory.CustomFieldsMissing);
                BindValue(cmd.Parameters[13], "Description", typeof(string), assetHistory.Description);
                BindValue(cmd.Parameters[14], "Disabled", typeof(bool), assetHistory.Disabled);
                BindValue(cmd.Parameters[15], "Expires", typeof(DateTime?), assetHistory.Expires);
                BindValue(cmd.Parameters[16], "FullPathName", typeof(string), assetHistory.FullPathName);
                BindValue(cmd.Parameters[17], "Job", typeof(string), assetHistory.Job);
                BindValue(cmd.Parameters[18], "LastModified", typeof(DateTime?), assetHistory.LastModified);
                // Two references to update tables: LastStateUpdate resolves against
                // StateUpdateRecord and LastUpdate against EntityUpdate.
                BindForeignKey(cmd.Parameters[19], "LastStateUpdateId", "StateUpdateRecord", assetHistory.LastStateUpdate, modelSet, idSet);
                BindForeignKey(cmd.Parameters[20], "LastUpdateId", "EntityUpdate", assetHistory.LastUpdate, modelSet, idSet);
                BindValue(cmd.Parameters[21], "Leased", typeof(bool), assetHistory.Leased);
                BindForeignKey(cmd.Parameters[22], "LocationId", "Location", assetHistory.Location, modelSet, idSet);
                BindValue(cmd.Parameters[23], "Manufactured", typeof(DateTime?), assetHistory.Manufactured);
                BindForeignKey(cmd.Parameters[24], "ModelId", "AssetModel", assetHistory.Model, modelSet, idSet);
                BindValue(cmd.Parameters[25], "Name", typeof(string), assetHistory.Name);
                BindForeignKey(cmd.Parameters[26], "OwnerId", "Organization", assetHistory.Owner, modelSet, idSet);
                BindForeignKey(cmd.Parameters[27], "ParentId", "Asset", assetHistory.Parent, modelSet, idSet);
                BindValue(cmd.Parameters[28], "PerSKURemain", typeof(float?), assetHistory.PerSKURemain);
                // Previous refers to another AssetHistory record, so this row's PreviousId points
                // at another row of the same AssetHistory table.
                BindForeignKey(cmd.Parameters[29], "PreviousId", "AssetHistory", assetHistory.Previous, modelSet, idSet);
                BindValue(cmd.Parameters[30], "Purchased", typeof(bool), assetHistory.Purchased);
                BindValue(cmd.Parameters[31], "SerialNum", typeof(string), assetHistory.SerialNum);
                BindValue(cmd.Parameters[32], "ServiceHours", typeof(int?), assetHistory.ServiceHours);
                BindValue(cmd.Parameters[33], "SkuCount", typeof(int?), assetHistory.SkuCount);
                BindValue(cmd.Parameters[34], "SkuFraction", typeof(float?), assetHistory.SkuFraction);
                // SortFullPathName and SortName are stored as received from the DTO. Nothing in
                // this method derives them from FullPathName or Name.
                BindValue(cmd.Parameters[35], "SortFullPathName", typeof(string), assetHistory.SortFullPathName);
                BindValue(cmd.Parameters[36], "SortName", typeof(string), assetHistory.SortName);
                BindForeignKey(cmd.Parameters[37], "StateId", "EntityState", assetHistory.State, modelSet, idSet);
                BindValue(cmd.Parameters[38], "Tag", typeof(string), assetHistory.Tag);
                BindValue(cmd.Parameters[39], "UnderWarranty", typeof(bool), assetHistory.UnderWarranty);
                BindValue(cmd.Parameters[40], "Updated", typeof(DateTime?), assetHistory.Updated);
                BindForeignKey(cmd.Parameters[41], "UpdatedById", "Person", assetHistory.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[42], "UpdateNotes", typeof(string), assetHistory.UpdateNotes);
                BindValue(cmd.Parameters[43], "UsefulHours", typeof(int?), assetHistory.UsefulHours);
                BindValue(cmd.Parameters[44], "Uuid", typeof(string), assetHistory.Uuid);
                // Journal is flattened with ?.. When Journal is null, Action, End and Start are
                // passed as null, and no flag column records that the group was missing.
                BindValue(cmd.Parameters[45], "Journal_Action", typeof(string), assetHistory.Journal?.Action);
                BindValue(cmd.Parameters[46], "Journal_End", typeof(DateTime?), assetHistory.Journal?.End);
                BindValue(cmd.Parameters[47], "Journal_Start", typeof(DateTime?), assetHistory.Journal?.Start);
                // The journal user is a reference, so unlike the other Journal_ columns it goes
                // through BindForeignKey against Person. When Journal is null, it passes a null
                // reference.
                BindForeignKey(cmd.Parameters[48], "Journal_UserId", "Person", assetHistory.Journal?.User, modelSet, idSet);
                // The flag is true when Lease exists and null otherwise, never false. For example,
                // Lease set with LeaseCost null binds @49 as true and @55, @56 as null, while
                // Lease null binds @49 through @56 all as null.
                BindValue(cmd.Parameters[49], "Lease_Defined", typeof(bool?), assetHistory.Lease != null ? true : null);
                // LeaseCycle is passed with the declared type MeasurePeriod?. Its parameter was
                // given no DbType in CreateCommandParameters.
                BindValue(cmd.Parameters[50], "Lease_LeaseCycle", typeof(MeasurePeriod?), assetHistory.Lease?.LeaseCycle);
                BindValue(cmd.Parameters[51], "Lease_LeaseEnd", typeof(DateTime?), assetHistory.Lease?.LeaseEnd);
                BindValue(cmd.Parameters[52], "Lease_LeaseNotes", typeof(string), assetHistory.Lease?.LeaseNotes);
                BindValue(cmd.Parameters[53], "Lease_LeaseStart", typeof(DateTime?), assetHistory.Lease?.LeaseStart);
                BindForeignKey(cmd.Parameters[54], "Lease_LeaseVendorId", "Organization", assetHistory.Lease?.LeaseVendor, modelSet, idSet);
                // Two ?. steps: the amount is null when either Lease or its LeaseCost is missing,
                // and the same holds for the currency on the next line.
                BindValue(cmd.Parameters[55], "Lease_LeaseCost_Amount", typeof(decimal?), assetHistory.Lease?.LeaseCost?.Amount);
                BindValue(cmd.Parameters[56], "Lease_LeaseCost_Currency", typeof(InternationalCurrency?), assetHistory.Lease?.LeaseCost?.Currency);
                // Taken from MaterializedPath?.Path, so a record without a MaterializedPath passes
                // null here.
                BindValue(cmd.Parameters[57], "MaterializedPath_Path", typeof(string), assetHistory.MaterializedPath?.Path);
                // Follows the same flag pattern as Lease_Defined: true when Purchase is present
                // and null when it is not.
                BindValue(cmd.Parameters[58], "Purchase_Defined", typeof(bool?), assetHistory.Purchase != null ? true : null);
                BindValue(cmd.Parameters[59], "Purchase_PurchaseDate", typeof(DateTime?), assetHistory.Purchase?.PurchaseDate);
                BindValue(cmd.Parameters[60], "Purchase_PurchaseNotes", typeof(string), assetHistory.Purchase?.PurchaseNotes);
                BindValue(cmd.Parameters[61], "Purchase_PurchaseOrder", typeof(string), assetHistory.Purchase?.PurchaseOrder);
                // Purchase, lease and warranty vendors all resolve against Organization, as the
                // owner does.
                BindForeignKey(cmd.Parameters[62], "Purchase_PurchaseVendorId", "Organization", assetHistory.Purchase?.PurchaseVendor, modelSet, idSet);
                BindValue(cmd.Parameters[63], "Purchase_PurchasePrice_Amount", typeof(decimal?), assetHistory.Purchase?.PurchasePrice?.Amount);
                BindValue(cmd.Parameters[64], "Purchase_PurchasePrice_Currency", typeof(InternationalCurrency?), assetHistory.Purchase?.PurchasePrice?.Currency);
                // Warranty follows the same pattern. When Warranty is null, @65 through @72 are
                // all bound from null.
                BindValue(cmd.Parameters[65], "Warranty_Defined", typeof(bool?), assetHistory.Warranty != null ? true : null);
                BindValue(cmd.Parameters[66], "Warranty_WarrantyEnd", typeof(DateTime?), assetHistory.Warranty?.WarrantyEnd);
                BindValue(cmd.Parameters[67], "Warranty_WarrantyNotes", typeof(string), assetHistory.Warranty?.WarrantyNotes);
                BindValue(cmd.Parameters[68], "Warranty_WarrantyRMA", typeof(string), assetHistory.Warranty?.WarrantyRMA);
                BindValue(cmd.Parameters[69], "Warranty_WarrantyStart", typeof(DateTime?), assetHistory.Warranty?.WarrantyStart);
                BindForeignKey(cmd.Parameters[70], "Warranty_WarrantyVendorId", "Organization", assetHistory.Warranty?.WarrantyVendor, modelSet, idSet);
                BindValue(cmd.Parameters[71], "Warranty_WarrantyCost_Amount", typeof(decimal?), assetHistory.Warranty?.WarrantyCost?.Amount);
                // The last binding, at index 72. Every index from 0 to 72 is bound exactly once in
                // this method, which matches the 73 declared parameters.
                BindValue(cmd.Parameters[72], "Warranty_WarrantyCost_Currency", typeof(InternationalCurrency?), assetHistory.Warranty?.WarrantyCost?.Currency);
            }
        }
    }
}
