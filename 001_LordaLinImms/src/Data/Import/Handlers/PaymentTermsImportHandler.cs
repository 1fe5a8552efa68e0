/*
 * Writes synchronised payment-terms records into the local PaymentTerms table, which holds only a
 * name besides the sync columns. The insert and the update commands are created from the caller's
 * factory and share one four-parameter layout, @0 to @3. BindParameters fills that layout by index
 * from a single PaymentTerms_DTO: the local key, the record id, its sync status and its Name.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps PaymentTerms_DTO records from synchronised data onto the local PaymentTerms table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class PaymentTermsImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the handled DTO type to the base class.
        /// </summary>
        internal PaymentTermsImportHandler()
            : base("PaymentTerms", typeof(PaymentTerms_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite's form that deletes a conflicting row, such as one with
            // the same Id, before inserting, so re-importing replaces rather than erroring.
            cmd.CommandText = "INSERT OR REPLACE INTO PaymentTerms (\"Id\", \"SyncId\", \"SyncStatus\", \"Name\") VALUES(@0, @1, @2, @3)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example: if the stored row has Name "Net" and the bound record has the same Name, SyncId
        /// and SyncStatus, the EXCEPT is empty and nothing is written. Under EXCEPT a null Name
        /// matches a null Name.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE PaymentTerms SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Name\" = @3 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Name\" EXCEPT SELECT @1, @2, @3)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The Add order fixes the placeholder index of each parameter, which BindParameters relies
        /// on.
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

            // Name is given no DbType here, unlike the Id and status parameters.
            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@3";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

        }

        /// <summary>
        /// The caller supplies the local key; paymentTerms.Id is the synchronised id and goes to
        /// SyncId.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Any other model type leaves the command's parameters unchanged.
            if (model is PaymentTerms_DTO paymentTerms)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], paymentTerms.Id);
                BindSyncStatus(cmd.Parameters[2], paymentTerms);
                BindValue(cmd.Parameters[3], "Name", typeof(string), paymentTerms.Name);
            }
        }
    }
}
