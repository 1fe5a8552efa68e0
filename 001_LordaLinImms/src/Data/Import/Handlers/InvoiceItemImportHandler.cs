/*
 * Writes InvoiceItem_DTO records into the local InvoiceItem table through one insert and one
 * update statement that share fourteen positional parameters, @0 to @13. The base class receives
 * the table name and DTO type, and it calls the command factories and then BindParameters for each
 * record. Each item row links back to its invoice through a local Invoice key. It stores
 * TotalPrice and UnitPrice each as an amount column plus a currency column.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps InvoiceItem_DTO records from synchronised data onto the local InvoiceItem table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class InvoiceItemImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the InvoiceItem table and the one DTO type this handler binds.
        /// </summary>
        internal InvoiceItemImportHandler()
            : base("InvoiceItem", typeof(InvoiceItem_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The column order here, ending with the two price pairs, defines what each @N means
            // for BindParameters. OR REPLACE makes SQLite delete a row that collides on a key
            // before inserting.
            cmd.CommandText = "INSERT OR REPLACE INTO InvoiceItem (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"InvoiceId\", \"Measure\", \"Order\", \"PriceMultiplier\", \"Quantity\", \"Type\", \"TotalPrice_Amount\", \"TotalPrice_Currency\", \"UnitPrice_Amount\", \"UnitPrice_Currency\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // The row with Id = @0 is rewritten only if EXCEPT finds it differs in some column.
            // For example, if Quantity goes from 2 to 3 with everything else equal, the update
            // runs, while an identical resend changes nothing. NULLs count as equal in this
            // comparison.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE InvoiceItem SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"InvoiceId\" = @4, \"Measure\" = @5, \"Order\" = @6, \"PriceMultiplier\" = @7, \"Quantity\" = @8, \"Type\" = @9, \"TotalPrice_Amount\" = @10, \"TotalPrice_Currency\" = @11, \"UnitPrice_Amount\" = @12, \"UnitPrice_Currency\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"InvoiceId\", \"Measure\", \"Order\", \"PriceMultiplier\", \"Quantity\", \"Type\", \"TotalPrice_Amount\", \"TotalPrice_Currency\", \"UnitPrice_Amount\", \"UnitPrice_Currency\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The shared builder keeps both commands indexed identically. A parameter's position in
        /// the collection must equal the number in its name.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // Description, Measure and Type get no DbType, so their typing is left to the provider
            // and the bound values.
            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@3";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            // InvoiceId is a nullable Int64 holding the local key of the parent Invoice row.
            DbParameter pInvoiceId = cmd.CreateParameter();
            pInvoiceId.ParameterName = "@4";
            pInvoiceId.Direction = ParameterDirection.Input;
            pInvoiceId.DbType = DbType.Int64;
            pInvoiceId.IsNullable = true;
            cmd.Parameters.Add(pInvoiceId);

            DbParameter pMeasure = cmd.CreateParameter();
            pMeasure.ParameterName = "@5";
            pMeasure.Direction = ParameterDirection.Input;
            pMeasure.IsNullable = true;
            cmd.Parameters.Add(pMeasure);

            // Order is a non-nullable Int32, matching the int passed in BindParameters.
            DbParameter pOrder = cmd.CreateParameter();
            pOrder.ParameterName = "@6";
            pOrder.Direction = ParameterDirection.Input;
            pOrder.DbType = DbType.Int32;
            pOrder.IsNullable = false;
            cmd.Parameters.Add(pOrder);

            // PriceMultiplier and Quantity are flagged non-nullable, although BindParameters
            // passes them as decimal?.
            DbParameter pPriceMultiplier = cmd.CreateParameter();
            pPriceMultiplier.ParameterName = "@7";
            pPriceMultiplier.Direction = ParameterDirection.Input;
            pPriceMultiplier.IsNullable = false;
            cmd.Parameters.Add(pPriceMultiplier);

            DbParameter pQuantity = cmd.CreateParameter();
            pQuantity.ParameterName = "@8";
            pQuantity.Direction = ParameterDirection.Input;
            pQuantity.IsNullable = false;
            cmd.Parameters.Add(pQuantity);

            DbParameter pType = cmd.CreateParameter();
            pType.ParameterName = "@9";
            pType.Direction = ParameterDirection.Input;
            pType.IsNullable = true;
            cmd.Parameters.Add(pType);

            // The amount half of each price pair is flagged non-nullable and the currency half
            // nullable.
            DbParameter pTotalPriceAmount = cmd.CreateParameter();
            pTotalPriceAmount.ParameterName = "@10";
            pTotalPriceAmount.Direction = ParameterDirection.Input;
            pTotalPriceAmount.IsNullable = false;
            cmd.Parameters.Add(pTotalPriceAmount);

            DbParameter pTotalPriceCurrency = cmd.CreateParameter();
            pTotalPriceCurrency.ParameterName = "@11";
            pTotalPriceCurrency.Direction = ParameterDirection.Input;
            pTotalPriceCurrency.IsNullable = true;
            cmd.Parameters.Add(pTotalPriceCurrency);

            DbParameter pUnitPriceAmount = cmd.CreateParameter();
            pUnitPriceAmount.ParameterName = "@12";
            pUnitPriceAmount.Direction = ParameterDirection.Input;
            pUnitPriceAmount.IsNullable = false;
            cmd.Parameters.Add(pUnitPriceAmount);

            DbParameter pUnitPriceCurrency = cmd.CreateParameter();
            pUnitPriceCurrency.ParameterName = "@13";
            pUnitPriceCurrency.Direction = ParameterDirection.Input;
            pUnitPriceCurrency.IsNullable = true;
            cmd.Parameters.Add(pUnitPriceCurrency);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only InvoiceItem_DTO models are bound. For others, the command keeps whatever values
            // it already had.
            if (model is InvoiceItem_DTO invoiceItem)
            {
                // @0 takes the local row id, and the item's own Id becomes SyncId.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], invoiceItem.Id);
                BindSyncStatus(cmd.Parameters[2], invoiceItem);
                BindValue(cmd.Parameters[3], "Description", typeof(string), invoiceItem.Description);
                // The parent invoice is resolved against the Invoice table, so its own local id
                // has to be available through modelSet or idSet.
                BindForeignKey(cmd.Parameters[4], "InvoiceId", "Invoice", invoiceItem.Invoice, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Measure", typeof(MeasureUnit?), invoiceItem.Measure);
                BindValue(cmd.Parameters[6], "Order", typeof(int), invoiceItem.Order);
                BindValue(cmd.Parameters[7], "PriceMultiplier", typeof(decimal?), invoiceItem.PriceMultiplier);
                BindValue(cmd.Parameters[8], "Quantity", typeof(decimal?), invoiceItem.Quantity);
                // Measure and Type are passed as nullable enums, MeasureUnit? and
                // InvoiceItemType?.
                BindValue(cmd.Parameters[9], "Type", typeof(InvoiceItemType?), invoiceItem.Type);
                // With ?., a missing TotalPrice or UnitPrice binds null to both its amount and its
                // currency parameter.
                BindValue(cmd.Parameters[10], "TotalPrice_Amount", typeof(decimal?), invoiceItem.TotalPrice?.Amount);
                BindValue(cmd.Parameters[11], "TotalPrice_Currency", typeof(InternationalCurrency?), invoiceItem.TotalPrice?.Currency);
                BindValue(cmd.Parameters[12], "UnitPrice_Amount", typeof(decimal?), invoiceItem.UnitPrice?.Amount);
                BindValue(cmd.Parameters[13], "UnitPrice_Currency", typeof(InternationalCurrency?), invoiceItem.UnitPrice?.Currency);
            }
        }
    }
}
