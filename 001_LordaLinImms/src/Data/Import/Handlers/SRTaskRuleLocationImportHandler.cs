/*
 * Imports SRTaskRuleLocation_DTO objects into the SRTaskRuleLocation table, pairing a LocationId
 * with an SrTaskRuleId. The insert and update SQL share the positional parameters @0 to @4, so
 * BindParameters can fill either command in the same index order: local Id, the DTO's Id as
 * SyncId, sync status, then the location and rule keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRTaskRuleLocationImportHandler : SyncIdImportHandler
{
    internal SRTaskRuleLocationImportHandler() : base("SRTaskRuleLocation", [typeof(SRTaskRuleLocation_DTO)]) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // If the row clashes on a unique key, SQLite replaces it instead of failing the insert.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRTaskRuleLocation (""Id"", ""SyncId"", ""SyncStatus"", ""LocationId"", ""SrTaskRuleId"") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The write is skipped when every stored value already equals the new one, with NULL
        // matching NULL. Example: stored (SyncId 2, status 1, LocationId 30, rule 5) against (2,
        // 1, 30, 5) updates nothing; a LocationId of 31 triggers the update.
        cmd.CommandText = @"UPDATE OR REPLACE SRTaskRuleLocation SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""LocationId"" = @3, ""SrTaskRuleId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""LocationId"", ""SrTaskRuleId"" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        // Parameters are added in @N order, the same indexes that BindParameters uses.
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

        var locationId = cmd.CreateParameter();
        locationId.ParameterName = "@3";
        locationId.Direction = ParameterDirection.Input;
        locationId.DbType = DbType.Int64;
        locationId.IsNullable = true;
        cmd.Parameters.Add(locationId);

        // Both link keys are nullable here, unlike the keys in the SRTaskRuleSystem handler.
        var srTaskRuleId = cmd.CreateParameter();
        srTaskRuleId.ParameterName = "@4";
        srTaskRuleId.Direction = ParameterDirection.Input;
        srTaskRuleId.DbType = DbType.Int64;
        srTaskRuleId.IsNullable = true;
        cmd.Parameters.Add(srTaskRuleId);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is SRTaskRuleLocation_DTO v)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's own Id is stored in SyncId, while Id holds the local key.
            BindSyncId(cmd.Parameters[1], v.Id);
            BindSyncStatus(cmd.Parameters[2], v);
            BindForeignKey(cmd.Parameters[3], "LocationId", "Location", v.Location, modelSet, idSet);
            // The rule reference is resolved under the table name SRRule.
            BindForeignKey(cmd.Parameters[4], "SrTaskRuleId", "SRRule", v.SrTaskRule, modelSet, idSet);
        }
    }
}
