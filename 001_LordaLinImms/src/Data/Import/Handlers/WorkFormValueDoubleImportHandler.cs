/*
 * Imports WorkFormValueDouble_DTO records, which hold a numeric value for an attribute, into a
 * SQLite table. TryAdd first lets the base handler accept the record. It then saves a
 * WorkFormData_DTO parent found in the path as state on the model set. BindParameters later reads
 * that state to resolve FormDataId, so the record must be added before it is bound. The insert and
 * update commands get identical parameter lists from one builder.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormValueDoubleImportHandler : UuidImportHandler
{
    internal WorkFormValueDoubleImportHandler() : base("WorkFormValueDouble", [typeof(WorkFormValueDouble_DTO)]) { }

    /// <summary>
    /// If the base add fails, the method returns false and no parent is saved.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath? path)
    {
        var baseAdded = base.TryAdd(modelSet, value, path);
        if (!baseAdded)
        {
            return false;
        }
        // Only a parent of type WorkFormData_DTO is saved. Any other parent, or a missing path,
        // leaves no state.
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
        cmd.CommandText = "INSERT OR REPLACE INTO WorkFormValueDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update goes ahead only when at least one of the six non-key columns differs from @1
        // to @6. EXCEPT counts matching NULLs as equal, so an unchanged record leaves the row as
        // it is.
        cmd.CommandText = "UPDATE OR REPLACE WorkFormValueDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"FormDataId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"FormDataId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Index 5 is a double that cannot be null. The order of all seven parameters must match the
    /// SQL column lists.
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

        var paramExprValue = cmd.CreateParameter();
        paramExprValue.ParameterName = "@5";
        paramExprValue.Direction = ParameterDirection.Input;
        paramExprValue.DbType = DbType.Double;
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
        var value = model as WorkFormValueDouble_DTO;
        if (value != null)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], value.Id);
            BindSyncStatus(cmd.Parameters[2], value);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", value.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), value.Uuid);
            BindValue(cmd.Parameters[5], "Value", typeof(double), value.Value);
            // FormDataId is resolved from the parent saved in TryAdd. If there is none, null is
            // passed as the related model.
            BindForeignKey(cmd.Parameters[6], "FormDataId", "WorkFormData", GetStateOrDefault<WorkFormData_DTO>(modelSet, model, null), modelSet, idSet);
        }
    }
}
