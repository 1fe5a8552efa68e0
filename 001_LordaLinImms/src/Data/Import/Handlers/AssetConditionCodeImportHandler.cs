/*
 * Writes asset condition code records into the local AssetConditionCode table during an import,
 * building on SyncIdImportHandler. CreateInsertCommand and CreateUpdateCommand both take their
 * sixteen positional parameters from CreateCommandParameters, so BindParameters can fill either
 * command through the same indexes. The local Id comes from the caller and the DTO's Id becomes
 * SyncId. Plain values are bound with an explicit CLR type, while the CreatedBy, UpdatedBy,
 * DisposalConditionCode and SupplyConditionCode references are turned into foreign key values
 * through the model and id maps.
 */
namespace LordaLin.Imms.Data.Import.Handlers;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Client;
using LordaLin.Imms.Client;

internal sealed class AssetConditionCodeImportHandler : SyncIdImportHandler
{
    internal AssetConditionCodeImportHandler() : base(nameof(AssetConditionCode), typeof(AssetConditionCode_DTO))
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // INSERT OR REPLACE means a unique conflict, such as an Id already stored, deletes the old
        // row and writes this one rather than raising an error.
        cmd.CommandText = @"INSERT OR REPLACE INTO [AssetConditionCode] (""Id"", ""SyncId"", ""SyncStatus"", ""Compliance"", ""Created"", ""CreatedById"", ""Description"", ""Disabled"", ""DisposalConditionCodeId"", ""LastModified"", ""Name"", ""SupplyConditionCodeId"", ""Title"", ""Updated"", ""UpdatedById"", ""Usability"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        DbCommand cmd = dbCommandFactory();

        // EXISTS over the EXCEPT makes the update write only when at least one of the fifteen
        // columns differs from its parameter. If only Title changes, from "A" to "B", the stored
        // tuple is no longer found in the bound one, EXCEPT returns it, and the row is rewritten.
        // If nothing changed, no row is touched. EXCEPT treats NULLs as equal, so a NULL
        // Description that stays NULL counts as no change.
        cmd.CommandText = @"UPDATE OR REPLACE [AssetConditionCode] SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Compliance"" = @3, ""Created"" = @4, ""CreatedById"" = @5, ""Description"" = @6, ""Disabled"" = @7, ""DisposalConditionCodeId"" = @8, ""LastModified"" = @9, ""Name"" = @10, ""SupplyConditionCodeId"" = @11, ""Title"" = @12, ""Updated"" = @13, ""UpdatedById"" = @14, ""Usability"" = @15 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Compliance"", ""Created"", ""CreatedById"", ""Description"", ""Disabled"", ""DisposalConditionCodeId"", ""LastModified"", ""Name"", ""SupplyConditionCodeId"", ""Title"", ""Updated"", ""UpdatedById"", ""Usability"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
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
        // Compliance has no DbType set; its type is left to the provider and to the value
        // BindValue assigns.
        cmdParameter3.IsNullable = true;

        cmd.Parameters.Add(cmdParameter3);

        DbParameter cmdParameter4 = cmd.CreateParameter();
        cmdParameter4.ParameterName = "@4";
        cmdParameter4.Direction = ParameterDirection.Input;
        cmdParameter4.DbType = DbType.DateTime;
        cmdParameter4.IsNullable = true;

        cmd.Parameters.Add(cmdParameter4);

        DbParameter cmdParameter5 = cmd.CreateParameter();
        cmdParameter5.ParameterName = "@5";
        cmdParameter5.Direction = ParameterDirection.Input;
        cmdParameter5.DbType = DbType.Int64;
        cmdParameter5.IsNullable = true;

        cmd.Parameters.Add(cmdParameter5);

        DbParameter cmdParameter6 = cmd.CreateParameter();
        cmdParameter6.ParameterName = "@6";
        cmdParameter6.Direction = ParameterDirection.Input;
        cmdParameter6.IsNullable = true;

        cmd.Parameters.Add(cmdParameter6);

        DbParameter cmdParameter7 = cmd.CreateParameter();
        cmdParameter7.ParameterName = "@7";
        cmdParameter7.Direction = ParameterDirection.Input;
        // Disabled is the one value column declared non-nullable, besides Id and SyncStatus.
        cmdParameter7.DbType = DbType.Boolean;
        cmdParameter7.IsNullable = false;

        cmd.Parameters.Add(cmdParameter7);

        DbParameter cmdParameter8 = cmd.CreateParameter();
        cmdParameter8.ParameterName = "@8";
        cmdParameter8.Direction = ParameterDirection.Input;
        // DisposalConditionCodeId and SupplyConditionCodeId (@11) are nullable Int64, so a
        // condition code may lack either link.
        cmdParameter8.DbType = DbType.Int64;
        cmdParameter8.IsNullable = true;

