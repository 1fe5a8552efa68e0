/*
 * Imports DefaultLeadTimeProfileRuleDeviceType link rows, which tie a device type to a default
 * lead time profile rule, through the sync-id import path. The insert and update builders share a
 * five-parameter layout created by CreateCommandParameters. BindParameters fills that layout by
 * position from the DTO: the local id, the two foreign keys, then the DTO's Id as SyncId and its
 * sync status.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DefaultLeadTimeProfileRuleDeviceTypeImportHandler : SyncIdImportHandler
    {
        internal DefaultLeadTimeProfileRuleDeviceTypeImportHandler()
            : base("DefaultLeadTimeProfileRuleDeviceType", new[] { typeof(DefaultLeadTimeProfileRuleDeviceType_DTO) }) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE overwrites a row that conflicts on a unique constraint rather than
            // raising an error.
            cmd.CommandText = $"INSERT OR REPLACE INTO DefaultLeadTimeProfileRuleDeviceType (\"Id\", \"DeviceTypeId\"," +
                $" \"LeadTimeProfileRuleId\", \"SyncId\", \"SyncStatus\")" +
                $" VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update runs only when the stored DeviceTypeId, LeadTimeProfileRuleId, SyncId or
            // SyncStatus differs from the new values. If all four match, NULLs included, the
            // EXCEPT is empty and EXISTS is false.
            cmd.CommandText = $"UPDATE OR REPLACE DefaultLeadTimeProfileRuleDeviceType SET \"DeviceTypeId\" = @1, \"LeadTimeProfileRuleId\" = @2," +
                $" \"SyncId\" = @3, \"SyncStatus\" = @4" +
                $" WHERE Id = @0 AND EXISTS" +
                $" (SELECT \"DeviceTypeId\", \"LeadTimeProfileRuleId\", \"SyncId\", \"SyncStatus\"" +
                $" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter p0 = cmd.CreateParameter();
            p0.ParameterName = "@0";
            p0.Direction = ParameterDirection.Input;
            p0.DbType = DbType.Int64;
            p0.IsNullable = false;
            cmd.Parameters.Add(p0);

            // Both foreign-key parameters are declared non-nullable, unlike the foreign keys in
            // the other SyncId handlers here.
            DbParameter p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            p1.IsNullable = false;
            cmd.Parameters.Add(p1);

            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int64;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);

            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.Int64;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Int32;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
        }

        /// <summary>
        /// Binds one DTO by position; other model types bind nothing.
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DefaultLeadTimeProfileRuleDeviceType_DTO model_typed)
            {
                this.BindId(cmd.Parameters[0], id);
                this.BindForeignKey(cmd.Parameters[1], "DeviceTypeId", "DeviceType", model_typed.DeviceType, modelSet, idSet);
                // The property is LeadTimeProfileRule, but the referenced table is
                // DefaultLeadTimeProfileRule, the table written by
                // DefaultLeadTimeProfileRuleImportHandler.
                this.BindForeignKey(cmd.Parameters[2], "LeadTimeProfileRuleId", "DefaultLeadTimeProfileRule", model_typed.LeadTimeProfileRule, modelSet, idSet);
                // The DTO's Id is stored as SyncId, separately from the local id bound at index 0.
                this.BindSyncId(cmd.Parameters[3], model_typed.Id);
                this.BindSyncStatus(cmd.Parameters[4], model_typed);
            }
        }
    }
}
