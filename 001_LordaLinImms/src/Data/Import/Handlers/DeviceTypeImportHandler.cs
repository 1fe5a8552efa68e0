/*
 * Writes imported device-type DTOs into the SQLite DeviceType table, the widest of these tables
 * with nineteen columns. The insert-or-replace and change-only update commands both carry one
 * positional parameter list, @0 to @18, built by CreateCommandParameters, and BindParameters fills
 * it by index from a DeviceType_DTO. Besides plain values, four references are bound as foreign
 * keys: the current AssemblyTemplate, the EntityStateMachine, and the creating and updating
 * Person. The local row key is passed in as id, while the DTO's Id is stored as SyncId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class DeviceTypeImportHandler : SyncIdImportHandler
{
    /// <summary>
    /// Passes the table name and the accepted DTO type to the base class.
    /// </summary>
    internal DeviceTypeImportHandler()
        : base("DeviceType", typeof(DeviceType_DTO))
    {}
    
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Id is written with the rest; under SQLite's OR REPLACE an existing row with the same Id
        // or other unique value is deleted and replaced, so any column missing from this list
        // would fall back to its default.
        cmd.CommandText = @"INSERT OR REPLACE INTO DeviceType (""Id"", ""CurrentTemplateId"", ""DeviceClass"", ""MachineId"", ""SyncId"", ""SyncStatus"", ""Created"", ""CreatedById"", ""Description"", ""Disabled"", ""LastModified"", ""Name"", ""Updated"", ""UpdatedById"", ""Uuid"", ""IncludeWorkProgressReport"", ""AllowedConnectionsByPort"", ""PortsRequired"", ""SupportsAssets"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // Eighteen stored values are compared with @1..@18 through EXCEPT, so row @0 is written
        // only when something differs. If only Name changes, EXCEPT keeps one row, EXISTS is true
        // and all eighteen columns are set; an identical record, a NULL Description on both sides
        // included, gives an empty result and no write. Because Created, Updated and LastModified
        // are compared too, a record whose only change is a timestamp still updates.
        cmd.CommandText = @"UPDATE OR REPLACE DeviceType SET ""CurrentTemplateId"" = @1, ""DeviceClass"" = @2, ""MachineId"" = @3, ""SyncId"" = @4, ""SyncStatus"" = @5, ""Created"" = @6, ""CreatedById"" = @7, ""Description"" = @8, ""Disabled"" = @9, ""LastModified"" = @10, ""Name"" = @11, ""Updated"" = @12, ""UpdatedById"" = @13, ""Uuid"" = @14, ""IncludeWorkProgressReport"" = @15, ""AllowedConnectionsByPort"" = @16, ""PortsRequired"" = @17, ""SupportsAssets"" = @18 WHERE Id = @0 AND EXISTS (SELECT ""CurrentTemplateId"", ""DeviceClass"", ""MachineId"", ""SyncId"", ""SyncStatus"", ""Created"", ""CreatedById"", ""Description"", ""Disabled"", ""LastModified"", ""Name"", ""Updated"", ""UpdatedById"", ""Uuid"", ""IncludeWorkProgressReport"", ""AllowedConnectionsByPort"", ""PortsRequired"", ""SupportsAssets"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    /// <summary>
    /// The Add order fixes each parameter's index, and BindParameters reads cmd.Parameters[0] to
    /// [18] by that index, so adding or removing a column means changing both SQL strings, this
    /// list and the binding calls together.
    /// </summary>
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
        // DeviceClass gets no DbType here; it is bound from a nullable DeviceClass value.
        var parameter2 = cmd.CreateParameter();
        parameter2.ParameterName = "@2";
        parameter2.Direction = ParameterDirection.Input;
        parameter2.IsNullable = true;
        cmd.Parameters.Add(parameter2);
        var parameter3 = cmd.CreateParameter();
        parameter3.ParameterName = "@3";
        parameter3.Direction = ParameterDirection.Input;
        parameter3.DbType = DbType.Int64;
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
        parameter5.DbType = DbType.Int32;
        parameter5.IsNullable = false;
        cmd.Parameters.Add(parameter5);
        var parameter6 = cmd.CreateParameter();
        parameter6.ParameterName = "@6";
        parameter6.Direction = ParameterDirection.Input;
        parameter6.DbType = DbType.DateTime;
        parameter6.IsNullable = true;
        cmd.Parameters.Add(parameter6);
        var parameter7 = cmd.CreateParameter();
        parameter7.ParameterName = "@7";
        parameter7.Direction = ParameterDirection.Input;
        parameter7.DbType = DbType.Int64;
        parameter7.IsNullable = true;
        cmd.Parameters.Add(parameter7);
        var parameter8 = cmd.CreateParameter();
        parameter8.ParameterName = "@8";
        parameter8.Direction = ParameterDirection.Input;
        parameter8.IsNullable = true;
        cmd.Parameters.Add(parameter8);
        // Disabled, like the four flags @15 to @18, is a Boolean that rejects NULL, while the text
        // and date columns around it accept NULL.
        var parameter9 = cmd.CreateParameter();
        parameter9.ParameterName = "@9";
        parameter9.Direction = ParameterDirection.Input;
        parameter9.DbType = DbType.Boolean;
        parameter9.IsNullable = false;
        cmd.Parameters.Add(parameter9);
        var parameter10 = cmd.CreateParameter();
        parameter10.ParameterName = "@10";
        parameter10.Direction = ParameterDirection.Input;
        parameter10.DbType = DbType.DateTime;
        parameter10.IsNullable = true;
        cmd.Parameters.Add(parameter10);
        // Name, like Description at @8 and Uuid at @14, gets no DbType and is bound from a string.
        var parameter11 = cmd.CreateParameter();
        parameter11.ParameterName = "@11";
        parameter11.Direction = ParameterDirection.Input;
        parameter11.IsNullable = true;
        cmd.Parameters.Add(parameter11);
        var parameter12 = cmd.CreateParameter();
        parameter12.ParameterName = "@12";
        parameter12.Direction = ParameterDirection.Input;
        parameter12.DbType = DbType.DateTime;
        parameter12.IsNullable = true;
        cmd.Parameters.Add(parameter12);
        var parameter13 = cmd.CreateParameter();
        parameter13.ParameterName = "@13";
        parameter13.Direction = ParameterDirection.Input;
        parameter13.DbType = DbType.Int64;
        parameter13.IsNullable = true;
        cmd.Parameters.Add(parameter13);
        var parameter14 = cmd.CreateParameter();
        parameter14.ParameterName = "@14";
        parameter14.Direction = ParameterDirection.Input;
        parameter14.IsNullable = true;
        cmd.Parameters.Add(parameter14);
        var parameter15 = cmd.CreateParameter();
        parameter15.ParameterName = "@15";
        parameter15.Direction = ParameterDirection.Input;
        parameter15.DbType = DbType.Boolean;
        parameter15.IsNullable = false;
        cmd.Parameters.Add(parameter15);
        var parameter16 = cmd.CreateParameter();
        parameter16.ParameterName = "@16";
        parameter16.Direction = ParameterDirection.Input;
        parameter16.DbType = DbType.Boolean;
        parameter16.IsNullable = false;
        cmd.Parameters.Add(parameter16);
        var parameter17 = cmd.CreateParameter();
        parameter17.ParameterName = "@17";
        parameter17.Direction = ParameterDirection.Input;
        parameter17.DbType = DbType.Boolean;
        parameter17.IsNullable = false;
        cmd.Parameters.Add(parameter17);
        var parameter18 = cmd.CreateParameter();
        parameter18.ParameterName = "@18";
        parameter18.Direction = ParameterDirection.Input;
        parameter18.DbType = DbType.Boolean;
        parameter18.IsNullable = false;
        cmd.Parameters.Add(parameter18);
    }
    
    protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
        IDataModelMapSet modelSet, IReadOnlyDictionary<String, IDataTableIdMap> idSet)
    {
        // A model that is not a DeviceType_DTO leaves the parameters as they were.
        if (model is DeviceType_DTO m)
        {
            BindId(cmd.Parameters[0], id);
            // CurrentTemplate and Machine are bound as foreign keys into AssemblyTemplate and
            // EntityStateMachine, each call naming the column, the referenced table and the
            // object, with modelSet and idSet passed through.
            BindForeignKey(cmd.Parameters[1], "CurrentTemplateId", "AssemblyTemplate", m.CurrentTemplate, modelSet, idSet);
            BindValue(cmd.Parameters[2], "DeviceClass", typeof(DeviceClass?), m.DeviceClass);
            BindForeignKey(cmd.Parameters[3], "MachineId", "EntityStateMachine", m.Machine, modelSet, idSet);
            // The DTO's Id is stored as SyncId; the caller's id, not this one, becomes the row key
            // in @0.
            BindSyncId(cmd.Parameters[4], m.Id);
            BindSyncStatus(cmd.Parameters[5], m);
            BindValue(cmd.Parameters[6], "Created", typeof(DateTime?), m.Created);
            // CreatedBy and UpdatedBy both point into Person, so one record may reference the same
            // person in both columns.
            BindForeignKey(cmd.Parameters[7], "CreatedById", "Person", m.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[8], "Description", typeof(String), m.Description);
            BindValue(cmd.Parameters[9], "Disabled", typeof(Boolean), m.Disabled);
            BindValue(cmd.Parameters[10], "LastModified", typeof(DateTime?), m.LastModified);
            BindValue(cmd.Parameters[11], "Name", typeof(String), m.Name);
            BindValue(cmd.Parameters[12], "Updated", typeof(DateTime?), m.Updated);
            BindForeignKey(cmd.Parameters[13], "UpdatedById", "Person", m.UpdatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[14], "Uuid", typeof(String), m.Uuid);
            // The four flags at @15 to @18 are passed as typeof(Boolean), matching their
            // non-nullable Boolean parameters.
            BindValue(cmd.Parameters[15], "IncludeWorkProgressReport", typeof(Boolean), m.IncludeWorkProgressReport);
            BindValue(cmd.Parameters[16], "AllowedConnectionsByPort", typeof(Boolean), m.AllowedConnectionsByPort);
            BindValue(cmd.Parameters[17], "PortsRequired", typeof(Boolean), m.PortsRequired);
            BindValue(cmd.Parameters[18], "SupportsAssets", typeof(Boolean), m.SupportsAssets);
        }
    }
}
