/*
 * Writes DeviceTaskTemplateDeviceType_DTO models into DeviceTaskTemplateDeviceType. Each row links
 * a task template and a device type and also holds an optional form, two formula strings and a
 * unit of measure. An upsert command and a change-only update command share nine positional
 * parameters, and BindParameters fills them by index from one model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTaskTemplateDeviceTypeImportHandler
    : SyncIdImportHandler
{
    internal DeviceTaskTemplateDeviceTypeImportHandler()
        : base("DeviceTaskTemplateDeviceType", [typeof(DeviceTaskTemplateDeviceType_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // INSERT OR REPLACE lets a repeated import of the same Id overwrite the existing row.
        cmd.CommandText = "INSERT OR REPLACE INTO DeviceTaskTemplateDeviceType (\"Id\", \"SyncId\", \"SyncStatus\", \"DeviceTaskTemplateId\", \"DeviceTypeId\", \"FormId\", \"Formula\", \"UnitOfMeasure\", \"FormulaHours\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // The update is skipped when all eight stored columns already equal @1 to @8. For example,
        // if only Formula changes from one text to another, the EXCEPT leaves one row, EXISTS is
        // true and the row is rewritten. A NULL FormId bound as NULL again counts as equal.
        cmd.CommandText = "UPDATE OR REPLACE DeviceTaskTemplateDeviceType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"DeviceTaskTemplateId\" = @3, \"DeviceTypeId\" = @4, \"FormId\" = @5, \"Formula\" = @6, \"UnitOfMeasure\" = @7, \"FormulaHours\" = @8 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"DeviceTaskTemplateId\", \"DeviceTypeId\", \"FormId\", \"Formula\", \"UnitOfMeasure\", \"FormulaHours\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8)";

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

        // @3: DeviceTaskTemplateId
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

        // @5: FormId
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @6: Formula
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @7: UnitOfMeasure
        param = cmd.CreateParameter();
        param.ParameterName = "@7";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @8: FormulaHours
        param = cmd.CreateParameter();
        param.ParameterName = "@8";
        param.Direction = ParameterDirection.Input;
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
        if (model is DeviceTaskTemplateDeviceType_DTO _model)
        {
            // The id argument is the row's Id; the model's own Id becomes SyncId.
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], _model.Id);
            BindSyncStatus(cmd.Parameters[2], _model);
            // Three foreign keys point at tables whose names differ from the properties:
            // DeviceTaskTemplate uses TaskTemplate, DeviceType uses DeviceType and Form uses
            // WorkForm.
            BindForeignKey(cmd.Parameters[3], "DeviceTaskTemplateId", "TaskTemplate", _model.DeviceTaskTemplate, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "DeviceTypeId", "DeviceType", _model.DeviceType, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "FormId", "WorkForm", _model.Form, modelSet, idSet);
            BindValue(cmd.Parameters[6], nameof(DeviceTaskTemplateDeviceType_DTO.Formula), typeof(string), _model.Formula);
            // UnitOfMeasure is passed with its declared type MeasureUnit?, so BindValue receives
            // the enum type, not just the boxed value.
            BindValue(cmd.Parameters[7], nameof(DeviceTaskTemplateDeviceType_DTO.UnitOfMeasure), typeof(MeasureUnit?), _model.UnitOfMeasure);
            BindValue(cmd.Parameters[8], nameof(DeviceTaskTemplateDeviceType_DTO.FormulaHours), typeof(string), _model.FormulaHours);
        }
    }
}
