/*
 * Imports links between drawing sets and contracts into the DrawingSetContract table, keying each
 * link by the pair of its drawing-set and contract ids. TryAdd registers incoming links under that
 * pair, and LoadIdMap reads the stored pairs together with their local Id. ToLocalKey and
 * TryToLocalKey translate a pair through idSet. All of them put DrawingSet first and Contract
 * second. Rows are written with the same insert and change-only update as the other handlers,
 * without a SyncId and with a fixed Synchronized status.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DrawingSetContractImportHandler : CompositeKeyImportHandler
    {
        private const string DrawingSetIdColumn = "DrawingSetId";
        private const string ContractIdColumn = "ContractId";

        /// <summary>
        /// The two key columns with their types; the property builds a new list on each access.
        /// </summary>
        protected override IReadOnlyList<(string Column, DbType DbType)> TargetedLookupColumns => new List<(string Column, DbType DbType)>
        {
            (DrawingSetIdColumn, DbType.Int64),
            (ContractIdColumn, DbType.Int64),
        };

        internal DrawingSetContractImportHandler()
            : base("DrawingSetContract", typeof(DrawingSetContract_DTO)) { }

        /// <summary>
        /// Returns false for anything but a DrawingSetContract_DTO. Both DrawingSet and Contract
        /// must be set, since their Id is read without a null check. Example: a link of drawing set
        /// 7 and contract 3 is added under the key (7, 3).
        /// </summary>
        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            if (!(value is DrawingSetContract_DTO dto))
                return false;

            modelSet.CompositeKeyMap(TableName).Add(Tuple.Create(dto.DrawingSet.Id, dto.Contract.Id), dto);
            return true;
        }

        /// <summary>
        /// Reads Id and both key columns from every stored row and builds each key as
        /// (DrawingSetId, ContractId), the same order TryAdd uses.
        /// </summary>
        public override async Task<IDataTableIdMap> LoadIdMap(IDataTableIdGenerator idGenerator, Func<DbCommand> dbCommandFactory, CancellationToken ct = default)
        {
            return await LoadIdMap<ITuple>(
                $"SELECT {IdColumn}, {DrawingSetIdColumn}, {ContractIdColumn} FROM {TableName}",
                r => Tuple.Create(r.GetInt64(DrawingSetIdColumn), r.GetInt64(ContractIdColumn)),
                idGenerator,
                dbCommandFactory,
                ct);
        }

        protected override ITuple ToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // The table names follow the tuple order, DrawingSet for the first item and Contract
            // for the second; swapping them would look up each id in the wrong table's map.
            return ToLocalKey("DrawingSet", "Contract", key, idSet);
        }

        protected override bool TryToLocalKey(ITuple key, IReadOnlyDictionary<string, IDataTableIdMap> idSet, out ITuple localKey)
        {
            return TryToLocalKey("DrawingSet", "Contract", key, idSet, out localKey);
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The SQL lists ContractId before DrawingSetId, the reverse of the key order, so bind
            // indices 3 and 4 follow the SQL, not the key.
            cmd.CommandText = @"INSERT OR REPLACE INTO DrawingSetContract (""Id"", ""SyncId"", ""SyncStatus"", ""ContractId"", ""DrawingSetId"") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = @"UPDATE OR REPLACE DrawingSetContract SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""ContractId"" = @3, ""DrawingSetId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""ContractId"", ""DrawingSetId"" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            var paramId = cmd.CreateParameter();
            paramId.ParameterName = "@0";
            paramId.Direction = ParameterDirection.Input;
            paramId.DbType = DbType.Int64;
            paramId.IsNullable = false;
            cmd.Parameters.Add(paramId);
            var paramSyncId = cmd.CreateParameter();
            paramSyncId.ParameterName = "@1";
            paramSyncId.Direction = ParameterDirection.Input;
            paramSyncId.DbType = DbType.Int64;
            paramSyncId.IsNullable = true;
            cmd.Parameters.Add(paramSyncId);
            var paramSyncStatus = cmd.CreateParameter();
            paramSyncStatus.ParameterName = "@2";
            paramSyncStatus.Direction = ParameterDirection.Input;
            paramSyncStatus.DbType = DbType.Int32;
            paramSyncStatus.IsNullable = false;
            cmd.Parameters.Add(paramSyncStatus);
            // Both key columns are non-nullable Int64, unlike the nullable reference columns of
            // the other two handlers.
            var paramContractId = cmd.CreateParameter();
            paramContractId.ParameterName = "@3";
            paramContractId.Direction = ParameterDirection.Input;
            paramContractId.DbType = DbType.Int64;
            paramContractId.IsNullable = false;
            cmd.Parameters.Add(paramContractId);
            var paramDrawingSetId = cmd.CreateParameter();
            paramDrawingSetId.ParameterName = "@4";
            paramDrawingSetId.Direction = ParameterDirection.Input;
            paramDrawingSetId.DbType = DbType.Int64;
            paramDrawingSetId.IsNullable = false;
            cmd.Parameters.Add(paramDrawingSetId);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DrawingSetContract_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // Link rows get no SyncId and the Synchronized status, whereas the Drawing handler
                // binds both from the DTO.
                BindSyncId(cmd.Parameters[1], null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                BindForeignKey(cmd.Parameters[3], ContractIdColumn, "Contract", dto.Contract, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], DrawingSetIdColumn, "DrawingSet", dto.DrawingSet, modelSet, idSet);
            }
        }
    }
}
