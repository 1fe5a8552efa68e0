/*
 * Writes imported attribute-contract records into the AssetAttributeContract table, each linking
 * an EAV attribute to a contract. The upsert and the change-only update share the five parameters
 * from CreateCommandParameters, and BindParameters fills them by index from an
 * AssetAttributeContract_DTO.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import.Handlers;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for <see cref="AssetAttributeContract"/> entities.
/// </summary>
internal sealed class AssetAttributeContractImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AssetAttributeContractImportHandler"/> class.
    /// </summary>
    internal AssetAttributeContractImportHandler() : base(
        "AssetAttributeContract",
        typeof(AssetAttributeContract_DTO)
    ) { }

    /// <inheritdoc/>
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // On a key conflict, the OR REPLACE clause deletes the existing row and inserts this one.
        // A re-imported record with the same Id therefore overwrites the old row in full rather
        // than failing.
        cmd.CommandText = "INSERT OR REPLACE INTO AssetAttributeContract (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <inheritdoc/>
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();
        // With four payload columns, the EXCEPT compares (SyncId, SyncStatus, AttributeId,
        // ContractId) against (@1, @2, @3, @4). A row whose ContractId changed from 7 to 8 yields
        // one subquery row and is rewritten; an identical row yields none and is skipped.
        cmd.CommandText = "UPDATE OR REPLACE AssetAttributeContract SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"ContractId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"ContractId\" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// Populates the parameters of <paramref name="cmd"/>.
    /// </summary>
    /// <param name="cmd">The SQL command whose parameters are to be populated.</param>
    private static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 carries the local key, and it is the only parameter the update uses solely in its
        // WHERE clause.
        DbParameter param = cmd.CreateParameter();
        param.ParameterName = "@0";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = false;
        cmd.Parameters.Add(param);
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
        // Both foreign-key parameters are declared nullable, unlike the key and the sync status.
        param = cmd.CreateParameter();
        param.ParameterName = "@3";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
        param = cmd.CreateParameter();
        param.ParameterName = "@4";
        param.Direction = ParameterDirection.Input;
        param.DbType = DbType.Int64;
        param.IsNullable = true;
        cmd.Parameters.Add(param);
    }

    /// <inheritdoc/>
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Binding order mirrors the parameter indexes 0..4; any other model type leaves the
        // command's parameters unchanged.
        if (model is AssetAttributeContract_DTO attributeContract)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], attributeContract.Id);
            BindSyncStatus(cmd.Parameters[2], attributeContract);
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", attributeContract.Attribute, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "ContractId", "Contract", attributeContract.Contract, modelSet, idSet);
        }
    }
}
