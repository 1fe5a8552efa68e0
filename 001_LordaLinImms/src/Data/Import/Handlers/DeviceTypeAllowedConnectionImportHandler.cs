/*
 * Writes imported allowed-connection DTOs into the SQLite DeviceTypeAllowedConnection table. The
 * insert-or-replace and change-only update commands share one positional parameter list, @0 to @6,
 * so each number names the same column in both statements. BindParameters fills that list by index
 * from a DeviceTypeAllowedConnection_DTO, binding the DTO's LinkType and MainType references as
 * DeviceType foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTypeAllowedConnectionImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the table name and the DTO type this handler accepts to the base class.
    /// </summary>
    internal DeviceTypeAllowedConnectionImportHandler()
        : base("DeviceTypeAllowedConnection", typeof(DeviceTypeAllowedConnection_DTO))
    {}
    
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE is SQLite syntax: if a row with the same Id or another unique value
        // exists, it is deleted and this row is written in its place.
        cmd.CommandText = @"INSERT OR REPLACE INTO DeviceTypeAllowedConnection (""Id"", ""AllowedFrom"", ""AllowedTo"", ""LinkTypeId"", ""MainTypeId"", ""SyncId"", ""SyncStatus"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT clause makes the update run only when a stored value differs. For
        // a row holding (1, 0, 5, 7, 9, 0) and parameters with the same six values, EXCEPT returns
        // nothing and the row is left alone; changing AllowedTo to 0 or 1 differently leaves one
        // row, so the update runs. EXCEPT treats two NULLs as equal, so an unchanged NULL
        // LinkTypeId does not count as a change.
        cmd.CommandText = @"UPDATE OR REPLACE DeviceTypeAllowedConnection SET ""AllowedFrom"" = @1, ""AllowedTo"" = @2, ""LinkTypeId"" = @3, ""MainTypeId"" = @4, ""SyncId"" = @5, ""SyncStatus"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""AllowedFrom"", ""AllowedTo"", ""LinkTypeId"", ""MainTypeId"", ""SyncId"", ""SyncStatus"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        parameter1.DbType = DbType.Boolean;
        parameter1.IsNullable = false;
        cmd.Parameters.Add(parameter1);
        var parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = ParameterDirection.Input;
        parameter2.DbType = DbType.Boolean;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);
        var parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = ParameterDirection.Input;
        parameter3.DbType = DbType.Int64;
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
        parameter6.DbType = DbType.Int32;
        parameter6.IsNullable = false;
        cmd.Parameters.Add(parameter6);
    }
    
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<String, IDataTableIdMap> idSet)
    {
        // A model of any other type binds nothing, leaving the parameters as they were.
        if (model is DeviceTypeAllowedConnection_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "AllowedFrom", typeof(Boolean), m.AllowedFrom);
            BindValue(cmd.Parameters[2], "AllowedTo", typeof(Boolean), m.AllowedTo);
            BindForeignKey(cmd.Parameters[3], "LinkTypeId", "DeviceType", m.LinkType, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "MainTypeId", "DeviceType", m.MainType, modelSet, idSet);
            // SyncId takes the DTO's own Id, while the caller's id fills @0 as the row key.
            BindSyncId(cmd.Parameters[5], m.Id);
            BindSyncStatus(cmd.Parameters[6], m);
        }
    }
}
