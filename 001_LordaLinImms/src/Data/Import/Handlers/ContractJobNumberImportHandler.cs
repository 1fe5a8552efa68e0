/*
 * Writes imported ContractJobNumber link records, each joining one contract to one job number,
 * into the local SQLite table. The insert and update commands share one parameter layout.
 * BindParameters fills that layout with the local id, the two foreign keys and the sync id and
 * status.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ContractJobNumberImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the handler for table "ContractJobNumber" and accepts only
        /// ContractJobNumber_DTO.
        /// </summary>
        internal ContractJobNumberImportHandler() : base("ContractJobNumber", [typeof(ContractJobNumber_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE deletes any row that conflicts on a unique key before inserting,
            // so a duplicate link replaces the old row instead of failing. Contract instead uses a
            // plain INSERT.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractJobNumber (\"Id\", \"ContractId\", \"JobNumberId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The change check works as in the Contract handler: the row is written only when one
            // of the four values differs, and OR REPLACE removes a conflicting row.
            cmd.CommandText = "UPDATE OR REPLACE ContractJobNumber SET \"ContractId\" = @1, \"JobNumberId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"ContractId\", \"JobNumberId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Parameter order is Id, ContractId, JobNumberId, SyncId, SyncStatus. Both foreign keys
        /// are non-nullable because every link needs both ends.
        /// </summary>
        static private void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);
            DbParameter param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = false;
            cmd.Parameters.Add(param1);
            DbParameter param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int64;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);
            DbParameter param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            DbParameter param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int32;
            param4.IsNullable = false;
            cmd.Parameters.Add(param4);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Anything other than a ContractJobNumber_DTO leaves the parameters unchanged.
            if (model is ContractJobNumber_DTO record)
            {
                // Indexes follow the CreateCommandParameters order; the local id and the DTO Id
                // are bound separately.
                BindId(cmd.Parameters[0], id);
                BindForeignKey(cmd.Parameters[1], "ContractId", "Contract", record.Contract, modelSet, idSet);
                BindForeignKey(cmd.Parameters[2], "JobNumberId", "JobNumber", record.JobNumber, modelSet, idSet);
                BindSyncId(cmd.Parameters[3], record.Id);
                BindSyncStatus(cmd.Parameters[4], record);
            }
        }
    }
}
