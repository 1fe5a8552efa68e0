/*
 * Stores ContractSRTemplate_DTO objects as rows of the ContractSRTemplate table through one upsert
 * and one update that runs only on changed rows. Each builder gets a command from the caller's
 * factory, sets its SQL and adds the same eight parameters, @0 to @7, through
 * CreateCommandParameters. BindParameters then fills them by position from a DTO. In this table
 * the sync columns come last, at @6 and @7. If a column is added or reordered, the SQL column
 * lists, the parameter order and the bind indices must all change together.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace LordaLin.Imms.Data.Import.Handlers
{
    [ExcludeFromCodeCoverage(
        Justification = "No point in testing generated code."
    )]
    internal sealed class ContractSRTemplateImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// nameof gives "ContractSRTemplate", the table that both SQL strings write to.
        /// </summary>
        internal ContractSRTemplateImportHandler() : base
        (
            nameof(ContractSRTemplate),
            new Type[] { typeof(ContractSRTemplate_DTO) }
        )
        { }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("INSERT OR REPLACE INTO Price (Code, Unit) VALUES(@0, @1)");
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // On an Id clash, SQLite's REPLACE removes the old row and inserts this one, so each
            // insert must bind every listed column.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractSRTemplate (\"Id\", \"ContractId\", \"DatePattern\", \"Length\", \"SrPattern\", \"Start\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("UPDATE OR REPLACE Price SET Code = @1, Unit = @2 WHERE Id = @0");
        /// 
        /// PLUS
        /// 
        /// AND EXISTS (SELECT value
        ///             EXCEPT SELECT excludedValue)
        ///     
        /// OR:
        /// 
        /// WHERE Id = @0 AND EXISTS (SELECT value
        ///                           EXCEPT SELECT excludedValue)
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The guard compares the seven stored non-key columns with @1 to @7 as a single row,
            // counting NULLs as equal. If they all match, the EXCEPT is empty and the row is not
            // rewritten. Example: stored Length 10 and Start 1 against new Length 10 and Start 2
            // leave one row in the EXCEPT, so the update goes ahead.
            cmd.CommandText = "UPDATE OR REPLACE ContractSRTemplate SET \"ContractId\" = @1, \"DatePattern\" = @2, \"Length\" = @3, \"SrPattern\" = @4, \"Start\" = @5, \"SyncId\" = @6, \"SyncStatus\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"ContractId\", \"DatePattern\", \"Length\", \"SrPattern\", \"Start\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = System.Data.ParameterDirection.Input;
            id.DbType = System.Data.DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);

            DbParameter colContractId = cmd.CreateParameter();
            colContractId.ParameterName = "@1";
            colContractId.Direction = System.Data.ParameterDirection.Input;
            colContractId.DbType = System.Data.DbType.Int64;
            colContractId.IsNullable = true;
            cmd.Parameters.Add(colContractId);

            // Neither DatePattern nor SrPattern at @4 gets a DbType, so their parameter types
            // follow the nullable enum values bound to them.
            DbParameter colDatePattern = cmd.CreateParameter();
            colDatePattern.ParameterName = "@2";
            colDatePattern.Direction = System.Data.ParameterDirection.Input;
            colDatePattern.IsNullable = true;
            cmd.Parameters.Add(colDatePattern);

            // Length and Start at @5 are Int32 and marked non-nullable, matching the plain int
            // properties they are bound from.
            DbParameter colLength = cmd.CreateParameter();
            colLength.ParameterName = "@3";
            colLength.Direction = System.Data.ParameterDirection.Input;
            colLength.DbType = System.Data.DbType.Int32;
            colLength.IsNullable = false;
            cmd.Parameters.Add(colLength);

            DbParameter colSrPattern = cmd.CreateParameter();
            colSrPattern.ParameterName = "@4";
            colSrPattern.Direction = System.Data.ParameterDirection.Input;
            colSrPattern.IsNullable = true;
            cmd.Parameters.Add(colSrPattern);

            DbParameter colStart = cmd.CreateParameter();
            colStart.ParameterName = "@5";
            colStart.Direction = System.Data.ParameterDirection.Input;
            colStart.DbType = System.Data.DbType.Int32;
            colStart.IsNullable = false;
            cmd.Parameters.Add(colStart);

            DbParameter colSyncId = cmd.CreateParameter();
            colSyncId.ParameterName = "@6";
            colSyncId.Direction = System.Data.ParameterDirection.Input;
            colSyncId.DbType = System.Data.DbType.Int64;
            colSyncId.IsNullable = true;
            cmd.Parameters.Add(colSyncId);

            DbParameter colSyncStatus = cmd.CreateParameter();
            colSyncStatus.ParameterName = "@7";
            colSyncStatus.Direction = System.Data.ParameterDirection.Input;
            colSyncStatus.DbType = System.Data.DbType.Int32;
            colSyncStatus.IsNullable = false;
            cmd.Parameters.Add(colSyncStatus);
        }

        /// <summary>
        /// Example:
        /// BindValue(cmd.Parameters[1], "Code", typeof(string), model.Code);
        /// BindValue(cmd.Parameters[2], "Unit", typeof(string), model.Unit);
        /// 
        /// OR for Relations:
        /// BindForeignKey(cmd.Parameters[1], "SchoolId", nameof(School), model.School, modelSet, idSet);
        /// 
        /// OR optionally:
        /// BindSyncId(cmd.Parameters[1], model.Id);
        /// BindSyncStatus(cmd.Parameters[2], model);
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet
        )
        {
            // Any other model type binds nothing.
            if (model is ContractSRTemplate_DTO m)
            {
                BindId(cmd.Parameters[0], id);
                // ContractId comes from the related Contract object, which is passed with modelSet
                // and idSet, not from a raw id on the DTO.
                BindForeignKey(cmd.Parameters[1], "ContractId", nameof(Contract), m.Contract, modelSet, idSet);
                BindValue(cmd.Parameters[2], "DatePattern", typeof(DatePatternFormat?), m.DatePattern);
                BindValue(cmd.Parameters[3], "Length", typeof(int), m.Length);
                BindValue(cmd.Parameters[4], "SrPattern", typeof(SRTemplatePattern?), m.SrPattern);
                BindValue(cmd.Parameters[5], "Start", typeof(int), m.Start);
                // The DTO's Id lands in SyncId at @6, kept separate from the id argument that goes
                // to the Id column at @0.
                BindSyncId(cmd.Parameters[6], m.Id);
                BindSyncStatus(cmd.Parameters[7], m);
            }
        }
    }
}
