/*
 * Imports DefaultLeadTimeProfileRule DTOs, each holding a from-state and a to-state reference, a
 * day count, a profile reference and a type, into the DefaultLeadTimeProfileRule table. As in the
 * other sync-id handlers, an upsert and a change-only update share one eight-parameter layout.
 * BindParameters fills it by index, ending with the DTO's Id as SyncId and its sync status. If a
 * column is added, the SQL column lists, the parameter creation and the binding indexes must all
 * change together.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DefaultLeadTimeProfileRuleImportHandler : SyncIdImportHandler
    {
        internal DefaultLeadTimeProfileRuleImportHandler()
            : base("DefaultLeadTimeProfileRule", new[] { typeof(DefaultLeadTimeProfileRule_DTO) }) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE replaces a row that conflicts on a unique constraint, such as the
            // same Id, instead of failing.
            cmd.CommandText = $"INSERT OR REPLACE INTO DefaultLeadTimeProfileRule (\"Id\", \"FromStateId\"," +
                $" \"LeadTimeDays\", \"LeadTimeProfileId\", \"ToStateId\", \"Type\", \"SyncId\", \"SyncStatus\")" +
                $" VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Changes the row only if some stored value differs from the new ones; EXCEPT treats
            // NULLs as equal. For example, a rule whose LeadTimeDays goes from 5 to 7 is updated,
            // while re-sending 5 with everything else unchanged leaves the row alone.
            cmd.CommandText = $"UPDATE OR REPLACE DefaultLeadTimeProfileRule SET \"FromStateId\" = @1, \"LeadTimeDays\" = @2," +
                $" \"LeadTimeProfileId\" = @3, \"ToStateId\" = @4, \"Type\" = @5, \"SyncId\" = @6," +
                $" \"SyncStatus\" = @7" +
                $" WHERE Id = @0 AND EXISTS" +
                $" (SELECT \"FromStateId\", \"LeadTimeDays\", \"LeadTimeProfileId\", \"ToStateId\", \"Type\"," +
                $" \"SyncId\", \"SyncStatus\"" +
                $" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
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

            DbParameter p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);

            // LeadTimeDays is a non-nullable Int32, matching the typeof(int) that BindParameters
            // passes for it.
            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int32;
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
            p4.DbType = DbType.Int64;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // Type gets no DbType here, so nothing in this method fixes how the LeadTimeType?
            // value is stored.
            DbParameter p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.IsNullable = true;
            cmd.Parameters.Add(p5);

            DbParameter p6 = cmd.CreateParameter();
            p6.ParameterName = "@6";
            p6.Direction = ParameterDirection.Input;
            p6.DbType = DbType.Int64;
            p6.IsNullable = true;
            cmd.Parameters.Add(p6);

            DbParameter p7 = cmd.CreateParameter();
            p7.ParameterName = "@7";
            p7.Direction = ParameterDirection.Input;
            p7.DbType = DbType.Int32;
            p7.IsNullable = false;
            cmd.Parameters.Add(p7);
        }

        /// <summary>
        /// Binds one DTO by position; any other model type leaves the parameters as they were.
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DefaultLeadTimeProfileRule_DTO model_typed)
            {
                this.BindId(cmd.Parameters[0], id);
                // FromState and ToState both reference EntityState and are told apart only by the
                // column name.
                this.BindForeignKey(cmd.Parameters[1], "FromStateId", "EntityState", model_typed.FromState, modelSet, idSet);
                this.BindValue(cmd.Parameters[2], "LeadTimeDays", typeof(int), model_typed.LeadTimeDays);
                // LeadTimeProfile resolves against DefaultLeadTimeProfile, the table written by
                // DefaultLeadTimeProfileImportHandler.
                this.BindForeignKey(cmd.Parameters[3], "LeadTimeProfileId", "DefaultLeadTimeProfile", model_typed.LeadTimeProfile, modelSet, idSet);
                this.BindForeignKey(cmd.Parameters[4], "ToStateId", "EntityState", model_typed.ToState, modelSet, idSet);
                // Type is passed as typeof(LeadTimeType?), which matches its nullable parameter,
                // while LeadTimeDays uses the non-nullable typeof(int).
                this.BindValue(cmd.Parameters[5], "Type", typeof(LeadTimeType?), model_typed.Type);
                // The DTO's Id becomes SyncId, and the locally assigned id stays in Id.
                this.BindSyncId(cmd.Parameters[6], model_typed.Id);
                this.BindSyncStatus(cmd.Parameters[7], model_typed);
            }
        }
    }
}