        cmd.Parameters.Add(cmdParameter8);

        DbParameter cmdParameter9 = cmd.CreateParameter();
        cmdParameter9.ParameterName = "@9";
        cmdParameter9.Direction = ParameterDirection.Input;
        cmdParameter9.DbType = DbType.DateTime;
        cmdParameter9.IsNullable = true;

        cmd.Parameters.Add(cmdParameter9);

        DbParameter cmdParameter10 = cmd.CreateParameter();
        cmdParameter10.ParameterName = "@10";
        cmdParameter10.Direction = ParameterDirection.Input;
        cmdParameter10.IsNullable = true;

        cmd.Parameters.Add(cmdParameter10);

        DbParameter cmdParameter11 = cmd.CreateParameter();
        cmdParameter11.ParameterName = "@11";
        cmdParameter11.Direction = ParameterDirection.Input;
        cmdParameter11.DbType = DbType.Int64;
        cmdParameter11.IsNullable = true;

        cmd.Parameters.Add(cmdParameter11);

        DbParameter cmdParameter12 = cmd.CreateParameter();
        cmdParameter12.ParameterName = "@12";
        cmdParameter12.Direction = ParameterDirection.Input;
        cmdParameter12.IsNullable = true;

        cmd.Parameters.Add(cmdParameter12);

        DbParameter cmdParameter13 = cmd.CreateParameter();
        cmdParameter13.ParameterName = "@13";
        cmdParameter13.Direction = ParameterDirection.Input;
        cmdParameter13.DbType = DbType.DateTime;
        cmdParameter13.IsNullable = true;

        cmd.Parameters.Add(cmdParameter13);

        DbParameter cmdParameter14 = cmd.CreateParameter();
        cmdParameter14.ParameterName = "@14";
        cmdParameter14.Direction = ParameterDirection.Input;
        cmdParameter14.DbType = DbType.Int64;
        cmdParameter14.IsNullable = true;

        cmd.Parameters.Add(cmdParameter14);

        DbParameter cmdParameter15 = cmd.CreateParameter();
        cmdParameter15.ParameterName = "@15";
        cmdParameter15.Direction = ParameterDirection.Input;
        // Usability, like Compliance, gets no DbType.
        cmdParameter15.IsNullable = true;

        cmd.Parameters.Add(cmdParameter15);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // If the model is not an AssetConditionCode_DTO, no parameter is bound.
        if (model is AssetConditionCode_DTO assetconditioncode)
        {
            BindId(cmd.Parameters[0], id);

            BindSyncId(cmd.Parameters[1], assetconditioncode.Id);
            BindSyncStatus(cmd.Parameters[2], assetconditioncode);

            // The CLR type passed to BindValue is the nullable enum type, matching the DTO
            // property, not the column's storage type.
            BindValue(cmd.Parameters[3], nameof(assetconditioncode.Compliance), typeof(AssetConditionCompliance?), assetconditioncode.Compliance);
            BindValue(cmd.Parameters[4], nameof(assetconditioncode.Created), typeof(DateTime?), assetconditioncode.Created);
            // CreatedById and UpdatedById (@14) both point at the Person table.
            BindForeignKey(cmd.Parameters[5], "CreatedById", "Person", assetconditioncode.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[6], nameof(assetconditioncode.Description), typeof(string), assetconditioncode.Description);
            // Disabled is passed as a plain bool, consistent with its non-nullable parameter.
            BindValue(cmd.Parameters[7], nameof(assetconditioncode.Disabled), typeof(bool), assetconditioncode.Disabled);
            BindForeignKey(cmd.Parameters[8], "DisposalConditionCodeId", "DisposalConditionCode", assetconditioncode.DisposalConditionCode, modelSet, idSet);
            BindValue(cmd.Parameters[9], nameof(assetconditioncode.LastModified), typeof(DateTime?), assetconditioncode.LastModified);
            BindValue(cmd.Parameters[10], nameof(assetconditioncode.Name), typeof(string), assetconditioncode.Name);
            BindForeignKey(cmd.Parameters[11], "SupplyConditionCodeId", "SupplyConditionCode", assetconditioncode.SupplyConditionCode, modelSet, idSet);
            BindValue(cmd.Parameters[12], nameof(assetconditioncode.Title), typeof(string), assetconditioncode.Title);
            BindValue(cmd.Parameters[13], nameof(assetconditioncode.Updated), typeof(DateTime?), assetconditioncode.Updated);
            BindForeignKey(cmd.Parameters[14], "UpdatedById", "Person", assetconditioncode.UpdatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[15], nameof(assetconditioncode.Usability), typeof(AssetConditionUsability?), assetconditioncode.Usability);
        }
    }
}
