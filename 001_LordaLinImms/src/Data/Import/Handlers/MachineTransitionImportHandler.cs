/*
 * Maps machine-transition DTOs onto rows of the MachineTransition table during an import. The
 * constructor registers one table for six DTO types, which share its columns and differ only in
 * the DTYPE discriminator value. CreateInsertCommand and CreateUpdateCommand each build a
 * parameterized statement over the same fourteen parameters, which CreateCommandParameters creates
 * in a fixed order. BindParameters later fills those parameters by position from one DTO and hands
 * references to other tables to BindForeignKey. The SQL column lists, the parameter order and the
 * bind indexes must therefore stay aligned.
 */
using LordaLin.Imms.Client;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class MachineTransitionImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// The table name comes first, then every DTO type this handler accepts; all of them are
    /// written to the same table, and BindParameters tells them apart through the DTYPE value.
    /// </summary>
    internal MachineTransitionImportHandler() : base("MachineTransition", typeof(AssetMachineTransition_DTO),
        typeof(DeviceMachineTransition_DTO), typeof(InvoiceMachineTransition_DTO), typeof(MachineTransition_DTO),
        typeof(SRMachineTransition_DTO), typeof(WTMachineTransition_DTO)) { }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // A plain INSERT of all fourteen columns; placeholders @0 to @13 follow the order in which
        // CreateCommandParameters adds the parameters.
        cmd.CommandText = @"INSERT INTO MachineTransition (""Id"", ""SyncId"", ""SyncStatus"", ""Disabled"", ""MachineId"", ""Name"", ""PermissionId"", ""SourceId"", ""TargetId"", ""Undo"", ""UndoTransitionId"", ""DTYPE"", ""Rebuild"", ""Uuid"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id is only the lookup key and is not in the SET list. The EXISTS over EXCEPT lets the
        // row change only when at least one stored column differs from its new value: if all
        // thirteen match, EXCEPT yields no row and nothing is updated. EXCEPT treats two NULLs as
        // equal, so a NULL column against a NULL parameter counts as unchanged.
        cmd.CommandText = @"UPDATE MachineTransition SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Disabled"" = @3, ""MachineId"" = @4, ""Name"" = @5, ""PermissionId"" = @6, ""SourceId"" = @7, ""TargetId"" = @8, ""Undo"" = @9, ""UndoTransitionId"" = @10, ""DTYPE"" = @11, ""Rebuild"" = @12, ""Uuid"" = @13 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Disabled"", ""MachineId"", ""Name"", ""PermissionId"", ""SourceId"", ""TargetId"", ""Undo"", ""UndoTransitionId"", ""DTYPE"", ""Rebuild"", ""Uuid"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Adds the fourteen parameters in positional order. BindParameters reads them as
    /// cmd.Parameters[0] to [13], so a new column needs its parameter at the same position here, in
    /// both SQL strings and in the bind code.
    /// </summary>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 receives the local row id passed to BindParameters, not the DTO's own Id.
        var cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@0";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@1";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@2";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int32;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@3";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Boolean;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@4";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        // No DbType is assigned to @5, @11 or @13; they receive the Name string, the discriminator
        // name and the Uuid string.
        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@5";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@6";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@7";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@8";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@9";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Boolean;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@10";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        // @11 is the DTYPE discriminator and is marked non-nullable; the MachineTransition_DTO
        // branch of BindParameters writes a type name into it.
        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@11";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@12";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Boolean;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@13";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);
    }
    /// <summary>
    /// Fills the command's parameters from one DTO. The local key id and the DTO's Id go to
    /// separate columns, and each referenced DTO is passed to BindForeignKey together with the name
    /// of the table it belongs to, plus modelSet and idSet.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if(model is MachineTransition_DTO rtTarget)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], rtTarget.Id);
            BindSyncStatus(cmd.Parameters[2], rtTarget);
            BindValue(cmd.Parameters[3], "Disabled", typeof(bool), rtTarget.Disabled);
            BindForeignKey(cmd.Parameters[4], "MachineId", "EntityStateMachine", rtTarget.Machine, modelSet, idSet);
            BindValue(cmd.Parameters[5], "Name", typeof(string), rtTarget.Name);
            BindForeignKey(cmd.Parameters[6], "PermissionId", "Permission", rtTarget.Permission, modelSet, idSet);
            BindForeignKey(cmd.Parameters[7], "SourceId", "EntityState", rtTarget.Source, modelSet, idSet);
            BindForeignKey(cmd.Parameters[8], "TargetId", "EntityState", rtTarget.Target, modelSet, idSet);
            BindValue(cmd.Parameters[9], "Undo", typeof(bool), rtTarget.Undo);
            // UndoTransitionId refers back to this same table.
            BindForeignKey(cmd.Parameters[10], "UndoTransitionId", "MachineTransition", rtTarget.UndoTransition, modelSet, idSet);
            // Writes the base name first. The type checks below run afterwards and overwrite this
            // value for the subtypes, so they must stay after this block.
            BindDiscriminator(cmd.Parameters[11], "MachineTransition");
            BindValue(cmd.Parameters[12], "Rebuild", typeof(bool), rtTarget.Rebuild);
            BindValue(cmd.Parameters[13], "Uuid", typeof(string), rtTarget.Uuid);
        }
        // Each check replaces only parameter 11; every other parameter keeps what the block above
        // bound.
        if(model is AssetMachineTransition_DTO target)
            BindDiscriminator(cmd.Parameters[11], "AssetMachineTransition");
        if(model is DeviceMachineTransition_DTO target2)
            BindDiscriminator(cmd.Parameters[11], "DeviceMachineTransition");
        if(model is InvoiceMachineTransition_DTO target3)
            BindDiscriminator(cmd.Parameters[11], "InvoiceMachineTransition");
        if(model is SRMachineTransition_DTO target4)
            BindDiscriminator(cmd.Parameters[11], "SRMachineTransition");
        if(model is WTMachineTransition_DTO target5)
            BindDiscriminator(cmd.Parameters[11], "WTMachineTransition");
    }
}
