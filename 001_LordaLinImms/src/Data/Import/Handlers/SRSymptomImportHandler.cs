/*
 * Writes SRSymptom_DTO objects into SRSymptom table rows for the SyncIdImportHandler base class,
 * which receives the table name and the single DTO type this handler accepts. Both command
 * builders produce SQL with seven positional parameters, @0 to @6, and both call
 * CreateCommandParameters, so the same BindParameters routine serves insert and update alike.
 * BindParameters fills the slots by index: the local row id, the DTO's own Id as SyncId, the sync
 * status, three foreign keys resolved with modelSet and idSet, and the Uuid text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRSymptomImportHandler : SyncIdImportHandler
{
    internal SRSymptomImportHandler() : base("SRSymptom", [typeof(SRSymptom_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE is SQLite's conflict clause: a row that clashes on a unique key such
        // as Id is deleted and written again instead of making the insert fail.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRSymptom (""Id"", ""SyncId"", ""SyncStatus"", ""DeviceIssueId"", ""SrId"", ""SymptomId"", ""Uuid"") VALUES(@0, @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id is left out of SET because it selects the row. The EXISTS ... EXCEPT guard lets the
        // update run only when some stored column differs from the new values, and EXCEPT counts
        // two NULLs as equal. Example: stored (SyncId 5, status 1, keys 12, 40, 3, Uuid 'a')
        // against the same parameters leaves EXCEPT empty, so nothing is written; a new SymptomId
        // of 4 leaves one row, and the update runs.
        cmd.CommandText = @"UPDATE OR REPLACE SRSymptom SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""DeviceIssueId"" = @3, ""SrId"" = @4, ""SymptomId"" = @5, ""Uuid"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""DeviceIssueId"", ""SrId"", ""SymptomId"", ""Uuid"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Parameters are added in @0 to @6 order because BindParameters reaches them by index, not
        // by name; reordering the Add calls would put values into the wrong columns.
        var id = cmd.CreateParameter();
        id.ParameterName = "@0";
        id.Direction = ParameterDirection.Input;
        id.DbType = DbType.Int64;
        id.IsNullable = false;
        cmd.Parameters.Add(id);

        var syncId = cmd.CreateParameter();
        syncId.ParameterName = "@1";
        syncId.Direction = ParameterDirection.Input;
        syncId.DbType = DbType.Int64;
        syncId.IsNullable = true;
        cmd.Parameters.Add(syncId);

        var syncStatus = cmd.CreateParameter();
        syncStatus.ParameterName = "@2";
        syncStatus.Direction = ParameterDirection.Input;
        syncStatus.DbType = DbType.Int32;
        syncStatus.IsNullable = false;
        cmd.Parameters.Add(syncStatus);

        var deviceIssueId = cmd.CreateParameter();
        deviceIssueId.ParameterName = "@3";
        deviceIssueId.Direction = ParameterDirection.Input;
        deviceIssueId.DbType = DbType.Int64;
        deviceIssueId.IsNullable = true;
        cmd.Parameters.Add(deviceIssueId);

        var srId = cmd.CreateParameter();
        srId.ParameterName = "@4";
        srId.Direction = ParameterDirection.Input;
        srId.DbType = DbType.Int64;
        srId.IsNullable = true;
        cmd.Parameters.Add(srId);

        var symptomId = cmd.CreateParameter();
        symptomId.ParameterName = "@5";
        symptomId.Direction = ParameterDirection.Input;
        symptomId.DbType = DbType.Int64;
        symptomId.IsNullable = true;
        cmd.Parameters.Add(symptomId);

        // Unlike the other parameters, Uuid gets no DbType here; BindValue is told that its value
        // is a string.
        var uuid = cmd.CreateParameter();
        uuid.ParameterName = "@6";
        uuid.Direction = ParameterDirection.Input;
        uuid.IsNullable = true;
        cmd.Parameters.Add(uuid);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Nothing is bound when the model is not an SRSymptom_DTO.
        if (model is SRSymptom_DTO v)
        {
            // The caller's local id goes into Id, while the DTO's own Id is stored in SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], v.Id);
            BindSyncStatus(cmd.Parameters[2], v);
            // Each foreign key is passed its column name, the name of the table it points to
            // (DeviceIssue, SR, Symptom) and the related DTO, along with modelSet and idSet.
            BindForeignKey(cmd.Parameters[3], "DeviceIssueId", "DeviceIssue", v.DeviceIssue, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "SrId", "SR", v.Sr, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "SymptomId", "Symptom", v.Symptom, modelSet, idSet);
            BindValue(cmd.Parameters[6], "Uuid", typeof(string), v.Uuid);
        }
    }
}
