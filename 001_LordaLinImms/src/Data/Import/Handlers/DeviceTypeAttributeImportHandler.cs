/*
 * Writes imported device-type attribute DTOs into the SQLite DeviceTypeAttribute table. The
 * insert-or-replace and change-only update commands get one shared positional list of thirteen
 * parameters, @0 to @12, and BindParameters fills those slots by index from a
 * DeviceTypeAttribute_DTO. The local row key comes in as id and goes to @0, the DTO's Id becomes
 * SyncId, and four references become foreign keys into AttributeChoice, FileMetaData, EavAttribute
 * and DeviceType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTypeAttributeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Hands the table name and the accepted DTO type to the base class.
    /// </summary>
    internal DeviceTypeAttributeImportHandler()
        : base("DeviceTypeAttribute", typeof(DeviceTypeAttribute_DTO))
    {}
    
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Every column, Id included, is written; under SQLite's OR REPLACE an existing row holding
        // the same unique value is deleted first, so any column left out of this list would fall
        // back to its default.
        cmd.CommandText = @"INSERT OR REPLACE INTO DeviceTypeAttribute (""Id"", ""SyncId"", ""SyncStatus"", ""Behavior"", ""ChoiceDefaultValueId"", ""DefaultFileId"", ""DefaultValue"", ""InstanceCountMax"", ""Uuid"", ""AttributeId"", ""DeviceTypeId"", ""LastModified"", ""Formula"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Row @0 is updated only when at least one of the twelve stored values differs from the
        // incoming ones: if only LastModified moves forward, EXCEPT returns one row, EXISTS is
        // true and the row is rewritten; if all twelve match, nothing is written. EXCEPT compares
        // NULL with NULL as equal, so a DefaultValue missing on both sides counts as unchanged.
        cmd.CommandText = @"UPDATE OR REPLACE DeviceTypeAttribute SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Behavior"" = @3, ""ChoiceDefaultValueId"" = @4, ""DefaultFileId"" = @5, ""DefaultValue"" = @6, ""InstanceCountMax"" = @7, ""Uuid"" = @8, ""AttributeId"" = @9, ""DeviceTypeId"" = @10, ""LastModified"" = @11, ""Formula"" = @12 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Behavior"", ""ChoiceDefaultValueId"", ""DefaultFileId"", ""DefaultValue"", ""InstanceCountMax"", ""Uuid"", ""AttributeId"", ""DeviceTypeId"", ""LastModified"", ""Formula"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var parameter0 = cmd.CreateParameter();
        parameter0.ParameterName = "@0";
        parameter0.Direction = ParameterDirection.Input;
        parameter0.DbType = DbType.Int64;
        parameter0.IsNullable = false;
        cmd.Parameters.Add(parameter0);
        var parameter1 = cmd.CreateParameter();
        parameter1.ParameterName = "@1";
        parameter1.Direction = ParameterDirection.Input;
        parameter1.DbType = DbType.Int64;
        parameter1.IsNullable = true;
        cmd.Parameters.Add(parameter1);
        var parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = ParameterDirection.Input;
        parameter2.DbType = DbType.Int32;
        parameter2.IsNullable = false;
        cmd.Parameters.Add(parameter2);
        // Behavior, DefaultValue, Uuid and Formula get no DbType in this method; their values are
        // bound from a nullable FieldBehavior and from strings.
        var parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = ParameterDirection.Input;
        parameter3.IsNullable = true;
        cmd.Parameters.Add(parameter3);
        var parameter4 = cmd.CreateParameter();
        parameter4.ParameterName = "@4";
        parameter4.Direction = ParameterDirection.Input;
        parameter4.DbType = DbType.Int64;
        parameter4.IsNullable = true;
        cmd.Parameters.Add(parameter4);
        var parameter5 = cmd.CreateParameter();
        parameter5.ParameterName = "@5";
        parameter5.Direction = ParameterDirection.Input;
        parameter5.DbType = DbType.Int64;
        parameter5.IsNullable = true;
        cmd.Parameters.Add(parameter5);
        var parameter6 = cmd.CreateParameter();
        parameter6.ParameterName = "@6";
        parameter6.Direction = ParameterDirection.Input;
        parameter6.IsNullable = true;
        cmd.Parameters.Add(parameter6);
        var parameter7 = cmd.CreateParameter();
        parameter7.ParameterName = "@7";
        parameter7.Direction = ParameterDirection.Input;
        parameter7.DbType = DbType.Int32;
        parameter7.IsNullable = true;
        cmd.Parameters.Add(parameter7);
        var parameter8 = cmd.CreateParameter();
        parameter8.ParameterName = "@8";
        parameter8.Direction = ParameterDirection.Input;
        parameter8.IsNullable = true;
        cmd.Parameters.Add(parameter8);
        var parameter9 = cmd.CreateParameter();
        parameter9.ParameterName = "@9";
        parameter9.Direction = ParameterDirection.Input;
        parameter9.DbType = DbType.Int64;
        parameter9.IsNullable = true;
        cmd.Parameters.Add(parameter9);
        var parameter10 = cmd.CreateParameter();
        parameter10.ParameterName = "@10";
        parameter10.Direction = ParameterDirection.Input;
        parameter10.DbType = DbType.Int64;
        parameter10.IsNullable = true;
        cmd.Parameters.Add(parameter10);
        var parameter11 = cmd.CreateParameter();
        parameter11.ParameterName = "@11";
        parameter11.Direction = ParameterDirection.Input;
        parameter11.DbType = DbType.DateTime;
        parameter11.IsNullable = true;
        cmd.Parameters.Add(parameter11);
        var parameter12 = cmd.CreateParameter();
        parameter12.ParameterName = "@12";
        parameter12.Direction = ParameterDirection.Input;
        parameter12.IsNullable = true;
        cmd.Parameters.Add(parameter12);
    }
    
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<String, IDataTableIdMap> idSet)
    {
        // Only a DeviceTypeAttribute_DTO is bound; any other model leaves the parameters as they
        // were.
        if (model is DeviceTypeAttribute_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            // SyncId takes the DTO's own Id, distinct from the local id bound to @0.
            BindSyncId(cmd.Parameters[1], m.Id);
            BindSyncStatus(cmd.Parameters[2], m);
            BindValue(cmd.Parameters[3], "Behavior", typeof(FieldBehavior?), m.Behavior);
            // Each foreign-key call names the column, the referenced table and the referenced
            // object, and passes modelSet and idSet along.
            BindForeignKey(cmd.Parameters[4], "ChoiceDefaultValueId", "AttributeChoice", m.ChoiceDefaultValue, modelSet, idSet);
            BindForeignKey(cmd.Parameters[5], "DefaultFileId", "FileMetaData", m.DefaultFile, modelSet, idSet);
            BindValue(cmd.Parameters[6], "DefaultValue", typeof(String), m.DefaultValue);
            BindValue(cmd.Parameters[7], "InstanceCountMax", typeof(Int32?), m.InstanceCountMax);
            BindValue(cmd.Parameters[8], "Uuid", typeof(String), m.Uuid);
            BindForeignKey(cmd.Parameters[9], "AttributeId", "EavAttribute", m.Attribute, modelSet, idSet);
            BindForeignKey(cmd.Parameters[10], "DeviceTypeId", "DeviceType", m.DeviceType, modelSet, idSet);
            BindValue(cmd.Parameters[11], "LastModified", typeof(DateTime?), m.LastModified);
            BindValue(cmd.Parameters[12], "Formula", typeof(String), m.Formula);
        }
    }
}
