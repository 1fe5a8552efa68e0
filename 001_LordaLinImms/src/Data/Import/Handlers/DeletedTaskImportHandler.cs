/*
 * Writes deleted-task records into the local DeletedTask table. That one table holds three DTO
 * kinds, told apart by the DTYPE discriminator column. Both commands use the same thirteen
 * parameters, which CreateCommandParameters builds in column order and BindParameters fills by
 * position. The insert replaces any row that collides on a unique key. The update touches an
 * existing row only when at least one column value would change. The Id column gets the local id
 * passed in, and the DTO's own Id goes to SyncId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// One handler covers all deleted-task variants, so the device and PM columns in the shared
    /// table stay null for the plain variant.
    /// </summary>
    internal sealed class DeletedTaskImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the three DTO types to the base handler; BindParameters below
        /// has one cast block for each of these types.
        /// </summary>
        internal DeletedTaskImportHandler() : base("DeletedTask", typeof(DeletedDeviceTask_DTO), typeof(DeletedPMTask_DTO), typeof(DeletedTask_DTO)) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE deletes a row that conflicts on a unique or primary key and then
            // inserts the new one, so re-importing an existing Id overwrites it instead of
            // failing. Placeholders @0 to @12 follow the column list order.
            cmd.CommandText = "INSERT OR REPLACE INTO DeletedTask (\"Id\", \"FormId\", \"TaskTemplateId\", \"DTYPE\", \"SrTaskRuleId\", \"ContractId\", \"DeviceId\", \"PmRuleId\", \"SyncId\", \"SyncStatus\", \"Deleted\", \"DeletedById\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS (... EXCEPT ...) guard compares the stored columns with the new values,
            // and a compound SELECT treats two NULLs as equal. If all twelve values match, the
            // EXCEPT yields nothing and zero rows are updated. Example: stored SyncStatus 1, bound
            // SyncStatus 2 and everything else equal leaves one row in the EXCEPT result, so the
            // update runs.
            cmd.CommandText = "UPDATE OR REPLACE DeletedTask SET \"FormId\" = @1, \"TaskTemplateId\" = @2, \"DTYPE\" = @3, \"SrTaskRuleId\" = @4, \"ContractId\" = @5, \"DeviceId\" = @6, \"PmRuleId\" = @7, \"SyncId\" = @8, \"SyncStatus\" = @9, \"Deleted\" = @10, \"DeletedById\" = @11, \"Uuid\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"FormId\", \"TaskTemplateId\", \"DTYPE\", \"SrTaskRuleId\", \"ContractId\", \"DeviceId\", \"PmRuleId\", \"SyncId\", \"SyncStatus\", \"Deleted\", \"DeletedById\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                // @0 is the row key and is the only Int64 parameter marked non-nullable.
                var p = cmd.CreateParameter();
                p.ParameterName = "@0";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@1";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@2";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // The discriminator gets no DbType here, like Uuid at @12; both are bound with
                // string values later.
                var p = cmd.CreateParameter();
                p.ParameterName = "@3";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@4";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@5";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@6";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@7";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@8";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                // SyncStatus is an Int32 marked non-nullable, unlike the nullable Int64 key slots
                // around it.
                var p = cmd.CreateParameter();
                p.ParameterName = "@9";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int32;
                p.IsNullable = false;
                cmd.Parameters.Add(p);
            }
            {
                // Deleted is a nullable DateTime, bound from m.Deleted.
                var p = cmd.CreateParameter();
                p.ParameterName = "@10";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.DateTime;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@11";
                p.Direction = ParameterDirection.Input;
                p.DbType = DbType.Int64;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@12";
                p.Direction = ParameterDirection.Input;
                p.IsNullable = true;
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// Runs up to three cast blocks in sequence. A model that matches more than one type is
        /// bound by each matching block in turn, so later blocks overwrite what earlier ones wrote.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            {
                var m = model as DeletedTask_DTO;
                if (m != null)
                {
                    // The local id goes to the Id column, while m.Id, the DTO's own id, goes to
                    // SyncId below.
                    BindId(cmd.Parameters[0], id);
                    BindForeignKey(cmd.Parameters[1], "FormId", "WorkForm", m.Form, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[2], "TaskTemplateId", "TaskTemplate", m.TaskTemplate, modelSet, idSet);
                    // Marks the row as the plain variant; the subtype blocks below replace this
                    // value.
                    BindDiscriminator(cmd.Parameters[3], "DeletedTask");
                    // The variant-specific foreign keys are bound to null here, so a plain deleted
                    // task stores no rule, contract, device or PM rule.
                    BindValue(cmd.Parameters[4], "SrTaskRuleId", typeof(long?), null);
                    BindValue(cmd.Parameters[5], "ContractId", typeof(long?), null);
                    BindValue(cmd.Parameters[6], "DeviceId", typeof(long?), null);
                    BindValue(cmd.Parameters[7], "PmRuleId", typeof(long?), null);
                    BindSyncId(cmd.Parameters[8], m.Id);
                    BindSyncStatus(cmd.Parameters[9], m);
                    BindValue(cmd.Parameters[10], "Deleted", typeof(DateTime?), m.Deleted);
                    BindForeignKey(cmd.Parameters[11], "DeletedById", "Person", m.DeletedBy, modelSet, idSet);
                    BindValue(cmd.Parameters[12], "Uuid", typeof(string), m.Uuid);
                }
            }
            {
                // When the model is also a DeletedTask_DTO, the block above has already bound
                // every column, and this block overwrites only the discriminator and @4 to @6. It
                // must stay after that block, or its values would be reset to "DeletedTask" and
                // null.
                var m = model as DeletedDeviceTask_DTO;
                if (m != null)
                {
                    BindDiscriminator(cmd.Parameters[3], "DeletedDeviceTask");
                    BindForeignKey(cmd.Parameters[4], "SrTaskRuleId", "SRRule", m.SrTaskRule, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[5], "ContractId", "Contract", m.Contract, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[6], "DeviceId", "Device", m.Device, modelSet, idSet);
                }
            }
            {
                var m = model as DeletedPMTask_DTO;
                if (m != null)
                {
                    // Sets @5 to @7 but leaves @4 (SrTaskRuleId) untouched, so that slot keeps the
                    // null bound by the first block when that block ran.
                    BindDiscriminator(cmd.Parameters[3], "DeletedPMTask");
                    BindForeignKey(cmd.Parameters[5], "ContractId", "Contract", m.Contract, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[6], "DeviceId", "Device", m.Device, modelSet, idSet);
                    BindForeignKey(cmd.Parameters[7], "PmRuleId", "PMRule", m.PmRule, modelSet, idSet);
                }
            }
        }
    }
}
