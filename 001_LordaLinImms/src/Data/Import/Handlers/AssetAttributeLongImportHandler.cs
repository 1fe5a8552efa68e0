/*
 * Writes long-valued asset attribute records into the local AssetAttributeLong table during an
 * import, building on UuidImportHandler. CreateInsertCommand and CreateUpdateCommand each return a
 * SQLite command with the same seven positional parameters, which come from
 * CreateCommandParameters. Because the layout is shared, BindParameters can fill either command by
 * index. It binds the caller-supplied local Id, puts the DTO's own Id into SyncId, and resolves
 * the Attribute and Asset references into foreign key columns using the model and id maps.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Client;
using LordaLin.Imms.Client;

internal sealed class AssetAttributeLongImportHandler : UuidImportHandler
{
    internal AssetAttributeLongImportHandler() : base(nameof(AssetAttributeLong), typeof(AssetAttributeLong_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // INSERT OR REPLACE makes an insert that hits a unique conflict delete the stored row and
        // write this one, rather than fail.
        cmd.CommandText = @"INSERT OR REPLACE INTO [AssetAttributeLong] (""Id"", ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""AssetId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // The EXISTS…EXCEPT guard writes only when some column differs. If the stored Value is 5,
        // @5 is 5 and all else matches, EXCEPT returns no row and nothing is updated; if @5 is 6,
        // the row is rewritten. EXCEPT treats two NULLs as equal, so a NULL SyncId that stays NULL
        // counts as no change.
        cmd.CommandText = @"UPDATE OR REPLACE [AssetAttributeLong] SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AttributeId"" = @3, ""Uuid"" = @4, ""Value"" = @5, ""AssetId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""AssetId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        cmdParameter3.IsNullable = true;

        cmd.Parameters.Add(cmdParameter3);

        DbParameter cmdParameter4 = cmd.CreateParameter();
        cmdParameter4.ParameterName = "@4";
        cmdParameter4.Direction = ParameterDirection.Input;
        cmdParameter4.IsNullable = true;

        cmd.Parameters.Add(cmdParameter4);

        DbParameter cmdParameter5 = cmd.CreateParameter();
        cmdParameter5.ParameterName = "@5";
        cmdParameter5.Direction = ParameterDirection.Input;
        cmdParameter5.DbType = DbType.Int64;
        cmdParameter5.IsNullable = false;

        cmd.Parameters.Add(cmdParameter5);

        DbParameter cmdParameter6 = cmd.CreateParameter();
        cmdParameter6.ParameterName = "@6";
        cmdParameter6.Direction = ParameterDirection.Input;
        cmdParameter6.DbType = DbType.Int64;
        cmdParameter6.IsNullable = true;

        cmd.Parameters.Add(cmdParameter6);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // For any model that is not an AssetAttributeLong_DTO, nothing is bound.
        if (model is AssetAttributeLong_DTO assetAttributeLong)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], assetAttributeLong.Id);
            BindSyncStatus(cmd.Parameters[2], assetAttributeLong);

            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", assetAttributeLong.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], nameof(assetAttributeLong.Uuid), typeof(string), assetAttributeLong.Uuid);
            // Value is the only non-nullable column here besides Id and SyncStatus, matching its
            // Int64 parameter with IsNullable false.
            BindValue(cmd.Parameters[5], nameof(assetAttributeLong.Value), typeof(long), assetAttributeLong.Value);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", assetAttributeLong.Asset, modelSet, idSet);
        }
    }
}
