/*
 * Imports miscellaneous-usage DTOs into the MiscellaneousUsage table. It follows the same path as
 * the material-usage handler: TryAdd records the parent entity update as state, and BindParameters
 * falls back to that state for UpdateId when the DTO carries none. The statements use thirteen
 * parameters, @0 to @12, with no model reference column, and the bind indexes follow the order set
 * in CreateCommandParameters.
 */
using LordaLin.Imms.Client;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class MiscellaneousUsageImportHandler : SyncIdImportHandler
{
    internal MiscellaneousUsageImportHandler() : base("MiscellaneousUsage", typeof(MiscellaneousUsage_DTO)) { }

    /// <summary>
    /// Calls the base first and records state only when it succeeds; the result is passed through
    /// unchanged.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        if(base.TryAdd(modelSet, value, path))
        {
            // The parent itself must be the ImmsEntityUpdate_DTO; a usage nested deeper stores
            // nothing here.
            if(path.Parent?.Value is ImmsEntityUpdate_DTO state)
            {
                var keyMap = modelSet.KeyMap(TableName);
                // Stores the update under the value's Id in this table's key map. The value must
                // implement IModelId, since the cast result is used directly.
                keyMap.SetState((value as IModelId)!.Id, state);
            }
            return true;
        }
        return false;
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE replaces a row that conflicts on a unique key rather than failing. @0
        // is the local id and @1 the DTO's Id.
        cmd.CommandText = @"INSERT OR REPLACE INTO MiscellaneousUsage (""Id"", ""SyncId"", ""SyncStatus"", ""CustomModel"", ""Cost_Amount"", ""Cost_Currency"", ""Description"", ""Disabled"", ""Name"", ""ResourceAmount"", ""Uom"", ""UpdateId"", ""Uuid"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The update affects the row only when some value differs. For example, re-importing an
        // unchanged DTO finds every column equal to @1 to @12, so EXCEPT returns no row and zero
        // rows are updated.
        cmd.CommandText = @"UPDATE OR REPLACE MiscellaneousUsage SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""CustomModel"" = @3, ""Cost_Amount"" = @4, ""Cost_Currency"" = @5, ""Description"" = @6, ""Disabled"" = @7, ""Name"" = @8, ""ResourceAmount"" = @9, ""Uom"" = @10, ""UpdateId"" = @11, ""Uuid"" = @12 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""CustomModel"", ""Cost_Amount"", ""Cost_Currency"", ""Description"", ""Disabled"", ""Name"", ""ResourceAmount"", ""Uom"", ""UpdateId"", ""Uuid"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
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

        // Cost_Amount and ResourceAmount (@9) are the Decimal parameters. Cost_Currency and Uom
        // receive nullable enum values and get no DbType here.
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
    }
    /// <summary>
    /// Only a MiscellaneousUsage_DTO is bound; any other model leaves the command's parameters
    /// unchanged.
    /// </summary>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if(model is MiscellaneousUsage_DTO target)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], target.Id);
            BindSyncStatus(cmd.Parameters[2], target);
            BindValue(cmd.Parameters[3], "CustomModel", typeof(string), target.CustomModel);
            // A null Cost yields null for both the amount and the currency.
            BindValue(cmd.Parameters[4], "Cost_Amount", typeof(decimal?), target.Cost?.Amount);
            BindValue(cmd.Parameters[5], "Cost_Currency", typeof(InternationalCurrency?), target.Cost?.Currency);
            BindValue(cmd.Parameters[6], "Description", typeof(string), target.Description);
            BindValue(cmd.Parameters[7], "Disabled", typeof(bool), target.Disabled);
            BindValue(cmd.Parameters[8], "Name", typeof(string), target.Name);
            BindValue(cmd.Parameters[9], "ResourceAmount", typeof(decimal?), target.ResourceAmount);
            BindValue(cmd.Parameters[10], "Uom", typeof(MeasureUnit?), target.Uom);
            // Falls back to the state stored by TryAdd when Update is null. When neither exists,
            // the foreign key receives a null referenced DTO.
            BindForeignKey(cmd.Parameters[11], "UpdateId", "EntityUpdate", target.Update ?? GetStateOrDefault<ImmsEntityUpdate_DTO>(modelSet, model, null), modelSet, idSet);
            BindValue(cmd.Parameters[12], "Uuid", typeof(string), target.Uuid);
        }
    }
}
