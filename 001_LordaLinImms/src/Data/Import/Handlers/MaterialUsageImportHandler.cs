/*
 * Writes material-usage DTOs into the MaterialUsage table during an import. TryAdd registers a DTO
 * through the base handler and, when the DTO sits directly under an entity update in the model
 * path, stores that update as state for the DTO's Id. BindParameters uses this state as the
 * UpdateId when the DTO's own Update is null, so TryAdd has to run on a value before its command
 * is bound. The insert and update statements share fourteen parameters created in a fixed order,
 * and the bind code fills them by index.
 */
using LordaLin.Imms.Client;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class MaterialUsageImportHandler : SyncIdImportHandler
{
    internal MaterialUsageImportHandler() : base("MaterialUsage", typeof(MaterialUsage_DTO)) { }

    /// <summary>
    /// Passes the base result through unchanged. State is recorded only when the base call accepted
    /// the value, so a rejected value leaves the key map as it was.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        if(base.TryAdd(modelSet, value, path))
        {
            // Only the immediate parent is checked; a usage nested deeper below an update records
            // no state here and depends on its own Update property.
            if(path.Parent?.Value is ImmsEntityUpdate_DTO state)
            {
                var keyMap = modelSet.KeyMap(TableName);
                // The cast uses the null-forgiving operator, so every value that reaches this line
                // must implement IModelId; its Id is the key under which the update is stored in
                // this table's key map.
                keyMap.SetState((value as IModelId)!.Id, state);
            }
            return true;
        }
        return false;
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // In SQLite's conflict-clause syntax, INSERT OR REPLACE deletes a row that conflicts on a
        // unique key and inserts this one, rather than failing the statement.
        cmd.CommandText = @"INSERT OR REPLACE INTO MaterialUsage (""Id"", ""SyncId"", ""SyncStatus"", ""CustomModel"", ""Cost_Amount"", ""Cost_Currency"", ""Description"", ""Disabled"", ""Name"", ""ResourceAmount"", ""Uom"", ""UpdateId"", ""Uuid"", ""ModelId"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The EXISTS over EXCEPT lets the update run only when at least one of the thirteen values
        // differs, with NULLs counting as equal. OR REPLACE resolves a uniqueness conflict caused
        // by the new values by removing the conflicting row.
        cmd.CommandText = @"UPDATE OR REPLACE MaterialUsage SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CustomModel"" = @3, ""Cost_Amount"" = @4, ""Cost_Currency"" = @5, ""Description"" = @6, ""Disabled"" = @7, ""Name"" = @8, ""ResourceAmount"" = @9, ""Uom"" = @10, ""UpdateId"" = @11, ""Uuid"" = @12, ""ModelId"" = @13 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CustomModel"", ""Cost_Amount"", ""Cost_Currency"", ""Description"", ""Disabled"", ""Name"", ""ResourceAmount"", ""Uom"", ""UpdateId"", ""Uuid"", ""ModelId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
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
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@4";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Decimal;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@5";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@6";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@7";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Boolean;
        cmdParam.IsNullable = false;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@8";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@9";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Decimal;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@10";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@11";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@12";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);

        cmdParam = cmd.CreateParameter();
        cmdParam.ParameterName = "@13";
        cmdParam.Direction = System.Data.ParameterDirection.Input;
        cmdParam.DbType = System.Data.DbType.Int64;
        cmdParam.IsNullable = true;
        cmd.Parameters.Add(cmdParam);
    }
    /// <summary>
    /// Binds by position. Only a MaterialUsage_DTO is bound; any other model leaves the parameters
    /// as they were.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if(model is MaterialUsage_DTO target)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], target.Id);
            BindSyncStatus(cmd.Parameters[2], target);
            BindValue(cmd.Parameters[3], "CustomModel", typeof(string), target.CustomModel);
            // A null Cost makes both Cost_Amount and Cost_Currency null through the
            // null-conditional access; otherwise the amount and the currency go to separate
            // columns.
            BindValue(cmd.Parameters[4], "Cost_Amount", typeof(decimal?), target.Cost?.Amount);
            BindValue(cmd.Parameters[5], "Cost_Currency", typeof(InternationalCurrency?), target.Cost?.Currency);
            BindValue(cmd.Parameters[6], "Description", typeof(string), target.Description);
            BindValue(cmd.Parameters[7], "Disabled", typeof(bool), target.Disabled);
            BindValue(cmd.Parameters[8], "Name", typeof(string), target.Name);
            BindValue(cmd.Parameters[9], "ResourceAmount", typeof(decimal?), target.ResourceAmount);
            BindValue(cmd.Parameters[10], "Uom", typeof(MeasureUnit?), target.Uom);
            // The DTO's own Update takes precedence. Only when it is null does the state stored by
            // TryAdd supply the update, and when neither exists the default null is passed as the
            // referenced DTO.
            BindForeignKey(cmd.Parameters[11], "UpdateId", "EntityUpdate", target.Update ?? GetStateOrDefault<ImmsEntityUpdate_DTO>(modelSet, model, null), modelSet, idSet);
            BindValue(cmd.Parameters[12], "Uuid", typeof(string), target.Uuid);
            // ModelId points at the AssetModel table, the one column this table has beyond the
            // MiscellaneousUsage layout.
            BindForeignKey(cmd.Parameters[13], "ModelId", "AssetModel", target.Model, modelSet, idSet);
        }
    }
}
