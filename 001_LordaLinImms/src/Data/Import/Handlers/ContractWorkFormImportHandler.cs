/*
 * Imports ContractWorkForm link rows, which are identified by the pair of contract id and work
 * form id rather than by a sync id. TryAdd files each incoming DTO under a (Contract.Id,
 * WorkForm.Id) tuple. LoadIdMap reads the existing rows into a map keyed by the same tuple shape.
 * The ToLocalKey overrides translate such a key through the id maps of the Contract and WorkForm
 * tables. The insert and update commands share one positional parameter layout, which
 * BindParameters fills by index.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class ContractWorkFormImportHandler : CompositeKeyImportHandler
    {
        private const string ContractIdColumn = "ContractId";
        private const string WorkFormIdColumn = "WorkFormId";

        /// <summary>
        /// Lookup columns are listed in the same order as the tuple items built in TryAdd and
        /// LoadIdMap; reordering one without the others would pair contract ids with work form ids.
        /// A new array is built on every read.
        /// </summary>
        protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns =>
            new[] {
                (ContractIdColumn, DbType.Int64),
                (WorkFormIdColumn, DbType.Int64),
            };

        /// <summary>
        /// Registers the table name and the only DTO type this handler accepts.
        /// </summary>
        internal ContractWorkFormImportHandler()
            : base("ContractWorkForm", new[] { typeof(ContractWorkForm_DTO) }) { }

        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            // Any other model type is declined with false, and nothing is added to the map.
            if (value is not ContractWorkForm_DTO model) { return false; }
            // The key is Tuple<long,long>(contract id, work form id). A null Contract or WorkForm
            // reference throws NullReferenceException here, before anything is added.
            modelSet.CompositeKeyMap(this.TableName).Add(
                System.Tuple.Create<long, long>(
                    model.Contract.Id,
                    model.WorkForm.Id)
                , model);
            return true;
        }

        public override async System.Threading.Tasks.Task<IDataTableIdMap> LoadIdMap(
            IDataTableIdGenerator idGenerator,
            System.Func<DbCommand> dbCommandFactory,
            System.Threading.CancellationToken ct = default)
        {
            // Selects the id plus both key columns and rebuilds the same Tuple<long,long> shape as
            // TryAdd. Tuple compares by value, so an existing row and an incoming DTO with the
            // same two ids produce equal keys.
            return await this.LoadIdMap<ITuple>(
                $"SELECT {IdColumn}, {ContractIdColumn}, {WorkFormIdColumn} FROM {this.TableName}",
                r => System.Tuple.Create(
                    r.GetInt64(ContractIdColumn),
                    r.GetInt64(WorkFormIdColumn)),
                idGenerator, dbCommandFactory, ct);
        }

        /// <summary>
        /// Table names are passed in the same order as the tuple items: Contract for the first,
        /// WorkForm for the second.
        /// </summary>
        protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
            => ToLocalKey("Contract", "WorkForm", key, idSet);

        /// <summary>
        /// Try form of the same translation, with the same table order; the result comes back
        /// through localKey.
        /// </summary>
        protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
            => TryToLocalKey("Contract", "WorkForm", key, idSet, out localKey);

        protected override DbCommand CreateInsertCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite syntax: a row that collides on a unique constraint, such
            // as an existing Id, is deleted and replaced instead of failing. The column order here
            // fixes the meaning of @0 to @4.
            cmd.CommandText = $"INSERT OR REPLACE INTO ContractWorkForm (\"Id\", \"SyncId\"," +
                $" \"SyncStatus\", \"{ContractIdColumn}\", \"{WorkFormIdColumn}\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(System.Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause turns the update into a no-op when the stored SyncId,
            // SyncStatus and both key columns already equal the new values. EXCEPT treats two
            // NULLs as equal, so an unchanged NULL SyncId does not count as a change.
            cmd.CommandText = $"UPDATE OR REPLACE ContractWorkForm SET \"SyncId\" = @1, \"SyncStatus\" = @2," +
                $" \"{ContractIdColumn}\" = @3, \"{WorkFormIdColumn}\" = @4" +
                $" WHERE Id = @0 AND EXISTS" +
                $" (SELECT \"SyncId\", \"SyncStatus\", \"{ContractIdColumn}\", \"{WorkFormIdColumn}\"" +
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

            DbParameter p1 = cmd.CreateParameter();
            p1.ParameterName = "@1";
            p1.Direction = ParameterDirection.Input;
            p1.DbType = DbType.Int64;
            // SyncId is the only nullable parameter, and BindParameters always passes null for it
            // in this table.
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
            p3.DbType = DbType.Int64;
            p3.IsNullable = false;
            cmd.Parameters.Add(p3);

            DbParameter p4 = cmd.CreateParameter();
            p4.ParameterName = "@4";
            p4.Direction = ParameterDirection.Input;
            p4.DbType = DbType.Int64;
            p4.IsNullable = false;
            cmd.Parameters.Add(p4);
        }

        /// <summary>
        /// Fills the five parameters by position for one model; a model of another type leaves the
        /// parameters as they were.
        /// </summary>
        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is ContractWorkForm_DTO model_typed)
            {
                this.BindId(cmd.Parameters[0], id);
                // Link rows get no SyncId and are always marked Synchronized, whatever the DTO
                // holds.
                this.BindSyncId(cmd.Parameters[1], null);
                this.BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                // Foreign keys are bound from the referenced Contract and WorkForm objects, with
                // the column name and the target table name passed along with modelSet and idSet.
                this.BindForeignKey(cmd.Parameters[3], ContractIdColumn, "Contract", model_typed.Contract, modelSet, idSet);
                this.BindForeignKey(cmd.Parameters[4], WorkFormIdColumn, "WorkForm", model_typed.WorkForm, modelSet, idSet);
            }
        }
    }
}
