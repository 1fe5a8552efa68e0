/*
 * Writes imported attribute choices into the AssetAttributeChoice table, where a row ties an asset
 * and an attribute to a chosen value and carries its own Uuid. Insert and update are built over
 * one seven-parameter layout, so BindParameters can fill either by position. Here SyncId and
 * SyncStatus come directly after Id, ahead of the foreign keys, unlike in the assembly-template
 * handlers, so each index must be read from this file rather than copied from another.
 */
using LordaLin.Imms.Client;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssetAttributeChoice"/> entities.
/// </summary>
internal sealed class AssetAttributeChoiceImportHandler : UuidImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetAttributeChoiceImportHandler"/> class.
    /// </summary>
    internal AssetAttributeChoiceImportHandler() : base(
        "AssetAttributeChoice",
        typeof(AssetAttributeChoice_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // The upsert column list and the parameter list @0..@6 must stay in the same order as the
        // Bind calls below.
        cmd.CommandText = "INSERT OR REPLACE INTO AssetAttributeChoice (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"AssetId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // Id = @0 selects the row, and the EXISTS/EXCEPT clause skips the write when all six other
        // columns already hold the bound values. As a result, repeated imports of the same data
        // change nothing.
        cmd.CommandText = "UPDATE OR REPLACE AssetAttributeChoice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"ValueId\" = @5, \"AssetId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\", \"AssetId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Populates the parameters of <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The SQL command whose parameters are to be populated.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        // All of @1 through @6 are nullable except @2, the sync status.
        param = cmd.CreateParameter();
        param.ParameterName = "@1";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@2";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int32;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        // The Uuid parameter is the only one here without a DbType assignment; its value is bound
        // from a string in BindParameters.
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@5";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@6";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
    }

    /// <inheritdoc/>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // The foreign keys reference three tables: EavAttribute for the attribute, AttributeChoice
        // for the selected value and Asset for the owning asset. All three parameters are declared
        // nullable above.
        if (model is AssetAttributeChoice_DTO attributeChoice)
        {
            BindId(cmd.Parameters[0], id);
            // The DTO's Id is stored as SyncId, while the row's own key comes from the id
            // argument.
            BindSyncId(cmd.Parameters[1], attributeChoice.Id);
            BindSyncStatus(cmd.Parameters[2], attributeChoice);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", attributeChoice.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Uuid", typeof(string), attributeChoice.Uuid);
            BindForeignKey(cmd.Parameters[5], "ValueId", "AttributeChoice", attributeChoice.Value, modelSet, idSet);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", attributeChoice.Asset, modelSet, idSet);
        }
    }
}
