/*
 * Writes asset contract history records into the local AssetContractHistory table during an
 * import, using SyncIdImportHandler as its base. The insert and update commands get the same ten
 * positional parameters from CreateCommandParameters, so BindParameters fills either by index. The
 * caller's local Id goes into Id and the DTO's Id into SyncId. The Asset, Contract, StartUpdate
 * and EndUpdate references are resolved to foreign key values through the model and id maps, and
 * the Start, End and Ended values are bound directly.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Client;
using LordaLin.Imms.Client;

internal sealed class AssetContractHistoryImportHandler : SyncIdImportHandler
{
    internal AssetContractHistoryImportHandler() : base(nameof(AssetContractHistory), typeof(AssetContractHistory_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // INSERT OR REPLACE turns a unique conflict into a replacement of the stored row instead
        // of a failed insert.
        cmd.CommandText = @"INSERT OR REPLACE INTO [AssetContractHistory] (""Id"", ""SyncId"", ""SyncStatus"", ""AssetId"", ""ContractId"", ""End"", ""EndUpdateId"", ""Ended"", ""Start"", ""StartUpdateId"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // The update writes only when the stored nine-column tuple differs from the bound one. For
        // example, if only Ended goes from false to true, EXCEPT returns the stored tuple, EXISTS
        // holds and the row is rewritten. With no change EXCEPT is empty and the row is left
        // alone. NULLs compare equal here, so an End that stays NULL is not a change.
        cmd.CommandText = @"UPDATE OR REPLACE [AssetContractHistory] SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AssetId"" = @3, ""ContractId"" = @4, ""End"" = @5, ""EndUpdateId"" = @6, ""Ended"" = @7, ""Start"" = @8, ""StartUpdateId"" = @9 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AssetId"", ""ContractId"", ""End"", ""EndUpdateId"", ""Ended"", ""Start"", ""StartUpdateId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9)";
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
        cmdParameter4.DbType = DbType.Int64;
        cmdParameter4.IsNullable = true;

        cmd.Parameters.Add(cmdParameter4);

        DbParameter cmdParameter5 = cmd.CreateParameter();
        cmdParameter5.ParameterName = "@5";
        cmdParameter5.Direction = ParameterDirection.Input;
        // End (@5) and Start (@8) are nullable DateTime, so an open period can be stored with no
        // End.
        cmdParameter5.DbType = DbType.DateTime;
        cmdParameter5.IsNullable = true;

        cmd.Parameters.Add(cmdParameter5);

        DbParameter cmdParameter6 = cmd.CreateParameter();
        cmdParameter6.ParameterName = "@6";
        cmdParameter6.Direction = ParameterDirection.Input;
        cmdParameter6.DbType = DbType.Int64;
        cmdParameter6.IsNullable = true;

        cmd.Parameters.Add(cmdParameter6);

        DbParameter cmdParameter7 = cmd.CreateParameter();
        cmdParameter7.ParameterName = "@7";
        cmdParameter7.Direction = ParameterDirection.Input;
        cmdParameter7.DbType = DbType.Boolean;
        // Ended is non-nullable, unlike the End date it sits beside.
        cmdParameter7.IsNullable = false;

        cmd.Parameters.Add(cmdParameter7);

        DbParameter cmdParameter8 = cmd.CreateParameter();
        cmdParameter8.ParameterName = "@8";
        cmdParameter8.Direction = ParameterDirection.Input;
        cmdParameter8.DbType = DbType.DateTime;
        cmdParameter8.IsNullable = true;

        cmd.Parameters.Add(cmdParameter8);

        DbParameter cmdParameter9 = cmd.CreateParameter();
        cmdParameter9.ParameterName = "@9";
        cmdParameter9.Direction = ParameterDirection.Input;
        cmdParameter9.DbType = DbType.Int64;
        cmdParameter9.IsNullable = true;

        cmd.Parameters.Add(cmdParameter9);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // For any other model type, nothing is bound.
        if (model is AssetContractHistory_DTO AssetContractHistory)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], AssetContractHistory.Id);
            BindSyncStatus(cmd.Parameters[2], AssetContractHistory);

            BindForeignKey(cmd.Parameters[3], "AssetId", "Asset", AssetContractHistory.Asset, modelSet, idSet);
            BindForeignKey(cmd.Parameters[4], "ContractId", "Contract", AssetContractHistory.Contract, modelSet, idSet);
            BindValue(cmd.Parameters[5], nameof(AssetContractHistory.End), typeof(DateTime?), AssetContractHistory.End);
            // Both EndUpdateId and StartUpdateId (@9) reference the EntityUpdate table, one per
            // end of the period.
            BindForeignKey(cmd.Parameters[6], "EndUpdateId", "EntityUpdate", AssetContractHistory.EndUpdate, modelSet, idSet);
            BindValue(cmd.Parameters[7], nameof(AssetContractHistory.Ended), typeof(bool), AssetContractHistory.Ended);
            BindValue(cmd.Parameters[8], nameof(AssetContractHistory.Start), typeof(DateTime?), AssetContractHistory.Start);
            BindForeignKey(cmd.Parameters[9], "StartUpdateId", "EntityUpdate", AssetContractHistory.StartUpdate, modelSet, idSet);
        }
    }
}
