/*
 * Writes Invoice records into the local Invoice table through one insert and one update statement
 * that share thirty-three positional parameters, @0 to @32. The constructor registers the table
 * and its DTO types with SyncIdImportHandler, which asks for the commands through the factory
 * overrides. BindParameters then copies each record's fields into the parameters by index. Scalar
 * fields go through BindValue. Six references go through BindForeignKey, which is given the target
 * table and the lookup sets. Seven money values are each flattened into an _Amount and a _Currency
 * column.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps Invoice_DTO and Invoice_MDTO records from synchronised data onto the local Invoice table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class InvoiceImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Two DTO types are registered for this table, while BindParameters below matches
        /// Invoice_DTO.
        /// </summary>
        internal InvoiceImportHandler()
            : base("Invoice", typeof(Invoice_DTO), typeof(Invoice_MDTO))
        { }

        /// <summary>
        /// The insert names every column, including Id, so the local row id chosen by the caller is
        /// written explicitly rather than left to SQLite.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Columns @19 to @32 hold the seven money values as amount and currency pairs in a
            // fixed order: Discount, GrandTotal, Tax, Total, TotalBillableLabor,
            // TotalMaterialUsage and TotalMiscellaneousUsage. With OR REPLACE, a key collision
            // makes SQLite delete the old row before inserting.
            cmd.CommandText = "INSERT OR REPLACE INTO Invoice (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"IntegrationResult\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Number\", \"Posted\", \"Revision\", \"SrId\", \"StateId\", \"TaxRate\", \"TotalBillableHours\", \"Updated\", \"UpdatedById\", \"Discount_Amount\", \"Discount_Currency\", \"GrandTotal_Amount\", \"GrandTotal_Currency\", \"Tax_Amount\", \"Tax_Currency\", \"Total_Amount\", \"Total_Currency\", \"TotalBillableLabor_Amount\", \"TotalBillableLabor_Currency\", \"TotalMaterialUsage_Amount\", \"TotalMaterialUsage_Currency\", \"TotalMiscellaneousUsage_Amount\", \"TotalMiscellaneousUsage_Currency\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The update sets every column except Id, which is used only in the WHERE clause to find
        /// the row.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // The EXCEPT compares all thirty-two non-key columns at once. Because SQLite counts
            // NULLs as equal there, an invoice whose Description stays NULL and whose other fields
            // match causes no write. A change in any one column, such as Revision going from 3 to
            // 4, makes EXISTS true and rewrites the whole row.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE Invoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"IntegrationResult\" = @6, \"LastModified\" = @7, \"LastStateUpdateId\" = @8, \"LastUpdateId\" = @9, \"Number\" = @10, \"Posted\" = @11, \"Revision\" = @12, \"SrId\" = @13, \"StateId\" = @14, \"TaxRate\" = @15, \"TotalBillableHours\" = @16, \"Updated\" = @17, \"UpdatedById\" = @18, \"Discount_Amount\" = @19, \"Discount_Currency\" = @20, \"GrandTotal_Amount\" = @21, \"GrandTotal_Currency\" = @22, \"Tax_Amount\" = @23, \"Tax_Currency\" = @24, \"Total_Amount\" = @25, \"Total_Currency\" = @26, \"TotalBillableLabor_Amount\" = @27, \"TotalBillableLabor_Currency\" = @28, \"TotalMaterialUsage_Amount\" = @29, \"TotalMaterialUsage_Currency\" = @30, \"TotalMiscellaneousUsage_Amount\" = @31, \"TotalMiscellaneousUsage_Currency\" = @32 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"IntegrationResult\", \"LastModified\", \"LastStateUpdateId\", \"LastUpdateId\", \"Number\", \"Posted\", \"Revision\", \"SrId\", \"StateId\", \"TaxRate\", \"TotalBillableHours\", \"Updated\", \"UpdatedById\", \"Discount_Amount\", \"Discount_Currency\", \"GrandTotal_Amount\", \"GrandTotal_Currency\", \"Tax_Amount\", \"Tax_Currency\", \"Total_Amount\", \"Total_Currency\", \"TotalBillableLabor_Amount\", \"TotalBillableLabor_Currency\", \"TotalMaterialUsage_Amount\", \"TotalMaterialUsage_Currency\", \"TotalMiscellaneousUsage_Amount\", \"TotalMiscellaneousUsage_Currency\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32)";
            // This uses the same parameter builder as the insert, so both commands expose
            // identical indexes to BindParameters.
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Each block adds one parameter, and its position in cmd.Parameters must equal the number
        /// in its name, because BindParameters addresses them by index. A block inserted or moved
        /// here has to be matched in both SQL strings and in BindParameters.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            // The local Id is the only key column and is marked non-nullable. BindId fills it from
            // the id argument.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            // SyncId is nullable Int64 and holds the record's own Id as received.
            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            // SyncStatus is a non-nullable Int32 that BindSyncStatus fills from the whole model
            // object.
            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // Created is typed DateTime and nullable, matching the DateTime? that BindParameters
            // passes for it.
            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@3";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            // CreatedById is a nullable Int64 holding a local Person key rather than the record's
            // own reference.
            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@4";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            // Description and IntegrationResult get no DbType here, so their type is left to the
            // provider and the value bound later.
            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@5";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            DbParameter pIntegrationResult = cmd.CreateParameter();
            pIntegrationResult.ParameterName = "@6";
            pIntegrationResult.Direction = ParameterDirection.Input;
            pIntegrationResult.IsNullable = true;
            cmd.Parameters.Add(pIntegrationResult);

            // LastModified uses the same nullable DateTime setup as Created.
            DbParameter pLastModified = cmd.CreateParameter();
            pLastModified.ParameterName = "@7";
            pLastModified.Direction = ParameterDirection.Input;
            pLastModified.DbType = DbType.DateTime;
            pLastModified.IsNullable = true;
            cmd.Parameters.Add(pLastModified);

            // LastStateUpdateId and LastUpdateId are nullable Int64 keys into StateUpdateRecord
            // and EntityUpdate respectively.
            DbParameter pLastStateUpdateId = cmd.CreateParameter();
            pLastStateUpdateId.ParameterName = "@8";
            pLastStateUpdateId.Direction = ParameterDirection.Input;
            pLastStateUpdateId.DbType = DbType.Int64;
            pLastStateUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastStateUpdateId);

            DbParameter pLastUpdateId = cmd.CreateParameter();
            pLastUpdateId.ParameterName = "@9";
            pLastUpdateId.Direction = ParameterDirection.Input;
            pLastUpdateId.DbType = DbType.Int64;
            pLastUpdateId.IsNullable = true;
            cmd.Parameters.Add(pLastUpdateId);

            // Number is nullable, with no DbType, and is bound as a string.
            DbParameter pNumber = cmd.CreateParameter();
            pNumber.ParameterName = "@10";
            pNumber.Direction = ParameterDirection.Input;
            pNumber.IsNullable = true;
            cmd.Parameters.Add(pNumber);

            // Posted is another nullable DateTime.
            DbParameter pPosted = cmd.CreateParameter();
            pPosted.ParameterName = "@11";
            pPosted.Direction = ParameterDirection.Input;
            pPosted.DbType = DbType.DateTime;
            pPosted.IsNullable = true;
            cmd.Parameters.Add(pPosted);

            // Revision is one of the few non-nullable scalars, typed Int32 to match the int passed
            // in BindParameters.
            DbParameter pRevision = cmd.CreateParameter();
            pRevision.ParameterName = "@12";
            pRevision.Direction = ParameterDirection.Input;
            pRevision.DbType = DbType.Int32;
            pRevision.IsNullable = false;
            cmd.Parameters.Add(pRevision);

            // SrId and StateId are nullable Int64 keys into the SR and EntityState tables.
            DbParameter pSrId = cmd.CreateParameter();
            pSrId.ParameterName = "@13";
            pSrId.Direction = ParameterDirection.Input;
            pSrId.DbType = DbType.Int64;
            pSrId.IsNullable = true;
            cmd.Parameters.Add(pSrId);

            DbParameter pStateId = cmd.CreateParameter();
            pStateId.ParameterName = "@14";
            pStateId.Direction = ParameterDirection.Input;
            pStateId.DbType = DbType.Int64;
            pStateId.IsNullable = true;
            cmd.Parameters.Add(pStateId);

            // TaxRate and TotalBillableHours are bound as decimal? but have no DbType set here.
            DbParameter pTaxRate = cmd.CreateParameter();
            pTaxRate.ParameterName = "@15";
            pTaxRate.Direction = ParameterDirection.Input;
            pTaxRate.IsNullable = true;
            cmd.Parameters.Add(pTaxRate);

            DbParameter pTotalBillableHours = cmd.CreateParameter();
            pTotalBillableHours.ParameterName = "@16";
            pTotalBillableHours.Direction = ParameterDirection.Input;
            pTotalBillableHours.IsNullable = true;
            cmd.Parameters.Add(pTotalBillableHours);

            // Updated and UpdatedById mirror Created and CreatedById, with UpdatedById pointing at
            // Person.
            DbParameter pUpdated = cmd.CreateParameter();
            pUpdated.ParameterName = "@17";
            pUpdated.Direction = ParameterDirection.Input;
            pUpdated.DbType = DbType.DateTime;
            pUpdated.IsNullable = true;
            cmd.Parameters.Add(pUpdated);

            DbParameter pUpdatedById = cmd.CreateParameter();
            pUpdatedById.ParameterName = "@18";
            pUpdatedById.Direction = ParameterDirection.Input;
            pUpdatedById.DbType = DbType.Int64;
            pUpdatedById.IsNullable = true;
            cmd.Parameters.Add(pUpdatedById);

            // Each _Amount parameter is flagged non-nullable, while its _Currency partner that
            // follows is flagged nullable. BindParameters passes the amount through ?., so a
            // missing money object yields null for both.
            DbParameter pDiscountAmount = cmd.CreateParameter();
            pDiscountAmount.ParameterName = "@19";
            pDiscountAmount.Direction = ParameterDirection.Input;
            pDiscountAmount.IsNullable = false;
            cmd.Parameters.Add(pDiscountAmount);

            // Currency parameters carry no DbType and are bound as InternationalCurrency?.
            DbParameter pDiscountCurrency = cmd.CreateParameter();
            pDiscountCurrency.ParameterName = "@20";
            pDiscountCurrency.Direction = ParameterDirection.Input;
            pDiscountCurrency.IsNullable = true;
            cmd.Parameters.Add(pDiscountCurrency);

            // GrandTotal follows the same amount and currency layout as Discount.
            DbParameter pGrandTotalAmount = cmd.CreateParameter();
            pGrandTotalAmount.ParameterName = "@21";
            pGrandTotalAmount.Direction = ParameterDirection.Input;
            pGrandTotalAmount.IsNullable = false;
            cmd.Parameters.Add(pGrandTotalAmount);

            DbParameter pGrandTotalCurrency = cmd.CreateParameter();
            pGrandTotalCurrency.ParameterName = "@22";
            pGrandTotalCurrency.Direction = ParameterDirection.Input;
            pGrandTotalCurrency.IsNullable = true;
            cmd.Parameters.Add(pGrandTotalCurrency);

            // The Tax pair, @23 and @24, is separate from TaxRate at @15.
            DbParameter pTaxAmount = cmd.CreateParameter();
            pTaxAmount.ParameterName = "@23";
            pTaxAmount.Direction = ParameterDirection.Input;
            pTaxAmount.IsNullable = false;
            cmd.Parameters.Add(pTaxAmount);

            DbParameter pTaxCurrency = cmd.CreateParameter();
            pTaxCurrency.ParameterName = "@24";
            pTaxCurrency.Direction = ParameterDirection.Input;
            pTaxCurrency.IsNullable = true;
            cmd.Parameters.Add(pTaxCurrency);

            // The Total pair is at @25 and @26.
            DbParameter pTotalAmount = cmd.CreateParameter();
            pTotalAmount.ParameterName = "@25";
            pTotalAmount.Direction = ParameterDirection.Input;
            pTotalAmount.IsNullable = false;
            cmd.Parameters.Add(pTotalAmount);

            DbParameter pTotalCurrency = cmd.CreateParameter();
            pTotalCurrency.ParameterName = "@26";
            pTotalCurrency.Direction = ParameterDirection.Input;
            pTotalCurrency.IsNullable = true;
            cmd.Parameters.Add(pTotalCurrency);

            // The TotalBillableLabor pair is at @27 and @28, separate from the TotalBillableHours
            // figure at @16.
            DbParameter pTotalBillableLaborAmount = cmd.CreateParameter();
            pTotalBillableLaborAmount.ParameterName = "@27";
            pTotalBillableLaborAmount.Direction = ParameterDirection.Input;
            pTotalBillableLaborAmount.IsNullable = false;
            cmd.Parameters.Add(pTotalBillableLaborAmount);

            DbParameter pTotalBillableLaborCurrency = cmd.CreateParameter();
            pTotalBillableLaborCurrency.ParameterName = "@28";
            pTotalBillableLaborCurrency.Direction = ParameterDirection.Input;
            pTotalBillableLaborCurrency.IsNullable = true;
            cmd.Parameters.Add(pTotalBillableLaborCurrency);

            // The TotalMaterialUsage pair is at @29 and @30.
            DbParameter pTotalMaterialUsageAmount = cmd.CreateParameter();
            pTotalMaterialUsageAmount.ParameterName = "@29";
            pTotalMaterialUsageAmount.Direction = ParameterDirection.Input;
            pTotalMaterialUsageAmount.IsNullable = false;
            cmd.Parameters.Add(pTotalMaterialUsageAmount);

            DbParameter pTotalMaterialUsageCurrency = cmd.CreateParameter();
            pTotalMaterialUsageCurrency.ParameterName = "@30";
            pTotalMaterialUsageCurrency.Direction = ParameterDirection.Input;
            pTotalMaterialUsageCurrency.IsNullable = true;
            cmd.Parameters.Add(pTotalMaterialUsageCurrency);

            // The TotalMiscellaneousUsage pair, @31 and @32, is the last, and its position must
            // stay at the end of both column lists.
            DbParameter pTotalMiscellaneousUsageAmount = cmd.CreateParameter();
            pTotalMiscellaneousUsageAmount.ParameterName = "@31";
            pTotalMiscellaneousUsageAmount.Direction = ParameterDirection.Input;
            pTotalMiscellaneousUsageAmount.IsNullable = false;
            cmd.Parameters.Add(pTotalMiscellaneousUsageAmount);

            DbParameter pTotalMiscellaneousUsageCurrency = cmd.CreateParameter();
            pTotalMiscellaneousUsageCurrency.ParameterName = "@32";
            pTotalMiscellaneousUsageCurrency.Direction = ParameterDirection.Input;
            pTotalMiscellaneousUsageCurrency.IsNullable = true;
            cmd.Parameters.Add(pTotalMiscellaneousUsageCurrency);

        }

        /// <summary>
        /// The id argument is the local row id for this record, and modelSet and idSet are passed
        /// only to BindForeignKey.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only models that match Invoice_DTO are bound. For any other model, the parameters
            // are left untouched.
            if (model is Invoice_DTO invoice)
            {
                // The first three bindings set the key and sync columns. The remaining ones follow
                // the column order of the SQL exactly.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], invoice.Id);
                BindSyncStatus(cmd.Parameters[2], invoice);
                // Each BindValue call receives the column name and the declared CLR type along
                // with the value, so a null value still comes with its intended type.
                BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), invoice.Created);
                // BindForeignKey gets the column, the target table name, the referenced object and
                // both lookup sets, so that it can write a local key for the referenced record.
                BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", invoice.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Description", typeof(string), invoice.Description);
                // IntegrationResult is passed as the nullable enum type InvoiceIntegrationResult?.
                BindValue(cmd.Parameters[6], "IntegrationResult", typeof(InvoiceIntegrationResult?), invoice.IntegrationResult);
                BindValue(cmd.Parameters[7], "LastModified", typeof(DateTime?), invoice.LastModified);
                // Two reference fields point at different tables, StateUpdateRecord and
                // EntityUpdate, even though both are update records.
                BindForeignKey(cmd.Parameters[8], "LastStateUpdateId", "StateUpdateRecord", invoice.LastStateUpdate, modelSet, idSet);
                BindForeignKey(cmd.Parameters[9], "LastUpdateId", "EntityUpdate", invoice.LastUpdate, modelSet, idSet);
                BindValue(cmd.Parameters[10], "Number", typeof(string), invoice.Number);
                BindValue(cmd.Parameters[11], "Posted", typeof(DateTime?), invoice.Posted);
                // Revision is passed as a plain int, so it always carries a value, which matches
                // the non-nullable parameter.
                BindValue(cmd.Parameters[12], "Revision", typeof(int), invoice.Revision);
                // Sr resolves against the SR table and State resolves against EntityState.
                BindForeignKey(cmd.Parameters[13], "SrId", "SR", invoice.Sr, modelSet, idSet);
                BindForeignKey(cmd.Parameters[14], "StateId", "EntityState", invoice.State, modelSet, idSet);
                // TaxRate and TotalBillableHours are passed as decimal?.
                BindValue(cmd.Parameters[15], "TaxRate", typeof(decimal?), invoice.TaxRate);
                BindValue(cmd.Parameters[16], "TotalBillableHours", typeof(decimal?), invoice.TotalBillableHours);
                BindValue(cmd.Parameters[17], "Updated", typeof(DateTime?), invoice.Updated);
                BindForeignKey(cmd.Parameters[18], "UpdatedById", "Person", invoice.UpdatedBy, modelSet, idSet);
                // Each money field is split with ?., so when Discount is null both Discount_Amount
                // and Discount_Currency are bound as null. Otherwise, for example, an amount of
                // 12.50 goes to @19 and its currency to @20.
                BindValue(cmd.Parameters[19], "Discount_Amount", typeof(decimal?), invoice.Discount?.Amount);
                BindValue(cmd.Parameters[20], "Discount_Currency", typeof(InternationalCurrency?), invoice.Discount?.Currency);
                // The same split is repeated for each of the remaining money fields in the order
                // of the column list.
                BindValue(cmd.Parameters[21], "GrandTotal_Amount", typeof(decimal?), invoice.GrandTotal?.Amount);
                BindValue(cmd.Parameters[22], "GrandTotal_Currency", typeof(InternationalCurrency?), invoice.GrandTotal?.Currency);
                BindValue(cmd.Parameters[23], "Tax_Amount", typeof(decimal?), invoice.Tax?.Amount);
                BindValue(cmd.Parameters[24], "Tax_Currency", typeof(InternationalCurrency?), invoice.Tax?.Currency);
                BindValue(cmd.Parameters[25], "Total_Amount", typeof(decimal?), invoice.Total?.Amount);
                BindValue(cmd.Parameters[26], "Total_Currency", typeof(InternationalCurrency?), invoice.Total?.Currency);
                // The TotalBillableLabor amount and currency go to @27 and @28.
                BindValue(cmd.Parameters[27], "TotalBillableLabor_Amount", typeof(decimal?), invoice.TotalBillableLabor?.Amount);
                BindValue(cmd.Parameters[28], "TotalBillableLabor_Currency", typeof(InternationalCurrency?), invoice.TotalBillableLabor?.Currency);
                BindValue(cmd.Parameters[29], "TotalMaterialUsage_Amount", typeof(decimal?), invoice.TotalMaterialUsage?.Amount);
                BindValue(cmd.Parameters[30], "TotalMaterialUsage_Currency", typeof(InternationalCurrency?), invoice.TotalMaterialUsage?.Currency);
                // The final pair fills @31 and @32, the last two parameters created.
                BindValue(cmd.Parameters[31], "TotalMiscellaneousUsage_Amount", typeof(decimal?), invoice.TotalMiscellaneousUsage?.Amount);
                BindValue(cmd.Parameters[32], "TotalMiscellaneousUsage_Currency", typeof(InternationalCurrency?), invoice.TotalMiscellaneousUsage?.Currency);
            }
        }
    }
}
