/*
 * Loads ContractTemplateLink_DTO objects into the ContractTemplateLink table with an INSERT OR
 * REPLACE and an UPDATE that fires only when a column has changed. Each builder obtains a command
 * from the caller's factory, assigns its SQL and adds the same eight parameters, @0 to @7, through
 * CreateCommandParameters. BindParameters then writes one DTO's values into them by position. Two
 * of the eight columns hold keys of related records and are bound through modelSet and idSet
 * rather than copied from the DTO, so binding depends on those maps as well as on the DTO.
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
    internal sealed class ContractTemplateLinkImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// nameof yields "ContractTemplateLink", the table name used in both SQL strings, and the
        /// type array names ContractTemplateLink_DTO as the handled model.
        /// </summary>
        internal ContractTemplateLinkImportHandler() : base
        (
            nameof(ContractTemplateLink),
            new Type[] { typeof(ContractTemplateLink_DTO) }
        )
        { }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("INSERT OR REPLACE INTO Price (Code, Unit) VALUES(@0, @1)");
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The column order here must match @0 to @7 as CreateCommandParameters adds them. An
            // existing Id is replaced rather than rejected.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractTemplateLink (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"Inactive\", \"LastApplied\", \"Section\", \"TemplateId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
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
            // The row is rewritten only when the seven stored columns differ from @1 to @7, with
            // NULL equal to NULL in the EXCEPT. Example: a link whose only change is Inactive
            // going from false to true leaves one row in the EXCEPT, so EXISTS is true and the
            // update runs. An identical link gives an empty EXCEPT and zero affected rows.
            cmd.CommandText = "UPDATE OR REPLACE ContractTemplateLink SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"Inactive\" = @4, \"LastApplied\" = @5, \"Section\" = @6, \"TemplateId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"Inactive\", \"LastApplied\", \"Section\", \"TemplateId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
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

            DbParameter colSyncId = cmd.CreateParameter();
            colSyncId.ParameterName = "@1";
            colSyncId.Direction = System.Data.ParameterDirection.Input;
            colSyncId.DbType = System.Data.DbType.Int64;
            colSyncId.IsNullable = true;
            cmd.Parameters.Add(colSyncId);

            DbParameter colSyncStatus = cmd.CreateParameter();
            colSyncStatus.ParameterName = "@2";
            colSyncStatus.Direction = System.Data.ParameterDirection.Input;
            colSyncStatus.DbType = System.Data.DbType.Int32;
            colSyncStatus.IsNullable = false;
            cmd.Parameters.Add(colSyncStatus);

            DbParameter colContractId = cmd.CreateParameter();
            colContractId.ParameterName = "@3";
            colContractId.Direction = System.Data.ParameterDirection.Input;
            colContractId.DbType = System.Data.DbType.Int64;
            colContractId.IsNullable = true;
            cmd.Parameters.Add(colContractId);

            // Inactive is a non-nullable Boolean, matching the plain bool it is bound from; only
            // it, @0 and SyncStatus at @2 are marked non-nullable.
            DbParameter colInactive = cmd.CreateParameter();
            colInactive.ParameterName = "@4";
            colInactive.Direction = System.Data.ParameterDirection.Input;
            colInactive.DbType = System.Data.DbType.Boolean;
            colInactive.IsNullable = false;
            cmd.Parameters.Add(colInactive);

            DbParameter colLastApplied = cmd.CreateParameter();
            colLastApplied.ParameterName = "@5";
            colLastApplied.Direction = System.Data.ParameterDirection.Input;
            colLastApplied.DbType = System.Data.DbType.DateTime;
            colLastApplied.IsNullable = true;
            cmd.Parameters.Add(colLastApplied);

            // Section has no DbType, so the bound nullable ContractSection value decides the
            // parameter's type.
            DbParameter colSection = cmd.CreateParameter();
            colSection.ParameterName = "@6";
            colSection.Direction = System.Data.ParameterDirection.Input;
            colSection.IsNullable = true;
            cmd.Parameters.Add(colSection);

            DbParameter colTemplateId = cmd.CreateParameter();
            colTemplateId.ParameterName = "@7";
            colTemplateId.Direction = System.Data.ParameterDirection.Input;
            colTemplateId.DbType = System.Data.DbType.Int64;
            colTemplateId.IsNullable = true;
            cmd.Parameters.Add(colTemplateId);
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
            // Models of any other type bind nothing.
            if (model is ContractTemplateLink_DTO m)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id is stored as SyncId, apart from the id argument that fills the Id
                // column at @0.
                BindSyncId(cmd.Parameters[1], m.Id);
                BindSyncStatus(cmd.Parameters[2], m);
                // ContractId is produced from the related Contract object together with modelSet
                // and idSet, not read as a raw number.
                BindForeignKey(cmd.Parameters[3], "ContractId", nameof(Contract), m.Contract, modelSet, idSet);
                BindValue(cmd.Parameters[4], "Inactive", typeof(bool), m.Inactive);
                // LastApplied is a nullable DateTime, matching the DateTime parameter marked
                // nullable at @5.
                BindValue(cmd.Parameters[5], "LastApplied", typeof(DateTime?), m.LastApplied);
                BindValue(cmd.Parameters[6], "Section", typeof(ContractSection?), m.Section);
                BindForeignKey(cmd.Parameters[7], "TemplateId", nameof(Contract), m.Template, modelSet, idSet);
            }
        }
    }
}
