/*
 * Prepares the two commands that write one synchronised asset record into the local Asset table,
 * and fills them from that record. Both commands share one positional layout of 76 parameters, @0
 * to @75. CreateCommandParameters declares them in column order, and BindParameters fills them by
 * index, so the column lists, placeholder names and binding indexes must always change together.
 * The nested lease, purchase and warranty groups and the materialized path are flattened into
 * prefixed columns. References to other records go through BindForeignKey with the name of the
 * table they point to.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps Asset_DTO and Asset_MDTO records from synchronised data onto the local Asset table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Gives the base handler the target table name and the two record types this handler
        /// accepts; BindParameters tests for each of those types itself.
        /// </summary>
        internal AssetImportHandler()
            : base("Asset", typeof(Asset_DTO), typeof(Asset_MDTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // Each call takes a new command from the factory, so each command owns its own
            // parameter collection; this method sets only the text and the parameters.
            DbCommand cmd = dbCommandFactory();
            // Column order here fixes what each placeholder means. Moving a column without moving
            // its @n and its BindParameters index would store values under the wrong column.
            cmd.CommandText = "INSERT OR REPLACE INTO Asset (\"Id\", \"SyncId\", \"SyncStatus\", \"AssignedToId\", \"ChildrenCount\", \"ConditionCodeId\", \"ConfirmById\", \"Confirmed\", \"CostCode\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Expires\", \"FullPathName\", \"Job\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Leased\", \"LocationId\", \"Manufactured\", \"MarkedForPurge\", \"ModelId\", \"Name\", \"NotPermittedAttributesWithValues\", \"OwnerId\", \"ParentId\", \"PerSKURemain\", \"Purchased\", \"SerialNum\", \"ServiceAgePercent\", \"ServiceEnd\", \"ServiceHours\", \"ServiceStart\", \"ServiceUpdated\", \"SkuCount\", \"SkuFraction\", \"SortFullPathName\", \"SortName\", \"StateId\", \"Tag\", \"UnderWarranty\", \"Updated\", \"UpdatedById\", \"UpdateNotes\", \"UsefulAgePercent\", \"UsefulEnd\", \"UsefulHours\", \"UsefulStart\", \"UsefulUpdated\", \"Uuid\", \"Lease_Defined\", \"Lease_LeaseCycle\", \"Lease_LeaseEnd\", \"Lease_LeaseNotes\", \"Lease_LeaseStart\", \"Lease_LeaseVendorId\", \"Lease_LeaseCost_Amount\", \"Lease_LeaseCost_Currency\", \"MaterializedPath_Path\", \"Purchase_Defined\", \"Purchase_PurchaseDate\", \"Purchase_PurchaseNotes\", \"Purchase_PurchaseOrder\", \"Purchase_PurchaseVendorId\", \"Purchase_PurchasePrice_Amount\", \"Purchase_PurchasePrice_Currency\", \"Warranty_Defined\", \"Warranty_WarrantyEnd\", \"Warranty_WarrantyNotes\", \"Warranty_WarrantyRMA\", \"Warranty_WarrantyStart\", \"Warranty_WarrantyVendorId\", \"Warranty_WarrantyCost_Amount\", \"Warranty_WarrantyCost_Currency\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66, @67, @68, @69, @70, @71, @72, @73, @74, @75)";
            // Parameters are added after the text. Their names must match the placeholders, and
            // their positions must match the indexes BindParameters uses.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // The first SELECT inside EXISTS has no FROM clause, so its column names refer to the
            // row being updated and it yields that row's current values. EXCEPT drops that row
            // when the parameter row matches it column for column. Example: if only Name differs,
            // the row survives EXCEPT, EXISTS is true and the update runs; if every value matches,
            // nothing is written. EXCEPT treats two NULLs as equal, so a null column bound to a
            // null parameter does not count as a change. OR REPLACE again deletes any other row
            // that the new values clash with on a unique key.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE Asset SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssignedToId\" = @3, \"ChildrenCount\" = @4, \"ConditionCodeId\" = @5, \"ConfirmById\" = @6, \"Confirmed\" = @7, \"CostCode\" = @8, \"Created\" = @9, \"CreatedById\" = @10, \"Description\" = @11, \"Disabled\" = @12, \"Expires\" = @13, \"FullPathName\" = @14, \"Job\" = @15, \"LastModified\" = @16, \"LastStateUpdateId\" = @17, \"LastUpdateId\" = @18, \"Leased\" = @19, \"LocationId\" = @20, \"Manufactured\" = @21, \"MarkedForPurge\" = @22, \"ModelId\" = @23, \"Name\" = @24, \"NotPermittedAttributesWithValues\" = @25, \"OwnerId\" = @26, \"ParentId\" = @27, \"PerSKURemain\" = @28, \"Purchased\" = @29, \"SerialNum\" = @30, \"ServiceAgePercent\" = @31, \"ServiceEnd\" = @32, \"ServiceHours\" = @33, \"ServiceStart\" = @34, \"ServiceUpdated\" = @35, \"SkuCount\" = @36, \"SkuFraction\" = @37, \"SortFullPathName\" = @38, \"SortName\" = @39, \"StateId\" = @40, \"Tag\" = @41, \"UnderWarranty\" = @42, \"Updated\" = @43, \"UpdatedById\" = @44, \"UpdateNotes\" = @45, \"UsefulAgePercent\" = @46, \"UsefulEnd\" = @47, \"UsefulHours\" = @48, \"UsefulStart\" = @49, \"UsefulUpdated\" = @50, \"Uuid\" = @51, \"Lease_Defined\" = @52, \"Lease_LeaseCycle\" = @53, \"Lease_LeaseEnd\" = @54, \"Lease_LeaseNotes\" = @55, \"Lease_LeaseStart\" = @56, \"Lease_LeaseVendorId\" = @57, \"Lease_LeaseCost_Amount\" = @58, \"Lease_LeaseCost_Currency\" = @59, \"MaterializedPath_Path\" = @60, \"Purchase_Defined\" = @61, \"Purchase_PurchaseDate\" = @62, \"Purchase_PurchaseNotes\" = @63, \"Purchase_PurchaseOrder\" = @64, \"Purchase_PurchaseVendorId\" = @65, \"Purchase_PurchasePrice_Amount\" = @66, \"Purchase_PurchasePrice_Currency\" = @67, \"Warranty_Defined\" = @68, \"Warranty_WarrantyEnd\" = @69, \"Warranty_WarrantyNotes\" = @70, \"Warranty_WarrantyRMA\" = @71, \"Warranty_WarrantyStart\" = @72, \"Warranty_WarrantyVendorId\" = @73, \"Warranty_WarrantyCost_Amount\" = @74, \"Warranty_WarrantyCost_Currency\" = @75 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssignedToId\", \"ChildrenCount\", \"ConditionCodeId\", \"ConfirmById\", \"Confirmed\", \"CostCode\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"Expires\", \"FullPathName\", \"Job\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Leased\", \"LocationId\", \"Manufactured\", \"MarkedForPurge\", \"ModelId\", \"Name\", \"NotPermittedAttributesWithValues\", \"OwnerId\", \"ParentId\", \"PerSKURemain\", \"Purchased\", \"SerialNum\", \"ServiceAgePercent\", \"ServiceEnd\", \"ServiceHours\", \"ServiceStart\", \"ServiceUpdated\", \"SkuCount\", \"SkuFraction\", \"SortFullPathName\", \"SortName\", \"StateId\", \"Tag\", \"UnderWarranty\", \"Updated\", \"UpdatedById\", \"UpdateNotes\", \"UsefulAgePercent\", \"UsefulEnd\", \"UsefulHours\", \"UsefulStart\", \"UsefulUpdated\", \"Uuid\", \"Lease_Defined\", \"Lease_LeaseCycle\", \"Lease_LeaseEnd\", \"Lease_LeaseNotes\", \"Lease_LeaseStart\", \"Lease_LeaseVendorId\", \"Lease_LeaseCost_Amount\", \"Lease_LeaseCost_Currency\", \"MaterializedPath_Path\", \"Purchase_Defined\", \"Purchase_PurchaseDate\", \"Purchase_PurchaseNotes\", \"Purchase_PurchaseOrder\", \"Purchase_PurchaseVendorId\", \"Purchase_PurchasePrice_Amount\", \"Purchase_PurchasePrice_Currency\", \"Warranty_Defined\", \"Warranty_WarrantyEnd\", \"Warranty_WarrantyNotes\", \"Warranty_WarrantyRMA\", \"Warranty_WarrantyStart\", \"Warranty_WarrantyVendorId\", \"Warranty_WarrantyCost_Amount\", \"Warranty_WarrantyCost_Currency\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66, @67, @68, @69, @70, @71, @72, @73, @74, @75)";
            // Uses the same builder as the insert. @0 appears here only in the WHERE clause, and
            // @1 to @75 each appear twice, once in SET and once in the EXCEPT row.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // @0 carries the local row key from the id argument, not from the record. It is the
            // only value the update's WHERE clause matches on, and being bound from a long it
            // cannot be null.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            // @1 holds the record's own Id from the synchronised data, which BindSyncId stores in
            // SyncId beside the local key. It is declared nullable.
            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            // @2 is filled by BindSyncStatus from the whole record rather than from one property,
            // as an Int32.
            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // @3 is the first foreign-key parameter: Int64, nullable, and bound through
            // BindForeignKey with the target table Person. The same shape repeats for fourteen
            // more keys, ending with the three vendor ids at @57, @65 and @73.
            DbParameter pAssignedToId = cmd.CreateParameter();
            pAssignedToId.ParameterName = "@3";
            pAssignedToId.Direction = ParameterDirection.Input;
            pAssignedToId.DbType = DbType.Int64;
            pAssignedToId.IsNullable = true;
            cmd.Parameters.Add(pAssignedToId);

            // @4 ChildrenCount is bound with the declared type int rather than int?, matching its
            // non-nullable declaration here.
            DbParameter pChildrenCount = cmd.CreateParameter();
            pChildrenCount.ParameterName = "@4";
            pChildrenCount.Direction = ParameterDirection.Input;
            pChildrenCount.DbType = DbType.Int32;
            pChildrenCount.IsNullable = false;
            cmd.Parameters.Add(pChildrenCount);

            // @5 points into AssetConditionCode; @6 ConfirmById points into Person, as do
            // CreatedById and UpdatedById.
            DbParameter pConditionCodeId = cmd.CreateParameter();
            pConditionCodeId.ParameterName = "@5";
            pConditionCodeId.Direction = ParameterDirection.Input;
            pConditionCodeId.DbType = DbType.Int64;
            pConditionCodeId.IsNullable = true;
            cmd.Parameters.Add(pConditionCodeId);

            DbParameter pConfirmById = cmd.CreateParameter();
            pConfirmById.ParameterName = "@6";
            pConfirmById.Direction = ParameterDirection.Input;
            pConfirmById.DbType = DbType.Int64;
            pConfirmById.IsNullable = true;
            cmd.Parameters.Add(pConfirmById);

            // @7 is the first date parameter. Like every date column here it is a nullable
            // DateTime and is bound with typeof(DateTime?).
            DbParameter pConfirmed = cmd.CreateParameter();
            pConfirmed.ParameterName = "@7";
            pConfirmed.Direction = ParameterDirection.Input;
            pConfirmed.DbType = DbType.DateTime;
            pConfirmed.IsNullable = true;
            cmd.Parameters.Add(pConfirmed);

            // @8 is the first text parameter. Text parameters set no DbType here.
            DbParameter pCostCode = cmd.CreateParameter();
            pCostCode.ParameterName = "@8";
            pCostCode.Direction = ParameterDirection.Input;
            pCostCode.IsNullable = true;
            cmd.Parameters.Add(pCostCode);

            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@9";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            // @10 CreatedById is another nullable Int64 key bound against the Person table.
            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@10";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@11";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            // @12 Disabled is one of five non-nullable booleans bound with typeof(bool); Leased,
            // MarkedForPurge, Purchased and UnderWarranty follow the same pattern.
            DbParameter pDisabled = cmd.CreateParameter();
            pDisabled.ParameterName = "@12";
            pDisabled.Direction = ParameterDirection.Input;
            pDisabled.DbType = DbType.Boolean;
            pDisabled.IsNullable = false;
            cmd.Parameters.Add(pDisabled);

            DbParameter pExpires = cmd.CreateParameter();
            pExpires.ParameterName = "@13";
            pExpires.Direction = ParameterDirection.Input;
            pExpires.DbType = DbType.DateTime;
            pExpires.IsNullable = true;
            cmd.Parameters.Add(pExpires);

            DbParameter pFullPathName = cmd.CreateParameter();
            pFullPathName.ParameterName = "@14";
            pFullPathName.Direction = ParameterDirection.Input;
            pFullPathName.IsNullable = true;
            cmd.Parameters.Add(pFullPathName);

            DbParameter pJob = cmd.CreateParameter();
            pJob.ParameterName = "@15";
            pJob.Direction = ParameterDirection.Input;
            pJob.IsNullable = true;
            cmd.Parameters.Add(pJob);

            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@16";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            // @17 and @18 point into StateUpdateRecord and EntityUpdate respectively.
            DbParameter pLastStateUpdateId = cmd.CreateParameter();
            pLastStateUpdateId.ParameterName = "@17";
            pLastStateUpdateId.Direction = ParameterDirection.Input;
            pLastStateUpdateId.DbType = DbType.Int64;
            pLastStateUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastStateUpdateId);

            DbParameter pLastUpdateId = cmd.CreateParameter();
            pLastUpdateId.ParameterName = "@18";
            pLastUpdateId.Direction = ParameterDirection.Input;
            pLastUpdateId.DbType = DbType.Int64;
            pLastUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastUpdateId);

            DbParameter pLeased = cmd.CreateParameter();
            pLeased.ParameterName = "@19";
            pLeased.Direction = ParameterDirection.Input;
            pLeased.DbType = DbType.Boolean;
            pLeased.IsNullable = false;
            cmd.Parameters.Add(pLeased);

            // @20 LocationId points into Location.
            DbParameter pLocationId = cmd.CreateParameter();
            pLocationId.ParameterName = "@20";
            pLocationId.Direction = ParameterDirection.Input;
            pLocationId.DbType = DbType.Int64;
            pLocationId.IsNullable = true;
            cmd.Parameters.Add(pLocationId);

            DbParameter pManufactured = cmd.CreateParameter();
            pManufactured.ParameterName = "@21";
            pManufactured.Direction = ParameterDirection.Input;
            pManufactured.DbType = DbType.DateTime;
            pManufactured.IsNullable = true;
            cmd.Parameters.Add(pManufactured);

            DbParameter pMarkedForPurge = cmd.CreateParameter();
            pMarkedForPurge.ParameterName = "@22";
            pMarkedForPurge.Direction = ParameterDirection.Input;
            pMarkedForPurge.DbType = DbType.Boolean;
            pMarkedForPurge.IsNullable = false;
            cmd.Parameters.Add(pMarkedForPurge);

            // @23 ModelId points into AssetModel.
            DbParameter pModelId = cmd.CreateParameter();
            pModelId.ParameterName = "@23";
            pModelId.Direction = ParameterDirection.Input;
            pModelId.DbType = DbType.Int64;
            pModelId.IsNullable = true;
            cmd.Parameters.Add(pModelId);

            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@24";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

            // @25 is bound to null for every Asset_DTO. Only the last statement of BindParameters
            // replaces it, for an Asset_MDTO whose NotPermittedAttributesWithValues list has at
            // least one entry.
            DbParameter pNotPermittedAttributesWithValues = cmd.CreateParameter();
            pNotPermittedAttributesWithValues.ParameterName = "@25";
            pNotPermittedAttributesWithValues.Direction = ParameterDirection.Input;
            pNotPermittedAttributesWithValues.IsNullable = true;
            cmd.Parameters.Add(pNotPermittedAttributesWithValues);

            // @26 OwnerId points into Organization, the same table the three vendor keys use.
            DbParameter pOwnerId = cmd.CreateParameter();
            pOwnerId.ParameterName = "@26";
            pOwnerId.Direction = ParameterDirection.Input;
            pOwnerId.DbType = DbType.Int64;
            pOwnerId.IsNullable = true;
            cmd.Parameters.Add(pOwnerId);

            // @27 ParentId points back into the Asset table itself, so one asset row can reference
            // another.
            DbParameter pParentId = cmd.CreateParameter();
            pParentId.ParameterName = "@27";
            pParentId.Direction = ParameterDirection.Input;
            pParentId.DbType = DbType.Int64;
            pParentId.IsNullable = true;
            cmd.Parameters.Add(pParentId);

            // @28 PerSKURemain is bound as float? with no DbType. ServiceAgePercent, SkuFraction
            // and UsefulAgePercent follow the same pattern.
            DbParameter pPerSKURemain = cmd.CreateParameter();
            pPerSKURemain.ParameterName = "@28";
            pPerSKURemain.Direction = ParameterDirection.Input;
            pPerSKURemain.IsNullable = true;
            cmd.Parameters.Add(pPerSKURemain);

            DbParameter pPurchased = cmd.CreateParameter();
            pPurchased.ParameterName = "@29";
            pPurchased.Direction = ParameterDirection.Input;
            pPurchased.DbType = DbType.Boolean;
            pPurchased.IsNullable = false;
            cmd.Parameters.Add(pPurchased);

            DbParameter pSerialNum = cmd.CreateParameter();
            pSerialNum.ParameterName = "@30";
            pSerialNum.Direction = ParameterDirection.Input;
            pSerialNum.IsNullable = true;
            cmd.Parameters.Add(pSerialNum);

            DbParameter pServiceAgePercent = cmd.CreateParameter();
            pServiceAgePercent.ParameterName = "@31";
            pServiceAgePercent.Direction = ParameterDirection.Input;
            pServiceAgePercent.IsNullable = true;
            cmd.Parameters.Add(pServiceAgePercent);

            DbParameter pServiceEnd = cmd.CreateParameter();
            pServiceEnd.ParameterName = "@32";
            pServiceEnd.Direction = ParameterDirection.Input;
            pServiceEnd.DbType = DbType.DateTime;
            pServiceEnd.IsNullable = true;
            cmd.Parameters.Add(pServiceEnd);

            // @33 ServiceHours is a nullable Int32 bound as int?. SkuCount at @36 and UsefulHours
            // at @48 match it.
            DbParameter pServiceHours = cmd.CreateParameter();
            pServiceHours.ParameterName = "@33";
            pServiceHours.Direction = ParameterDirection.Input;
            pServiceHours.DbType = DbType.Int32;
            pServiceHours.IsNullable = true;
            cmd.Parameters.Add(pServiceHours);

            DbParameter pServiceStart = cmd.CreateParameter();
            pServiceStart.ParameterName = "@34";
            pServiceStart.Direction = ParameterDirection.Input;
            pServiceStart.DbType = DbType.DateTime;
            pServiceStart.IsNullable = true;
            cmd.Parameters.Add(pServiceStart);

            DbParameter pServiceUpdated = cmd.CreateParameter();
            pServiceUpdated.ParameterName = "@35";
            pServiceUpdated.Direction = ParameterDirection.Input;
            pServiceUpdated.DbType = DbType.DateTime;
            pServiceUpdated.IsNullable = true;
            cmd.Parameters.Add(pServiceUpdated);

            DbParameter pSkuCount = cmd.CreateParameter();
            pSkuCount.ParameterName = "@36";
            pSkuCount.Direction = ParameterDirection.Input;
            pSkuCount.DbType = DbType.Int32;
            pSkuCount.IsNullable = true;
            cmd.Parameters.Add(pSkuCount);

            DbParameter pSkuFraction = cmd.CreateParameter();
            pSkuFraction.ParameterName = "@37";
            pSkuFraction.Direction = ParameterDirection.Input;
            pSkuFraction.IsNullable = true;
            cmd.Parameters.Add(pSkuFraction);

            DbParameter pSortFullPathName = cmd.CreateParameter();
            pSortFullPathName.ParameterName = "@38";
            pSortFullPathName.Direction = ParameterDirection.Input;
            pSortFullPathName.IsNullable = true;
            cmd.Parameters.Add(pSortFullPathName);

            DbParameter pSortName = cmd.CreateParameter();
            pSortName.ParameterName = "@39";
            pSortName.Direction = ParameterDirection.Input;
            pSortName.IsNullable = true;
            cmd.Parameters.Add(pSortName);

            // @40 StateId points into EntityState.
            DbParameter pStateId = cmd.CreateParameter();
            pStateId.ParameterName = "@40";
            pStateId.Direction = ParameterDirection.Input;
            pStateId.DbType = DbType.Int64;
            pStateId.IsNullable = true;
            cmd.Parameters.Add(pStateId);

            DbParameter pTag = cmd.CreateParameter();
            pTag.ParameterName = "@41";
            pTag.Direction = ParameterDirection.Input;
            pTag.IsNullable = true;
            cmd.Parameters.Add(pTag);

            DbParameter pUnderWarranty = cmd.CreateParameter();
            pUnderWarranty.ParameterName = "@42";
            pUnderWarranty.Direction = ParameterDirection.Input;
            pUnderWarranty.DbType = DbType.Boolean;
            pUnderWarranty.IsNullable = false;
            cmd.Parameters.Add(pUnderWarranty);

            DbParameter pUpdated = cmd.CreateParameter();
            pUpdated.ParameterName = "@43";
            pUpdated.Direction = ParameterDirection.Input;
            pUpdated.DbType = DbType.DateTime;
            pUpdated.IsNullable = true;
            cmd.Parameters.Add(pUpdated);

            DbParameter pUpdatedById = cmd.CreateParameter();
            pUpdatedById.ParameterName = "@44";
            pUpdatedById.Direction = ParameterDirection.Input;
            pUpdatedById.DbType = DbType.Int64;
            pUpdatedById.IsNullable = true;
            cmd.Parameters.Add(pUpdatedById);

            DbParameter pUpdateNotes = cmd.CreateParameter();
            pUpdateNotes.ParameterName = "@45";
            pUpdateNotes.Direction = ParameterDirection.Input;
            pUpdateNotes.IsNullable = true;
            cmd.Parameters.Add(pUpdateNotes);

            DbParameter pUsefulAgePercent = cmd.CreateParameter();
            pUsefulAgePercent.ParameterName = "@46";
            pUsefulAgePercent.Direction = ParameterDirection.Input;
            pUsefulAgePercent.IsNullable = true;
            cmd.Parameters.Add(pUsefulAgePercent);

            DbParameter pUsefulEnd = cmd.CreateParameter();
            pUsefulEnd.ParameterName = "@47";
            pUsefulEnd.Direction = ParameterDirection.Input;
            pUsefulEnd.DbType = DbType.DateTime;
            pUsefulEnd.IsNullable = true;
            cmd.Parameters.Add(pUsefulEnd);

            DbParameter pUsefulHours = cmd.CreateParameter();
            pUsefulHours.ParameterName = "@48";
            pUsefulHours.Direction = ParameterDirection.Input;
            pUsefulHours.DbType = DbType.Int32;
            pUsefulHours.IsNullable = true;
            cmd.Parameters.Add(pUsefulHours);

            DbParameter pUsefulStart = cmd.CreateParameter();
            pUsefulStart.ParameterName = "@49";
            pUsefulStart.Direction = ParameterDirection.Input;
            pUsefulStart.DbType = DbType.DateTime;
            pUsefulStart.IsNullable = true;
            cmd.Parameters.Add(pUsefulStart);

            DbParameter pUsefulUpdated = cmd.CreateParameter();
            pUsefulUpdated.ParameterName = "@50";
            pUsefulUpdated.Direction = ParameterDirection.Input;
            pUsefulUpdated.DbType = DbType.DateTime;
            pUsefulUpdated.IsNullable = true;
            cmd.Parameters.Add(pUsefulUpdated);

            // @51 Uuid is bound as a string with no DbType, like the other text columns.
            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@51";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            // @52 starts the Lease group, seven parameters from @52 to @59 with Defined first.
            // Lease_Defined lets a row tell a missing lease apart from a lease whose fields are
            // all empty.
            DbParameter pLeaseDefined = cmd.CreateParameter();
            pLeaseDefined.ParameterName = "@52";
            pLeaseDefined.Direction = ParameterDirection.Input;
            pLeaseDefined.DbType = DbType.Boolean;
            pLeaseDefined.IsNullable = false;
            cmd.Parameters.Add(pLeaseDefined);

            // @53 LeaseCycle holds an enum bound as MeasurePeriod?, with no DbType set.
            DbParameter pLeaseLeaseCycle = cmd.CreateParameter();
            pLeaseLeaseCycle.ParameterName = "@53";
            pLeaseLeaseCycle.Direction = ParameterDirection.Input;
            pLeaseLeaseCycle.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseCycle);

            DbParameter pLeaseLeaseEnd = cmd.CreateParameter();
            pLeaseLeaseEnd.ParameterName = "@54";
            pLeaseLeaseEnd.Direction = ParameterDirection.Input;
            pLeaseLeaseEnd.DbType = DbType.DateTime;
            pLeaseLeaseEnd.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseEnd);

            DbParameter pLeaseLeaseNotes = cmd.CreateParameter();
            pLeaseLeaseNotes.ParameterName = "@55";
            pLeaseLeaseNotes.Direction = ParameterDirection.Input;
            pLeaseLeaseNotes.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseNotes);

            DbParameter pLeaseLeaseStart = cmd.CreateParameter();
            pLeaseLeaseStart.ParameterName = "@56";
            pLeaseLeaseStart.Direction = ParameterDirection.Input;
            pLeaseLeaseStart.DbType = DbType.DateTime;
            pLeaseLeaseStart.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseStart);

            DbParameter pLeaseLeaseVendorId = cmd.CreateParameter();
            pLeaseLeaseVendorId.ParameterName = "@57";
            pLeaseLeaseVendorId.Direction = ParameterDirection.Input;
            pLeaseLeaseVendorId.DbType = DbType.Int64;
            pLeaseLeaseVendorId.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseVendorId);

            // @58 and @59 split the lease cost into an amount (decimal?) and a currency
            // (InternationalCurrency?). Both are read through LeaseCost, which may itself be
            // absent.
            DbParameter pLeaseLeaseCostAmount = cmd.CreateParameter();
            pLeaseLeaseCostAmount.ParameterName = "@58";
            pLeaseLeaseCostAmount.Direction = ParameterDirection.Input;
            pLeaseLeaseCostAmount.IsNullable = false;
            cmd.Parameters.Add(pLeaseLeaseCostAmount);

            DbParameter pLeaseLeaseCostCurrency = cmd.CreateParameter();
            pLeaseLeaseCostCurrency.ParameterName = "@59";
            pLeaseLeaseCostCurrency.Direction = ParameterDirection.Input;
            pLeaseLeaseCostCurrency.IsNullable = true;
            cmd.Parameters.Add(pLeaseLeaseCostCurrency);

            // @60 stores only the Path string taken from MaterializedPath.
            DbParameter pMaterializedPathPath = cmd.CreateParameter();
            pMaterializedPathPath.ParameterName = "@60";
            pMaterializedPathPath.Direction = ParameterDirection.Input;
            pMaterializedPathPath.IsNullable = false;
            cmd.Parameters.Add(pMaterializedPathPath);

            // @61 to @67 repeat the lease layout for Purchase: Defined, date, notes, order number,
            // vendor key, then price amount and currency.
            DbParameter pPurchaseDefined = cmd.CreateParameter();
            pPurchaseDefined.ParameterName = "@61";
            pPurchaseDefined.Direction = ParameterDirection.Input;
            pPurchaseDefined.DbType = DbType.Boolean;
            pPurchaseDefined.IsNullable = false;
            cmd.Parameters.Add(pPurchaseDefined);

            DbParameter pPurchasePurchaseDate = cmd.CreateParameter();
            pPurchasePurchaseDate.ParameterName = "@62";
            pPurchasePurchaseDate.Direction = ParameterDirection.Input;
            pPurchasePurchaseDate.DbType = DbType.DateTime;
            pPurchasePurchaseDate.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseDate);

            DbParameter pPurchasePurchaseNotes = cmd.CreateParameter();
            pPurchasePurchaseNotes.ParameterName = "@63";
            pPurchasePurchaseNotes.Direction = ParameterDirection.Input;
            pPurchasePurchaseNotes.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseNotes);

            DbParameter pPurchasePurchaseOrder = cmd.CreateParameter();
            pPurchasePurchaseOrder.ParameterName = "@64";
            pPurchasePurchaseOrder.Direction = ParameterDirection.Input;
            pPurchasePurchaseOrder.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseOrder);

            DbParameter pPurchasePurchaseVendorId = cmd.CreateParameter();
            pPurchasePurchaseVendorId.ParameterName = "@65";
            pPurchasePurchaseVendorId.Direction = ParameterDirection.Input;
            pPurchasePurchaseVendorId.DbType = DbType.Int64;
            pPurchasePurchaseVendorId.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchaseVendorId);

            DbParameter pPurchasePurchasePriceAmount = cmd.CreateParameter();
            pPurchasePurchasePriceAmount.ParameterName = "@66";
            pPurchasePurchasePriceAmount.Direction = ParameterDirection.Input;
            pPurchasePurchasePriceAmount.IsNullable = false;
            cmd.Parameters.Add(pPurchasePurchasePriceAmount);

            DbParameter pPurchasePurchasePriceCurrency = cmd.CreateParameter();
            pPurchasePurchasePriceCurrency.ParameterName = "@67";
            pPurchasePurchasePriceCurrency.Direction = ParameterDirection.Input;
            pPurchasePurchasePriceCurrency.IsNullable = true;
            cmd.Parameters.Add(pPurchasePurchasePriceCurrency);

            // @68 to @75 repeat the same layout for Warranty, with an extra RMA text column at
            // @71.
            DbParameter pWarrantyDefined = cmd.CreateParameter();
            pWarrantyDefined.ParameterName = "@68";
            pWarrantyDefined.Direction = ParameterDirection.Input;
            pWarrantyDefined.DbType = DbType.Boolean;
            pWarrantyDefined.IsNullable = false;
            cmd.Parameters.Add(pWarrantyDefined);

            DbParameter pWarrantyWarrantyEnd = cmd.CreateParameter();
            pWarrantyWarrantyEnd.ParameterName = "@69";
            pWarrantyWarrantyEnd.Direction = ParameterDirection.Input;
            pWarrantyWarrantyEnd.DbType = DbType.DateTime;
            pWarrantyWarrantyEnd.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyEnd);

            DbParameter pWarrantyWarrantyNotes = cmd.CreateParameter();
            pWarrantyWarrantyNotes.ParameterName = "@70";
            pWarrantyWarrantyNotes.Direction = ParameterDirection.Input;
            pWarrantyWarrantyNotes.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyNotes);

            DbParameter pWarrantyWarrantyRMA = cmd.CreateParameter();
            pWarrantyWarrantyRMA.ParameterName = "@71";
            pWarrantyWarrantyRMA.Direction = ParameterDirection.Input;
            pWarrantyWarrantyRMA.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyRMA);

            DbParameter pWarrantyWarrantyStart = cmd.CreateParameter();
            pWarrantyWarrantyStart.ParameterName = "@72";
            pWarrantyWarrantyStart.Direction = ParameterDirection.Input;
            pWarrantyWarrantyStart.DbType = DbType.DateTime;
            pWarrantyWarrantyStart.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyStart);

            DbParameter pWarrantyWarrantyVendorId = cmd.CreateParameter();
            pWarrantyWarrantyVendorId.ParameterName = "@73";
            pWarrantyWarrantyVendorId.Direction = ParameterDirection.Input;
            pWarrantyWarrantyVendorId.DbType = DbType.Int64;
            pWarrantyWarrantyVendorId.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyVendorId);

            DbParameter pWarrantyWarrantyCostAmount = cmd.CreateParameter();
            pWarrantyWarrantyCostAmount.ParameterName = "@74";
            pWarrantyWarrantyCostAmount.Direction = ParameterDirection.Input;
            pWarrantyWarrantyCostAmount.IsNullable = false;
            cmd.Parameters.Add(pWarrantyWarrantyCostAmount);

            // @75 is the last parameter, index 75 of 76. A new column needs a new parameter here,
            // a placeholder in both statements, a column in the update's EXISTS list and a new
            // BindParameters line.
            DbParameter pWarrantyWarrantyCostCurrency = cmd.CreateParameter();
            pWarrantyWarrantyCostCurrency.ParameterName = "@75";
            pWarrantyWarrantyCostCurrency.Direction = ParameterDirection.Input;
            pWarrantyWarrantyCostCurrency.IsNullable = true;
            cmd.Parameters.Add(pWarrantyWarrantyCostCurrency);

        }

        /// <summary>
        /// Fills every parameter of a command from either create method with values from one
        /// record. id is the local row key. modelSet and idSet are passed unchanged to each
        /// BindForeignKey call. Each call gives the parameter by index, the column name, and either
        /// the declared CLR type of the value or, for references, the target table name. A model of
        /// neither type binds nothing here.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // This branch binds each of the 76 parameters in index order, 0 to 75, one call per
            // parameter.
            if (model is Asset_DTO asset)
            {
                // The local key and the record's Id go to different columns: @0 gets the local id,
                // and @1 gets the SyncId taken from asset.Id.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], asset.Id);
                BindSyncStatus(cmd.Parameters[2], asset);
                // For references, the arguments are the column, the table the key points into, and
                // the referenced object from the record; modelSet and idSet go along for the
                // lookup.
                BindForeignKey(cmd.Parameters[3], "AssignedToId", "Person", asset.AssignedTo, modelSet, idSet);
                BindValue(cmd.Parameters[4], "ChildrenCount", typeof(int), asset.ChildrenCount);
                BindForeignKey(cmd.Parameters[5], "ConditionCodeId", "AssetConditionCode", asset.ConditionCode, modelSet, idSet);
                BindForeignKey(cmd.Parameters[6], "ConfirmById", "Person", asset.ConfirmBy, modelSet, idSet);
                BindValue(cmd.Parameters[7], "Confirmed", typeof(DateTime?), asset.Confirmed);
                BindValue(cmd.Parameters[8], "CostCode", typeof(string), asset.CostCode);
                BindValue(cmd.Parameters[9], "Created", typeof(DateTime?), asset.Created);
                BindForeignKey(cmd.Parameters[10], "CreatedById", "Person", asset.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[11], "Description", typeof(string), asset.Description);
                BindValue(cmd.Parameters[12], "Disabled", typeof(bool), asset.Disabled);
                BindValue(cmd.Parameters[13], "Expires", typeof(DateTime?), asset.Expires);
                BindValue(cmd.Parameters[14], "FullPathName", typeof(string), asset.FullPathName);
                BindValue(cmd.Parameters[15], "Job", typeof(string), asset.Job);
                BindValue(cmd.Parameters[16], "LastModified", typeof(DateTime?), asset.LastModified);
                BindForeignKey(cmd.Parameters[17], "LastStateUpdateId", "StateUpdateRecord", asset.LastStateUpdate, modelSet, idSet);
                BindForeignKey(cmd.Parameters[18], "LastUpdateId", "EntityUpdate", asset.LastUpdate, modelSet, idSet);
                BindValue(cmd.Parameters[19], "Leased", typeof(bool), asset.Leased);
                BindForeignKey(cmd.Parameters[20], "LocationId", "Location", asset.Location, modelSet, idSet);
                BindValue(cmd.Parameters[21], "Manufactured", typeof(DateTime?), asset.Manufactured);
                BindValue(cmd.Parameters[22], "MarkedForPurge", typeof(bool), asset.MarkedForPurge);
                BindForeignKey(cmd.Parameters[23], "ModelId", "AssetModel", asset.Model, modelSet, idSet);
                BindValue(cmd.Parameters[24], "Name", typeof(string), asset.Name);
                // Always null in this branch, whatever the record holds; the final statement of
                // the method may overwrite it.
                BindValue(cmd.Parameters[25], "NotPermittedAttributesWithValues", typeof(string), null);
                BindForeignKey(cmd.Parameters[26], "OwnerId", "Organization", asset.Owner, modelSet, idSet);
                // The parent reference uses the Asset table as its target, the same table this
                // handler writes.
                BindForeignKey(cmd.Parameters[27], "ParentId", "Asset", asset.Parent, modelSet, idSet);
                BindValue(cmd.Parameters[28], "PerSKURemain", typeof(float?), asset.PerSKURemain);
                BindValue(cmd.Parameters[29], "Purchased", typeof(bool), asset.Purchased);
                BindValue(cmd.Parameters[30], "SerialNum", typeof(string), asset.SerialNum);
                BindValue(cmd.Parameters[31], "ServiceAgePercent", typeof(float?), asset.ServiceAgePercent);
                BindValue(cmd.Parameters[32], "ServiceEnd", typeof(DateTime?), asset.ServiceEnd);
                BindValue(cmd.Parameters[33], "ServiceHours", typeof(int?), asset.ServiceHours);
                BindValue(cmd.Parameters[34], "ServiceStart", typeof(DateTime?), asset.ServiceStart);
                BindValue(cmd.Parameters[35], "ServiceUpdated", typeof(DateTime?), asset.ServiceUpdated);
                BindValue(cmd.Parameters[36], "SkuCount", typeof(int?), asset.SkuCount);
                BindValue(cmd.Parameters[37], "SkuFraction", typeof(float?), asset.SkuFraction);
                BindValue(cmd.Parameters[38], "SortFullPathName", typeof(string), asset.SortFullPathName);
                BindValue(cmd.Parameters[39], "SortName", typeof(string), asset.SortName);
                BindForeignKey(cmd.Parameters[40], "StateId", "EntityState", asset.State, modelSet, idSet);
                BindValue(cmd.Parameters[41], "Tag", typeof(string), asset.Tag);
                BindValue(cmd.Parameters[42], "UnderWarranty", typeof(bool), asset.UnderWarranty);
                BindValue(cmd.Parameters[43], "Updated", typeof(DateTime?), asset.Updated);
                BindForeignKey(cmd.Parameters[44], "UpdatedById", "Person", asset.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[45], "UpdateNotes", typeof(string), asset.UpdateNotes);
                BindValue(cmd.Parameters[46], "UsefulAgePercent", typeof(float?), asset.UsefulAgePercent);
                BindValue(cmd.Parameters[47], "UsefulEnd", typeof(DateTime?), asset.UsefulEnd);
                BindValue(cmd.Parameters[48], "UsefulHours", typeof(int?), asset.UsefulHours);
                BindValue(cmd.Parameters[49], "UsefulStart", typeof(DateTime?), asset.UsefulStart);
                BindValue(cmd.Parameters[50], "UsefulUpdated", typeof(DateTime?), asset.UsefulUpdated);
                BindValue(cmd.Parameters[51], "Uuid", typeof(string), asset.Uuid);
                // Lease_Defined is true when a Lease object is present and null, not false, when
                // it is absent. Example: with asset.Lease null, @52 is null and every ?. chain
                // below makes @53 to @59 null too, including the null LeaseVendor handed to
                // BindForeignKey.
                BindValue(cmd.Parameters[52], "Lease_Defined", typeof(bool?), asset.Lease != null ? true : null);
                BindValue(cmd.Parameters[53], "Lease_LeaseCycle", typeof(MeasurePeriod?), asset.Lease?.LeaseCycle);
                BindValue(cmd.Parameters[54], "Lease_LeaseEnd", typeof(DateTime?), asset.Lease?.LeaseEnd);
                BindValue(cmd.Parameters[55], "Lease_LeaseNotes", typeof(string), asset.Lease?.LeaseNotes);
                BindValue(cmd.Parameters[56], "Lease_LeaseStart", typeof(DateTime?), asset.Lease?.LeaseStart);
                BindForeignKey(cmd.Parameters[57], "Lease_LeaseVendorId", "Organization", asset.Lease?.LeaseVendor, modelSet, idSet);
                // Amount and currency pass through two optional levels. A lease without LeaseCost
                // still gives null for both, while Lease_Defined stays true.
                BindValue(cmd.Parameters[58], "Lease_LeaseCost_Amount", typeof(decimal?), asset.Lease?.LeaseCost?.Amount);
                BindValue(cmd.Parameters[59], "Lease_LeaseCost_Currency", typeof(InternationalCurrency?), asset.Lease?.LeaseCost?.Currency);
                // Null when the record has no MaterializedPath object.
                BindValue(cmd.Parameters[60], "MaterializedPath_Path", typeof(string), asset.MaterializedPath?.Path);
                // Same presence rule as the lease: true with a Purchase object, null without one,
                // and each purchase field then null through its ?. chain.
                BindValue(cmd.Parameters[61], "Purchase_Defined", typeof(bool?), asset.Purchase != null ? true : null);
                BindValue(cmd.Parameters[62], "Purchase_PurchaseDate", typeof(DateTime?), asset.Purchase?.PurchaseDate);
                BindValue(cmd.Parameters[63], "Purchase_PurchaseNotes", typeof(string), asset.Purchase?.PurchaseNotes);
                BindValue(cmd.Parameters[64], "Purchase_PurchaseOrder", typeof(string), asset.Purchase?.PurchaseOrder);
                BindForeignKey(cmd.Parameters[65], "Purchase_PurchaseVendorId", "Organization", asset.Purchase?.PurchaseVendor, modelSet, idSet);
                BindValue(cmd.Parameters[66], "Purchase_PurchasePrice_Amount", typeof(decimal?), asset.Purchase?.PurchasePrice?.Amount);
                BindValue(cmd.Parameters[67], "Purchase_PurchasePrice_Currency", typeof(InternationalCurrency?), asset.Purchase?.PurchasePrice?.Currency);
                // Same presence rule for Warranty; a missing warranty leaves @68 to @75 null,
                // vendor key included.
                BindValue(cmd.Parameters[68], "Warranty_Defined", typeof(bool?), asset.Warranty != null ? true : null);
                BindValue(cmd.Parameters[69], "Warranty_WarrantyEnd", typeof(DateTime?), asset.Warranty?.WarrantyEnd);
                BindValue(cmd.Parameters[70], "Warranty_WarrantyNotes", typeof(string), asset.Warranty?.WarrantyNotes);
                BindValue(cmd.Parameters[71], "Warranty_WarrantyRMA", typeof(string), asset.Warranty?.WarrantyRMA);
                BindValue(cmd.Parameters[72], "Warranty_WarrantyStart", typeof(DateTime?), asset.Warranty?.WarrantyStart);
                BindForeignKey(cmd.Parameters[73], "Warranty_WarrantyVendorId", "Organization", asset.Warranty?.WarrantyVendor, modelSet, idSet);
                BindValue(cmd.Parameters[74], "Warranty_WarrantyCost_Amount", typeof(decimal?), asset.Warranty?.WarrantyCost?.Amount);
                BindValue(cmd.Parameters[75], "Warranty_WarrantyCost_Currency", typeof(InternationalCurrency?), asset.Warranty?.WarrantyCost?.Currency);
            }
            // Runs after the Asset_DTO branch and separately from it, so for a record that matches
            // both it replaces the null at index 25. The list is joined with commas: ["Name",
            // "Tag"] becomes "Name,Tag". A null or empty list fails the test, since null ?? 0
            // gives 0, and leaves the earlier value in place. The ! holds because Count > 0 means
            // the list exists.
            if (model is Asset_MDTO m && (m.NotPermittedAttributesWithValues?.Count ?? 0) > 0)
                BindValue(cmd.Parameters[25], "NotPermittedAttributesWithValues", typeof(string), string.Join(',', m.NotPermittedAttributesWithValues!));
        }
    }
}
