/*
 * Writes imported bill-of-material records and their line items into two local SQLite tables, with
 * one handler class per table. Each handler builds an insert command that overwrites any row with
 * the same key, and an update command that only writes when at least one column would change. Both
 * commands of a handler share one parameter list, built by the same helper. BindParameters fills
 * that list by position from a DTO, flattening nested address, cost and purchasing objects into
 * prefixed columns and passing references to the base class's foreign-key helper. Placeholder
 * numbers, column lists, parameter creation order and binding indexes must stay aligned, because
 * binding is done by index and not by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SR = LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Handler for the BillOfMaterial table. It supplies only the SQL text, the parameter layout
    /// and the DTO-to-parameter mapping; executing the commands is left to the SyncIdImportHandler
    /// base.
    /// </summary>
    internal sealed class BillOfMaterialImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the single DTO type this handler works with to the base;
        /// BindParameters below only acts on that same DTO type.
        /// </summary>
        internal BillOfMaterialImportHandler() : base("BillOfMaterial", new Type[] { typeof(SR.BillOfMaterial_DTO) }) { }

        /// <summary>
        /// The factory supplies a fresh command. The SQL and all eighteen parameters are attached
        /// here, so the caller only binds values before each execution.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // SQLite's INSERT OR REPLACE deletes any row that conflicts on a unique key such as Id
            // and then inserts this one, so re-importing a record overwrites the row instead of
            // failing. Column N in the list takes @N, matching the index used in BindParameters.
            cmd.CommandText = "INSERT OR REPLACE INTO BillOfMaterial (\"Id\", \"Created\", \"CreatedById\", \"MailingAddress_Defined\", \"MailingAddress_Address1\", \"MailingAddress_Address2\", \"MailingAddress_City\", \"MailingAddress_Country\", \"MailingAddress_Region\", \"MailingAddress_Region2\", \"MailingAddress_Validated\", \"MailingAddress_ZipCode\", \"SrId\", \"Status\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT guard keeps rows whose stored values already equal the bound
            // values from being written at all. EXCEPT treats two NULLs as equal, which a chain of
            // <> tests would not. Example: the stored Status is 2, Updated is unchanged and the
            // import also binds 2, so the EXCEPT yields no row, EXISTS is false and nothing is
            // updated. If @13 is 3, one row survives and the update runs. The unqualified columns
            // in the subquery refer to the row being updated.
            cmd.CommandText = "UPDATE OR REPLACE BillOfMaterial SET \"Created\" = @1, \"CreatedById\" = @2, \"MailingAddress_Defined\" = @3, \"MailingAddress_Address1\" = @4, \"MailingAddress_Address2\" = @5, \"MailingAddress_City\" = @6, \"MailingAddress_Country\" = @7, \"MailingAddress_Region\" = @8, \"MailingAddress_Region2\" = @9, \"MailingAddress_Validated\" = @10, \"MailingAddress_ZipCode\" = @11, \"SrId\" = @12, \"Status\" = @13, \"Updated\" = @14, \"UpdatedById\" = @15, \"SyncId\" = @16, \"SyncStatus\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"MailingAddress_Defined\", \"MailingAddress_Address1\", \"MailingAddress_Address2\", \"MailingAddress_City\", \"MailingAddress_Country\", \"MailingAddress_Region\", \"MailingAddress_Region2\", \"MailingAddress_Validated\", \"MailingAddress_ZipCode\", \"SrId\", \"Status\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // @0 is the local row key. It is the target of the upsert and of the update's WHERE
            // clause, so it is marked non-nullable.
            DbParameter paramId = cmd.CreateParameter();
            paramId.ParameterName = "@0";
            paramId.Direction = ParameterDirection.Input;
            paramId.DbType = DbType.Int64;
            paramId.IsNullable = false;
            cmd.Parameters.Add(paramId);

            DbParameter paramCreated = cmd.CreateParameter();
            paramCreated.ParameterName = "@1";
            paramCreated.Direction = ParameterDirection.Input;
            paramCreated.DbType = DbType.DateTime;
            paramCreated.IsNullable = true;
            cmd.Parameters.Add(paramCreated);

            DbParameter paramCreatedById = cmd.CreateParameter();
            paramCreatedById.ParameterName = "@2";
            paramCreatedById.Direction = ParameterDirection.Input;
            paramCreatedById.DbType = DbType.Int64;
            paramCreatedById.IsNullable = true;
            cmd.Parameters.Add(paramCreatedById);

            // @3 is the address-defined flag. It is bound as true or NULL, never false, so a
            // stored NULL is how "no mailing address" is recorded.
            DbParameter paramA = cmd.CreateParameter();
            paramA.ParameterName = "@3";
            paramA.Direction = ParameterDirection.Input;
            paramA.DbType = DbType.Boolean;
            paramA.IsNullable = true;
            cmd.Parameters.Add(paramA);

            // Address text fields, and the country and region enums in @7 and @8, get no DbType
            // here. Their types are left to whatever the bind helpers and the provider apply when
            // values are set.
            DbParameter paramB = cmd.CreateParameter();
            paramB.ParameterName = "@4";
            paramB.Direction = ParameterDirection.Input;
            paramB.IsNullable = true;
            cmd.Parameters.Add(paramB);

            DbParameter paramC = cmd.CreateParameter();
            paramC.ParameterName = "@5";
            paramC.Direction = ParameterDirection.Input;
            paramC.IsNullable = true;
            cmd.Parameters.Add(paramC);

            DbParameter paramD = cmd.CreateParameter();
            paramD.ParameterName = "@6";
            paramD.Direction = ParameterDirection.Input;
            paramD.IsNullable = true;
            cmd.Parameters.Add(paramD);

            DbParameter paramE = cmd.CreateParameter();
            paramE.ParameterName = "@7";
            paramE.Direction = ParameterDirection.Input;
            paramE.IsNullable = true;
            cmd.Parameters.Add(paramE);

            DbParameter paramF = cmd.CreateParameter();
            paramF.ParameterName = "@8";
            paramF.Direction = ParameterDirection.Input;
            paramF.IsNullable = true;
            cmd.Parameters.Add(paramF);

            DbParameter paramG = cmd.CreateParameter();
            paramG.ParameterName = "@9";
            paramG.Direction = ParameterDirection.Input;
            paramG.IsNullable = true;
            cmd.Parameters.Add(paramG);

            DbParameter paramH = cmd.CreateParameter();
            paramH.ParameterName = "@10";
            paramH.Direction = ParameterDirection.Input;
            paramH.DbType = DbType.Boolean;
            paramH.IsNullable = true;
            cmd.Parameters.Add(paramH);

            DbParameter paramI = cmd.CreateParameter();
            paramI.ParameterName = "@11";
            paramI.Direction = ParameterDirection.Input;
            paramI.IsNullable = true;
            cmd.Parameters.Add(paramI);

            // @12 holds the key of the referenced SR row, so it is an Int64 like the other foreign
            // keys in @2 and @15.
            DbParameter paramJ = cmd.CreateParameter();
            paramJ.ParameterName = "@12";
            paramJ.Direction = ParameterDirection.Input;
            paramJ.DbType = DbType.Int64;
            paramJ.IsNullable = true;
            cmd.Parameters.Add(paramJ);

            DbParameter paramK = cmd.CreateParameter();
            paramK.ParameterName = "@13";
            paramK.Direction = ParameterDirection.Input;
            paramK.IsNullable = true;
            cmd.Parameters.Add(paramK);

            DbParameter paramL = cmd.CreateParameter();
            paramL.ParameterName = "@14";
            paramL.Direction = ParameterDirection.Input;
            paramL.DbType = DbType.DateTime;
            paramL.IsNullable = true;
            cmd.Parameters.Add(paramL);

            DbParameter paramM = cmd.CreateParameter();
            paramM.ParameterName = "@15";
            paramM.Direction = ParameterDirection.Input;
            paramM.DbType = DbType.Int64;
            paramM.IsNullable = true;
            cmd.Parameters.Add(paramM);

            // @16 receives the DTO's own Id through BindSyncId, kept apart from the local key in
            // @0.
            DbParameter paramN = cmd.CreateParameter();
            paramN.ParameterName = "@16";
            paramN.Direction = ParameterDirection.Input;
            paramN.DbType = DbType.Int64;
            paramN.IsNullable = true;
            cmd.Parameters.Add(paramN);

            // @17 is the sync status and the last parameter. It is the only one besides @0 marked
            // non-nullable in this handler.
            DbParameter paramO = cmd.CreateParameter();
            paramO.ParameterName = "@17";
            paramO.Direction = ParameterDirection.Input;
            paramO.DbType = DbType.Int32;
            paramO.IsNullable = false;
            cmd.Parameters.Add(paramO);
        }

        /// <summary>
        /// Fills the eighteen parameters from a BillOfMaterial_DTO. The local key arrives
        /// separately as id, and references are passed with modelSet and idSet to BindForeignKey.
        /// If the model is some other type, nothing is bound and the parameters keep whatever
        /// values they held before.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, SR.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SR.BillOfMaterial_DTO billOfMaterial)
            {
                // The local id from the caller goes into the Id column. The DTO's Id goes into
                // SyncId further down.
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "Created", typeof(DateTime?), billOfMaterial.Created);
                BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", billOfMaterial.CreatedBy, modelSet, idSet);
                // Records whether a mailing address object was present. Without this flag, an
                // absent address and an address whose fields are all null would store identical
                // rows. Example: MailingAddress null gives NULL here and NULL in @4 to @11; an
                // empty address object gives true here with NULLs in the same fields.
                BindValue(cmd.Parameters[3], "MailingAddress_Defined", typeof(bool?), billOfMaterial.MailingAddress != null ? (bool?)true : null);
                // The null-conditional access turns every address field into NULL when the address
                // is missing, instead of throwing.
                BindValue(cmd.Parameters[4], "MailingAddress_Address1", typeof(string), billOfMaterial.MailingAddress?.Address1);
                BindValue(cmd.Parameters[5], "MailingAddress_Address2", typeof(string), billOfMaterial.MailingAddress?.Address2);
                BindValue(cmd.Parameters[6], "MailingAddress_City", typeof(string), billOfMaterial.MailingAddress?.City);
                BindValue(cmd.Parameters[7], "MailingAddress_Country", typeof(SR.InternationalCountry?), billOfMaterial.MailingAddress?.Country);
                BindValue(cmd.Parameters[8], "MailingAddress_Region", typeof(SR.InternationalRegion?), billOfMaterial.MailingAddress?.Region);
                BindValue(cmd.Parameters[9], "MailingAddress_Region2", typeof(string), billOfMaterial.MailingAddress?.Region2);
                BindValue(cmd.Parameters[10], "MailingAddress_Validated", typeof(bool?), billOfMaterial.MailingAddress?.Validated);
                BindValue(cmd.Parameters[11], "MailingAddress_ZipCode", typeof(string), billOfMaterial.MailingAddress?.ZipCode);
                // Each foreign-key binding names the column, a target table string and the
                // referenced DTO. The table strings differ per reference, here "SR" and "Person"
                // for the creator and updater.
                BindForeignKey(cmd.Parameters[12], "SrId", "SR", billOfMaterial.Sr, modelSet, idSet);
                BindValue(cmd.Parameters[13], "Status", typeof(SR.BillOfMaterialStatus?), billOfMaterial.Status);
                BindValue(cmd.Parameters[14], "Updated", typeof(DateTime?), billOfMaterial.Updated);
                BindForeignKey(cmd.Parameters[15], "UpdatedById", "Person", billOfMaterial.UpdatedBy, modelSet, idSet);
                // Index 16 here, but index 1 in the item handler: the SyncId position follows each
                // table's column list, not a shared layout.
                BindSyncId(cmd.Parameters[16], billOfMaterial.Id);
                // The sync status is derived from the whole DTO rather than from a single
                // property, so it is passed the object itself.
                BindSyncStatus(cmd.Parameters[17], billOfMaterial);
            }
        }
    }

    /// <summary>
    /// Handler for the BillOfMaterialItem table. It has the same structure as the handler above,
    /// but with thirty parameters and with SyncId and SyncStatus placed right after Id.
    /// </summary>
    internal sealed class BillOfMaterialItemImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Works only with BillOfMaterialItem_DTO; other model types are ignored by BindParameters.
        /// </summary>
        internal BillOfMaterialItemImportHandler() : base("BillOfMaterialItem", new Type[] { typeof(SR.BillOfMaterialItem_DTO) }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Same overwrite-on-conflict insert as the bill handler. The column order here (Id,
            // SyncId, SyncStatus, BillOfMaterialId, ...) defines the meaning of @0 to @29 for this
            // handler.
            cmd.CommandText = "INSERT OR REPLACE INTO BillOfMaterialItem (\"Id\", \"SyncId\", \"SyncStatus\", \"BillOfMaterialId\", \"CustomCategory\", \"CustomManufacturer\", \"ManufacturerId\", \"ModelId\", \"Order\", \"Cost_Amount\", \"Cost_Currency\", \"CustomModel\", \"Description\", \"Disabled\", \"Name\", \"ResourceAmount\", \"Uom\", \"Uuid\", \"PurchasingInfo_LineNumber\", \"PurchasingInfo_OrderNumber\", \"PurchasingInfo_RequestNumber\", \"PurchasingInfo_RequestStatus\", \"PurchasingInfo_OrderStatus\", \"PurchasingInfo_OrderUrl\", \"PurchasingInfo_RequestUrl\", \"PurchasingInfo_Defined\", \"PurchasingInfo_Comment\", \"PurchasingInfo_Drawing\", \"PurchasingInfo_DropZone\", \"PurchasingInfo_SyncError\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Writes only when at least one of the twenty-nine non-key columns differs from the
            // bound value, using the same NULL-aware EXCEPT comparison as the bill handler.
            // "Order" is quoted in both statements because ORDER is an SQL keyword.
            cmd.CommandText = "UPDATE OR REPLACE BillOfMaterialItem SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"BillOfMaterialId\" = @3, \"CustomCategory\" = @4, \"CustomManufacturer\" = @5, \"ManufacturerId\" = @6, \"ModelId\" = @7, \"Order\" = @8, \"Cost_Amount\" = @9, \"Cost_Currency\" = @10, \"CustomModel\" = @11, \"Description\" = @12, \"Disabled\" = @13, \"Name\" = @14, \"ResourceAmount\" = @15, \"Uom\" = @16, \"Uuid\" = @17, \"PurchasingInfo_LineNumber\" = @18, \"PurchasingInfo_OrderNumber\" = @19, \"PurchasingInfo_RequestNumber\" = @20, \"PurchasingInfo_RequestStatus\" = @21, \"PurchasingInfo_OrderStatus\" = @22, \"PurchasingInfo_OrderUrl\" = @23, \"PurchasingInfo_RequestUrl\" = @24, \"PurchasingInfo_Defined\" = @25, \"PurchasingInfo_Comment\" = @26, \"PurchasingInfo_Drawing\" = @27, \"PurchasingInfo_DropZone\" = @28, \"PurchasingInfo_SyncError\" = @29 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"BillOfMaterialId\", \"CustomCategory\", \"CustomManufacturer\", \"ManufacturerId\", \"ModelId\", \"Order\", \"Cost_Amount\", \"Cost_Currency\", \"CustomModel\", \"Description\", \"Disabled\", \"Name\", \"ResourceAmount\", \"Uom\", \"Uuid\", \"PurchasingInfo_LineNumber\", \"PurchasingInfo_OrderNumber\", \"PurchasingInfo_RequestNumber\", \"PurchasingInfo_RequestStatus\", \"PurchasingInfo_OrderStatus\", \"PurchasingInfo_OrderUrl\", \"PurchasingInfo_RequestUrl\", \"PurchasingInfo_Defined\", \"PurchasingInfo_Comment\", \"PurchasingInfo_Drawing\", \"PurchasingInfo_DropZone\", \"PurchasingInfo_SyncError\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter paramId = cmd.CreateParameter();
            paramId.ParameterName = "@0";
            paramId.Direction = ParameterDirection.Input;
            paramId.DbType = DbType.Int64;
            paramId.IsNullable = false;
            cmd.Parameters.Add(paramId);

            // @1 and @2 are the sync id and sync status. SyncStatus is non-nullable, as in the
            // bill handler.
            DbParameter param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);

            DbParameter param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);

            // @3 links the item to its parent bill and is the only foreign key marked
            // non-nullable. The manufacturer and model keys in @6 and @7 may be NULL.
            DbParameter param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = false;
            cmd.Parameters.Add(param3);

            DbParameter param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);

            DbParameter param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);

            DbParameter param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.Int64;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);

            DbParameter param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.DbType = DbType.Int64;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);

            // @8 is the item's position value, bound from a nullable int.
            DbParameter param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.DbType = DbType.Int32;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);

            // Cost amount and, in @15, the resource amount are decimals. The cost currency in @10
            // has no DbType and is bound from a nullable enum.
            DbParameter param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.DbType = DbType.Decimal;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);

            DbParameter param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.IsNullable = true;
            cmd.Parameters.Add(param10);

            DbParameter param11 = cmd.CreateParameter();
            param11.ParameterName = "@11";
            param11.Direction = ParameterDirection.Input;
            param11.IsNullable = true;
            cmd.Parameters.Add(param11);

            DbParameter param12 = cmd.CreateParameter();
            param12.ParameterName = "@12";
            param12.Direction = ParameterDirection.Input;
            param12.IsNullable = true;
            cmd.Parameters.Add(param12);

            // @13 is non-nullable because the Disabled value is a plain bool and is always
            // present.
            DbParameter param13 = cmd.CreateParameter();
            param13.ParameterName = "@13";
            param13.Direction = ParameterDirection.Input;
            param13.DbType = DbType.Boolean;
            param13.IsNullable = false;
            cmd.Parameters.Add(param13);

            DbParameter param14 = cmd.CreateParameter();
            param14.ParameterName = "@14";
            param14.Direction = ParameterDirection.Input;
            param14.IsNullable = true;
            cmd.Parameters.Add(param14);

            DbParameter param15 = cmd.CreateParameter();
            param15.ParameterName = "@15";
            param15.Direction = ParameterDirection.Input;
            param15.DbType = DbType.Decimal;
            param15.IsNullable = true;
            cmd.Parameters.Add(param15);

            DbParameter param16 = cmd.CreateParameter();
            param16.ParameterName = "@16";
            param16.Direction = ParameterDirection.Input;
            param16.IsNullable = true;
            cmd.Parameters.Add(param16);

            DbParameter param17 = cmd.CreateParameter();
            param17.ParameterName = "@17";
            param17.Direction = ParameterDirection.Input;
            param17.IsNullable = true;
            cmd.Parameters.Add(param17);

            // @18 to @29 hold the flattened purchasing info. All of them are nullable, since an
            // item without purchasing info binds NULL to each.
            DbParameter param18 = cmd.CreateParameter();
            param18.ParameterName = "@18";
            param18.Direction = ParameterDirection.Input;
            param18.DbType = DbType.Int32;
            param18.IsNullable = true;
            cmd.Parameters.Add(param18);

            DbParameter param19 = cmd.CreateParameter();
            param19.ParameterName = "@19";
            param19.Direction = ParameterDirection.Input;
            param19.IsNullable = true;
            cmd.Parameters.Add(param19);

            DbParameter param20 = cmd.CreateParameter();
            param20.ParameterName = "@20";
            param20.Direction = ParameterDirection.Input;
            param20.IsNullable = true;
            cmd.Parameters.Add(param20);

            // @21 is bound from a nullable PurchasingInfoStatus enum, while @22 carries
            // OrderStatus as a string. The two status columns are typed differently.
            DbParameter param21 = cmd.CreateParameter();
            param21.ParameterName = "@21";
            param21.Direction = ParameterDirection.Input;
            param21.IsNullable = true;
            cmd.Parameters.Add(param21);

            DbParameter param22 = cmd.CreateParameter();
            param22.ParameterName = "@22";
            param22.Direction = ParameterDirection.Input;
            param22.IsNullable = true;
            cmd.Parameters.Add(param22);

            DbParameter param23 = cmd.CreateParameter();
            param23.ParameterName = "@23";
            param23.Direction = ParameterDirection.Input;
            param23.IsNullable = true;
            cmd.Parameters.Add(param23);

            DbParameter param24 = cmd.CreateParameter();
            param24.ParameterName = "@24";
            param24.Direction = ParameterDirection.Input;
            param24.IsNullable = true;
            cmd.Parameters.Add(param24);

            // @25 is the purchasing-defined flag. Like the address flag, it is either true or
            // NULL.
            DbParameter param25 = cmd.CreateParameter();
            param25.ParameterName = "@25";
            param25.Direction = ParameterDirection.Input;
            param25.DbType = DbType.Boolean;
            param25.IsNullable = true;
            cmd.Parameters.Add(param25);

            DbParameter param26 = cmd.CreateParameter();
            param26.ParameterName = "@26";
            param26.Direction = ParameterDirection.Input;
            param26.IsNullable = true;
            cmd.Parameters.Add(param26);

            DbParameter param27 = cmd.CreateParameter();
            param27.ParameterName = "@27";
            param27.Direction = ParameterDirection.Input;
            param27.IsNullable = true;
            cmd.Parameters.Add(param27);

            DbParameter param28 = cmd.CreateParameter();
            param28.ParameterName = "@28";
            param28.Direction = ParameterDirection.Input;
            param28.IsNullable = true;
            cmd.Parameters.Add(param28);

            DbParameter param29 = cmd.CreateParameter();
            param29.ParameterName = "@29";
            param29.Direction = ParameterDirection.Input;
            param29.IsNullable = true;
            cmd.Parameters.Add(param29);
        }

        protected override void BindParameters(DbCommand cmd, long id, SR.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is SR.BillOfMaterialItem_DTO item)
            {
                // Local key, sync id and sync status come first here, matching this table's column
                // order, which differs from the bill table's.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], item.Id);
                BindSyncStatus(cmd.Parameters[2], item);
                // The parent bill is resolved as a foreign key into the BillOfMaterial table,
                // which is also the name used by the other handler in this file.
                BindForeignKey(cmd.Parameters[3], "BillOfMaterialId", "BillOfMaterial", item.BillOfMaterial, modelSet, idSet);
                BindValue(cmd.Parameters[4], "CustomCategory", typeof(string), item.CustomCategory);
                BindValue(cmd.Parameters[5], "CustomManufacturer", typeof(string), item.CustomManufacturer);
                BindForeignKey(cmd.Parameters[6], "ManufacturerId", "Organization", item.Manufacturer, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "ModelId", "AssetModel", item.Model, modelSet, idSet);
                BindValue(cmd.Parameters[8], "Order", typeof(int?), item.Order);
                // When Cost is null, both the amount and the currency become NULL. A cost object
                // with a null amount stores the same way, because no defined flag is kept for
                // Cost.
                BindValue(cmd.Parameters[9], "Cost_Amount", typeof(decimal?), item.Cost?.Amount);
                BindValue(cmd.Parameters[10], "Cost_Currency", typeof(SR.InternationalCurrency?), item.Cost?.Currency);
                BindValue(cmd.Parameters[11], "CustomModel", typeof(string), item.CustomModel);
                BindValue(cmd.Parameters[12], "Description", typeof(string), item.Description);
                // Passes typeof(bool) rather than bool?, unlike the other flags, in line with @13
                // being declared non-nullable.
                BindValue(cmd.Parameters[13], "Disabled", typeof(bool), item.Disabled);
                BindValue(cmd.Parameters[14], "Name", typeof(string), item.Name);
                BindValue(cmd.Parameters[15], "ResourceAmount", typeof(decimal?), item.ResourceAmount);
                BindValue(cmd.Parameters[16], "Uom", typeof(SR.MeasureUnit?), item.Uom);
                BindValue(cmd.Parameters[17], "Uuid", typeof(string), item.Uuid);
                // When PurchasingInfo is null, every purchasing column from @18 to @29 receives
                // NULL, except @25, which is also NULL through the explicit check below.
                BindValue(cmd.Parameters[18], "PurchasingInfo_LineNumber", typeof(int?), item.PurchasingInfo?.LineNumber);
                BindValue(cmd.Parameters[19], "PurchasingInfo_OrderNumber", typeof(string), item.PurchasingInfo?.OrderNumber);
                BindValue(cmd.Parameters[20], "PurchasingInfo_RequestNumber", typeof(string), item.PurchasingInfo?.RequestNumber);
                BindValue(cmd.Parameters[21], "PurchasingInfo_RequestStatus", typeof(SR.PurchasingInfoStatus?), item.PurchasingInfo?.RequestStatus);
                BindValue(cmd.Parameters[22], "PurchasingInfo_OrderStatus", typeof(string), item.PurchasingInfo?.OrderStatus);
                BindValue(cmd.Parameters[23], "PurchasingInfo_OrderUrl", typeof(string), item.PurchasingInfo?.OrderUrl);
                BindValue(cmd.Parameters[24], "PurchasingInfo_RequestUrl", typeof(string), item.PurchasingInfo?.RequestUrl);
                // Distinguishes "no purchasing info" (NULL) from purchasing info whose fields are
                // all empty (true), in the same way the bill handler does for its mailing address.
                BindValue(cmd.Parameters[25], "PurchasingInfo_Defined", typeof(bool?), item.PurchasingInfo != null ? (bool?)true : null);
                BindValue(cmd.Parameters[26], "PurchasingInfo_Comment", typeof(string), item.PurchasingInfo?.Comment);
                BindValue(cmd.Parameters[27], "PurchasingInfo_Drawing", typeof(string), item.PurchasingInfo?.Drawing);
                BindValue(cmd.Parameters[28], "PurchasingInfo_DropZone", typeof(string), item.PurchasingInfo?.DropZone);
                BindValue(cmd.Parameters[29], "PurchasingInfo_SyncError", typeof(string), item.PurchasingInfo?.SyncError);
            }
        }
    }
}
