/*
 * Writes imported SRStateMachineLink_DTO records into the SRStateMachineLink table, which ties a
 * category, a machine and a contract together. The base class gets the table name and DTO type,
 * asks this handler for an insert command and an update command, and then calls BindParameters for
 * each record. Both commands share the parameter layout built by CreateCommandParameters, so one
 * binding routine fills either of them.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class SRStateMachineLinkImportHandler : SyncIdImportHandler
{
    internal SRStateMachineLinkImportHandler() : base("SRStateMachineLink", [typeof(SRStateMachineLink_DTO)])
    { }

    protected override System.Data.Common.DbCommand CreateInsertCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // With OR REPLACE, an insert whose Id already exists replaces that row instead of failing.
        cmd.CommandText = @"INSERT OR REPLACE INTO SRStateMachineLink (""Id"", ""SyncId"", ""SyncStatus"", ""CategoryId"", ""MachineId"", ""ContractId"") VALUES(@0, @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override System.Data.Common.DbCommand CreateUpdateCommand(System.Func<System.Data.Common.DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update writes only when some column changes. EXCEPT treats NULLs as equal, so a
        // stored row (SyncId 9, SyncStatus 1, CategoryId 4, MachineId NULL, ContractId 2) matched
        // by identical parameters leaves EXCEPT empty and EXISTS false, while ContractId 3 makes
        // EXISTS true.
        cmd.CommandText = @"UPDATE OR REPLACE SRStateMachineLink SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CategoryId"" = @3, ""MachineId"" = @4, ""ContractId"" = @5 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CategoryId"", ""MachineId"", ""ContractId"" EXCEPT SELECT @1, @2, @3, @4, @5)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    private static void CreateCommandParameters(System.Data.Common.DbCommand cmd)
    {
        System.Data.Common.DbParameter p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = System.Data.ParameterDirection.Input;
        p0.DbType = System.Data.DbType.Int64;
        p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        System.Data.Common.DbParameter p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = System.Data.ParameterDirection.Input;
        p1.DbType = System.Data.DbType.Int64;
        p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        System.Data.Common.DbParameter p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = System.Data.ParameterDirection.Input;
        p2.DbType = System.Data.DbType.Int32;
        p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        System.Data.Common.DbParameter p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = System.Data.ParameterDirection.Input;
        p3.DbType = System.Data.DbType.Int64;
        p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        System.Data.Common.DbParameter p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = System.Data.ParameterDirection.Input;
        p4.DbType = System.Data.DbType.Int64;
        p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        System.Data.Common.DbParameter p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = System.Data.ParameterDirection.Input;
        p5.DbType = System.Data.DbType.Int64;
        p5.IsNullable = true;
        cmd.Parameters.Add(p5);
    }

    protected override void BindParameters(System.Data.Common.DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, System.Collections.Generic.IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // A model of any other type binds nothing, so the parameters keep whatever values they
        // already hold.
        if (model is SRStateMachineLink_DTO dto)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's own Id is stored as SyncId, while the Id column takes the id supplied by
            // the caller.
            BindSyncId(cmd.Parameters[1], dto.Id);
            BindSyncStatus(cmd.Parameters[2], dto);
            BindForeignKey(cmd.Parameters[3], "CategoryId", "EntityCategory", dto.Category, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "MachineId", "EntityStateMachine", dto.Machine, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "ContractId", "Contract", dto.Contract, modelSet, idSet);
        }
    }
}
