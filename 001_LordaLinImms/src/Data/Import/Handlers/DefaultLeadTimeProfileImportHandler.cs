/*
 * Writes DefaultLeadTimeProfile DTOs into the DefaultLeadTimeProfile table through the sync-id
 * import path. The two command builders produce an upsert and a change-only update that share one
 * nine-parameter layout. BindParameters fills that layout by index from a DTO: the local row id,
 * the creation and update timestamps and authors, the description and the name. It then binds the
 * DTO's own Id as SyncId, followed by the sync status. The order of parameter creation, the column
 * order in the SQL and the indexes used when binding must stay aligned.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DefaultLeadTimeProfileImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Accepts only DefaultLeadTimeProfile_DTO models for the DefaultLeadTimeProfile table.
        /// </summary>
        internal DefaultLeadTimeProfileImportHandler()
            : base("DefaultLeadTimeProfile", new[] { typeof(DefaultLeadTimeProfile_DTO) }) { }

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE replaces an existing row that conflicts on a unique constraint
            // instead of failing, so importing the same Id again overwrites it.
            cmd.CommandText = $"INSERT OR REPLACE INTO DefaultLeadTimeProfile (\"Id\", \"Created\", \"CreatedById\"," +
                $" \"Description\", \"Name\", \"Updated\", \"UpdatedById\", \"SyncId\", \"SyncStatus\")" +
                $" VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // Writes only when at least one of the eight columns differs: the EXISTS subquery
            // yields a row only when the stored values are not the new values, and EXCEPT compares
            // NULLs as equal. For example, re-importing a profile whose Name alone changed updates
            // it, while re-importing it unchanged touches nothing.
            cmd.CommandText = $"UPDATE OR REPLACE DefaultLeadTimeProfile SET \"Created\" = @1, \"CreatedById\" = @2," +
                $" \"Description\" = @3, \"Name\" = @4, \"Updated\" = @5, \"UpdatedById\" = @6, \"SyncId\" = @7," +
                $" \"SyncStatus\" = @8" +
                $" WHERE Id = @0 AND EXISTS" +
                $" (SELECT \"Created\", \"CreatedById\", \"Description\", \"Name\", \"Updated\", \"UpdatedById\"," +
                $" \"SyncId\", \"SyncStatus\"" +
                $" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8)";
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
            p1.DbType = DbType.DateTime;
            p1.IsNullable = true;
            cmd.Parameters.Add(p1);

            DbParameter p2 = cmd.CreateParameter();
            p2.ParameterName = "@2";
            p2.Direction = ParameterDirection.Input;
            p2.DbType = DbType.Int64;
            p2.IsNullable = true;
            cmd.Parameters.Add(p2);

            // Description and Name get no DbType here, unlike every other parameter in this
            // layout.
            DbParameter p3 = cmd.CreateParameter();
            p3.ParameterName = "@3";
            p3.Direction = ParameterDirection.Input;
            p3.IsNullable = true;
            cmd.Parameters.Add(p3);

            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.IsNullable = true;
            cmd.Parameters.Add(p4);

            DbParameter p5 = cmd.CreateParameter();
            p5.ParameterName = "@5";
            p5.Direction = ParameterDirection.Input;
            p5.DbType = DbType.DateTime;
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
            p7.DbType = DbType.Int64;
            p7.IsNullable = true;
            cmd.Parameters.Add(p7);

            DbParameter p8 = cmd.CreateParameter();
            p8.ParameterName = "@8";
            p8.Direction = ParameterDirection.Input;
            p8.DbType = DbType.Int32;
            p8.IsNullable = false;
            cmd.Parameters.Add(p8);
        }

        /// <summary>
        /// Binds one DTO by position; anything other than a DefaultLeadTimeProfile_DTO leaves the
        /// parameters untouched.
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DefaultLeadTimeProfile_DTO model_typed)
            {
                this.BindId(cmd.Parameters[0], id);
                this.BindValue(cmd.Parameters[1], "Created", typeof(System.DateTime?), model_typed.Created);
                // CreatedBy and UpdatedBy both point at the Person table and are told apart only
                // by the column name passed in.
                this.BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", model_typed.CreatedBy, modelSet, idSet);
                this.BindValue(cmd.Parameters[3], "Description", typeof(string), model_typed.Description);
                this.BindValue(cmd.Parameters[4], "Name", typeof(string), model_typed.Name);
                this.BindValue(cmd.Parameters[5], "Updated", typeof(System.DateTime?), model_typed.Updated);
                this.BindForeignKey(cmd.Parameters[6], "UpdatedById", "Person", model_typed.UpdatedBy, modelSet, idSet);
                // The DTO's Id goes into SyncId, while the locally assigned id goes into Id, so
                // the two values can differ.
                this.BindSyncId(cmd.Parameters[7], model_typed.Id);
                this.BindSyncStatus(cmd.Parameters[8], model_typed);
            }
        }
    }
}
