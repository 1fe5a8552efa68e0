/*
 * Stores imported entity-update DTOs of fifteen registered types in one EntityUpdate table,
 * telling rows apart by the text in the DTYPE column. The insert and update commands both run over
 * the same 55 positional parameters, @0 through @54, which CreateCommandParameters adds in order.
 * BindParameters then fills those parameters by index for one model at a time. It first binds the
 * shared columns and nulls every subtype column, then runs each matching type test to overwrite
 * DTYPE and the columns that type owns. The column order in both SQL strings, the parameter list
 * and the binding indexes must stay in step, or values land in the wrong columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using EntityUpdateType = LordaLin.Imms.Client.EntityUpdateType;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Maps a family of update DTOs onto one shared table; the base class gets the table name and the
/// accepted types from the constructor, and this class supplies the SQL and the per-type binding.
/// </summary>
internal sealed class EntityUpdateImportHandler : UuidImportHandler
{
    /// <summary>
    /// Registers the table name "EntityUpdate" and the fifteen DTO types this handler takes.
    /// BindParameters sets a type-specific DTYPE only for types it tests by name, so a type added
    /// to this list also needs a test there to get its own discriminator and columns.
    /// </summary>
    internal EntityUpdateImportHandler()
        : base("EntityUpdate", new Type[] { typeof(AssetUpdate_DTO), typeof(DeploymentUpdate_DTO), typeof(DeviceLinkUpdate_DTO), typeof(DeviceTaskUpdate_DTO), typeof(DeviceUpdate_DTO), typeof(EntityUpdate_DTO), typeof(EntityUpdateWithState_DTO), typeof(ImmsEntityUpdate_DTO), typeof(InvoiceUpdate_DTO), typeof(PMRuleUpdate_DTO), typeof(PMTaskUpdate_DTO), typeof(SRUpdate_DTO), typeof(SRUpdate_MDTO), typeof(TaskUpdate_DTO), typeof(WTUpdate_DTO) })
    {
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        // The caller's factory supplies the command object; this method only sets its text and
        // parameters.
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE turns a clash on a unique or primary key into replacing the old row,
        // so importing an Id that already exists overwrites the whole row with these 55 values.
        // The column list follows the same order as @0 to @54, with @0 as the Id.
        cmd.CommandText = "INSERT OR REPLACE INTO EntityUpdate (\"Id\", \"Changes\", \"Created\", \"CreatedById\", \"Deleted\", \"Description\", \"EffectiveTime\", \"GroupId\", \"HighlightedById\", \"LastModified\", \"PreviousUpdateId\", \"Rejected\", \"RejectionReason\", \"Relationship\", \"Updated\", \"UpdatedById\", \"Uuid\", \"DTYPE\", \"DeviceLinkId\", \"StateUpdateId\", \"AssetId\", \"AutoProcessorId\", \"DeviceId\", \"DeviceBuildId\", \"FormDataId\", \"InvoiceId\", \"LocationId\", \"PriorityId\", \"SrId\", \"TaskId\", \"TriggerUpdateId\", \"Type\", \"WtId\", \"InstallDeploymentHistoryId\", \"UninstallDeploymentHistoryId\", \"AssetUpdate_HistoryId\", \"DeviceIssueId\", \"DeviceUpdate_HistoryId\", \"InstalledAssetId\", \"UninstalledAssetId\", \"Geolocation_Latitude\", \"Geolocation_Longitude\", \"SRUpdate_HistoryId\", \"RestartMetrics\", \"Progress\", \"TaskReset\", \"TaskStatus\", \"TaskStatusReasonId\", \"DeviceTaskUpdate_HistoryId\", \"RuleId\", \"SyncId\", \"SyncStatus\", \"ReferencedModelVersion\", \"Geolocation_Latitude1\", \"Geolocation_Longitude1\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54)";
        // Both commands use the same helper, so parameter index N means the column bound to @N in
        // either statement, and BindParameters works unchanged for both.
        CreateCommandParameters(cmd);
        return cmd;
    }
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();
        // The SET list covers @1 to @54 and the row is found by Id = @0. The EXISTS subquery has
        // no FROM, so its first SELECT reads the current row's stored values; EXCEPT then removes
        // the row made of the new values. If every column already matches, nothing is left and the
        // row is not written. Example: stored Description "a" with @5 bound to "b" leaves one row
        // after EXCEPT, so the update runs. Set operations count two NULLs as equal, so a column
        // that stays NULL does not by itself cause a write.
        cmd.CommandText = "UPDATE OR REPLACE EntityUpdate SET \"Changes\" = @1, \"Created\" = @2, \"CreatedById\" = @3, \"Deleted\" = @4, \"Description\" = @5, \"EffectiveTime\" = @6, \"GroupId\" = @7, \"HighlightedById\" = @8, \"LastModified\" = @9, \"PreviousUpdateId\" = @10, \"Rejected\" = @11, \"RejectionReason\" = @12, \"Relationship\" = @13, \"Updated\" = @14, \"UpdatedById\" = @15, \"Uuid\" = @16, \"DTYPE\" = @17, \"DeviceLinkId\" = @18, \"StateUpdateId\" = @19, \"AssetId\" = @20, \"AutoProcessorId\" = @21, \"DeviceId\" = @22, \"DeviceBuildId\" = @23, \"FormDataId\" = @24, \"InvoiceId\" = @25, \"LocationId\" = @26, \"PriorityId\" = @27, \"SrId\" = @28, \"TaskId\" = @29, \"TriggerUpdateId\" = @30, \"Type\" = @31, \"WtId\" = @32, \"InstallDeploymentHistoryId\" = @33, \"UninstallDeploymentHistoryId\" = @34, \"AssetUpdate_HistoryId\" = @35, \"DeviceIssueId\" = @36, \"DeviceUpdate_HistoryId\" = @37, \"InstalledAssetId\" = @38, \"UninstalledAssetId\" = @39, \"Geolocation_Latitude\" = @40, \"Geolocation_Longitude\" = @41, \"SRUpdate_HistoryId\" = @42, \"RestartMetrics\" = @43, \"Progress\" = @44, \"TaskReset\" = @45, \"TaskStatus\" = @46, \"TaskStatusReasonId\" = @47, \"DeviceTaskUpdate_HistoryId\" = @48, \"RuleId\" = @49, \"SyncId\" = @50, \"SyncStatus\" = @51, \"ReferencedModelVersion\" = @52, \"Geolocation_Latitude1\" = @53, \"Geolocation_Longitude1\" = @54 WHERE Id = @0 AND EXISTS (SELECT \"Changes\", \"Created\", \"CreatedById\", \"Deleted\", \"Description\", \"EffectiveTime\", \"GroupId\", \"HighlightedById\", \"LastModified\", \"PreviousUpdateId\", \"Rejected\", \"RejectionReason\", \"Relationship\", \"Updated\", \"UpdatedById\", \"Uuid\", \"DTYPE\", \"DeviceLinkId\", \"StateUpdateId\", \"AssetId\", \"AutoProcessorId\", \"DeviceId\", \"DeviceBuildId\", \"FormDataId\", \"InvoiceId\", \"LocationId\", \"PriorityId\", \"SrId\", \"TaskId\", \"TriggerUpdateId\", \"Type\", \"WtId\", \"InstallDeploymentHistoryId\", \"UninstallDeploymentHistoryId\", \"AssetUpdate_HistoryId\", \"DeviceIssueId\", \"DeviceUpdate_HistoryId\", \"InstalledAssetId\", \"UninstalledAssetId\", \"Geolocation_Latitude\", \"Geolocation_Longitude\", \"SRUpdate_HistoryId\", \"RestartMetrics\", \"Progress\", \"TaskReset\", \"TaskStatus\", \"TaskStatusReasonId\", \"DeviceTaskUpdate_HistoryId\", \"RuleId\", \"SyncId\", \"SyncStatus\", \"ReferencedModelVersion\", \"Geolocation_Latitude1\", \"Geolocation_Longitude1\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54)";
        // Same parameter layout as the insert, so one BindParameters call serves either command.
        CreateCommandParameters(cmd);
        return cmd;
    }

    static void CreateCommandParameters(DbCommand cmd)
    {
        // @0 is the row key: Int64, not nullable, the inserted Id and the WHERE key of the update.
        var column0 = cmd.CreateParameter();
        column0.ParameterName = "@0";
        column0.Direction = ParameterDirection.Input;
        column0.DbType = DbType.Int64;
        column0.IsNullable = false;
        cmd.Parameters.Add(column0);
        var column1 = cmd.CreateParameter();
        column1.ParameterName = "@1";
        column1.Direction = ParameterDirection.Input;
        column1.IsNullable = true;
        cmd.Parameters.Add(column1);
        var column2 = cmd.CreateParameter();
        column2.ParameterName = "@2";
        column2.Direction = ParameterDirection.Input;
        column2.DbType = DbType.DateTime;
        column2.IsNullable = true;
        cmd.Parameters.Add(column2);
        var column3 = cmd.CreateParameter();
        column3.ParameterName = "@3";
        column3.Direction = ParameterDirection.Input;
        column3.DbType = DbType.Int64;
        column3.IsNullable = true;
        cmd.Parameters.Add(column3);
        // @4 Deleted and @11 Rejected are non-nullable Booleans, and the base block in
        // BindParameters binds both from the DTO.
        var column4 = cmd.CreateParameter();
        column4.ParameterName = "@4";
        column4.Direction = ParameterDirection.Input;
        column4.DbType = DbType.Boolean;
        column4.IsNullable = false;
        cmd.Parameters.Add(column4);
        var column5 = cmd.CreateParameter();
        column5.ParameterName = "@5";
        column5.Direction = ParameterDirection.Input;
        column5.IsNullable = true;
        cmd.Parameters.Add(column5);
        var column6 = cmd.CreateParameter();
        column6.ParameterName = "@6";
        column6.Direction = ParameterDirection.Input;
        column6.DbType = DbType.DateTime;
        column6.IsNullable = true;
        cmd.Parameters.Add(column6);
        var column7 = cmd.CreateParameter();
        column7.ParameterName = "@7";
        column7.Direction = ParameterDirection.Input;
        column7.DbType = DbType.Int64;
        column7.IsNullable = true;
        cmd.Parameters.Add(column7);
        var column8 = cmd.CreateParameter();
        column8.ParameterName = "@8";
        column8.Direction = ParameterDirection.Input;
        column8.DbType = DbType.Int64;
        column8.IsNullable = true;
        cmd.Parameters.Add(column8);
        var column9 = cmd.CreateParameter();
        column9.ParameterName = "@9";
        column9.Direction = ParameterDirection.Input;
        column9.DbType = DbType.DateTime;
        column9.IsNullable = true;
        cmd.Parameters.Add(column9);
        var column10 = cmd.CreateParameter();
        column10.ParameterName = "@10";
        column10.Direction = ParameterDirection.Input;
        column10.DbType = DbType.Int64;
        column10.IsNullable = true;
        cmd.Parameters.Add(column10);
        var column11 = cmd.CreateParameter();
        column11.ParameterName = "@11";
        column11.Direction = ParameterDirection.Input;
        column11.DbType = DbType.Boolean;
        column11.IsNullable = false;
        cmd.Parameters.Add(column11);
        var column12 = cmd.CreateParameter();
        column12.ParameterName = "@12";
        column12.Direction = ParameterDirection.Input;
        column12.IsNullable = true;
        cmd.Parameters.Add(column12);
        // @13 holds the Relationship enum as Int32.
        var column13 = cmd.CreateParameter();
        column13.ParameterName = "@13";
        column13.Direction = ParameterDirection.Input;
        column13.DbType = DbType.Int32;
        column13.IsNullable = true;
        cmd.Parameters.Add(column13);
        var column14 = cmd.CreateParameter();
        column14.ParameterName = "@14";
        column14.Direction = ParameterDirection.Input;
        column14.DbType = DbType.DateTime;
        column14.IsNullable = true;
        cmd.Parameters.Add(column14);
        var column15 = cmd.CreateParameter();
        column15.ParameterName = "@15";
        column15.Direction = ParameterDirection.Input;
        column15.DbType = DbType.Int64;
        column15.IsNullable = true;
        cmd.Parameters.Add(column15);
        var column16 = cmd.CreateParameter();
        column16.ParameterName = "@16";
        column16.Direction = ParameterDirection.Input;
        column16.IsNullable = true;
        cmd.Parameters.Add(column16);
        // @17 carries the DTYPE text and is marked not nullable; BindParameters writes it in the
        // base block and may rewrite it in later type blocks.
        var column17 = cmd.CreateParameter();
        column17.ParameterName = "@17";
        column17.Direction = ParameterDirection.Input;
        column17.IsNullable = false;
        cmd.Parameters.Add(column17);
        // From @18 on, the parameters belong to subtype columns that stay null unless a type block
        // fills them.
        var column18 = cmd.CreateParameter();
        column18.ParameterName = "@18";
        column18.Direction = ParameterDirection.Input;
        column18.DbType = DbType.Int64;
        column18.IsNullable = true;
        cmd.Parameters.Add(column18);
        var column19 = cmd.CreateParameter();
        column19.ParameterName = "@19";
        column19.Direction = ParameterDirection.Input;
        column19.DbType = DbType.Int64;
        column19.IsNullable = true;
        cmd.Parameters.Add(column19);
        var column20 = cmd.CreateParameter();
        column20.ParameterName = "@20";
        column20.Direction = ParameterDirection.Input;
        column20.DbType = DbType.Int64;
        column20.IsNullable = true;
        cmd.Parameters.Add(column20);
        var column21 = cmd.CreateParameter();
        column21.ParameterName = "@21";
        column21.Direction = ParameterDirection.Input;
        column21.DbType = DbType.Int64;
        column21.IsNullable = true;
        cmd.Parameters.Add(column21);
        var column22 = cmd.CreateParameter();
        column22.ParameterName = "@22";
        column22.Direction = ParameterDirection.Input;
        column22.DbType = DbType.Int64;
        column22.IsNullable = true;
        cmd.Parameters.Add(column22);
        // @23 DeviceBuildId is Int32, unlike the Int64 key columns around it, matching the int? it
        // is bound with.
        var column23 = cmd.CreateParameter();
        column23.ParameterName = "@23";
        column23.Direction = ParameterDirection.Input;
        column23.DbType = DbType.Int32;
        column23.IsNullable = true;
        cmd.Parameters.Add(column23);
        var column24 = cmd.CreateParameter();
        column24.ParameterName = "@24";
        column24.Direction = ParameterDirection.Input;
        column24.DbType = DbType.Int64;
        column24.IsNullable = true;
        cmd.Parameters.Add(column24);
        var column25 = cmd.CreateParameter();
        column25.ParameterName = "@25";
        column25.Direction = ParameterDirection.Input;
        column25.DbType = DbType.Int64;
        column25.IsNullable = true;
        cmd.Parameters.Add(column25);
        var column26 = cmd.CreateParameter();
        column26.ParameterName = "@26";
        column26.Direction = ParameterDirection.Input;
        column26.DbType = DbType.Int64;
        column26.IsNullable = true;
        cmd.Parameters.Add(column26);
        var column27 = cmd.CreateParameter();
        column27.ParameterName = "@27";
        column27.Direction = ParameterDirection.Input;
        column27.DbType = DbType.Int64;
        column27.IsNullable = true;
        cmd.Parameters.Add(column27);
        var column28 = cmd.CreateParameter();
        column28.ParameterName = "@28";
        column28.Direction = ParameterDirection.Input;
        column28.DbType = DbType.Int64;
        column28.IsNullable = true;
        cmd.Parameters.Add(column28);
        var column29 = cmd.CreateParameter();
        column29.ParameterName = "@29";
        column29.Direction = ParameterDirection.Input;
        column29.DbType = DbType.Int64;
        column29.IsNullable = true;
        cmd.Parameters.Add(column29);
        var column30 = cmd.CreateParameter();
        column30.ParameterName = "@30";
        column30.Direction = ParameterDirection.Input;
        column30.DbType = DbType.Int64;
        column30.IsNullable = true;
        cmd.Parameters.Add(column30);
        var column31 = cmd.CreateParameter();
        column31.ParameterName = "@31";
        column31.Direction = ParameterDirection.Input;
        column31.IsNullable = true;
        cmd.Parameters.Add(column31);
        var column32 = cmd.CreateParameter();
        column32.ParameterName = "@32";
        column32.Direction = ParameterDirection.Input;
        column32.DbType = DbType.Int64;
        column32.IsNullable = true;
        cmd.Parameters.Add(column32);
        var column33 = cmd.CreateParameter();
        column33.ParameterName = "@33";
        column33.Direction = ParameterDirection.Input;
        column33.DbType = DbType.Int64;
        column33.IsNullable = true;
        cmd.Parameters.Add(column33);
        var column34 = cmd.CreateParameter();
        column34.ParameterName = "@34";
        column34.Direction = ParameterDirection.Input;
        column34.DbType = DbType.Int64;
        column34.IsNullable = true;
        cmd.Parameters.Add(column34);
        var column35 = cmd.CreateParameter();
        column35.ParameterName = "@35";
        column35.Direction = ParameterDirection.Input;
        column35.DbType = DbType.Int64;
        column35.IsNullable = true;
        cmd.Parameters.Add(column35);
        var column36 = cmd.CreateParameter();
        column36.ParameterName = "@36";
        column36.Direction = ParameterDirection.Input;
        column36.DbType = DbType.Int64;
        column36.IsNullable = true;
        cmd.Parameters.Add(column36);
        var column37 = cmd.CreateParameter();
        column37.ParameterName = "@37";
        column37.Direction = ParameterDirection.Input;
        column37.DbType = DbType.Int64;
        column37.IsNullable = true;
        cmd.Parameters.Add(column37);
        var column38 = cmd.CreateParameter();
        column38.ParameterName = "@38";
        column38.Direction = ParameterDirection.Input;
        column38.DbType = DbType.Int64;
        column38.IsNullable = true;
        cmd.Parameters.Add(column38);
        var column39 = cmd.CreateParameter();
        column39.ParameterName = "@39";
        column39.Direction = ParameterDirection.Input;
        column39.DbType = DbType.Int64;
        column39.IsNullable = true;
        cmd.Parameters.Add(column39);
        // @40 and @41 are the SRUpdate_DTO coordinates, stored as Single to match the float?
        // values bound to them.
        var column40 = cmd.CreateParameter();
        column40.ParameterName = "@40";
        column40.Direction = ParameterDirection.Input;
        column40.DbType = DbType.Single;
        column40.IsNullable = true;
        cmd.Parameters.Add(column40);
        var column41 = cmd.CreateParameter();
        column41.ParameterName = "@41";
        column41.Direction = ParameterDirection.Input;
        column41.DbType = DbType.Single;
        column41.IsNullable = true;
        cmd.Parameters.Add(column41);
        var column42 = cmd.CreateParameter();
        column42.ParameterName = "@42";
        column42.Direction = ParameterDirection.Input;
        column42.DbType = DbType.Int64;
        column42.IsNullable = true;
        cmd.Parameters.Add(column42);
        // @43 RestartMetrics is a Boolean that accepts null, since rows that are not SRUpdate_DTO
        // bind null here.
        var column43 = cmd.CreateParameter();
        column43.ParameterName = "@43";
        column43.Direction = ParameterDirection.Input;
        column43.DbType = DbType.Boolean;
        column43.IsNullable = true;
        cmd.Parameters.Add(column43);
        var column44 = cmd.CreateParameter();
        column44.ParameterName = "@44";
        column44.Direction = ParameterDirection.Input;
        column44.DbType = DbType.Int32;
        column44.IsNullable = true;
        cmd.Parameters.Add(column44);
        var column45 = cmd.CreateParameter();
        column45.ParameterName = "@45";
        column45.Direction = ParameterDirection.Input;
        column45.DbType = DbType.Boolean;
        column45.IsNullable = true;
        cmd.Parameters.Add(column45);
        var column46 = cmd.CreateParameter();
        column46.ParameterName = "@46";
        column46.Direction = ParameterDirection.Input;
        column46.IsNullable = true;
        cmd.Parameters.Add(column46);
        var column47 = cmd.CreateParameter();
        column47.ParameterName = "@47";
        column47.Direction = ParameterDirection.Input;
        column47.DbType = DbType.Int64;
        column47.IsNullable = true;
        cmd.Parameters.Add(column47);
        var column48 = cmd.CreateParameter();
        column48.ParameterName = "@48";
        column48.Direction = ParameterDirection.Input;
        column48.DbType = DbType.Int64;
        column48.IsNullable = true;
        cmd.Parameters.Add(column48);
        var column49 = cmd.CreateParameter();
        column49.ParameterName = "@49";
        column49.Direction = ParameterDirection.Input;
        column49.DbType = DbType.Int64;
        column49.IsNullable = true;
        cmd.Parameters.Add(column49);
        // @50 SyncId and @51 SyncStatus are bound by their own helpers rather than from a plain
        // DTO property.
        var column50 = cmd.CreateParameter();
        column50.ParameterName = "@50";
        column50.Direction = ParameterDirection.Input;
        column50.DbType = DbType.Int64;
        column50.IsNullable = true;
        cmd.Parameters.Add(column50);
        // @51 SyncStatus is a non-nullable Int32, set from BindSyncStatus.
        var column51 = cmd.CreateParameter();
        column51.ParameterName = "@51";
        column51.Direction = ParameterDirection.Input;
        column51.DbType = DbType.Int32;
        column51.IsNullable = false;
        cmd.Parameters.Add(column51);
        var column52 = cmd.CreateParameter();
        column52.ParameterName = "@52";
        column52.Direction = ParameterDirection.Input;
        column52.DbType = DbType.Int32;
        column52.IsNullable = true;
        cmd.Parameters.Add(column52);
        // @53 and @54 come last and hold the WTUpdate_DTO coordinates, apart from the SRUpdate_DTO
        // pair at @40 and @41.
        var column53 = cmd.CreateParameter();
        column53.ParameterName = "@53";
        column53.Direction = ParameterDirection.Input;
        column53.DbType = DbType.Single;
        column53.IsNullable = true;
        cmd.Parameters.Add(column53);
        var column54 = cmd.CreateParameter();
        column54.ParameterName = "@54";
        column54.Direction = ParameterDirection.Input;
        column54.DbType = DbType.Single;
        column54.IsNullable = true;
        cmd.Parameters.Add(column54);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Only this block binds the shared columns @0 to @16 and the sync columns @50 and @51;
        // every block below touches DTYPE and subtype columns alone.
        if (model is EntityUpdate_DTO eu)
        {
            // @0 takes the id argument, not eu.Id, which is kept separately as SyncId.
            BindId(cmd.Parameters[0], id);
            BindValue(cmd.Parameters[1], "Changes", typeof(string), eu.Changes);
            BindValue(cmd.Parameters[2], "Created", typeof(DateTime?), eu.Created);
            // Each foreign key is passed as the referenced object plus the name of the table it
            // points to, here Person, together with modelSet and idSet, so BindForeignKey can
            // produce the Int64 row key the parameter expects.
            BindForeignKey(cmd.Parameters[3], "CreatedById", "Person", eu.CreatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[4], "Deleted", typeof(bool), eu.Deleted);
            BindValue(cmd.Parameters[5], "Description", typeof(string), eu.Description);
            BindValue(cmd.Parameters[6], "EffectiveTime", typeof(DateTime?), eu.EffectiveTime);
            BindForeignKey(cmd.Parameters[7], "GroupId", "EntityUpdateGroup", eu.Group, modelSet, idSet);
            BindForeignKey(cmd.Parameters[8], "HighlightedById", "Person", eu.HighlightedBy, modelSet, idSet);
            BindValue(cmd.Parameters[9], "LastModified", typeof(DateTime?), eu.LastModified);
            // PreviousUpdate points back into this same EntityUpdate table, so one update row can
            // reference an earlier one.
            BindForeignKey(cmd.Parameters[10], "PreviousUpdateId", "EntityUpdate", eu.PreviousUpdate, modelSet, idSet);
            BindValue(cmd.Parameters[11], "Rejected", typeof(bool), eu.Rejected);
            BindValue(cmd.Parameters[12], "RejectionReason", typeof(string), eu.RejectionReason);
            // Relationship is a nullable enum, written to the Int32 parameter @13.
            BindValue(cmd.Parameters[13], "Relationship", typeof(EntityUpdateRelationship?), eu.Relationship);
            BindValue(cmd.Parameters[14], "Updated", typeof(DateTime?), eu.Updated);
            BindForeignKey(cmd.Parameters[15], "UpdatedById", "Person", eu.UpdatedBy, modelSet, idSet);
            BindValue(cmd.Parameters[16], "Uuid", typeof(string), eu.Uuid);
            // DTYPE starts as "EntityUpdate"; a plain EntityUpdate_DTO keeps this value, and any
            // matching subtype block below replaces it.
            BindDiscriminator(cmd.Parameters[17], "EntityUpdate");
            // Every subtype column from @18 to @49 and from @52 to @54 is reset to null here. A
            // row then carries values only in the columns its own type block writes, and no value
            // left in a parameter by an earlier bind carries over into this row.
            BindValue(cmd.Parameters[18], "DeviceLinkId", typeof(long?), null);
            BindValue(cmd.Parameters[19], "StateUpdateId", typeof(long?), null);
            BindValue(cmd.Parameters[20], "AssetId", typeof(long?), null);
            BindValue(cmd.Parameters[21], "AutoProcessorId", typeof(long?), null);
            BindValue(cmd.Parameters[22], "DeviceId", typeof(long?), null);
            BindValue(cmd.Parameters[23], "DeviceBuildId", typeof(int?), null);
            BindValue(cmd.Parameters[24], "FormDataId", typeof(long?), null);
            BindValue(cmd.Parameters[25], "InvoiceId", typeof(long?), null);
            BindValue(cmd.Parameters[26], "LocationId", typeof(long?), null);
            BindValue(cmd.Parameters[27], "PriorityId", typeof(long?), null);
            BindValue(cmd.Parameters[28], "SrId", typeof(long?), null);
            BindValue(cmd.Parameters[29], "TaskId", typeof(long?), null);
            BindValue(cmd.Parameters[30], "TriggerUpdateId", typeof(long?), null);
            BindValue(cmd.Parameters[31], "Type", typeof(EntityUpdateType?), null);
            BindValue(cmd.Parameters[32], "WtId", typeof(long?), null);
            BindValue(cmd.Parameters[33], "InstallDeploymentHistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[34], "UninstallDeploymentHistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[35], "AssetUpdate_HistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[36], "DeviceIssueId", typeof(long?), null);
            BindValue(cmd.Parameters[37], "DeviceUpdate_HistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[38], "InstalledAssetId", typeof(long?), null);
            BindValue(cmd.Parameters[39], "UninstalledAssetId", typeof(long?), null);
            BindValue(cmd.Parameters[40], "Geolocation_Latitude", typeof(float?), null);
            BindValue(cmd.Parameters[41], "Geolocation_Longitude", typeof(float?), null);
            BindValue(cmd.Parameters[42], "SRUpdate_HistoryId", typeof(long?), null);
            // RestartMetrics gets a value only in the SRUpdate_DTO block below and stays null for
            // other types.
            BindValue(cmd.Parameters[43], "RestartMetrics", typeof(bool), null);
            BindValue(cmd.Parameters[44], "Progress", typeof(int?), null);
            // TaskReset, like RestartMetrics, gets a value only from its own block, here
            // TaskUpdate_DTO.
            BindValue(cmd.Parameters[45], "TaskReset", typeof(bool), null);
            BindValue(cmd.Parameters[46], "TaskStatus", typeof(TaskStatus?), null);
            BindValue(cmd.Parameters[47], "TaskStatusReasonId", typeof(long?), null);
            BindValue(cmd.Parameters[48], "DeviceTaskUpdate_HistoryId", typeof(long?), null);
            BindValue(cmd.Parameters[49], "RuleId", typeof(long?), null);
            // SyncId records the DTO's own Id, separate from the local row key in @0.
            BindSyncId(cmd.Parameters[50], eu.Id);
            // BindSyncStatus derives the status from the whole DTO rather than from a single
            // property.
            BindSyncStatus(cmd.Parameters[51], eu);
            // ReferencedModelVersion is filled only by the DeviceTaskUpdate_DTO block.
            BindValue(cmd.Parameters[52], "ReferencedModelVersion", typeof(int?), null);
            BindValue(cmd.Parameters[53], "Geolocation_Latitude1", typeof(float?), null);
            BindValue(cmd.Parameters[54], "Geolocation_Longitude1", typeof(float?), null);
        }
        // From here each block rewrites DTYPE and binds only its own columns. All other columns
        // keep what the base block set.
        if (model is DeviceLinkUpdate_DTO dlu)
        {
            BindDiscriminator(cmd.Parameters[17], "DeviceLinkUpdate");
            BindForeignKey(cmd.Parameters[18], "DeviceLinkId", "DeviceLink", dlu.DeviceLink, modelSet, idSet);
        }
        if (model is EntityUpdateWithState_DTO euws)
        {
            // EntityUpdateWithState_DTO owns just @19, a reference into the StateUpdateRecord
            // table.
            BindDiscriminator(cmd.Parameters[17], "EntityUpdateWithState");
            BindForeignKey(cmd.Parameters[19], "StateUpdateId", "StateUpdateRecord", euws.StateUpdate, modelSet, idSet);
        }
        if (model is PMRuleUpdate_DTO pmru)
        {
            BindDiscriminator(cmd.Parameters[17], "PMRuleUpdate");
            // PMRuleUpdate_DTO owns only @49, the PMRule reference.
            BindForeignKey(cmd.Parameters[49], "RuleId", "PMRule", pmru.Rule, modelSet, idSet);
        }
        // ImmsEntityUpdate_DTO owns the widest range, @20 to @32. Its TriggerUpdate, like
        // PreviousUpdate, refers back into the EntityUpdate table.
        if (model is ImmsEntityUpdate_DTO ieu)
        {
            BindDiscriminator(cmd.Parameters[17], "ImmsEntityUpdate");
            BindForeignKey(cmd.Parameters[20], "AssetId", "Asset", ieu.Asset, modelSet, idSet);
            BindForeignKey(cmd.Parameters[21], "AutoProcessorId", "AutoProcessor", ieu.AutoProcessor, modelSet, idSet);
            BindForeignKey(cmd.Parameters[22], "DeviceId", "Device", ieu.Device, modelSet, idSet);
            // DeviceBuildId is bound as a plain int value, not resolved through BindForeignKey,
            // even though the column name ends in Id.
            BindValue(cmd.Parameters[23], "DeviceBuildId", typeof(int?), ieu.DeviceBuildId);
            BindForeignKey(cmd.Parameters[24], "FormDataId", "WorkFormData", ieu.FormData, modelSet, idSet);
            BindForeignKey(cmd.Parameters[25], "InvoiceId", "Invoice", ieu.Invoice, modelSet, idSet);
            BindForeignKey(cmd.Parameters[26], "LocationId", "Location", ieu.Location, modelSet, idSet);
            BindForeignKey(cmd.Parameters[27], "PriorityId", "Priority", ieu.Priority, modelSet, idSet);
            BindForeignKey(cmd.Parameters[28], "SrId", "SR", ieu.Sr, modelSet, idSet);
            BindForeignKey(cmd.Parameters[29], "TaskId", "Task", ieu.Task, modelSet, idSet);
            BindForeignKey(cmd.Parameters[30], "TriggerUpdateId", "EntityUpdate", ieu.TriggerUpdate, modelSet, idSet);
            // Type is bound through @31, which has no DbType set, so the provider decides how the
            // enum is stored.
            BindValue(cmd.Parameters[31], "Type", typeof(EntityUpdateType?), ieu.Type);
            BindForeignKey(cmd.Parameters[32], "WtId", "WT", ieu.Wt, modelSet, idSet);
        }
        if (model is DeploymentUpdate_DTO du)
        {
            BindDiscriminator(cmd.Parameters[17], "DeploymentUpdate");
            // Install and uninstall both point into the DeploymentHistory table, each through its
            // own column, @33 and @34.
            BindForeignKey(cmd.Parameters[33], "InstallDeploymentHistoryId", "DeploymentHistory", du.InstallDeploymentHistory, modelSet, idSet);
            BindForeignKey(cmd.Parameters[34], "UninstallDeploymentHistoryId", "DeploymentHistory", du.UninstallDeploymentHistory, modelSet, idSet);
        }
        // InvoiceUpdate_DTO has no columns of its own here; only DTYPE changes.
        if (model is InvoiceUpdate_DTO)
        {
            BindDiscriminator(cmd.Parameters[17], "InvoiceUpdate");
        }
        if (model is SRUpdate_DTO srud)
        {
            BindDiscriminator(cmd.Parameters[17], "SRUpdate");
            // If Geolocation is null, the ?. operator yields null for both coordinates, so both
            // columns are stored as NULL together.
            BindValue(cmd.Parameters[40], "Geolocation_Latitude", typeof(float?), srud.Geolocation?.Latitude);
            BindValue(cmd.Parameters[41], "Geolocation_Longitude", typeof(float?), srud.Geolocation?.Longitude);
            BindForeignKey(cmd.Parameters[42], "SRUpdate_HistoryId", "SRHistory", srud.History, modelSet, idSet);
            // RestartMetrics replaces the null the base block wrote to @43.
            BindValue(cmd.Parameters[43], "RestartMetrics", typeof(bool), srud.RestartMetrics);
        }
        if (model is TaskUpdate_DTO tu)
        {
            BindDiscriminator(cmd.Parameters[17], "TaskUpdate");
            // TaskUpdate_DTO owns @44 to @47; the status reason is a reference into the
            // TaskStatusReason table, while progress, reset flag and status are plain values.
            BindValue(cmd.Parameters[44], "Progress", typeof(int?), tu.Progress);
            BindValue(cmd.Parameters[45], "TaskReset", typeof(bool), tu.TaskReset);
            BindValue(cmd.Parameters[46], "TaskStatus", typeof(TaskStatus?), tu.TaskStatus);
            BindForeignKey(cmd.Parameters[47], "TaskStatusReasonId", "TaskStatusReason", tu.TaskStatusReason, modelSet, idSet);
        }
        if (model is WTUpdate_DTO wtu)
        {
            BindDiscriminator(cmd.Parameters[17], "WTUpdate");
            // This uses its own columns @53 and @54, kept apart from the SRUpdate columns @40 and @41.
            BindValue(cmd.Parameters[53], "Geolocation_Latitude1", typeof(float?), wtu.Geolocation?.Latitude);
            BindValue(cmd.Parameters[54], "Geolocation_Longitude1", typeof(float?), wtu.Geolocation?.Longitude);
        }
        if (model is AssetUpdate_DTO au)
        {
            // AssetUpdate_DTO owns only @35, a reference into the AssetHistory table.
            BindDiscriminator(cmd.Parameters[17], "AssetUpdate");
            BindForeignKey(cmd.Parameters[35], "AssetUpdate_HistoryId", "AssetHistory", au.History, modelSet, idSet);
        }
        if (model is DeviceTaskUpdate_DTO dtu)
        {
            BindDiscriminator(cmd.Parameters[17], "DeviceTaskUpdate");
            // DeviceTaskUpdate_DTO and DeviceUpdate_DTO both point into DeviceHistory, but through
            // separate columns, @48 here and @37 below.
            BindForeignKey(cmd.Parameters[48], "DeviceTaskUpdate_HistoryId", "DeviceHistory", dtu.History, modelSet, idSet);
            // ReferencedModelVersion is a plain nullable int, not a foreign key.
            BindValue(cmd.Parameters[52], "ReferencedModelVersion", typeof(int?), dtu.ReferencedModelVersion);
        }
        if (model is DeviceUpdate_DTO du_)
        {
            BindDiscriminator(cmd.Parameters[17], "DeviceUpdate");
            // DeviceUpdate_DTO owns @36 to @39. Installed and uninstalled assets both point into
            // the Asset table through separate columns.
            BindForeignKey(cmd.Parameters[36], "DeviceIssueId", "DeviceIssue", du_.DeviceIssue, modelSet, idSet);
            BindForeignKey(cmd.Parameters[37], "DeviceUpdate_HistoryId", "DeviceHistory", du_.History, modelSet, idSet);
            BindForeignKey(cmd.Parameters[38], "InstalledAssetId", "Asset", du_.InstalledAsset, modelSet, idSet);
            BindForeignKey(cmd.Parameters[39], "UninstalledAssetId", "Asset", du_.UninstalledAsset, modelSet, idSet);
        }
        // PMTaskUpdate_DTO has no columns of its own here; only DTYPE changes.
        if (model is PMTaskUpdate_DTO)
        {
            BindDiscriminator(cmd.Parameters[17], "PMTaskUpdate");
        }
        // SRUpdate_MDTO writes the same DTYPE "SRUpdate" as SRUpdate_DTO, so rows from both carry
        // one discriminator value. This block binds no geolocation, history or RestartMetrics
        // columns, so those keep the nulls from the base block.
        if (model is SRUpdate_MDTO)
        {
            BindDiscriminator(cmd.Parameters[17], "SRUpdate");
        }
    }
}
