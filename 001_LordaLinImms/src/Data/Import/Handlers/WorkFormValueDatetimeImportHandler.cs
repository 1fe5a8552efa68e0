/*
 * Imports WorkFormValueDatetime_DTO records, which hold a date and time value for an attribute,
 * into a SQLite table. During TryAdd the handler checks whether the record's path parent is a
 * WorkFormData_DTO. If it is, that form data is saved as state on the model set. BindParameters
 * reads that state to fill FormDataId, so the record must go through TryAdd first. Both commands
 * share the same seven positional parameters.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormValueDatetimeImportHandler : UuidImportHandler
{
    internal WorkFormValueDatetimeImportHandler() : base("WorkFormValueDatetime", [typeof(WorkFormValueDatetime_DTO)]) { }

    /// <summary>
    /// The parent is linked only after the base handler accepts the record. A refusal returns false
    /// right away.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath? path)
    {
        var baseAdded = base.TryAdd(modelSet, value, path);
        if (!baseAdded)
        {
            return false;
        }
        // The path may be null or lack a parent. Either way the record is added without any saved
        // form data.
        var parent = path?.Parent?.Value as WorkFormData_DTO;
        if (parent != null)
        {
            SetState(modelSet, value, parent);
        }
        return baseAdded;
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormValueDatetime (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXCEPT guard skips the update when SyncId, SyncStatus, AttributeId, Uuid, Value and
        // FormDataId all equal @1 to @6, counting NULL as equal to NULL. The update runs if, for
        // example, only Value differs.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormValueDatetime SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"FormDataId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// The parameter order must match the column order in both SQL strings, because binding is by
    /// index.
    /// </summary>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        var paramId = cmd.CreateParameter();
        paramId.ParameterName = "@0";
        paramId.Direction = ParameterDirection.Input;
        paramId.DbType = DbType.Int64;
        paramId.IsNullable = false;
        cmd.Parameters.Add(paramId);

        var paramSyncId = cmd.CreateParameter();
        paramSyncId.ParameterName = "@1";
        paramSyncId.Direction = ParameterDirection.Input;
        paramSyncId.DbType = DbType.Int64;
        paramSyncId.IsNullable = true;
        cmd.Parameters.Add(paramSyncId);

        var paramSyncStatus = cmd.CreateParameter();
        paramSyncStatus.ParameterName = "@2";
        paramSyncStatus.Direction = ParameterDirection.Input;
        paramSyncStatus.DbType = DbType.Int32;
        paramSyncStatus.IsNullable = false;
        cmd.Parameters.Add(paramSyncStatus);

        var paramAttribute = cmd.CreateParameter();
        paramAttribute.ParameterName = "@3";
        paramAttribute.Direction = ParameterDirection.Input;
        paramAttribute.DbType = DbType.Int64;
        paramAttribute.IsNullable = true;
        cmd.Parameters.Add(paramAttribute);

        var paramExprUuid = cmd.CreateParameter();
        paramExprUuid.ParameterName = "@4";
        paramExprUuid.Direction = ParameterDirection.Input;
        paramExprUuid.IsNullable = true;
        cmd.Parameters.Add(paramExprUuid);

        // Value is set as a DateTime that cannot be null, matching the DateTime type used when it
        // is bound.
        var paramExprValue = cmd.CreateParameter();
        paramExprValue.ParameterName = "@5";
        paramExprValue.Direction = ParameterDirection.Input;
        paramExprValue.DbType = DbType.DateTime;
        paramExprValue.IsNullable = false;
        cmd.Parameters.Add(paramExprValue);

        var paramFormData = cmd.CreateParameter();
        paramFormData.ParameterName = "@6";
        paramFormData.Direction = ParameterDirection.Input;
        paramFormData.DbType = DbType.Int64;
        paramFormData.IsNullable = true;
        cmd.Parameters.Add(paramFormData);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var value = model as WorkFormValueDatetime_DTO;
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", value.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), value.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(DateTime), value.Value);
            // The form data saved in TryAdd becomes FormDataId. Without saved state, null is given
            // as the related model.
            BindForeignKey(cmd.Parameters[6], "FormDataId", "WorkFormData", GetStateOrDefault<WorkFormData_DTO>(modelSet, model, null), modelSet, idSet);
        }
    }
}
