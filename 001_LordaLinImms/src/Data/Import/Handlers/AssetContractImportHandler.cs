/*
 * Imports the links between assets and contracts into the local AssetContract table. The handler
 * identifies each link by the (asset, contract) pair rather than by a synced Id, building on
 * CompositeKeyImportHandler. TryAdd files incoming DTOs in the model set under that pair, and
 * LoadIdMap reads stored rows keyed by the same pair. ToLocalKey and TryToLocalKey pass the key
 * through idSet using the Asset-then-Contract order. The insert and update commands share a
 * five-parameter layout; BindParameters writes no SyncId, marks the status as synchronized, and
 * fills the two foreign keys.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Client;
using LordaLin.Imms.Client;

internal sealed class AssetContractImportHandler : CompositeKeyImportHandler
{
    private const string AssetIdColumn = "AssetId";
    private const string ContractIdColumn = "ContractId";

    /// <summary>
    /// Both key columns are Int64, listed in the same Asset-then-Contract order as the key tuples.
    /// </summary>
    protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns => [(AssetIdColumn, DbType.Int64), (ContractIdColumn, DbType.Int64)];

    internal AssetContractImportHandler() : base(nameof(AssetContract), typeof(AssetContract_DTO))
    {
    }

    /// <summary>
    /// Returns false, and adds nothing, for any value that is not an AssetContract_DTO.
    /// </summary>
    public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
    {
        if (value is not AssetContract_DTO assetContract)
        {
            return false;
        }

        // The key is the pair (Asset.Id, Contract.Id), so both references must be non-null or this
        // throws. For example, asset 7 on contract 3 is filed under (7, 3).
        modelSet.CompositeKeyMap(TableName).Add(Tuple.Create(assetContract.Asset.Id, assetContract.Contract.Id), assetContract);
        return true;
    }

    public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
    {
        // Each stored row is keyed by its AssetId and ContractId columns, built as a tuple in the
        // same order as in TryAdd, while IdColumn is read alongside.
        return await LoadIdMap<ITuple>($"SELECT {IdColumn}, {AssetIdColumn}, {ContractIdColumn} FROM {TableName}", r => Tuple.Create(r.GetInt64(AssetIdColumn), r.GetInt64(ContractIdColumn)), idGenerator, dbCommandFactory, ct);
    }

    protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Passes the member names in the order Asset, Contract, matching the order of the tuple
        // items.
        return ToLocalKey(nameof(AssetContract.Asset), nameof(AssetContract.Contract), key, idSet);
    }

    protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
    {
        // The non-throwing variant uses the same member order and reports through its return value
        // whether localKey was produced.
        return TryToLocalKey(nameof(AssetContract.Asset), nameof(AssetContract.Contract), key, idSet, out localKey);
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        cmd.CommandText = @"INSERT OR REPLACE INTO [AssetContract] (""Id"", ""SyncId"", ""SyncStatus"", ""AssetId"", ""ContractId"") VALUES(@0, @1, @2, @3, @4)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // Only a change in SyncId, SyncStatus, AssetId or ContractId passes the EXISTS…EXCEPT
        // guard. Because BindParameters always binds the same SyncId and status, an unchanged link
        // is never rewritten.
        cmd.CommandText = @"UPDATE OR REPLACE [AssetContract] SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AssetId"" = @3, ""ContractId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AssetId"", ""ContractId"" EXCEPT SELECT @1, @2, @3, @4)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        DbParameter cmdParameter0 = cmd.CreateParameter();
        cmdParameter0.ParameterName = "@0";
        cmdParameter0.Direction = ParameterDirection.Input;
        cmdParameter0.DbType = DbType.Int64;
        cmdParameter0.IsNullable = false;

        cmd.Parameters.Add(cmdParameter0);

        DbParameter cmdParameter1 = cmd.CreateParameter();
        cmdParameter1.ParameterName = "@1";
        cmdParameter1.Direction = ParameterDirection.Input;
        cmdParameter1.DbType = DbType.Int64;
        cmdParameter1.IsNullable = true;

        cmd.Parameters.Add(cmdParameter1);

        DbParameter cmdParameter2 = cmd.CreateParameter();
        cmdParameter2.ParameterName = "@2";
        cmdParameter2.Direction = ParameterDirection.Input;
        cmdParameter2.DbType = DbType.Int32;
        cmdParameter2.IsNullable = false;

        cmd.Parameters.Add(cmdParameter2);

        DbParameter cmdParameter3 = cmd.CreateParameter();
        cmdParameter3.ParameterName = "@3";
        cmdParameter3.Direction = ParameterDirection.Input;
        cmdParameter3.DbType = DbType.Int64;
        // AssetId and ContractId (@4) are non-nullable here, since together they form the row's
        // key.
        cmdParameter3.IsNullable = false;

        cmd.Parameters.Add(cmdParameter3);

        DbParameter cmdParameter4 = cmd.CreateParameter();
        cmdParameter4.ParameterName = "@4";
        cmdParameter4.Direction = ParameterDirection.Input;
        cmdParameter4.DbType = DbType.Int64;
        cmdParameter4.IsNullable = false;

        cmd.Parameters.Add(cmdParameter4);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        if (model is AssetContract_DTO assetContract)
        {
            BindId(cmd.Parameters[0], id);

            // A link row carries no remote Id, so SyncId is bound to null and the status is fixed
            // to Synchronized instead of being read from the DTO.
            BindSyncId(cmd.Parameters[1], default(long?));
            BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);

            BindForeignKey(cmd.Parameters[3], AssetIdColumn, "Asset", assetContract.Asset, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], ContractIdColumn, "Contract", assetContract.Contract, modelSet, idSet);
        }
    }
}
