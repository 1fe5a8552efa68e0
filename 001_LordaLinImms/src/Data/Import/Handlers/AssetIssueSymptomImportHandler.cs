/*
 * Copies AssetIssueSymptom_DTO records into the AssetIssueSymptom table of a SQLite database,
 * following the same pattern as the other SyncIdImportHandler subclasses. The insert-or-replace
 * and change-only update commands share ten positional parameters, @0 to @9, built by one method.
 * BindParameters fills them by index for each record. Two of the columns hold references, one to
 * AssetIssue and one to Symptom, and the base class's foreign-key helper turns these into Int64
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class AssetIssueSymptomImportHandler : SyncIdImportHandler
    {
        internal AssetIssueSymptomImportHandler() : base("AssetIssueSymptom", new Type[] { typeof(AssetIssueSymptom_DTO) })
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Column N takes @N. OR REPLACE lets SQLite delete a row that clashes on a unique or
            // primary key, so the insert also overwrites.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetIssueSymptom (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetIssueId\", \"Severity\", \"SymptomId\", \"SymptomName\", \"SymptomPurgedDate\", \"SymptomUUID\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Updates the row with Id @0 only when at least one of the nine stored values differs
            // from @1 to @9. If all match, EXCEPT leaves nothing and EXISTS is false. NULLs count
            // as equal in this comparison.
            cmd.CommandText = "UPDATE OR REPLACE AssetIssueSymptom SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetIssueId\" = @3, \"Severity\" = @4, \"SymptomId\" = @5, \"SymptomName\" = @6, \"SymptomPurgedDate\" = @7, \"SymptomUUID\" = @8, \"Uuid\" = @9 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetIssueId\", \"Severity\", \"SymptomId\", \"SymptomName\", \"SymptomPurgedDate\", \"SymptomUUID\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = ParameterDirection.Input;
            id.DbType = DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);

            DbParameter syncId = cmd.CreateParameter();
            syncId.ParameterName = "@1";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);

            DbParameter syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@2";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);

            DbParameter assetIssueIdParam = cmd.CreateParameter();
            assetIssueIdParam.ParameterName = "@3";
            assetIssueIdParam.Direction = ParameterDirection.Input;
            assetIssueIdParam.DbType = DbType.Int64;
            assetIssueIdParam.IsNullable = true;
            cmd.Parameters.Add(assetIssueIdParam);

            // Severity, SymptomName, SymptomUUID and Uuid get no DbType, so their type comes from
            // the bound value and the provider.
            DbParameter severity = cmd.CreateParameter();
            severity.ParameterName = "@4";
            severity.Direction = ParameterDirection.Input;
            severity.IsNullable = true;
            cmd.Parameters.Add(severity);

            DbParameter symptomIdParam = cmd.CreateParameter();
            symptomIdParam.ParameterName = "@5";
            symptomIdParam.Direction = ParameterDirection.Input;
            symptomIdParam.DbType = DbType.Int64;
            symptomIdParam.IsNullable = true;
            cmd.Parameters.Add(symptomIdParam);

            DbParameter symptomName = cmd.CreateParameter();
            symptomName.ParameterName = "@6";
            symptomName.Direction = ParameterDirection.Input;
            symptomName.IsNullable = true;
            cmd.Parameters.Add(symptomName);

            DbParameter symptomPurgedDate = cmd.CreateParameter();
            symptomPurgedDate.ParameterName = "@7";
            symptomPurgedDate.Direction = ParameterDirection.Input;
            symptomPurgedDate.DbType = DbType.DateTime;
            symptomPurgedDate.IsNullable = true;
            cmd.Parameters.Add(symptomPurgedDate);

            DbParameter symptomUUID = cmd.CreateParameter();
            symptomUUID.ParameterName = "@8";
            symptomUUID.Direction = ParameterDirection.Input;
            symptomUUID.IsNullable = true;
            cmd.Parameters.Add(symptomUUID);

            DbParameter uuid = cmd.CreateParameter();
            uuid.ParameterName = "@9";
            uuid.Direction = ParameterDirection.Input;
            uuid.IsNullable = true;
            cmd.Parameters.Add(uuid);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing.
            if (model is AssetIssueSymptom_DTO dto)
            {
                // Local key from the id argument, with the DTO's Id stored as SyncId.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);

                // AssetIssueId and SymptomId, slots 3 and 5, come from referenced objects resolved
                // through the base class and the lookup sets, not from raw ids.
                BindForeignKey(cmd.Parameters[3], "AssetIssueId", "AssetIssue", dto.AssetIssue, modelSet, idSet);

                // Bound as a nullable SymptomSeverity enum into slot 4.
                BindValue(cmd.Parameters[4], "Severity", typeof(SymptomSeverity?), dto.Severity);

                BindForeignKey(cmd.Parameters[5], "SymptomId", "Symptom", dto.Symptom, modelSet, idSet);

                BindValue(cmd.Parameters[6], "SymptomName", typeof(string), dto.SymptomName);

                BindValue(cmd.Parameters[7], "SymptomPurgedDate", typeof(DateTime?), dto.SymptomPurgedDate);

                BindValue(cmd.Parameters[8], "SymptomUUID", typeof(string), dto.SymptomUUID);

                BindValue(cmd.Parameters[9], "Uuid", typeof(string), dto.Uuid);
            }
        }
    }
}
