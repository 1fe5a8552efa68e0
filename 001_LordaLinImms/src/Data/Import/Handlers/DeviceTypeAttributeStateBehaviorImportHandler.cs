/*
 * Writes imported state-behavior DTOs into the SQLite DeviceTypeAttributeStateBehavior table. The
 * insert-or-replace and change-only update commands share seven positional parameters, @0 to @6,
 * which BindParameters fills by index from a DeviceTypeAttributeStateBehavior_DTO; the association
 * is bound as a foreign key into DeviceTypeAttribute and the state into EntityState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTypeAttributeStateBehaviorImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the table name and accepted DTO type to the base class.
    /// </summary>
    internal DeviceTypeAttributeStateBehaviorImportHandler()
        : base("DeviceTypeAttributeStateBehavior", typeof(DeviceTypeAttributeStateBehavior_DTO))
    {}
    
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // OR REPLACE drops any existing row with the same unique value before this one is written.
        cmd.CommandText = @"INSERT OR REPLACE INTO DeviceTypeAttributeStateBehavior (""Id"", ""SyncId"", ""SyncStatus"", ""Behavior"", ""AssociationId"", ""StateId"", ""LastModified"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The row with Id @0 is rewritten only when one of the six stored values differs from the
        // parameters: a changed StateId leaves one row after EXCEPT and the update runs, while an
        // identical record yields no row and no write; NULLs on both sides count as equal.
        cmd.CommandText = @"UPDATE OR REPLACE DeviceTypeAttributeStateBehavior SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Behavior"" = @3, ""AssociationId"" = @4, ""StateId"" = @5, ""LastModified"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Behavior"", ""AssociationId"", ""StateId"", ""LastModified"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = ParameterDirection.Input;
        parameter0.DbType = DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);
        var parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = ParameterDirection.Input;
        parameter1.DbType = DbType.Int64;
        parameter1.IsNullable = true;
        cmd.Parameters.Add(parameter1);
        var parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = ParameterDirection.Input;
        parameter2.DbType = DbType.Int32;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);
        // Behavior has no DbType set here; it is bound from a nullable FieldBehavior.
        var parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = ParameterDirection.Input;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);
        var parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = ParameterDirection.Input;
        parameter4.DbType = DbType.Int64;
        parameter4.IsNullable = true;
        cmd.Parameters.Add(parameter4);
        var parameter5 = cmd.CreateParameter();
        parameter5.ParameterName = "@5";
        parameter5.Direction = ParameterDirection.Input;
        parameter5.DbType = DbType.Int64;
        parameter5.IsNullable = true;
        cmd.Parameters.Add(parameter5);
        var parameter6 = cmd.CreateParameter();
        parameter6.ParameterName = "@6";
        parameter6.Direction = ParameterDirection.Input;
        parameter6.DbType = DbType.DateTime;
        parameter6.IsNullable = true;
        cmd.Parameters.Add(parameter6);
    }
    
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<String, IDataTableIdMap> idSet)
    {
        // Models of another type bind nothing.
        if (model is DeviceTypeAttributeStateBehavior_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's Id goes to SyncId, while the local id from the caller fills @0.
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindValue(cmd.Parameters[3], "Behavior", typeof(FieldBehavior?), m.Behavior);
            BindForeignKey(cmd.Parameters[4], "AssociationId", "DeviceTypeAttribute", m.Association, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "StateId", "EntityState", m.State, modelSet, idSet);
            BindValue(cmd.Parameters[6], "LastModified", typeof(DateTime?), m.LastModified);
        }
    }
}
