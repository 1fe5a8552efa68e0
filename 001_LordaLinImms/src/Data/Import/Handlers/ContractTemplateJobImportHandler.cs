/*
 * Persists ContractTemplateJob_DTO objects into the twenty-column ContractTemplateJob table
 * through an upsert and a change-guarded update. Both builders take a command from the caller's
 * factory, set the SQL and call CreateCommandParameters, which adds parameters @0 to @19 in order.
 * BindParameters then fills each parameter by index from one DTO. The SQL column lists, the
 * parameter list and the bind calls are three parallel sequences. An entry added or moved in one
 * must move in the other two, or values will land in the wrong columns.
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
    internal sealed class ContractTemplateJobImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// nameof gives "ContractTemplateJob", the table both SQL strings target, and the array
        /// names ContractTemplateJob_DTO as the model type.
        /// </summary>
        internal ContractTemplateJobImportHandler() : base
        (
            nameof(ContractTemplateJob),
            new Type[] { typeof(ContractTemplateJob_DTO) }
        )
        { }

        /// <summary>
        /// Example:
        /// return new SqliteCommand("INSERT OR REPLACE INTO Price (Code, Unit) VALUES(@0, @1)");
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // When the Id already exists, INSERT OR REPLACE removes the old row and inserts this
            // one. A job written again under the same id therefore overwrites all twenty columns.
            cmd.CommandText = "INSERT OR REPLACE INTO ContractTemplateJob (\"Id\", \"ContractIds\", \"TemplateId\", \"TemplateSections\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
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
            // The EXCEPT subquery yields a row only if at least one of the nineteen non-key
            // columns differs from @1 to @19, with NULL matching NULL, so an unchanged job is not
            // rewritten. Example: if the only change is ProcessedCount moving from 3 to 4, one row
            // is yielded, EXISTS is true and all nineteen columns are set. If nothing changed,
            // EXISTS is false and the statement affects zero rows.
            cmd.CommandText = "UPDATE OR REPLACE ContractTemplateJob SET \"ContractIds\" = @1, \"TemplateId\" = @2, \"TemplateSections\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5, \"Attempt\" = @6, \"CancelRequested\" = @7, \"CancelRequestedAt\" = @8, \"CancelRequestedById\" = @9, \"Completed\" = @10, \"CreatedById\" = @11, \"Created\" = @12, \"LastUpdated\" = @13, \"Messages\" = @14, \"ProcessedCount\" = @15, \"Started\" = @16, \"Status\" = @17, \"Submitted\" = @18, \"Success\" = @19 WHERE Id = @0 AND EXISTS (SELECT \"ContractIds\", \"TemplateId\", \"TemplateSections\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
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

            // ContractIds has no DbType; it is bound from a string, so its type follows that
            // value.
            DbParameter colContractIds = cmd.CreateParameter();
            colContractIds.ParameterName = "@1";
            colContractIds.Direction = System.Data.ParameterDirection.Input;
            colContractIds.IsNullable = true;
            cmd.Parameters.Add(colContractIds);

            DbParameter colTemplateId = cmd.CreateParameter();
            colTemplateId.ParameterName = "@2";
            colTemplateId.Direction = System.Data.ParameterDirection.Input;
            colTemplateId.DbType = System.Data.DbType.Int64;
            colTemplateId.IsNullable = true;
            cmd.Parameters.Add(colTemplateId);

            // TemplateSections is also bound from a string and has no DbType, but unlike
            // ContractIds it is marked non-nullable.
            DbParameter colTemplateSections = cmd.CreateParameter();
            colTemplateSections.ParameterName = "@3";
            colTemplateSections.Direction = System.Data.ParameterDirection.Input;
            colTemplateSections.IsNullable = false;
            cmd.Parameters.Add(colTemplateSections);

            DbParameter colSyncId = cmd.CreateParameter();
            colSyncId.ParameterName = "@4";
            colSyncId.Direction = System.Data.ParameterDirection.Input;
            colSyncId.DbType = System.Data.DbType.Int64;
            colSyncId.IsNullable = true;
            cmd.Parameters.Add(colSyncId);

            DbParameter colSyncStatus = cmd.CreateParameter();
            colSyncStatus.ParameterName = "@5";
            colSyncStatus.Direction = System.Data.ParameterDirection.Input;
            colSyncStatus.DbType = System.Data.DbType.Int32;
            colSyncStatus.IsNullable = false;
            cmd.Parameters.Add(colSyncStatus);

            // From Attempt through Success, every parameter is marked nullable, matching the
            // nullable types or foreign keys bound to them.
            DbParameter colAttempt = cmd.CreateParameter();
            colAttempt.ParameterName = "@6";
            colAttempt.Direction = System.Data.ParameterDirection.Input;
            colAttempt.DbType = System.Data.DbType.Int32;
            colAttempt.IsNullable = true;
            cmd.Parameters.Add(colAttempt);

            DbParameter colCancelRequested = cmd.CreateParameter();
            colCancelRequested.ParameterName = "@7";
            colCancelRequested.Direction = System.Data.ParameterDirection.Input;
            colCancelRequested.DbType = System.Data.DbType.Boolean;
            colCancelRequested.IsNullable = true;
            cmd.Parameters.Add(colCancelRequested);

            // The six timestamp columns (CancelRequestedAt, Completed, Created, LastUpdated,
            // Started and Submitted) all use DbType.DateTime.
            DbParameter colCancelRequestedAt = cmd.CreateParameter();
            colCancelRequestedAt.ParameterName = "@8";
            colCancelRequestedAt.Direction = System.Data.ParameterDirection.Input;
            colCancelRequestedAt.DbType = System.Data.DbType.DateTime;
            colCancelRequestedAt.IsNullable = true;
            cmd.Parameters.Add(colCancelRequestedAt);

            // CancelRequestedById, like CreatedById at @11, is an Int64 key whose value is
            // produced from a Person object during binding.
            DbParameter colCancelRequestedById = cmd.CreateParameter();
            colCancelRequestedById.ParameterName = "@9";
            colCancelRequestedById.Direction = System.Data.ParameterDirection.Input;
            colCancelRequestedById.DbType = System.Data.DbType.Int64;
            colCancelRequestedById.IsNullable = true;
            cmd.Parameters.Add(colCancelRequestedById);

            DbParameter colCompleted = cmd.CreateParameter();
            colCompleted.ParameterName = "@10";
            colCompleted.Direction = System.Data.ParameterDirection.Input;
            colCompleted.DbType = System.Data.DbType.DateTime;
            colCompleted.IsNullable = true;
            cmd.Parameters.Add(colCompleted);

            DbParameter colCreatedById = cmd.CreateParameter();
            colCreatedById.ParameterName = "@11";
            colCreatedById.Direction = System.Data.ParameterDirection.Input;
            colCreatedById.DbType = System.Data.DbType.Int64;
            colCreatedById.IsNullable = true;
            cmd.Parameters.Add(colCreatedById);

            DbParameter colCreated = cmd.CreateParameter();
            colCreated.ParameterName = "@12";
            colCreated.Direction = System.Data.ParameterDirection.Input;
            colCreated.DbType = System.Data.DbType.DateTime;
            colCreated.IsNullable = true;
            cmd.Parameters.Add(colCreated);

            DbParameter colLastUpdated = cmd.CreateParameter();
            colLastUpdated.ParameterName = "@13";
            colLastUpdated.Direction = System.Data.ParameterDirection.Input;
            colLastUpdated.DbType = System.Data.DbType.DateTime;
            colLastUpdated.IsNullable = true;
            cmd.Parameters.Add(colLastUpdated);

            // Messages carries no DbType and is bound from a string.
            DbParameter colMessages = cmd.CreateParameter();
            colMessages.ParameterName = "@14";
            colMessages.Direction = System.Data.ParameterDirection.Input;
            colMessages.IsNullable = true;
            cmd.Parameters.Add(colMessages);

            DbParameter colProcessedCount = cmd.CreateParameter();
            colProcessedCount.ParameterName = "@15";
            colProcessedCount.Direction = System.Data.ParameterDirection.Input;
            colProcessedCount.DbType = System.Data.DbType.Int32;
            colProcessedCount.IsNullable = true;
            cmd.Parameters.Add(colProcessedCount);

            DbParameter colStarted = cmd.CreateParameter();
            colStarted.ParameterName = "@16";
            colStarted.Direction = System.Data.ParameterDirection.Input;
            colStarted.DbType = System.Data.DbType.DateTime;
            colStarted.IsNullable = true;
            cmd.Parameters.Add(colStarted);

            // Status goes through an Int32 parameter but is bound from a nullable ProcessingStatus
            // value.
            DbParameter colStatus = cmd.CreateParameter();
            colStatus.ParameterName = "@17";
            colStatus.Direction = System.Data.ParameterDirection.Input;
            colStatus.DbType = System.Data.DbType.Int32;
            colStatus.IsNullable = true;
            cmd.Parameters.Add(colStatus);

            DbParameter colSubmitted = cmd.CreateParameter();
            colSubmitted.ParameterName = "@18";
            colSubmitted.Direction = System.Data.ParameterDirection.Input;
            colSubmitted.DbType = System.Data.DbType.DateTime;
            colSubmitted.IsNullable = true;
            cmd.Parameters.Add(colSubmitted);

            DbParameter colSuccess = cmd.CreateParameter();
            colSuccess.ParameterName = "@19";
            colSuccess.Direction = System.Data.ParameterDirection.Input;
            colSuccess.DbType = System.Data.DbType.Boolean;
            colSuccess.IsNullable = true;
            cmd.Parameters.Add(colSuccess);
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
            // Only a ContractTemplateJob_DTO is bound; any other model type leaves the command's
            // parameters as they are.
            if (model is ContractTemplateJob_DTO m)
            {
                // The id argument becomes the Id column, and the DTO's Id is written to SyncId at
                // @4, so the local key and the synced id stay separate.
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "ContractIds", typeof(string), m.ContractIds);
                // TemplateId is bound as a plain long? taken straight from the DTO. It is not
                // resolved through modelSet and idSet, as the two Person keys below are.
                BindValue(cmd.Parameters[2], "TemplateId", typeof(long?), m.TemplateId);
                BindValue(cmd.Parameters[3], "TemplateSections", typeof(string), m.TemplateSections);
                // BindSyncStatus receives the whole DTO rather than one property, so the status is
                // derived from the model itself.
                BindSyncId(cmd.Parameters[4], m.Id);
                BindSyncStatus(cmd.Parameters[5], m);
                BindValue(cmd.Parameters[6], "Attempt", typeof(int?), m.Attempt);
                BindValue(cmd.Parameters[7], "CancelRequested", typeof(bool?), m.CancelRequested);
                BindValue(cmd.Parameters[8], "CancelRequestedAt", typeof(DateTime?), m.CancelRequestedAt);
                // Both Person references go through BindForeignKey with nameof(Person). The
                // related object is passed together with modelSet and idSet to produce the key
                // stored in the column.
                BindForeignKey(cmd.Parameters[9], "CancelRequestedById", nameof(Person), m.CancelRequestedBy, modelSet, idSet);
                BindValue(cmd.Parameters[10], "Completed", typeof(DateTime?), m.Completed);
                BindForeignKey(cmd.Parameters[11], "CreatedById", nameof(Person), m.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[12], "Created", typeof(DateTime?), m.Created);
                BindValue(cmd.Parameters[13], "LastUpdated", typeof(DateTime?), m.LastUpdated);
                BindValue(cmd.Parameters[14], "Messages", typeof(string), m.Messages);
                BindValue(cmd.Parameters[15], "ProcessedCount", typeof(int?), m.ProcessedCount);
                BindValue(cmd.Parameters[16], "Started", typeof(DateTime?), m.Started);
                BindValue(cmd.Parameters[17], "Status", typeof(ProcessingStatus?), m.Status);
                BindValue(cmd.Parameters[18], "Submitted", typeof(DateTime?), m.Submitted);
                BindValue(cmd.Parameters[19], "Success", typeof(bool?), m.Success);
            }
        }
    }
}
