/*
 * Copies AssetIssueJobLog_DTO records into the AssetIssueJobLog table of a SQLite database, as one
 * import handler built on SyncIdImportHandler. Two command factories build an insert-or-replace
 * and an update that only fires when something changed. Both get the same 42 positional parameters
 * from CreateCommandParameters, so the one BindParameters can fill either command. Binding puts
 * the local row id in @0, the DTO's own Id in the SyncId slot and DTO fields in the rest. Person
 * references are turned into column values by the base class's foreign-key helper. The column
 * lists, the placeholder numbers and the parameter order must stay in step across all three
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class AssetIssueJobLogImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the single accepted model type to the base class.
        /// AssetIssueJobLog_DTO is also the type BindParameters tests for, so the two must agree or
        /// nothing gets bound.
        /// </summary>
        internal AssetIssueJobLogImportHandler() : base("AssetIssueJobLog", new Type[] { typeof(AssetIssueJobLog_DTO) })
        {
        }

        /// <summary>
        /// Returns a fresh, unbound command. Values are filled in later by BindParameters for each
        /// record.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The column list is in placeholder order, so column N takes @N, with Id as @0 and
            // Uuid as @41. OR REPLACE is SQLite's conflict clause: if the new row would break a
            // primary-key or unique constraint, the clashing row is deleted and this one is
            // written, so the same insert also overwrites.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetIssueJobLog (\"Id\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"Created\", \"CreatedById\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\", \"AssetCountUnique\", \"AssetIssueCreatedCount\", \"AssetIssueDeletedCount\", \"AssetModelCountUnique\", \"AssetModelManufacturerCountUnique\", \"AssetOwnerCountUnique\", \"AssetTypeCountUnique\", \"Description\", \"DeviceCountUnique\", \"DeviceIssueCountTotal\", \"DeviceTypeCountUnique\", \"ElapsedTimeMilliseconds\", \"JobState\", \"JobType\", \"LocationCountUnique\", \"Name\", \"ProblemCauseCountUnique\", \"RangeEnd\", \"RangeStart\", \"ResolutionCountUnique\", \"SrContractCountUnique\", \"SrCountIssues\", \"SrCountTotal\", \"SymptomCountUnique\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41)";
            // Parameters are added after the text is set. BindParameters reaches them by index,
            // not by name, so the order in which CreateCommandParameters adds them is what ties
            // each value to its placeholder.
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Builds the update variant. It takes the same parameters as the insert, so a record can
        /// be bound once and sent through either command.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Id is left out of the SET list and only picks the row in the WHERE clause. The
            // EXISTS test compares the stored columns with the incoming values. EXCEPT removes the
            // incoming row from the stored one, so if all 41 values match, nothing is left and the
            // row is not touched. If only LastUpdated differs, one row survives and the update
            // runs. SQLite treats NULLs as equal in compound selects, so NULL against NULL counts
            // as unchanged. If no row has this Id, nothing is updated.
            cmd.CommandText = "UPDATE OR REPLACE AssetIssueJobLog SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Attempt\" = @3, \"CancelRequested\" = @4, \"CancelRequestedAt\" = @5, \"CancelRequestedById\" = @6, \"Completed\" = @7, \"Created\" = @8, \"CreatedById\" = @9, \"LastUpdated\" = @10, \"Messages\" = @11, \"ProcessedCount\" = @12, \"Started\" = @13, \"Status\" = @14, \"Submitted\" = @15, \"Success\" = @16, \"AssetCountUnique\" = @17, \"AssetIssueCreatedCount\" = @18, \"AssetIssueDeletedCount\" = @19, \"AssetModelCountUnique\" = @20, \"AssetModelManufacturerCountUnique\" = @21, \"AssetOwnerCountUnique\" = @22, \"AssetTypeCountUnique\" = @23, \"Description\" = @24, \"DeviceCountUnique\" = @25, \"DeviceIssueCountTotal\" = @26, \"DeviceTypeCountUnique\" = @27, \"ElapsedTimeMilliseconds\" = @28, \"JobState\" = @29, \"JobType\" = @30, \"LocationCountUnique\" = @31, \"Name\" = @32, \"ProblemCauseCountUnique\" = @33, \"RangeEnd\" = @34, \"RangeStart\" = @35, \"ResolutionCountUnique\" = @36, \"SrContractCountUnique\" = @37, \"SrCountIssues\" = @38, \"SrCountTotal\" = @39, \"SymptomCountUnique\" = @40, \"Uuid\" = @41 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"Created\", \"CreatedById\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\", \"AssetCountUnique\", \"AssetIssueCreatedCount\", \"AssetIssueDeletedCount\", \"AssetModelCountUnique\", \"AssetModelManufacturerCountUnique\", \"AssetOwnerCountUnique\", \"AssetTypeCountUnique\", \"Description\", \"DeviceCountUnique\", \"DeviceIssueCountTotal\", \"DeviceTypeCountUnique\", \"ElapsedTimeMilliseconds\", \"JobState\", \"JobType\", \"LocationCountUnique\", \"Name\", \"ProblemCauseCountUnique\", \"RangeEnd\", \"RangeStart\", \"ResolutionCountUnique\", \"SrContractCountUnique\", \"SrCountIssues\", \"SrCountTotal\", \"SymptomCountUnique\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41)";
            // @0 is created here too, because the WHERE clause uses it and binding expects the
            // same 42 slots.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // The local row key, the only value besides sync status that is marked non-nullable.
            // It is filled from the id argument of BindParameters, not from the DTO.
            DbParameter id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = ParameterDirection.Input;
            id.DbType = DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);

            // Holds the DTO's own Id, kept apart from the local key. It is marked nullable, unlike
            // @0.
            DbParameter syncId = cmd.CreateParameter();
            syncId.ParameterName = "@1";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);

            // Sync status is an Int32 and marked non-nullable. It is filled from the whole DTO by
            // BindSyncStatus.
            DbParameter syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@2";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);

            // Attempt and ProcessedCount are declared Int32 to match the int? values bound to
            // them. The counters further down are declared Int64.
            DbParameter attempt = cmd.CreateParameter();
            attempt.ParameterName = "@3";
            attempt.Direction = ParameterDirection.Input;
            attempt.DbType = DbType.Int32;
            attempt.IsNullable = true;
            cmd.Parameters.Add(attempt);

            // Date and time columns use DbType.DateTime, and flags such as this one and @16 use
            // DbType.Boolean. How they are stored on disk is left to the SQLite provider.
            DbParameter cancelRequested = cmd.CreateParameter();
            cancelRequested.ParameterName = "@4";
            cancelRequested.Direction = ParameterDirection.Input;
            cancelRequested.DbType = DbType.Boolean;
            cancelRequested.IsNullable = true;
            cmd.Parameters.Add(cancelRequested);

            DbParameter cancelRequestedAt = cmd.CreateParameter();
            cancelRequestedAt.ParameterName = "@5";
            cancelRequestedAt.Direction = ParameterDirection.Input;
            cancelRequestedAt.DbType = DbType.DateTime;
            cancelRequestedAt.IsNullable = true;
            cmd.Parameters.Add(cancelRequestedAt);

            // Holds a Person reference as an Int64. The value is produced by BindForeignKey, not
            // copied from a DTO field.
            DbParameter cancelRequestedByIdParam = cmd.CreateParameter();
            cancelRequestedByIdParam.ParameterName = "@6";
            cancelRequestedByIdParam.Direction = ParameterDirection.Input;
            cancelRequestedByIdParam.DbType = DbType.Int64;
            cancelRequestedByIdParam.IsNullable = true;
            cmd.Parameters.Add(cancelRequestedByIdParam);

            DbParameter completed = cmd.CreateParameter();
            completed.ParameterName = "@7";
            completed.Direction = ParameterDirection.Input;
            completed.DbType = DbType.DateTime;
            completed.IsNullable = true;
            cmd.Parameters.Add(completed);

            DbParameter created = cmd.CreateParameter();
            created.ParameterName = "@8";
            created.Direction = ParameterDirection.Input;
            created.DbType = DbType.DateTime;
            created.IsNullable = true;
            cmd.Parameters.Add(created);

            DbParameter createdByIdParam = cmd.CreateParameter();
            createdByIdParam.ParameterName = "@9";
            createdByIdParam.Direction = ParameterDirection.Input;
            createdByIdParam.DbType = DbType.Int64;
            createdByIdParam.IsNullable = true;
            cmd.Parameters.Add(createdByIdParam);

            DbParameter lastUpdated = cmd.CreateParameter();
            lastUpdated.ParameterName = "@10";
            lastUpdated.Direction = ParameterDirection.Input;
            lastUpdated.DbType = DbType.DateTime;
            lastUpdated.IsNullable = true;
            cmd.Parameters.Add(lastUpdated);

            // No DbType is set for Messages. The same goes for Status, Description, JobState,
            // JobType, Name and Uuid, so their type is left to the provider and to whatever value
            // BindValue assigns.
            DbParameter messages = cmd.CreateParameter();
            messages.ParameterName = "@11";
            messages.Direction = ParameterDirection.Input;
            messages.IsNullable = true;
            cmd.Parameters.Add(messages);

            DbParameter processedCount = cmd.CreateParameter();
            processedCount.ParameterName = "@12";
            processedCount.Direction = ParameterDirection.Input;
            processedCount.DbType = DbType.Int32;
            processedCount.IsNullable = true;
            cmd.Parameters.Add(processedCount);

            DbParameter started = cmd.CreateParameter();
            started.ParameterName = "@13";
            started.Direction = ParameterDirection.Input;
            started.DbType = DbType.DateTime;
            started.IsNullable = true;
            cmd.Parameters.Add(started);

            // Bound from a nullable ProcessingStatus enum. With no DbType here, how the enum value
            // is written depends on BindValue and the provider.
            DbParameter status = cmd.CreateParameter();
            status.ParameterName = "@14";
            status.Direction = ParameterDirection.Input;
            status.IsNullable = true;
            cmd.Parameters.Add(status);

            DbParameter submitted = cmd.CreateParameter();
            submitted.ParameterName = "@15";
            submitted.Direction = ParameterDirection.Input;
            submitted.DbType = DbType.DateTime;
            submitted.IsNullable = true;
            cmd.Parameters.Add(submitted);

            DbParameter success = cmd.CreateParameter();
            success.ParameterName = "@16";
            success.Direction = ParameterDirection.Input;
            success.DbType = DbType.Boolean;
            success.IsNullable = true;
            cmd.Parameters.Add(success);

            // The run of counters from @17 to @40 (except the text, enum and date slots between
            // them) is declared Int64 and marked nullable. They are bound from values whose
            // declared type is plain long.
            DbParameter assetcountunique = cmd.CreateParameter();
            assetcountunique.ParameterName = "@17";
            assetcountunique.Direction = ParameterDirection.Input;
            assetcountunique.DbType = DbType.Int64;
            assetcountunique.IsNullable = true;
            cmd.Parameters.Add(assetcountunique);

            DbParameter assetissuecreatedcount = cmd.CreateParameter();
            assetissuecreatedcount.ParameterName = "@18";
            assetissuecreatedcount.Direction = ParameterDirection.Input;
            assetissuecreatedcount.DbType = DbType.Int64;
            assetissuecreatedcount.IsNullable = true;
            cmd.Parameters.Add(assetissuecreatedcount);

            DbParameter assetissuedeletedcount = cmd.CreateParameter();
            assetissuedeletedcount.ParameterName = "@19";
            assetissuedeletedcount.Direction = ParameterDirection.Input;
            assetissuedeletedcount.DbType = DbType.Int64;
            assetissuedeletedcount.IsNullable = true;
            cmd.Parameters.Add(assetissuedeletedcount);

            DbParameter assetmodelcountunique = cmd.CreateParameter();
            assetmodelcountunique.ParameterName = "@20";
            assetmodelcountunique.Direction = ParameterDirection.Input;
            assetmodelcountunique.DbType = DbType.Int64;
            assetmodelcountunique.IsNullable = true;
            cmd.Parameters.Add(assetmodelcountunique);

            DbParameter assetmodelmanufacturercountunique = cmd.CreateParameter();
            assetmodelmanufacturercountunique.ParameterName = "@21";
            assetmodelmanufacturercountunique.Direction = ParameterDirection.Input;
            assetmodelmanufacturercountunique.DbType = DbType.Int64;
            assetmodelmanufacturercountunique.IsNullable = true;
            cmd.Parameters.Add(assetmodelmanufacturercountunique);

            DbParameter assetownercountunique = cmd.CreateParameter();
            assetownercountunique.ParameterName = "@22";
            assetownercountunique.Direction = ParameterDirection.Input;
            assetownercountunique.DbType = DbType.Int64;
            assetownercountunique.IsNullable = true;
            cmd.Parameters.Add(assetownercountunique);

            DbParameter assettypecountunique = cmd.CreateParameter();
            assettypecountunique.ParameterName = "@23";
            assettypecountunique.Direction = ParameterDirection.Input;
            assettypecountunique.DbType = DbType.Int64;
            assettypecountunique.IsNullable = true;
            cmd.Parameters.Add(assettypecountunique);

            DbParameter description = cmd.CreateParameter();
            description.ParameterName = "@24";
            description.Direction = ParameterDirection.Input;
            description.IsNullable = true;
            cmd.Parameters.Add(description);

            DbParameter devicecountunique = cmd.CreateParameter();
            devicecountunique.ParameterName = "@25";
            devicecountunique.Direction = ParameterDirection.Input;
            devicecountunique.DbType = DbType.Int64;
            devicecountunique.IsNullable = true;
            cmd.Parameters.Add(devicecountunique);

            DbParameter deviceissuecounttotal = cmd.CreateParameter();
            deviceissuecounttotal.ParameterName = "@26";
            deviceissuecounttotal.Direction = ParameterDirection.Input;
            deviceissuecounttotal.DbType = DbType.Int64;
            deviceissuecounttotal.IsNullable = true;
            cmd.Parameters.Add(deviceissuecounttotal);

            DbParameter devicetypecountunique = cmd.CreateParameter();
            devicetypecountunique.ParameterName = "@27";
            devicetypecountunique.Direction = ParameterDirection.Input;
            devicetypecountunique.DbType = DbType.Int64;
            devicetypecountunique.IsNullable = true;
            cmd.Parameters.Add(devicetypecountunique);

            DbParameter elapsedtimemilliseconds = cmd.CreateParameter();
            elapsedtimemilliseconds.ParameterName = "@28";
            elapsedtimemilliseconds.Direction = ParameterDirection.Input;
            elapsedtimemilliseconds.DbType = DbType.Int64;
            elapsedtimemilliseconds.IsNullable = true;
            cmd.Parameters.Add(elapsedtimemilliseconds);

            // JobState and JobType, @29 and @30, are bound from nullable enums, so like Status
            // they get no DbType here.
            DbParameter jobstate = cmd.CreateParameter();
            jobstate.ParameterName = "@29";
            jobstate.Direction = ParameterDirection.Input;
            jobstate.IsNullable = true;
            cmd.Parameters.Add(jobstate);

            DbParameter jobtype = cmd.CreateParameter();
            jobtype.ParameterName = "@30";
            jobtype.Direction = ParameterDirection.Input;
            jobtype.IsNullable = true;
            cmd.Parameters.Add(jobtype);

            DbParameter locationcountunique = cmd.CreateParameter();
            locationcountunique.ParameterName = "@31";
            locationcountunique.Direction = ParameterDirection.Input;
            locationcountunique.DbType = DbType.Int64;
            locationcountunique.IsNullable = true;
            cmd.Parameters.Add(locationcountunique);

            DbParameter name = cmd.CreateParameter();
            name.ParameterName = "@32";
            name.Direction = ParameterDirection.Input;
            name.IsNullable = true;
            cmd.Parameters.Add(name);

            DbParameter problemcausecountunique = cmd.CreateParameter();
            problemcausecountunique.ParameterName = "@33";
            problemcausecountunique.Direction = ParameterDirection.Input;
            problemcausecountunique.DbType = DbType.Int64;
            problemcausecountunique.IsNullable = true;
            cmd.Parameters.Add(problemcausecountunique);

            // RangeEnd is added before RangeStart. This follows the column order in both SQL
            // strings, and swapping the two here without changing the SQL would mix up the dates.
            DbParameter rangeEnd = cmd.CreateParameter();
            rangeEnd.ParameterName = "@34";
            rangeEnd.Direction = ParameterDirection.Input;
            rangeEnd.DbType = DbType.DateTime;
            rangeEnd.IsNullable = true;
            cmd.Parameters.Add(rangeEnd);

            DbParameter rangeStart = cmd.CreateParameter();
            rangeStart.ParameterName = "@35";
            rangeStart.Direction = ParameterDirection.Input;
            rangeStart.DbType = DbType.DateTime;
            rangeStart.IsNullable = true;
            cmd.Parameters.Add(rangeStart);

            DbParameter resolutioncountunique = cmd.CreateParameter();
            resolutioncountunique.ParameterName = "@36";
            resolutioncountunique.Direction = ParameterDirection.Input;
            resolutioncountunique.DbType = DbType.Int64;
            resolutioncountunique.IsNullable = true;
            cmd.Parameters.Add(resolutioncountunique);

            DbParameter srcontractcountunique = cmd.CreateParameter();
            srcontractcountunique.ParameterName = "@37";
            srcontractcountunique.Direction = ParameterDirection.Input;
            srcontractcountunique.DbType = DbType.Int64;
            srcontractcountunique.IsNullable = true;
            cmd.Parameters.Add(srcontractcountunique);

            DbParameter srcountissues = cmd.CreateParameter();
            srcountissues.ParameterName = "@38";
            srcountissues.Direction = ParameterDirection.Input;
            srcountissues.DbType = DbType.Int64;
            srcountissues.IsNullable = true;
            cmd.Parameters.Add(srcountissues);

            DbParameter srcounttotal = cmd.CreateParameter();
            srcounttotal.ParameterName = "@39";
            srcounttotal.Direction = ParameterDirection.Input;
            srcounttotal.DbType = DbType.Int64;
            srcounttotal.IsNullable = true;
            cmd.Parameters.Add(srcounttotal);

            DbParameter symptomcountunique = cmd.CreateParameter();
            symptomcountunique.ParameterName = "@40";
            symptomcountunique.Direction = ParameterDirection.Input;
            symptomcountunique.DbType = DbType.Int64;
            symptomcountunique.IsNullable = true;
            cmd.Parameters.Add(symptomcountunique);

            // The last slot, @41. Parameter count and highest placeholder must stay equal: 42
            // parameters for @0 through @41.
            DbParameter uuid = cmd.CreateParameter();
            uuid.ParameterName = "@41";
            uuid.Direction = ParameterDirection.Input;
            uuid.IsNullable = true;
            cmd.Parameters.Add(uuid);
        }

        /// <summary>
        /// Fills the 42 parameters of either command for one record. id is the local row key and
        /// model is the incoming record. modelSet and idSet are passed through only to
        /// BindForeignKey calls.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type is ignored, and the parameters keep whatever they held
            // before.
            if (model is AssetIssueJobLog_DTO dto)
            {
                // The local key comes from the id argument, not from the DTO, so one DTO can be
                // stored under a key chosen by the caller.
                BindId(cmd.Parameters[0], id);
                // The DTO's Id goes into SyncId. This keeps the record's remote identity next to
                // the local key.
                BindSyncId(cmd.Parameters[1], dto.Id);
                // Takes the whole DTO rather than one property. The status value is worked out by
                // the base class from the record.
                BindSyncStatus(cmd.Parameters[2], dto);

                // Each BindValue call gives the column name, the declared CLR type and the value.
                // For example, Attempt is bound as int? into slot 3, which is declared Int32.
                BindValue(cmd.Parameters[3], "Attempt", typeof(int?), dto.Attempt);

                BindValue(cmd.Parameters[4], "CancelRequested", typeof(bool?), dto.CancelRequested);

                BindValue(cmd.Parameters[5], "CancelRequestedAt", typeof(DateTime?), dto.CancelRequestedAt);

                // Passes the DTO's CancelRequestedBy object, the referenced entity name "Person"
                // and both lookup sets. The base class turns these into the Int64 held by @6.
                BindForeignKey(cmd.Parameters[6], "CancelRequestedById", "Person", dto.CancelRequestedBy, modelSet, idSet);

                BindValue(cmd.Parameters[7], "Completed", typeof(DateTime?), dto.Completed);

                BindValue(cmd.Parameters[8], "Created", typeof(DateTime?), dto.Created);

                // Same pattern as @6, filling CreatedById in slot 9 from the DTO's CreatedBy
                // reference.
                BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);

                BindValue(cmd.Parameters[10], "LastUpdated", typeof(DateTime?), dto.LastUpdated);

                BindValue(cmd.Parameters[11], "Messages", typeof(string), dto.Messages);

                BindValue(cmd.Parameters[12], "ProcessedCount", typeof(int?), dto.ProcessedCount);

                BindValue(cmd.Parameters[13], "Started", typeof(DateTime?), dto.Started);

                // The declared type is the nullable enum ProcessingStatus?, matching slot 14,
                // which has no DbType.
                BindValue(cmd.Parameters[14], "Status", typeof(ProcessingStatus?), dto.Status);

                BindValue(cmd.Parameters[15], "Submitted", typeof(DateTime?), dto.Submitted);

                BindValue(cmd.Parameters[16], "Success", typeof(bool?), dto.Success);

                // Counters are declared as plain long while their slots are marked nullable, so a
                // zero count is bound as 0, not as NULL.
                BindValue(cmd.Parameters[17], "AssetCountUnique", typeof(long), dto.AssetCountUnique);

                BindValue(cmd.Parameters[18], "AssetIssueCreatedCount", typeof(long), dto.AssetIssueCreatedCount);

                BindValue(cmd.Parameters[19], "AssetIssueDeletedCount", typeof(long), dto.AssetIssueDeletedCount);

                BindValue(cmd.Parameters[20], "AssetModelCountUnique", typeof(long), dto.AssetModelCountUnique);

                BindValue(cmd.Parameters[21], "AssetModelManufacturerCountUnique", typeof(long), dto.AssetModelManufacturerCountUnique);

                BindValue(cmd.Parameters[22], "AssetOwnerCountUnique", typeof(long), dto.AssetOwnerCountUnique);

                BindValue(cmd.Parameters[23], "AssetTypeCountUnique", typeof(long), dto.AssetTypeCountUnique);

                BindValue(cmd.Parameters[24], "Description", typeof(string), dto.Description);

                BindValue(cmd.Parameters[25], "DeviceCountUnique", typeof(long), dto.DeviceCountUnique);

                BindValue(cmd.Parameters[26], "DeviceIssueCountTotal", typeof(long), dto.DeviceIssueCountTotal);

                BindValue(cmd.Parameters[27], "DeviceTypeCountUnique", typeof(long), dto.DeviceTypeCountUnique);

                BindValue(cmd.Parameters[28], "ElapsedTimeMilliseconds", typeof(long), dto.ElapsedTimeMilliseconds);

                // JobState and JobType on the next binding use their own nullable enum types.
                // Their slots, 29 and 30, have no DbType set.
                BindValue(cmd.Parameters[29], "JobState", typeof(AssetIssueJobState?), dto.JobState);

                BindValue(cmd.Parameters[30], "JobType", typeof(AssetIssueJobType?), dto.JobType);

                BindValue(cmd.Parameters[31], "LocationCountUnique", typeof(long), dto.LocationCountUnique);

                BindValue(cmd.Parameters[32], "Name", typeof(string), dto.Name);

                BindValue(cmd.Parameters[33], "ProblemCauseCountUnique", typeof(long), dto.ProblemCauseCountUnique);

                BindValue(cmd.Parameters[34], "RangeEnd", typeof(DateTime?), dto.RangeEnd);

                BindValue(cmd.Parameters[35], "RangeStart", typeof(DateTime?), dto.RangeStart);

                BindValue(cmd.Parameters[36], "ResolutionCountUnique", typeof(long), dto.ResolutionCountUnique);

                BindValue(cmd.Parameters[37], "SrContractCountUnique", typeof(long), dto.SrContractCountUnique);

                BindValue(cmd.Parameters[38], "SrCountIssues", typeof(long), dto.SrCountIssues);

                BindValue(cmd.Parameters[39], "SrCountTotal", typeof(long), dto.SrCountTotal);

                BindValue(cmd.Parameters[40], "SymptomCountUnique", typeof(long), dto.SymptomCountUnique);

                // The last binding, slot 41. Every index from 0 to 41 is assigned exactly once in
                // this method.
                BindValue(cmd.Parameters[41], "Uuid", typeof(string), dto.Uuid);
            }
        }
    }
}
