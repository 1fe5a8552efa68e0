/*
 * Writes imported WTStateMachineLink records into the WTStateMachineLink table as six positional
 * parameters: local id, sync id, sync status and three foreign keys. Unlike the WT handler, both
 * commands use SQLite's OR REPLACE conflict resolution, and no constraint-violation handling is
 * overridden.
 */
using System;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WTStateMachineLinkImportHandler : SyncIdImportHandler
{
    internal WTStateMachineLinkImportHandler()
        : base("WTStateMachineLink", typeof(WTStateMachineLink_DTO)) { }

    /// <summary>
    /// INSERT OR REPLACE deletes any existing row that conflicts on a uniqueness constraint,
    /// including the Id key, before inserting, so a duplicate import replaces the earlier row
    /// instead of failing.
    /// </summary>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = @"INSERT OR REPLACE INTO WTStateMachineLink (""Id"", ""SyncId"", ""SyncStatus"", ""CategoryId"", ""MachineId"", ""ContractId"") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // UPDATE OR REPLACE applies the same replacement rule. The EXISTS with EXCEPT skips the
        // row when its five non-key columns already equal the new values.
        cmd.CommandText = @"UPDATE OR REPLACE WTStateMachineLink SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CategoryId"" = @3, ""MachineId"" = @4, ""ContractId"" = @5 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CategoryId"", ""MachineId"", ""ContractId"" EXCEPT SELECT @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var pId = cmd.CreateParameter();
        pId.ParameterName = "@0";
        pId.Direction = System.Data.ParameterDirection.Input;
        pId.DbType = System.Data.DbType.Int64;
        pId.IsNullable = false;
        cmd.Parameters.Add(pId);
        var pSyncId = cmd.CreateParameter();
        pSyncId.ParameterName = "@1";
        pSyncId.Direction = System.Data.ParameterDirection.Input;
        pSyncId.DbType = System.Data.DbType.Int64;
        pSyncId.IsNullable = true;
        cmd.Parameters.Add(pSyncId);
        var pSyncStatus = cmd.CreateParameter();
        pSyncStatus.ParameterName = "@2";
        pSyncStatus.Direction = System.Data.ParameterDirection.Input;
        pSyncStatus.DbType = System.Data.DbType.Int32;
        pSyncStatus.IsNullable = false;
        cmd.Parameters.Add(pSyncStatus);
        var pCategoryId = cmd.CreateParameter();
        pCategoryId.ParameterName = "@3";
        pCategoryId.Direction = System.Data.ParameterDirection.Input;
        pCategoryId.DbType = System.Data.DbType.Int64;
        pCategoryId.IsNullable = true;
        cmd.Parameters.Add(pCategoryId);
        var pMachineId = cmd.CreateParameter();
        pMachineId.ParameterName = "@4";
        pMachineId.Direction = System.Data.ParameterDirection.Input;
        pMachineId.DbType = System.Data.DbType.Int64;
        pMachineId.IsNullable = true;
        cmd.Parameters.Add(pMachineId);
        var pContractId = cmd.CreateParameter();
        pContractId.ParameterName = "@5";
        pContractId.Direction = System.Data.ParameterDirection.Input;
        pContractId.DbType = System.Data.DbType.Int64;
        pContractId.IsNullable = true;
        cmd.Parameters.Add(pContractId);
    }

    /// <summary>
    /// Binds by index, and any model of another type returns without setting values. Category,
    /// Machine and Contract resolve against EntityCategory, EntityStateMachine and Contract.
    /// </summary>
    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, LordaLin.Imms.Client.IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is not WTStateMachineLink_DTO m) return;
        BindId(cmd.Parameters[0], id);
        BindSyncId(cmd.Parameters[1], m.Id);
        this.BindSyncStatus(cmd.Parameters[2], m);
        var p3 = cmd.Parameters[3];
        this.BindForeignKey(p3, "CategoryId", "EntityCategory", m.Category, modelSet, idSet);
        var p4 = cmd.Parameters[4];
        this.BindForeignKey(p4, "MachineId", "EntityStateMachine", m.Machine, modelSet, idSet);
        var p5 = cmd.Parameters[5];
        this.BindForeignKey(p5, "ContractId", "Contract", m.Contract, modelSet, idSet);
    }
}
