/*
 * Writes imported ContractLocation records, which tie a contract to a location with an optional
 * default job number, into the local SQLite table. Both commands share one parameter layout.
 * BindParameters fills it from the DTO, resolving the three references through the model set and
 * id maps.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ContractLocationImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the handler for table "ContractLocation" and accepts only
        /// ContractLocation_DTO.
        /// </summary>
        internal ContractLocationImportHandler() : base("ContractLocation", [typeof(ContractLocation_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // OR REPLACE resolves unique-key conflicts by deleting the conflicting row first. The
            // column order here puts SyncId and SyncStatus before the foreign keys, unlike
            // ContractJobNumber.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractLocation (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"LocationId\", \"DefaultJobNumberId\") VALUES(@0, @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS/EXCEPT guard compares the five stored values with @1 to @5, so an
            // unchanged row is not rewritten.
            cmd.CommandText = "UPDATE OR REPLACE ContractLocation SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"LocationId\" = @4, \"DefaultJobNumberId\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"LocationId\", \"DefaultJobNumberId\" EXCEPT SELECT @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Order is Id, SyncId, SyncStatus, ContractId, LocationId, DefaultJobNumberId. ContractId
        /// and LocationId are non-nullable, while SyncId and DefaultJobNumberId may be null.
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
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);
            DbParameter param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);
            DbParameter param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = false;
            cmd.Parameters.Add(param3);
            DbParameter param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int64;
            param4.IsNullable = false;
            cmd.Parameters.Add(param4);
            // @5 is nullable because a location may have no default job number.
            DbParameter param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Int64;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only a ContractLocation_DTO is bound; other models leave the parameters as they
            // were.
            if (model is ContractLocation_DTO record)
            {
                // Binding indexes must match this file's own order, not the ContractJobNumber
                // layout, because the sync fields come second here.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], record.Id);
                BindSyncStatus(cmd.Parameters[2], record);
                BindForeignKey(cmd.Parameters[3], "ContractId", "Contract", record.Contract, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "LocationId", "Location", record.Location, modelSet, idSet);
                BindForeignKey(cmd.Parameters[5], "DefaultJobNumberId", "JobNumber", record.DefaultJobNumber, modelSet, idSet);
            }
        }
    }
}
