/*
 * Writes string-valued asset attribute records into the local AssetAttributeString table during an
 * import, on top of UuidImportHandler. The insert and update commands share one seven-parameter
 * layout from CreateCommandParameters, so BindParameters fills either command by position. The
 * local Id comes from the caller and the DTO's own Id becomes SyncId. The Attribute and Asset
 * references are resolved to foreign key values through the given model and id maps.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Client;
using LordaLin.Imms.Client;

internal sealed class AssetAttributeStringImportHandler : UuidImportHandler
{
    internal AssetAttributeStringImportHandler() : base(nameof(AssetAttributeString), typeof(AssetAttributeString_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // On a unique conflict, INSERT OR REPLACE removes the stored row and inserts this one
        // instead of failing.
        cmd.CommandText = @"INSERT OR REPLACE INTO [AssetAttributeString] (""Id"", ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""AssetId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // The update runs only if the stored column tuple differs from the bound one. For example,
        // a stored Value of "red" against @5 "red", with all else equal, leaves EXCEPT empty, so
        // nothing is written. EXCEPT counts NULL equal to NULL, so NULL staying NULL is no change.
        cmd.CommandText = @"UPDATE OR REPLACE [AssetAttributeString] SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AttributeId"" = @3, ""Uuid"" = @4, ""Value"" = @5, ""AssetId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AttributeId"", ""Uuid"", ""Value"", ""AssetId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
        cmdParameter5.IsNullable = true;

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
        // A model of another type binds nothing.
        if (model is AssetAttributeString_DTO assetAttributeString)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], assetAttributeString.Id);
            BindSyncStatus(cmd.Parameters[2], assetAttributeString);

            // The attribute reference is bound against the EavAttribute table, the asset reference
            // against Asset.
            BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", assetAttributeString.Attribute, modelSet, idSet);
            BindValue(cmd.Parameters[4], nameof(assetAttributeString.Uuid), typeof(string), assetAttributeString.Uuid);
            BindValue(cmd.Parameters[5], nameof(assetAttributeString.Value), typeof(string), assetAttributeString.Value);
            BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", assetAttributeString.Asset, modelSet, idSet);
        }
    }
}
