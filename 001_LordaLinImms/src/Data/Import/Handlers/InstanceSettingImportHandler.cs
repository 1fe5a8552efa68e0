/*
 * Writes one imported InstanceSetting model into the local InstanceSetting table, using two
 * parameterized SQLite statements: an insert-or-replace, and an update that touches the row only
 * when at least one value differs. Both statements are built on a command from the caller's
 * factory, and both share one parameter layout, @0 to @52, which CreateCommandParameters adds in
 * exactly that order. BindParameters then fills those parameters by position from the model and
 * flattens its nested setting objects into prefixed columns. The local key goes to Id, while the
 * model's own Id goes to SyncId. The column lists, the Add order and the bind indexes must
 * therefore always change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Handler for the single settings model type. Besides its constructor it overrides three
    /// members: the SQL text for insert and update, and the model-to-parameter mapping, with
    /// parameter shapes supplied by one private helper.
    /// </summary>
    internal sealed class InstanceSettingImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name "InstanceSetting", which both SQL statements below also hard-code,
        /// and InstanceSetting_MDTO as the one model type; BindParameters does nothing for any
        /// other model type.
        /// </summary>
        internal InstanceSettingImportHandler()
            : base("InstanceSetting", new[] { typeof(InstanceSetting_MDTO) })
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // The factory supplies the command; this method only sets its text and parameters and
            // hands the command back to the caller.
            var cmd = dbCommandFactory();
            // Any column added here needs a matching @N here, in the update's SET list, in its
            // EXCEPT comparison, in CreateCommandParameters and in BindParameters. If the order
            // slips in one place, values land in the wrong columns without any error.
            cmd.CommandText = @"INSERT OR REPLACE INTO InstanceSetting (""Id"", ""SyncId"", ""SyncStatus"", ""AllowSrDescription"", ""RequireTaskStatusReason"", ""AllowGeolocation"", ""FeedbackSetting_Email"", ""FeedbackSetting_JiraUrl"", ""FeedbackSetting_JiraConsumerKey"", ""FeedbackSetting_JiraConsumerSecret"", ""FeedbackSetting_JiraAccessToken"", ""FeedbackSetting_JiraTokenSecret"", ""FeedbackSetting_JiraProject"", ""FeedbackSetting_JiraTicketType"", ""FeedbackSetting_JiraTicketPriority"", ""FeedbackSetting_JiraFeedbackEnabled"", ""FeedbackSetting_Defined"", ""PreloadServerUrl"", ""ShowPerCategoryCaseScreens"", ""AssetModelLifetimeUsefulHours"", ""AssetModelLifetimeServiceHours"", ""AssetSetting_EnforceEavValidationOnContractAdd"", ""AssetSetting_EnforceEavValidationOnCreate"", ""AssetSetting_EnforceEavValidationOnEdit"", ""AssetSetting_EnforceEavValidationOnStateChange"", ""DeviceSetting_EnforceEavValidationOnContractAdd"", ""DeviceSetting_EnforceEavValidationOnCreate"", ""DeviceSetting_EnforceEavValidationOnEdit"", ""DeviceSetting_EnforceEavValidationOnStateChange"", ""RulesOfBehaviorSetting_ExpirationInMonths"", ""RulesOfBehaviorSetting_Enabled"", ""FouoSetting_Color"", ""FouoSetting_Enabled"", ""FouoSetting_Text"", ""FouoSetting_BackgroundColor"", ""FouoSetting_PrintoutFooterText"", ""FouoSetting_DownloadWarning"", ""FouoSetting_PrintBeforeAfterDataRows"", ""FouoSetting_AppendFilenamePrefix"", ""FouoSetting_AppendFilenameSuffix"", ""FouoSetting_WatermarkInApp"", ""FouoSetting_WatermarkOnExport"", ""FileTypes_AllowContentTypes"", ""FileTypes_AllowFileExtensions"", ""FileTypes_ProhibitContentTypes"", ""FileTypes_ProhibitFileExtensions"", ""FileTypes_Defined"", ""AllowJobNumbers"", ""UseNewSrCreate"", ""LotoSrCategories"", ""AutodeskClientId"", ""MicrosoftClientId"", ""MicrosoftTenant"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS subquery has no FROM, so its column names refer to the row being updated;
            // it yields that row's current values minus the single row of new values. When all 52
            // values match, EXCEPT leaves nothing, EXISTS is false and the row is left alone, so
            // an unchanged import affects zero rows. Set operators treat two NULLs as equal, so a
            // column that stays NULL does not count as a change. Id is left out of the comparison
            // because the WHERE already pins it to @0.
            cmd.CommandText = @"UPDATE OR REPLACE InstanceSetting SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""AllowSrDescription"" = @3, ""RequireTaskStatusReason"" = @4, ""AllowGeolocation"" = @5, ""FeedbackSetting_Email"" = @6, ""FeedbackSetting_JiraUrl"" = @7, ""FeedbackSetting_JiraConsumerKey"" = @8, ""FeedbackSetting_JiraConsumerSecret"" = @9, ""FeedbackSetting_JiraAccessToken"" = @10, ""FeedbackSetting_JiraTokenSecret"" = @11, ""FeedbackSetting_JiraProject"" = @12, ""FeedbackSetting_JiraTicketType"" = @13, ""FeedbackSetting_JiraTicketPriority"" = @14, ""FeedbackSetting_JiraFeedbackEnabled"" = @15, ""FeedbackSetting_Defined"" = @16, ""PreloadServerUrl"" = @17, ""ShowPerCategoryCaseScreens"" = @18, ""AssetModelLifetimeUsefulHours"" = @19, ""AssetModelLifetimeServiceHours"" = @20, ""AssetSetting_EnforceEavValidationOnContractAdd"" = @21, ""AssetSetting_EnforceEavValidationOnCreate"" = @22, ""AssetSetting_EnforceEavValidationOnEdit"" = @23, ""AssetSetting_EnforceEavValidationOnStateChange"" = @24, ""DeviceSetting_EnforceEavValidationOnContractAdd"" = @25, ""DeviceSetting_EnforceEavValidationOnCreate"" = @26, ""DeviceSetting_EnforceEavValidationOnEdit"" = @27, ""DeviceSetting_EnforceEavValidationOnStateChange"" = @28, ""RulesOfBehaviorSetting_ExpirationInMonths"" = @29, ""RulesOfBehaviorSetting_Enabled"" = @30, ""FouoSetting_Color"" = @31, ""FouoSetting_Enabled"" = @32, ""FouoSetting_Text"" = @33, ""FouoSetting_BackgroundColor"" = @34, ""FouoSetting_PrintoutFooterText"" = @35, ""FouoSetting_DownloadWarning"" = @36, ""FouoSetting_PrintBeforeAfterDataRows"" = @37, ""FouoSetting_AppendFilenamePrefix"" = @38, ""FouoSetting_AppendFilenameSuffix"" = @39, ""FouoSetting_WatermarkInApp"" = @40, ""FouoSetting_WatermarkOnExport"" = @41, ""FileTypes_AllowContentTypes"" = @42, ""FileTypes_AllowFileExtensions"" = @43, ""FileTypes_ProhibitContentTypes"" = @44, ""FileTypes_ProhibitFileExtensions"" = @45, ""FileTypes_Defined"" = @46, ""AllowJobNumbers"" = @47, ""UseNewSrCreate"" = @48, ""LotoSrCategories"" = @49, ""AutodeskClientId"" = @50, ""MicrosoftClientId"" = @51, ""MicrosoftTenant"" = @52 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""AllowSrDescription"", ""RequireTaskStatusReason"", ""AllowGeolocation"", ""FeedbackSetting_Email"", ""FeedbackSetting_JiraUrl"", ""FeedbackSetting_JiraConsumerKey"", ""FeedbackSetting_JiraConsumerSecret"", ""FeedbackSetting_JiraAccessToken"", ""FeedbackSetting_JiraTokenSecret"", ""FeedbackSetting_JiraProject"", ""FeedbackSetting_JiraTicketType"", ""FeedbackSetting_JiraTicketPriority"", ""FeedbackSetting_JiraFeedbackEnabled"", ""FeedbackSetting_Defined"", ""PreloadServerUrl"", ""ShowPerCategoryCaseScreens"", ""AssetModelLifetimeUsefulHours"", ""AssetModelLifetimeServiceHours"", ""AssetSetting_EnforceEavValidationOnContractAdd"", ""AssetSetting_EnforceEavValidationOnCreate"", ""AssetSetting_EnforceEavValidationOnEdit"", ""AssetSetting_EnforceEavValidationOnStateChange"", ""DeviceSetting_EnforceEavValidationOnContractAdd"", ""DeviceSetting_EnforceEavValidationOnCreate"", ""DeviceSetting_EnforceEavValidationOnEdit"", ""DeviceSetting_EnforceEavValidationOnStateChange"", ""RulesOfBehaviorSetting_ExpirationInMonths"", ""RulesOfBehaviorSetting_Enabled"", ""FouoSetting_Color"", ""FouoSetting_Enabled"", ""FouoSetting_Text"", ""FouoSetting_BackgroundColor"", ""FouoSetting_PrintoutFooterText"", ""FouoSetting_DownloadWarning"", ""FouoSetting_PrintBeforeAfterDataRows"", ""FouoSetting_AppendFilenamePrefix"", ""FouoSetting_AppendFilenameSuffix"", ""FouoSetting_WatermarkInApp"", ""FouoSetting_WatermarkOnExport"", ""FileTypes_AllowContentTypes"", ""FileTypes_AllowFileExtensions"", ""FileTypes_ProhibitContentTypes"", ""FileTypes_ProhibitFileExtensions"", ""FileTypes_Defined"", ""AllowJobNumbers"", ""UseNewSrCreate"", ""LotoSrCategories"", ""AutodeskClientId"", ""MicrosoftClientId"", ""MicrosoftTenant"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52)";
            // The same builder as the insert, so BindParameters can fill either command through
            // the same indexes.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // @0 is the local row key written to Id and the only parameter used in the update's
            // WHERE; it is a non-nullable Int64.
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            param0.IsNullable = false;
            cmd.Parameters.Add(param0);

            // @1 carries the model's own Id into SyncId; it is an Int64 like @0 but nullable.
            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;
            cmd.Parameters.Add(param1);

            // @2, SyncStatus, is an Int32; its value comes from BindSyncStatus, which receives the
            // whole model rather than a single property.
            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;
            cmd.Parameters.Add(param2);

            // @3 to @5 are the three top-level flags, bound straight from bool properties on the
            // model, hence non-nullable.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Boolean;
            param3.IsNullable = false;
            cmd.Parameters.Add(param3);

            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Boolean;
            param4.IsNullable = false;
            cmd.Parameters.Add(param4);

            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Boolean;
            param5.IsNullable = false;
            cmd.Parameters.Add(param5);

            // @6 to @14 are the FeedbackSetting text columns. All are nullable because each is
            // read through entity.FeedbackSetting?, which yields null when the nested object is
            // absent.
            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);

            var param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);

            var param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);

            var param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);

            var param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.IsNullable = true;
            cmd.Parameters.Add(param10);

            var param11 = cmd.CreateParameter();
            param11.ParameterName = "@11";
            param11.Direction = ParameterDirection.Input;
            param11.IsNullable = true;
            cmd.Parameters.Add(param11);

            var param12 = cmd.CreateParameter();
            param12.ParameterName = "@12";
            param12.Direction = ParameterDirection.Input;
            param12.IsNullable = true;
            cmd.Parameters.Add(param12);

            var param13 = cmd.CreateParameter();
            param13.ParameterName = "@13";
            param13.Direction = ParameterDirection.Input;
            param13.IsNullable = true;
            cmd.Parameters.Add(param13);

            var param14 = cmd.CreateParameter();
            param14.ParameterName = "@14";
            param14.Direction = ParameterDirection.Input;
            param14.IsNullable = true;
            cmd.Parameters.Add(param14);

            // @15 is a nullable Boolean for the same reason: the nested flag becomes null whenever
            // FeedbackSetting is null.
            var param15 = cmd.CreateParameter();
            param15.ParameterName = "@15";
            param15.Direction = ParameterDirection.Input;
            param15.DbType = DbType.Boolean;
            param15.IsNullable = true;
            cmd.Parameters.Add(param15);

            // @16, FeedbackSetting_Defined, is only ever bound to true or null, never false;
            // BindParameters shows why.
            var param16 = cmd.CreateParameter();
            param16.ParameterName = "@16";
            param16.Direction = ParameterDirection.Input;
            param16.DbType = DbType.Boolean;
            param16.IsNullable = true;
            cmd.Parameters.Add(param16);

            // @17 holds PreloadServerUrl as returned by the URL policy call in BindParameters, not
            // the raw model value.
            var param17 = cmd.CreateParameter();
            param17.ParameterName = "@17";
            param17.Direction = ParameterDirection.Input;
            param17.IsNullable = true;
            cmd.Parameters.Add(param17);

            // @18 maps a plain bool property on the model, so it is marked non-nullable.
            var param18 = cmd.CreateParameter();
            param18.ParameterName = "@18";
            param18.Direction = ParameterDirection.Input;
            param18.DbType = DbType.Boolean;
            param18.IsNullable = false;
            cmd.Parameters.Add(param18);

            // @19 and @20 are nullable Int32 hour counts bound from int? properties, so a missing
            // count is written as null.
            var param19 = cmd.CreateParameter();
            param19.ParameterName = "@19";
            param19.Direction = ParameterDirection.Input;
            param19.DbType = DbType.Int32;
            param19.IsNullable = true;
            cmd.Parameters.Add(param19);

            var param20 = cmd.CreateParameter();
            param20.ParameterName = "@20";
            param20.Direction = ParameterDirection.Input;
            param20.DbType = DbType.Int32;
            param20.IsNullable = true;
            cmd.Parameters.Add(param20);

            // @21 to @28 are the eight EnforceEavValidation flags: four from AssetSetting and four
            // from DeviceSetting. All are nullable because either nested object may be missing,
            // and then all four of its columns are null.
            var param21 = cmd.CreateParameter();
            param21.ParameterName = "@21";
            param21.Direction = ParameterDirection.Input;
            param21.DbType = DbType.Boolean;
            param21.IsNullable = true;
            cmd.Parameters.Add(param21);

            var param22 = cmd.CreateParameter();
            param22.ParameterName = "@22";
            param22.Direction = ParameterDirection.Input;
            param22.DbType = DbType.Boolean;
            param22.IsNullable = true;
            cmd.Parameters.Add(param22);

            var param23 = cmd.CreateParameter();
            param23.ParameterName = "@23";
            param23.Direction = ParameterDirection.Input;
            param23.DbType = DbType.Boolean;
            param23.IsNullable = true;
            cmd.Parameters.Add(param23);

            var param24 = cmd.CreateParameter();
            param24.ParameterName = "@24";
            param24.Direction = ParameterDirection.Input;
            param24.DbType = DbType.Boolean;
            param24.IsNullable = true;
            cmd.Parameters.Add(param24);

            var param25 = cmd.CreateParameter();
            param25.ParameterName = "@25";
            param25.Direction = ParameterDirection.Input;
            param25.DbType = DbType.Boolean;
            param25.IsNullable = true;
            cmd.Parameters.Add(param25);

            var param26 = cmd.CreateParameter();
            param26.ParameterName = "@26";
            param26.Direction = ParameterDirection.Input;
            param26.DbType = DbType.Boolean;
            param26.IsNullable = true;
            cmd.Parameters.Add(param26);

            var param27 = cmd.CreateParameter();
            param27.ParameterName = "@27";
            param27.Direction = ParameterDirection.Input;
            param27.DbType = DbType.Boolean;
            param27.IsNullable = true;
            cmd.Parameters.Add(param27);

            var param28 = cmd.CreateParameter();
            param28.ParameterName = "@28";
            param28.Direction = ParameterDirection.Input;
            param28.DbType = DbType.Boolean;
            param28.IsNullable = true;
            cmd.Parameters.Add(param28);

            // @29 and @30 come from the RulesOfBehavior object: @29 is an Int32 month count and
            // @30 a Boolean.
            var param29 = cmd.CreateParameter();
            param29.ParameterName = "@29";
            param29.Direction = ParameterDirection.Input;
            param29.DbType = DbType.Int32;
            param29.IsNullable = true;
            cmd.Parameters.Add(param29);

            var param30 = cmd.CreateParameter();
            param30.ParameterName = "@30";
            param30.Direction = ParameterDirection.Input;
            param30.DbType = DbType.Boolean;
            param30.IsNullable = false;
            cmd.Parameters.Add(param30);

            // @31 to @41 form the Fouo block. Its text columns (@31 and @33 to @36) leave DbType
            // unset, while its flags (@32 and @37 to @41) are Boolean.
            var param31 = cmd.CreateParameter();
            param31.ParameterName = "@31";
            param31.Direction = ParameterDirection.Input;
            param31.IsNullable = true;
            cmd.Parameters.Add(param31);

            var param32 = cmd.CreateParameter();
            param32.ParameterName = "@32";
            param32.Direction = ParameterDirection.Input;
            param32.DbType = DbType.Boolean;
            param32.IsNullable = false;
            cmd.Parameters.Add(param32);

            var param33 = cmd.CreateParameter();
            param33.ParameterName = "@33";
            param33.Direction = ParameterDirection.Input;
            param33.IsNullable = true;
            cmd.Parameters.Add(param33);

            var param34 = cmd.CreateParameter();
            param34.ParameterName = "@34";
            param34.Direction = ParameterDirection.Input;
            param34.IsNullable = true;
            cmd.Parameters.Add(param34);

            var param35 = cmd.CreateParameter();
            param35.ParameterName = "@35";
            param35.Direction = ParameterDirection.Input;
            param35.IsNullable = true;
            cmd.Parameters.Add(param35);

            var param36 = cmd.CreateParameter();
            param36.ParameterName = "@36";
            param36.Direction = ParameterDirection.Input;
            param36.IsNullable = true;
            cmd.Parameters.Add(param36);

            // @37 to @41 are the five remaining Fouo flags, all marked non-nullable like @32.
            var param37 = cmd.CreateParameter();
            param37.ParameterName = "@37";
            param37.Direction = ParameterDirection.Input;
            param37.DbType = DbType.Boolean;
            param37.IsNullable = false;
            cmd.Parameters.Add(param37);

            var param38 = cmd.CreateParameter();
            param38.ParameterName = "@38";
            param38.Direction = ParameterDirection.Input;
            param38.DbType = DbType.Boolean;
            param38.IsNullable = false;
            cmd.Parameters.Add(param38);

            var param39 = cmd.CreateParameter();
            param39.ParameterName = "@39";
            param39.Direction = ParameterDirection.Input;
            param39.DbType = DbType.Boolean;
            param39.IsNullable = false;
            cmd.Parameters.Add(param39);

            var param40 = cmd.CreateParameter();
            param40.ParameterName = "@40";
            param40.Direction = ParameterDirection.Input;
            param40.DbType = DbType.Boolean;
            param40.IsNullable = false;
            cmd.Parameters.Add(param40);

            var param41 = cmd.CreateParameter();
            param41.ParameterName = "@41";
            param41.Direction = ParameterDirection.Input;
            param41.DbType = DbType.Boolean;
            param41.IsNullable = false;
            cmd.Parameters.Add(param41);

            // @42 to @45 are the four FileType list columns, stored as text. They are null when
            // entity.FileType is null.
            var param42 = cmd.CreateParameter();
            param42.ParameterName = "@42";
            param42.Direction = ParameterDirection.Input;
            param42.IsNullable = true;
            cmd.Parameters.Add(param42);

            var param43 = cmd.CreateParameter();
            param43.ParameterName = "@43";
            param43.Direction = ParameterDirection.Input;
            param43.IsNullable = true;
            cmd.Parameters.Add(param43);

            var param44 = cmd.CreateParameter();
            param44.ParameterName = "@44";
            param44.Direction = ParameterDirection.Input;
            param44.IsNullable = true;
            cmd.Parameters.Add(param44);

            var param45 = cmd.CreateParameter();
            param45.ParameterName = "@45";
            param45.Direction = ParameterDirection.Input;
            param45.IsNullable = true;
            cmd.Parameters.Add(param45);

            // @46, FileTypes_Defined, mirrors @16: it is true when the FileType object was present
            // and null otherwise.
            var param46 = cmd.CreateParameter();
            param46.ParameterName = "@46";
            param46.Direction = ParameterDirection.Input;
            param46.DbType = DbType.Boolean;
            param46.IsNullable = true;
            cmd.Parameters.Add(param46);

            // @47 and @48 are top-level bool flags, marked non-nullable.
            var param47 = cmd.CreateParameter();
            param47.ParameterName = "@47";
            param47.Direction = ParameterDirection.Input;
            param47.DbType = DbType.Boolean;
            param47.IsNullable = false;
            cmd.Parameters.Add(param47);

            var param48 = cmd.CreateParameter();
            param48.ParameterName = "@48";
            param48.Direction = ParameterDirection.Input;
            param48.DbType = DbType.Boolean;
            param48.IsNullable = false;
            cmd.Parameters.Add(param48);

            // @49 to @52 are the last four top-level text values, which BindParameters passes on
            // without change.
            var param49 = cmd.CreateParameter();
            param49.ParameterName = "@49";
            param49.Direction = ParameterDirection.Input;
            param49.IsNullable = true;
            cmd.Parameters.Add(param49);

            var param50 = cmd.CreateParameter();
            param50.ParameterName = "@50";
            param50.Direction = ParameterDirection.Input;
            param50.IsNullable = true;
            cmd.Parameters.Add(param50);

            var param51 = cmd.CreateParameter();
            param51.ParameterName = "@51";
            param51.Direction = ParameterDirection.Input;
            param51.IsNullable = true;
            cmd.Parameters.Add(param51);

            // @52 must stay the last Add call so that its index, 52, lines up with
            // cmd.Parameters[52] in BindParameters.
            var param52 = cmd.CreateParameter();
            param52.ParameterName = "@52";
            param52.Direction = ParameterDirection.Input;
            param52.IsNullable = true;
            cmd.Parameters.Add(param52);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // For a model of any other type, no parameter is bound by this call and the method
            // returns without error.
            if (model is InstanceSetting_MDTO entity)
            {
                // BindId and BindSyncId each take a single id value, while BindSyncStatus takes
                // the whole model.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], entity.Id);
                BindSyncStatus(cmd.Parameters[2], entity);
                // Each BindValue call receives the parameter, the column name, the declared CLR
                // type and the value. For top-level properties, nameof gives a string identical to
                // the column name.
                BindValue(cmd.Parameters[3], nameof(entity.AllowSrDescription), typeof(bool), entity.AllowSrDescription);
                BindValue(cmd.Parameters[4], nameof(entity.RequireTaskStatusReason), typeof(bool), entity.RequireTaskStatusReason);
                BindValue(cmd.Parameters[5], nameof(entity.AllowGeolocation), typeof(bool), entity.AllowGeolocation);
                // Nested FeedbackSetting fields use written-out names because each column carries
                // a FeedbackSetting_ prefix that nameof on the property cannot produce.
                BindValue(cmd.Parameters[6], "FeedbackSetting_Email", typeof(string), entity.FeedbackSetting?.Email);
                BindValue(cmd.Parameters[7], "FeedbackSetting_JiraUrl", typeof(string), entity.FeedbackSetting?.JiraUrl);
                BindValue(cmd.Parameters[8], "FeedbackSetting_JiraConsumerKey", typeof(string), entity.FeedbackSetting?.JiraConsumerKey);
                BindValue(cmd.Parameters[9], "FeedbackSetting_JiraConsumerSecret", typeof(string), entity.FeedbackSetting?.JiraConsumerSecret);
                BindValue(cmd.Parameters[10], "FeedbackSetting_JiraAccessToken", typeof(string), entity.FeedbackSetting?.JiraAccessToken);
                BindValue(cmd.Parameters[11], "FeedbackSetting_JiraTokenSecret", typeof(string), entity.FeedbackSetting?.JiraTokenSecret);
                BindValue(cmd.Parameters[12], "FeedbackSetting_JiraProject", typeof(string), entity.FeedbackSetting?.JiraProject);
                BindValue(cmd.Parameters[13], "FeedbackSetting_JiraTicketType", typeof(string), entity.FeedbackSetting?.JiraTicketType);
                BindValue(cmd.Parameters[14], "FeedbackSetting_JiraTicketPriority", typeof(string), entity.FeedbackSetting?.JiraTicketPriority);
                BindValue(cmd.Parameters[15], "FeedbackSetting_JiraFeedbackEnabled", typeof(bool?), entity.FeedbackSetting?.JiraFeedbackEnabled);
                // The Defined flag records whether the nested object existed at all. Example: if
                // FeedbackSetting is null, @6 to @16 are all null. If FeedbackSetting is present
                // with every field null, @6 to @15 are still null but @16 is true, so the row
                // keeps the two cases apart.
                BindValue(cmd.Parameters[16], "FeedbackSetting_Defined", typeof(bool?), entity.FeedbackSetting != null ? true : null);
                // Only the policy call's result is bound, so the incoming PreloadServerUrl itself
                // never reaches @17.
                BindValue(cmd.Parameters[17], nameof(entity.PreloadServerUrl), typeof(string), TrustedServerUriPolicy.GetValidatedPreloadServerUrlOrNull(entity.PreloadServerUrl));
                BindValue(cmd.Parameters[18], nameof(entity.ShowPerCategoryCaseScreens), typeof(bool), entity.ShowPerCategoryCaseScreens);
                BindValue(cmd.Parameters[19], nameof(entity.AssetModelLifetimeUsefulHours), typeof(int?), entity.AssetModelLifetimeUsefulHours);
                BindValue(cmd.Parameters[20], nameof(entity.AssetModelLifetimeServiceHours), typeof(int?), entity.AssetModelLifetimeServiceHours);
                // AssetSetting and DeviceSetting have no Defined column. For them, an absent
                // object and an object whose flags are all null produce the same row.
                BindValue(cmd.Parameters[21], "AssetSetting_EnforceEavValidationOnContractAdd", typeof(bool?), entity.AssetSetting?.EnforceEavValidationOnContractAdd);
                BindValue(cmd.Parameters[22], "AssetSetting_EnforceEavValidationOnCreate", typeof(bool?), entity.AssetSetting?.EnforceEavValidationOnCreate);
                BindValue(cmd.Parameters[23], "AssetSetting_EnforceEavValidationOnEdit", typeof(bool?), entity.AssetSetting?.EnforceEavValidationOnEdit);
                BindValue(cmd.Parameters[24], "AssetSetting_EnforceEavValidationOnStateChange", typeof(bool?), entity.AssetSetting?.EnforceEavValidationOnStateChange);
                BindValue(cmd.Parameters[25], "DeviceSetting_EnforceEavValidationOnContractAdd", typeof(bool?), entity.DeviceSetting?.EnforceEavValidationOnContractAdd);
                BindValue(cmd.Parameters[26], "DeviceSetting_EnforceEavValidationOnCreate", typeof(bool?), entity.DeviceSetting?.EnforceEavValidationOnCreate);
                BindValue(cmd.Parameters[27], "DeviceSetting_EnforceEavValidationOnEdit", typeof(bool?), entity.DeviceSetting?.EnforceEavValidationOnEdit);
                BindValue(cmd.Parameters[28], "DeviceSetting_EnforceEavValidationOnStateChange", typeof(bool?), entity.DeviceSetting?.EnforceEavValidationOnStateChange);
                // The column prefix is RulesOfBehaviorSetting_ while the model property is
                // RulesOfBehavior, so a rename on either side means updating these two strings by
                // hand.
                BindValue(cmd.Parameters[29], "RulesOfBehaviorSetting_ExpirationInMonths", typeof(int), entity.RulesOfBehavior?.ExpirationInMonths);
                BindValue(cmd.Parameters[30], "RulesOfBehaviorSetting_Enabled", typeof(bool), entity.RulesOfBehavior?.Enabled);
                // Fouo columns use the FouoSetting_ prefix against the Fouo property. As with the
                // other nested groups, a null Fouo turns @31 to @41 into nulls.
                BindValue(cmd.Parameters[31], "FouoSetting_Color", typeof(string), entity.Fouo?.Color);
                BindValue(cmd.Parameters[32], "FouoSetting_Enabled", typeof(bool), entity.Fouo?.Enabled);
                BindValue(cmd.Parameters[33], "FouoSetting_Text", typeof(string), entity.Fouo?.Text);
                BindValue(cmd.Parameters[34], "FouoSetting_BackgroundColor", typeof(string), entity.Fouo?.BackgroundColor);
                BindValue(cmd.Parameters[35], "FouoSetting_PrintoutFooterText", typeof(string), entity.Fouo?.PrintoutFooterText);
                BindValue(cmd.Parameters[36], "FouoSetting_DownloadWarning", typeof(string), entity.Fouo?.DownloadWarning);
                BindValue(cmd.Parameters[37], "FouoSetting_PrintBeforeAfterDataRows", typeof(bool), entity.Fouo?.PrintBeforeAfterDataRows);
                BindValue(cmd.Parameters[38], "FouoSetting_AppendFilenamePrefix", typeof(bool), entity.Fouo?.AppendFilenamePrefix);
                BindValue(cmd.Parameters[39], "FouoSetting_AppendFilenameSuffix", typeof(bool), entity.Fouo?.AppendFilenameSuffix);
                BindValue(cmd.Parameters[40], "FouoSetting_WatermarkInApp", typeof(bool), entity.Fouo?.WatermarkInApp);
                BindValue(cmd.Parameters[41], "FouoSetting_WatermarkOnExport", typeof(bool), entity.Fouo?.WatermarkOnExport);
                // The FileType property maps to columns prefixed FileTypes_, in the plural.
                BindValue(cmd.Parameters[42], "FileTypes_AllowContentTypes", typeof(string), entity.FileType?.AllowContentTypes);
                BindValue(cmd.Parameters[43], "FileTypes_AllowFileExtensions", typeof(string), entity.FileType?.AllowFileExtensions);
                BindValue(cmd.Parameters[44], "FileTypes_ProhibitContentTypes", typeof(string), entity.FileType?.ProhibitContentTypes);
                BindValue(cmd.Parameters[45], "FileTypes_ProhibitFileExtensions", typeof(string), entity.FileType?.ProhibitFileExtensions);
                // The same true-or-null Defined pattern as @16, based on whether FileType is null.
                BindValue(cmd.Parameters[46], "FileTypes_Defined", typeof(bool?), entity.FileType != null ? true : null);
                BindValue(cmd.Parameters[47], nameof(entity.AllowJobNumbers), typeof(bool), entity.AllowJobNumbers);
                // The column name is written out because the property is spelled UseNewSRCreate,
                // with different capitals, so nameof would not match the column.
                BindValue(cmd.Parameters[48], "UseNewSrCreate", typeof(bool), entity.UseNewSRCreate);
                // The remaining top-level strings go to BindValue without change, with nameof
                // supplying names that match their columns exactly.
                BindValue(cmd.Parameters[49], nameof(entity.LotoSrCategories), typeof(string), entity.LotoSrCategories);
                BindValue(cmd.Parameters[50], nameof(entity.AutodeskClientId), typeof(string), entity.AutodeskClientId);
                BindValue(cmd.Parameters[51], nameof(entity.MicrosoftClientId), typeof(string), entity.MicrosoftClientId);
                // Index 52 is the final slot and matches the last of the 53 Add calls; binding any
                // further value would need a new parameter and new SQL columns first.
                BindValue(cmd.Parameters[52], nameof(entity.MicrosoftTenant), typeof(string), entity.MicrosoftTenant);
            }
        }
    }
}
