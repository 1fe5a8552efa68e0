/*
 * Imports WorkFormValueChoice_DTO records, which link an attribute to a chosen AttributeChoice,
 * into a SQLite table. TryAdd runs while records are gathered. When the path shows the record sits
 * under a WorkFormData_DTO, it saves that parent as state on the model set. BindParameters later
 * reads this state back to fill FormDataId. So the parent link depends on TryAdd running before
 * binding. The insert and update commands share seven positional parameters.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormValueChoiceImportHandler : UuidImportHandler
{
    internal WorkFormValueChoiceImportHandler() : base("WorkFormValueChoice", [typeof(WorkFormValueChoice_DTO)]) { }

    /// <summary>
    /// The base add runs first. If it refuses the record, no state is stored and false is returned.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath? path)
    {
        var baseAdded = base.TryAdd(modelSet, value, path);
        if (!baseAdded)
        {
            return false;
        }
        // The parent is taken from the path, not from the DTO. If the path is null, has no parent,
        // or the parent is another type, no state is saved.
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
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormValueChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"FormDataId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update changes the row only when one of the six non-key columns differs from the
        // bound values. EXCEPT treats NULLs as equal, so a record imported a second time with the
        // same values leaves the row as it is.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormValueChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"FormDataId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"FormDataId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Both commands add their parameters in this order. BindParameters relies on indexes 0 to 6
    /// matching it.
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

        var paramValue = cmd.CreateParameter();
        paramValue.ParameterName = "@5";
        paramValue.Direction = ParameterDirection.Input;
        paramValue.DbType = DbType.Int64;
        paramValue.IsNullable = true;
        cmd.Parameters.Add(paramValue);

        var paramFormData = cmd.CreateParameter();
        paramFormData.ParameterName = "@6";
        paramFormData.Direction = ParameterDirection.Input;
        paramFormData.DbType = DbType.Int64;
        paramFormData.IsNullable = true;
        cmd.Parameters.Add(paramFormData);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        var value = model as WorkFormValueChoice_DTO;
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", value.Attribute, modelSet, idSet);
            // Uuid is bound as a plain string value; its parameter has no DbType.
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), value.Uuid);
            BindForeignKey(cmd.Parameters[5], "ValueId", "AttributeChoice", value.Value, modelSet, idSet);
            // FormDataId comes from the state saved in TryAdd. If none was saved, null is passed
            // as the related model.
            BindForeignKey(cmd.Parameters[6], "FormDataId", "WorkFormData", GetStateOrDefault<WorkFormData_DTO>(modelSet, model, null), modelSet, idSet);
        }
    }
}
