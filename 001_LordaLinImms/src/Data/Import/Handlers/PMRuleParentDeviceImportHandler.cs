/*
 * Builds the statements that write synchronised PMRuleParentDevice link records into the local
 * PMRuleParentDevice table, each row tying a Device parent to a PMRule. CreateInsertCommand and
 * CreateUpdateCommand create their commands from the caller's factory and give both the same five
 * parameters, in the order @0 to @4. BindParameters then fills them by index from one record. @0
 * is the local key, @1 the record id, @2 its sync status, @3 the Parent key and @4 the Rule key.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps PMRuleParentDevice_DTO records from synchronised data onto the local PMRuleParentDevice table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class PMRuleParentDeviceImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// The table name and the accepted DTO type are handed to the base class here.
        /// </summary>
        internal PMRuleParentDeviceImportHandler()
            : base("PMRuleParentDevice", typeof(PMRuleParentDevice_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // SQLite's INSERT OR REPLACE removes an existing row that conflicts on a key or unique
            // column and then inserts, so a repeated import replaces the earlier row.
            cmd.CommandText = "INSERT OR REPLACE INTO PMRuleParentDevice (\"Id\", \"SyncId\", \"SyncStatus\", \"ParentId\", \"RuleId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Example: with ParentId 12 and RuleId 30 already stored and the same SyncId, SyncStatus,
        /// ParentId and RuleId bound, the EXCEPT yields no row and the update is skipped. Binding
        /// RuleId 31 instead makes EXISTS true and the row is rewritten. NULLs compare as equal
        /// inside EXCEPT.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE PMRuleParentDevice SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ParentId\" = @3, \"RuleId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ParentId\", \"RuleId\" EXCEPT SELECT @1, @2, @3, @4)";
            // The same parameter layout as the insert keeps positions identical for
            // BindParameters.
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The order of the Add calls defines the index of each placeholder, so it must match both
        /// the SQL text and the indexes used in BindParameters.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            DbParameter pParentId = cmd.CreateParameter();
            pParentId.ParameterName = "@3";
            pParentId.Direction = ParameterDirection.Input;
            pParentId.DbType = DbType.Int64;
            pParentId.IsNullable = true;
            cmd.Parameters.Add(pParentId);

            // RuleId is typed Int64 and nullable like ParentId, since both hold local keys of
            // related rows.
            DbParameter pRuleId = cmd.CreateParameter();
            pRuleId.ParameterName = "@4";
            pRuleId.Direction = ParameterDirection.Input;
            pRuleId.DbType = DbType.Int64;
            pRuleId.IsNullable = true;
            cmd.Parameters.Add(pRuleId);

        }

        /// <summary>
        /// id is the local row key chosen by the caller; the DTO's own Id is stored as SyncId.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Records of other types fall through without touching any parameter.
            if (model is PMRuleParentDevice_DTO pMRuleParentDevice)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], pMRuleParentDevice.Id);
                BindSyncStatus(cmd.Parameters[2], pMRuleParentDevice);
                // Parent resolves against the Device table and Rule against the PMRule table; the
                // column name and the related table name are passed separately because they
                // differ.
                BindForeignKey(cmd.Parameters[3], "ParentId", "Device", pMRuleParentDevice.Parent, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "RuleId", "PMRule", pMRuleParentDevice.Rule, modelSet, idSet);
            }
        }
    }
}
