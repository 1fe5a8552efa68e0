/*
 * Records deleted SR entries in the DeletedSR table: when the entry was deleted, by whom, its
 * uuid, the owning contract and its number. It follows the same sync-id import pattern as the
 * other handlers, where an upsert and a change-only update share one eight-parameter layout that
 * BindParameters fills by index. Unlike the lead time handlers, SyncId and SyncStatus sit at
 * positions 1 and 2 directly after Id. The SQL, CreateCommandParameters and BindParameters must
 * therefore stay in step within this file.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DeletedSRImportHandler : SyncIdImportHandler
    {
        internal DeletedSRImportHandler()
            : base("DeletedSR", new[] { typeof(DeletedSR_DTO) }) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE overwrites a row that conflicts on a unique constraint instead of
            // raising an error.
            cmd.CommandText = $"INSERT OR REPLACE INTO DeletedSR (\"Id\", \"SyncId\"," +
                $" \"SyncStatus\", \"Deleted\", \"DeletedById\", \"Uuid\", \"ContractId\", \"Number\")" +
                $" VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update applies only when one of the seven stored columns differs from the new
            // values; EXCEPT compares NULLs as equal, so NULL against NULL counts as unchanged.
            cmd.CommandText = $"UPDATE OR REPLACE DeletedSR SET \"SyncId\" = @1, \"SyncStatus\" = @2," +
                $" \"Deleted\" = @3, \"DeletedById\" = @4, \"Uuid\" = @5, \"ContractId\" = @6, \"Number\" = @7" +
                $" WHERE Id = @0 AND EXISTS" +
                $" (SELECT \"SyncId\", \"SyncStatus\", \"Deleted\", \"DeletedById\", \"Uuid\", \"ContractId\"," +
                $" \"Number\"" +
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

            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int32;
            p2.IsNullable = false;
            cmd.Parameters.Add(p2);

            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.DbType = DbType.DateTime;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Int64;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            // Uuid and Number get no DbType here, and BindParameters passes typeof(string) for
            // both.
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
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);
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
            if (model is DeletedSR_DTO model_typed)
            {
                this.BindId(cmd.Parameters[0], id);
                // The DTO's Id goes into SyncId, directly after the local id, following this
                // table's column order.
                this.BindSyncId(cmd.Parameters[1], model_typed.Id);
                this.BindSyncStatus(cmd.Parameters[2], model_typed);
                this.BindValue(cmd.Parameters[3], "Deleted", typeof(System.DateTime?), model_typed.Deleted);
                // DeletedBy resolves against Person, and Contract against Contract; both
                // parameters are nullable Int64.
                this.BindForeignKey(cmd.Parameters[4], "DeletedById", "Person", model_typed.DeletedBy, modelSet, idSet);
                this.BindValue(cmd.Parameters[5], "Uuid", typeof(string), model_typed.Uuid);
                this.BindForeignKey(cmd.Parameters[6], "ContractId", "Contract", model_typed.Contract, modelSet, idSet);
                this.BindValue(cmd.Parameters[7], "Number", typeof(string), model_typed.Number);
            }
        }
    }
}
