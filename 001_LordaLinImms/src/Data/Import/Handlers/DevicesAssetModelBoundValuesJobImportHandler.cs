/*
 * Writes DevicesAssetModelBoundValuesJob_DTO models into DevicesAssetModelBoundValuesJob, a row
 * that records one job's asset model, attributes, timing, cancellation, progress and outcome. An
 * upsert command and a change-only update command share nineteen positional parameters, @0 to @18.
 * BindParameters fills these by index from one model, resolving the asset model and two person
 * references as foreign keys and binding the rest as plain values. Because binding is positional,
 * every column added must get the same number in both SQL strings, in the Add order and in
 * BindParameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DevicesAssetModelBoundValuesJobImportHandler
    : SyncIdImportHandler
{
    internal DevicesAssetModelBoundValuesJobImportHandler()
        : base("DevicesAssetModelBoundValuesJob", [typeof(DevicesAssetModelBoundValuesJob_DTO)])
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // With INSERT OR REPLACE, importing the same Id again deletes and rewrites the row instead
        // of failing on the key.
        cmd.CommandText = "INSERT OR REPLACE INTO DevicesAssetModelBoundValuesJob (\"Id\", \"AssetModelId\", \"EavAttributes\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd;

        cmd = dbCommandFactory();

        // The EXISTS … EXCEPT guard compares all eighteen non-key columns against @1 to @18 and
        // updates only when some differ. For example, if a job arrives again with only LastUpdated
        // and ProcessedCount advanced, the tuples differ and the row is rewritten. If it arrives
        // identical, including NULLs such as an unset Completed, which EXCEPT treats as equal, no
        // row is written.
        cmd.CommandText = "UPDATE OR REPLACE DevicesAssetModelBoundValuesJob SET \"AssetModelId\" = @1, \"EavAttributes\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4, \"Attempt\" = @5, \"CancelRequested\" = @6, \"CancelRequestedAt\" = @7, \"CancelRequestedById\" = @8, \"Completed\" = @9, \"CreatedById\" = @10, \"Created\" = @11, \"LastUpdated\" = @12, \"Messages\" = @13, \"ProcessedCount\" = @14, \"Started\" = @15, \"Status\" = @16, \"Submitted\" = @17, \"Success\" = @18 WHERE Id = @0 AND EXISTS (SELECT \"AssetModelId\", \"EavAttributes\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";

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

        // @1: AssetModelId
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @2: EavAttributes
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @3: SyncId
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @4: SyncStatus
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);

        // @5: Attempt
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @6: CancelRequested
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Boolean;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @7: CancelRequestedAt
        param = cmd.CreateParameter();
        param.ParameterName = "@7";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @8: CancelRequestedById
        param = cmd.CreateParameter();
        param.ParameterName = "@8";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @9: Completed
        param = cmd.CreateParameter();
        param.ParameterName = "@9";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @10: CreatedById
        param = cmd.CreateParameter();
        param.ParameterName = "@10";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @11: Created
        param = cmd.CreateParameter();
        param.ParameterName = "@11";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @12: LastUpdated
        param = cmd.CreateParameter();
        param.ParameterName = "@12";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @13: Messages
        param = cmd.CreateParameter();
        param.ParameterName = "@13";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @14: ProcessedCount
        param = cmd.CreateParameter();
        param.ParameterName = "@14";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @15: Started
        param = cmd.CreateParameter();
        param.ParameterName = "@15";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @16: Status
        param = cmd.CreateParameter();
        param.ParameterName = "@16";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @17: Submitted
        param = cmd.CreateParameter();
        param.ParameterName = "@17";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.DateTime;
        param.IsNullable = true;
        cmd.Parameters.Add(param);

        // @18: Success
        param = cmd.CreateParameter();
        param.ParameterName = "@18";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Boolean;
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
        if (model is DevicesAssetModelBoundValuesJob_DTO _model)
        {
            // Id comes from the id argument, and the model's own Id is stored in SyncId at index
            // 3.
            BindId(cmd.Parameters[0], id);
            // AssetModel resolves through modelSet and idSet against the AssetModel table.
            BindForeignKey(cmd.Parameters[1], "AssetModelId", "AssetModel", _model.AssetModel, modelSet, idSet);
            BindValue(cmd.Parameters[2], nameof(DevicesAssetModelBoundValuesJob_DTO.EavAttributes), typeof(string), _model.EavAttributes);
            BindSyncId(cmd.Parameters[3], _model.Id);
            BindSyncStatus(cmd.Parameters[4], _model);
            BindValue(cmd.Parameters[5], nameof(DevicesAssetModelBoundValuesJob_DTO.Attempt), typeof(int?), _model.Attempt);
            BindValue(cmd.Parameters[6], nameof(DevicesAssetModelBoundValuesJob_DTO.CancelRequested), typeof(bool?), _model.CancelRequested);
            BindValue(cmd.Parameters[7], nameof(DevicesAssetModelBoundValuesJob_DTO.CancelRequestedAt), typeof(DateTime?), _model.CancelRequestedAt);
            // CancelRequestedBy and, at index 10, CreatedBy both resolve against the Person table.
            BindForeignKey(cmd.Parameters[8], "CancelRequestedById", "Person", _model.CancelRequestedBy, modelSet, idSet);
            BindValue(cmd.Parameters[9], nameof(DevicesAssetModelBoundValuesJob_DTO.Completed), typeof(DateTime?), _model.Completed);
            BindForeignKey(cmd.Parameters[10], "CreatedById", "Person", _model.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[11], nameof(DevicesAssetModelBoundValuesJob_DTO.Created), typeof(DateTime?), _model.Created);
            BindValue(cmd.Parameters[12], nameof(DevicesAssetModelBoundValuesJob_DTO.LastUpdated), typeof(DateTime?), _model.LastUpdated);
            BindValue(cmd.Parameters[13], nameof(DevicesAssetModelBoundValuesJob_DTO.Messages), typeof(string), _model.Messages);
            BindValue(cmd.Parameters[14], nameof(DevicesAssetModelBoundValuesJob_DTO.ProcessedCount), typeof(int?), _model.ProcessedCount);
            BindValue(cmd.Parameters[15], nameof(DevicesAssetModelBoundValuesJob_DTO.Started), typeof(DateTime?), _model.Started);
            // Status is passed with its declared type ProcessingStatus?, keeping the enum type
            // available to BindValue.
            BindValue(cmd.Parameters[16], nameof(DevicesAssetModelBoundValuesJob_DTO.Status), typeof(ProcessingStatus?), _model.Status);
            BindValue(cmd.Parameters[17], nameof(DevicesAssetModelBoundValuesJob_DTO.Submitted), typeof(DateTime?), _model.Submitted);
            // Success is the last parameter, @18, and must remain last in both SQL strings and in
            // CreateCommandParameters.
            BindValue(cmd.Parameters[18], nameof(DevicesAssetModelBoundValuesJob_DTO.Success), typeof(bool?), _model.Success);
        }
    }
}
