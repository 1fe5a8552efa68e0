/*
 * Writes imported Contract records into the local SQLite Contract table as one handler of the
 * sync-id import framework. The base class is given the table name and the accepted DTO type. It
 * asks this class for an insert command and an update command, and both are built over one shared
 * set of 41 positional parameters. BindParameters fills those parameters from a Contract_DTO: the
 * local row id, plain values, foreign keys resolved through the model set and id maps, and the
 * sync id and status. When a write fails on the Contract.Number constraint,
 * HandleConstraintViolation clears that number from the rows that already hold it.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ContractImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Registers the handler under the table name "Contract" and accepts only Contract_DTO
        /// instances.
        /// </summary>
        internal ContractImportHandler() : base("Contract", [typeof(Contract_DTO)])
        {
        }

        /// <summary>
        /// The INSERT has no conflict clause, so a duplicate Number makes SQLite raise an error
        /// instead of silently replacing a row; HandleConstraintViolation handles that error for
        /// the Contract.Number constraint.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Column order matches parameter order @0 to @40. Adding or moving a column means
            // changing this list, the UPDATE text, CreateCommandParameters and BindParameters
            // together, or values land in the wrong columns.
            cmd.CommandText = "INSERT INTO Contract (\"Id\", \"AllowBilling\", \"CalendarId\", \"ContractingAgentId\", \"ContractorId\", \"Created\", \"CreatedById\", \"CustomerId\", \"DefaultCategoryId\", \"DefaultJobNumberId\", \"Description\", \"DisableAllNotifications\", \"Disabled\", \"EditingGracePeriod\", \"EndDate\", \"InvoiceStateMachineId\", \"LastModified\", \"LimitActivityAssignees\", \"ManagerId\", \"Name\", \"Number\", \"PastDueInterval\", \"PastDueNearDueTime\", \"PastDueStartTime\", \"SrExternalNumber\", \"StartDate\", \"Status\", \"Template\", \"TrackBillableLabor\", \"TrackMaterialUsage\", \"TrackMiscellaneousExpenses\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"IncludeWorkProgressReport\", \"RequestableAccess\", \"AllowNonCustomerJobNumbers\", \"SrTaskRuleGenerations\", \"CalculateTaskSchedule\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Builds an UPDATE that writes every column except Id, and only when at least one stored
        /// value differs from the incoming one.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS subquery has no FROM, so its first SELECT reads the row being updated.
            // EXCEPT removes that row when it equals the parameter row, and SQLite treats NULLs as
            // equal in compound selects. For example, if only Name changed, one row survives the
            // EXCEPT, EXISTS is true and all 40 columns are written. If nothing changed, the
            // subquery is empty and zero rows are affected.
            cmd.CommandText = "UPDATE Contract SET \"AllowBilling\" = @1, \"CalendarId\" = @2, \"ContractingAgentId\" = @3, \"ContractorId\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"CustomerId\" = @7, \"DefaultCategoryId\" = @8, \"DefaultJobNumberId\" = @9, \"Description\" = @10, \"DisableAllNotifications\" = @11, \"Disabled\" = @12, \"EditingGracePeriod\" = @13, \"EndDate\" = @14, \"InvoiceStateMachineId\" = @15, \"LastModified\" = @16, \"LimitActivityAssignees\" = @17, \"ManagerId\" = @18, \"Name\" = @19, \"Number\" = @20, \"PastDueInterval\" = @21, \"PastDueNearDueTime\" = @22, \"PastDueStartTime\" = @23, \"SrExternalNumber\" = @24, \"StartDate\" = @25, \"Status\" = @26, \"Template\" = @27, \"TrackBillableLabor\" = @28, \"TrackMaterialUsage\" = @29, \"TrackMiscellaneousExpenses\" = @30, \"Updated\" = @31, \"UpdatedById\" = @32, \"Uuid\" = @33, \"SyncId\" = @34, \"SyncStatus\" = @35, \"IncludeWorkProgressReport\" = @36, \"RequestableAccess\" = @37, \"AllowNonCustomerJobNumbers\" = @38, \"SrTaskRuleGenerations\" = @39, \"CalculateTaskSchedule\" = @40 WHERE Id = @0 AND EXISTS (SELECT \"AllowBilling\", \"CalendarId\", \"ContractingAgentId\", \"ContractorId\", \"Created\", \"CreatedById\", \"CustomerId\", \"DefaultCategoryId\", \"DefaultJobNumberId\", \"Description\", \"DisableAllNotifications\", \"Disabled\", \"EditingGracePeriod\", \"EndDate\", \"InvoiceStateMachineId\", \"LastModified\", \"LimitActivityAssignees\", \"ManagerId\", \"Name\", \"Number\", \"PastDueInterval\", \"PastDueNearDueTime\", \"PastDueStartTime\", \"SrExternalNumber\", \"StartDate\", \"Status\", \"Template\", \"TrackBillableLabor\", \"TrackMaterialUsage\", \"TrackMiscellaneousExpenses\", \"Updated\", \"UpdatedById\", \"Uuid\", \"SyncId\", \"SyncStatus\", \"IncludeWorkProgressReport\", \"RequestableAccess\", \"AllowNonCustomerJobNumbers\", \"SrTaskRuleGenerations\", \"CalculateTaskSchedule\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40)";
            // Reuses the insert's parameter layout, so one BindParameters implementation fills
            // either command. @0 appears only in the WHERE clause here.
            CreateCommandParameters(cmd);
            return cmd;
        }

        static private void CreateCommandParameters(DbCommand cmd)
        {
            // @0 is the local row id supplied by the caller, not the record's own Id, which goes
            // to @34.
            DbParameter param = cmd.CreateParameter();
            param.ParameterName = "@0";
            param.Direction = ParameterDirection.Input;
            param.DbType = DbType.Int64;
            param.IsNullable = false;
            cmd.Parameters.Add(param);
            DbParameter param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Boolean;
            param1.IsNullable = false;
            cmd.Parameters.Add(param1);
            // @2 to @4 and the other Int64 nullable parameters hold foreign keys, which stay null
            // when the referenced object is absent.
            DbParameter param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int64;
            param2.IsNullable = true;
            cmd.Parameters.Add(param2);
            DbParameter param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
            DbParameter param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            param4.DbType = DbType.Int64;
            param4.IsNullable = true;
            cmd.Parameters.Add(param4);
            // @5 Created and the other DateTime parameters are nullable because the DTO properties
            // are bound as DateTime?.
            DbParameter param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.DateTime;
            param5.IsNullable = true;
            cmd.Parameters.Add(param5);
            DbParameter param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.Int64;
            param6.IsNullable = true;
            cmd.Parameters.Add(param6);
            DbParameter param7 = cmd.CreateParameter();
            param7.ParameterName = "@7";
            param7.Direction = ParameterDirection.Input;
            param7.DbType = DbType.Int64;
            param7.IsNullable = true;
            cmd.Parameters.Add(param7);
            DbParameter param8 = cmd.CreateParameter();
            param8.ParameterName = "@8";
            param8.Direction = ParameterDirection.Input;
            param8.DbType = DbType.Int64;
            param8.IsNullable = true;
            cmd.Parameters.Add(param8);
            DbParameter param9 = cmd.CreateParameter();
            param9.ParameterName = "@9";
            param9.Direction = ParameterDirection.Input;
            param9.DbType = DbType.Int64;
            param9.IsNullable = true;
            cmd.Parameters.Add(param9);
            // @10 Description has no DbType set. This applies to every string and enum column
            // (@10, @19, @20, @24, @26, @33), so the provider works from the bound value.
            DbParameter param10 = cmd.CreateParameter();
            param10.ParameterName = "@10";
            param10.Direction = ParameterDirection.Input;
            param10.IsNullable = true;
            cmd.Parameters.Add(param10);
            DbParameter param11 = cmd.CreateParameter();
            param11.ParameterName = "@11";
            param11.Direction = ParameterDirection.Input;
            param11.DbType = DbType.Boolean;
            param11.IsNullable = false;
            cmd.Parameters.Add(param11);
            DbParameter param12 = cmd.CreateParameter();
            param12.ParameterName = "@12";
            param12.Direction = ParameterDirection.Input;
            param12.DbType = DbType.Boolean;
            param12.IsNullable = false;
            cmd.Parameters.Add(param12);
            // @13 EditingGracePeriod is Int32 and nullable, matching the int? it is bound from;
            // @21 to @23 follow the same pattern.
            DbParameter param13 = cmd.CreateParameter();
            param13.ParameterName = "@13";
            param13.Direction = ParameterDirection.Input;
            param13.DbType = DbType.Int32;
            param13.IsNullable = true;
            cmd.Parameters.Add(param13);
            DbParameter param14 = cmd.CreateParameter();
            param14.ParameterName = "@14";
            param14.Direction = ParameterDirection.Input;
            param14.DbType = DbType.DateTime;
            param14.IsNullable = true;
            cmd.Parameters.Add(param14);
            DbParameter param15 = cmd.CreateParameter();
            param15.ParameterName = "@15";
            param15.Direction = ParameterDirection.Input;
            param15.DbType = DbType.Int64;
            param15.IsNullable = true;
            cmd.Parameters.Add(param15);
            DbParameter param16 = cmd.CreateParameter();
            param16.ParameterName = "@16";
            param16.Direction = ParameterDirection.Input;
            param16.DbType = DbType.DateTime;
            param16.IsNullable = true;
            cmd.Parameters.Add(param16);
            DbParameter param17 = cmd.CreateParameter();
            param17.ParameterName = "@17";
            param17.Direction = ParameterDirection.Input;
            param17.DbType = DbType.Boolean;
            param17.IsNullable = false;
            cmd.Parameters.Add(param17);
            DbParameter param18 = cmd.CreateParameter();
            param18.ParameterName = "@18";
            param18.Direction = ParameterDirection.Input;
            param18.DbType = DbType.Int64;
            param18.IsNullable = true;
            cmd.Parameters.Add(param18);
            DbParameter param19 = cmd.CreateParameter();
            param19.ParameterName = "@19";
            param19.Direction = ParameterDirection.Input;
            param19.IsNullable = true;
            cmd.Parameters.Add(param19);
            // @20 Number is the column whose uniqueness violation is handled in
            // HandleConstraintViolation.
            DbParameter param20 = cmd.CreateParameter();
            param20.ParameterName = "@20";
            param20.Direction = ParameterDirection.Input;
            param20.IsNullable = true;
            cmd.Parameters.Add(param20);
            DbParameter param21 = cmd.CreateParameter();
            param21.ParameterName = "@21";
            param21.Direction = ParameterDirection.Input;
            param21.DbType = DbType.Int32;
            param21.IsNullable = true;
            cmd.Parameters.Add(param21);
            DbParameter param22 = cmd.CreateParameter();
            param22.ParameterName = "@22";
            param22.Direction = ParameterDirection.Input;
            param22.DbType = DbType.Int32;
            param22.IsNullable = true;
            cmd.Parameters.Add(param22);
            DbParameter param23 = cmd.CreateParameter();
            param23.ParameterName = "@23";
            param23.Direction = ParameterDirection.Input;
            param23.DbType = DbType.Int32;
            param23.IsNullable = true;
            cmd.Parameters.Add(param23);
            // @24 and @26 carry the nullable enums SRExternalNumber? and ContractStatus?.
            DbParameter param24 = cmd.CreateParameter();
            param24.ParameterName = "@24";
            param24.Direction = ParameterDirection.Input;
            param24.IsNullable = true;
            cmd.Parameters.Add(param24);
            DbParameter param25 = cmd.CreateParameter();
            param25.ParameterName = "@25";
            param25.Direction = ParameterDirection.Input;
            param25.DbType = DbType.DateTime;
            param25.IsNullable = true;
            cmd.Parameters.Add(param25);
            DbParameter param26 = cmd.CreateParameter();
            param26.ParameterName = "@26";
            param26.Direction = ParameterDirection.Input;
            param26.IsNullable = true;
            cmd.Parameters.Add(param26);
            DbParameter param27 = cmd.CreateParameter();
            param27.ParameterName = "@27";
            param27.Direction = ParameterDirection.Input;
            param27.DbType = DbType.Boolean;
            param27.IsNullable = false;
            cmd.Parameters.Add(param27);
            DbParameter param28 = cmd.CreateParameter();
            param28.ParameterName = "@28";
            param28.Direction = ParameterDirection.Input;
            param28.DbType = DbType.Boolean;
            param28.IsNullable = false;
            cmd.Parameters.Add(param28);
            DbParameter param29 = cmd.CreateParameter();
            param29.ParameterName = "@29";
            param29.Direction = ParameterDirection.Input;
            param29.DbType = DbType.Boolean;
            param29.IsNullable = false;
            cmd.Parameters.Add(param29);
            DbParameter param30 = cmd.CreateParameter();
            param30.ParameterName = "@30";
            param30.Direction = ParameterDirection.Input;
            param30.DbType = DbType.Boolean;
            param30.IsNullable = false;
            cmd.Parameters.Add(param30);
            DbParameter param31 = cmd.CreateParameter();
            param31.ParameterName = "@31";
            param31.Direction = ParameterDirection.Input;
            param31.DbType = DbType.DateTime;
            param31.IsNullable = true;
            cmd.Parameters.Add(param31);
            DbParameter param32 = cmd.CreateParameter();
            param32.ParameterName = "@32";
            param32.Direction = ParameterDirection.Input;
            param32.DbType = DbType.Int64;
            param32.IsNullable = true;
            cmd.Parameters.Add(param32);
            DbParameter param33 = cmd.CreateParameter();
            param33.ParameterName = "@33";
            param33.Direction = ParameterDirection.Input;
            param33.IsNullable = true;
            cmd.Parameters.Add(param33);
            // @34 SyncId is nullable Int64 and receives the DTO's own Id through BindSyncId.
            DbParameter param34 = cmd.CreateParameter();
            param34.ParameterName = "@34";
            param34.Direction = ParameterDirection.Input;
            param34.DbType = DbType.Int64;
            param34.IsNullable = true;
            cmd.Parameters.Add(param34);
            // @35 SyncStatus is a non-nullable Int32 derived from the whole record.
            DbParameter param35 = cmd.CreateParameter();
            param35.ParameterName = "@35";
            param35.Direction = ParameterDirection.Input;
            param35.DbType = DbType.Int32;
            param35.IsNullable = false;
            cmd.Parameters.Add(param35);
            // @36 to @40 are the trailing bool columns, each non-nullable.
            DbParameter param36 = cmd.CreateParameter();
            param36.ParameterName = "@36";
            param36.Direction = ParameterDirection.Input;
            param36.DbType = DbType.Boolean;
            param36.IsNullable = false;
            cmd.Parameters.Add(param36);
            DbParameter param37 = cmd.CreateParameter();
            param37.ParameterName = "@37";
            param37.Direction = ParameterDirection.Input;
            param37.DbType = DbType.Boolean;
            param37.IsNullable = false;
            cmd.Parameters.Add(param37);
            DbParameter param38 = cmd.CreateParameter();
            param38.ParameterName = "@38";
            param38.Direction = ParameterDirection.Input;
            param38.DbType = DbType.Boolean;
            param38.IsNullable = false;
            cmd.Parameters.Add(param38);
            DbParameter param39 = cmd.CreateParameter();
            param39.ParameterName = "@39";
            param39.Direction = ParameterDirection.Input;
            param39.DbType = DbType.Boolean;
            param39.IsNullable = false;
            cmd.Parameters.Add(param39);
            DbParameter param40 = cmd.CreateParameter();
            param40.ParameterName = "@40";
            param40.Direction = ParameterDirection.Input;
            param40.DbType = DbType.Boolean;
            param40.IsNullable = false;
            cmd.Parameters.Add(param40);
        }

        /// <summary>
        /// Copies one DTO into a command built by either factory method. Each call overwrites every
        /// parameter value, so one prepared command can be reused across records.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only a Contract_DTO is bound; for any other model the parameters keep whatever
            // values they already held.
            if (model is Contract_DTO record)
            {
                // The local id comes from the caller, keeping it separate from the sync id bound
                // at index 34.
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "AllowBilling", typeof(bool), record.AllowBilling);
                // Each foreign key names its column and the referenced table, for example
                // WorkCalendar here and Organization for the agent, contractor and customer.
                // BindForeignKey turns the referenced object into a value using the model set and
                // id maps.
                BindForeignKey(cmd.Parameters[2], "CalendarId", "WorkCalendar", record.Calendar, modelSet, idSet);
                BindForeignKey(cmd.Parameters[3], "ContractingAgentId", "Organization", record.ContractingAgent, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "ContractorId", "Organization", record.Contractor, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), record.Created);
                BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", record.CreatedBy, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "CustomerId", "Organization", record.Customer, modelSet, idSet);
                BindForeignKey(cmd.Parameters[8], "DefaultCategoryId", "EntityCategory", record.DefaultCategory, modelSet, idSet);
                BindForeignKey(cmd.Parameters[9], "DefaultJobNumberId", "JobNumber", record.DefaultJobNumber, modelSet, idSet);
                BindValue(cmd.Parameters[10], "Description", typeof(string), record.Description);
                BindValue(cmd.Parameters[11], "DisableAllNotifications", typeof(bool), record.DisableAllNotifications);
                BindValue(cmd.Parameters[12], "Disabled", typeof(bool), record.Disabled);
                BindValue(cmd.Parameters[13], "EditingGracePeriod", typeof(int?), record.EditingGracePeriod);
                BindValue(cmd.Parameters[14], "EndDate", typeof(DateTime?), record.EndDate);
                BindForeignKey(cmd.Parameters[15], "InvoiceStateMachineId", "EntityStateMachine", record.InvoiceStateMachine, modelSet, idSet);
                BindValue(cmd.Parameters[16], "LastModified", typeof(DateTime?), record.LastModified);
                BindValue(cmd.Parameters[17], "LimitActivityAssignees", typeof(bool), record.LimitActivityAssignees);
                BindForeignKey(cmd.Parameters[18], "ManagerId", "Person", record.Manager, modelSet, idSet);
                BindValue(cmd.Parameters[19], "Name", typeof(string), record.Name);
                BindValue(cmd.Parameters[20], "Number", typeof(string), record.Number);
                BindValue(cmd.Parameters[21], "PastDueInterval", typeof(int?), record.PastDueInterval);
                BindValue(cmd.Parameters[22], "PastDueNearDueTime", typeof(int?), record.PastDueNearDueTime);
                BindValue(cmd.Parameters[23], "PastDueStartTime", typeof(int?), record.PastDueStartTime);
                // The enum is passed with its nullable type so the bind step knows the declared
                // type even when the value is null.
                BindValue(cmd.Parameters[24], "SrExternalNumber", typeof(SRExternalNumber?), record.SrExternalNumber);
                BindValue(cmd.Parameters[25], "StartDate", typeof(DateTime?), record.StartDate);
                BindValue(cmd.Parameters[26], "Status", typeof(ContractStatus?), record.Status);
                BindValue(cmd.Parameters[27], "Template", typeof(bool), record.Template);
                BindValue(cmd.Parameters[28], "TrackBillableLabor", typeof(bool), record.TrackBillableLabor);
                BindValue(cmd.Parameters[29], "TrackMaterialUsage", typeof(bool), record.TrackMaterialUsage);
                BindValue(cmd.Parameters[30], "TrackMiscellaneousExpenses", typeof(bool), record.TrackMiscellaneousExpenses);
                BindValue(cmd.Parameters[31], "Updated", typeof(DateTime?), record.Updated);
                BindForeignKey(cmd.Parameters[32], "UpdatedById", "Person", record.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[33], "Uuid", typeof(string), record.Uuid);
                // The DTO's Id is stored as SyncId, while the table's Id column holds the local
                // id.
                BindSyncId(cmd.Parameters[34], record.Id);
                // SyncStatus takes the whole record rather than a single property.
                BindSyncStatus(cmd.Parameters[35], record);
                BindValue(cmd.Parameters[36], "IncludeWorkProgressReport", typeof(bool), record.IncludeWorkProgressReport);
                BindValue(cmd.Parameters[37], "RequestableAccess", typeof(bool), record.RequestableAccess);
                BindValue(cmd.Parameters[38], "AllowNonCustomerJobNumbers", typeof(bool), record.AllowNonCustomerJobNumbers);
                BindValue(cmd.Parameters[39], "SrTaskRuleGenerations", typeof(bool), record.SrTaskRuleGenerations);
                BindValue(cmd.Parameters[40], "CalculateTaskSchedule", typeof(bool), record.CalculateTaskSchedule);
            }
        }

        /// <summary>
        /// Resolves a failed write on the Contract.Number constraint by freeing that number. It
        /// returns true when it acted and false for any other constraint.
        /// </summary>
        protected override async Task<bool> HandleConstraintViolation(SqliteException e, IClassCode record, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet, Func<DbCommand> dbCommandFactory, CancellationToken ct)
        {
            // The comparison is ordinal, and a null constraint name does not match, so that case
            // also returns false.
            if (!string.Equals(GetConstraintName(e), "Contract.Number"))
            {
                return false;
            }

            // A fresh command is created for this one statement and disposed below. It does not
            // reuse the insert or update command.
            DbCommand cmd = dbCommandFactory();

            try
            {
                // Sets Number to NULL on every existing row that holds the incoming number. For
                // example, if row 12 holds "C-7" and the import brings another contract numbered
                // "C-7", row 12's Number becomes NULL.
                cmd.CommandText = "UPDATE Contract SET \"Number\" = NULL WHERE \"Number\" = @0";
                DbParameter param = cmd.CreateParameter();
                param.ParameterName = "@0";
                param.Direction = ParameterDirection.Input;
                param.DbType = DbType.String;
                // The cast assumes the record is a Contract_DTO, as the constructor registered.
                param.Value = ((Contract_DTO)record).Number;
                cmd.Parameters.Add(param);

                // The UPDATE returns no rows, so the scalar result is ignored; the call is
                // cancellable through ct.
                await cmd.ExecuteScalarAsync(ct);

                // True tells the caller that the conflict was acted on.
                return true;
            }
            finally
            {
                // Disposal runs in finally, so the command is released even when execution throws
                // or is cancelled.
                if (cmd is not null) await cmd.DisposeAsync();
            }
        }
    }
}
