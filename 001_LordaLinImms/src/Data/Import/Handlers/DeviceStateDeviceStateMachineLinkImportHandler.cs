/*
 * Writes DeviceStateDeviceStateMachineLink_DTO models into the DeviceStateDeviceStateMachineLink
 * table through an upsert command and a change-only update command. Both commands share six
 * positional parameters, @0 to @5, and BindParameters fills them from one model by index. The SQL
 * numbers, the order of the Add calls and the Parameters indexes must therefore line up exactly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceStateDeviceStateMachineLinkImportHandler
    : SyncIdImportHandler
{
    internal DeviceStateDeviceStateMachineLinkImportHandler()
        : base("DeviceStateDeviceStateMachineLink", [typeof(DeviceStateDeviceStateMachineLink_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // INSERT OR REPLACE replaces a row that conflicts on a key instead of raising an error, so
        // the same Id can be imported repeatedly.
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceStateDeviceStateMachineLink (\"Id\", \"IncludeWorkProgressReport\", \"LifeCycleId\", \"StateId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // The row is only rewritten when EXCEPT finds a difference. For example, if only
        // IncludeWorkProgressReport flips from false to true, the stored tuple differs from @1 to
        // @5, EXISTS is true and the row is updated. If all five match, including NULLs, which
        // EXCEPT counts as equal, nothing is written.
        cmd.CommandText = "UPDATE OR REPLACE DeviceStateDeviceStateMachineLink SET \"IncludeWorkProgressReport\" = @1, \"LifeCycleId\" = @2, \"StateId\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"IncludeWorkProgressReport\", \"LifeCycleId\", \"StateId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    /// <summary>
    /// Parameter n must be added n-th, because BindParameters reads Parameters[n] rather than
    /// looking parameters up by name.
    /// </summary>
    private static void CreateCommandParameters(
        DbCommand cmd)
    {
        DbParameter param;

        // @0: Id
        param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        // @1: IncludeWorkProgressReport
        param = cmd.CreateParameter();
        // Besides Id and SyncStatus, this flag is the only parameter marked non-nullable, and it
        // is bound with the non-nullable type bool.
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Boolean;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        // @2: LifeCycleId
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @3: StateId
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @4: SyncId
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @5: SyncStatus
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
    }

    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is DeviceStateDeviceStateMachineLink_DTO _model)
        {
            // The id argument fills the Id column; the model's own Id goes to SyncId at index 4.
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], nameof(DeviceStateDeviceStateMachineLink_DTO.IncludeWorkProgressReport), typeof(bool), _model.IncludeWorkProgressReport);
            // LifeCycle resolves against EntityStateMachine and State against EntityState, through
            // the same modelSet and idSet.
            BindForeignKey(cmd.Parameters[2], "LifeCycleId", "EntityStateMachine", _model.LifeCycle, modelSet, idSet);
            BindForeignKey(cmd.Parameters[3], "StateId", "EntityState", _model.State, modelSet, idSet);
            BindSyncId(cmd.Parameters[4], _model.Id);
            BindSyncStatus(cmd.Parameters[5], _model);
        }
    }
}
