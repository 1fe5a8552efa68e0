/*
 * Writes DeviceTaskSetTemplateDeviceType_DTO models, which link a task-set template to a device
 * type, into DeviceTaskSetTemplateDeviceType. An upsert command and a change-only update command
 * share five positional parameters, and BindParameters fills those parameters by index from one
 * model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTaskSetTemplateDeviceTypeImportHandler
    : SyncIdImportHandler
{
    internal DeviceTaskSetTemplateDeviceTypeImportHandler()
        : base("DeviceTaskSetTemplateDeviceType", [typeof(DeviceTaskSetTemplateDeviceType_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // Here SyncId and SyncStatus take @1 and @2, ahead of the two foreign keys, so numbers
        // follow this table's column list and differ from other handlers.
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceTaskSetTemplateDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"DeviceTaskSetTemplateId\", \"DeviceTypeId\") VALUES(@0, @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // EXISTS over the EXCEPT is false when all four stored values already equal @1 to @4,
        // NULLs included, so re-importing an unchanged link writes nothing.
        cmd.CommandText = "UPDATE OR REPLACE DeviceTaskSetTemplateDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DeviceTaskSetTemplateId\" = @3, \"DeviceTypeId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DeviceTaskSetTemplateId\", \"DeviceTypeId\" EXCEPT SELECT @1, @2, @3, @4)";

        CreateCommandParameters(cmd);

        return cmd;
    }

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

        // @1: SyncId
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @2: SyncStatus
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        // @3: DeviceTaskSetTemplateId
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @4: DeviceTypeId
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
    }

    protected override void BindParameters(
        DbCommand cmd,
        long id,
        IClassCode model,
        IDataModelMapSet modelSet,
        IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is DeviceTaskSetTemplateDeviceType_DTO _model)
        {
            // The id argument fills Id, and the model's own Id is kept as SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], _model.Id);
            BindSyncStatus(cmd.Parameters[2], _model);
            // The DeviceTaskSetTemplate property resolves against the TaskSetTemplate table, not a
            // table with the property's name.
            BindForeignKey(cmd.Parameters[3], "DeviceTaskSetTemplateId", "TaskSetTemplate", _model.DeviceTaskSetTemplate, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "DeviceTypeId", "DeviceType", _model.DeviceType, modelSet, idSet);
        }
    }
}
