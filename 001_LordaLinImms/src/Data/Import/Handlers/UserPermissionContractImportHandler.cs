/*
 * Collects contracts found under a user's permission and writes them as link rows to the
 * UserPermissionContract table. TryAdd keys each contract by the owning user id, the permission's
 * Entity and Mode, and the contract id. ToLocalKey turns that four-part key into the
 * (UserPermissionId, ContractId) pair that LoadIdMap reads from existing rows, so imported links
 * can be matched to stored ones. The insert and update commands share one positional parameter
 * layout, which BindParameters fills by index. Resolving a key needs the Person, UserPermission
 * and Contract id maps to be present in the id set.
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
    internal sealed class UserPermissionContractImportHandler
        : CompositeKeyImportHandler
    {
        /// <summary>
        /// Column names used in LoadIdMap's query and passed as column names to BindForeignKey.
        /// </summary>
        private const string UserPermissionIdColumn = "UserPermissionId";
        private const string ContractIdColumn = "ContractId";

        internal UserPermissionContractImportHandler()
            : base("UserPermissionContract", typeof(Contract_DTO))
        {
        }

        /// <summary>
        /// One above the base order, while UserPermissionImportHandler keeps the base value;
        /// ToLocalKey reads the "UserPermission" id map.
        /// </summary>
        public override int Order => base.Order + 1;

        #region data model map set processing

        /// <summary>
        /// Accepts a value only when it is a Contract_DTO held in the Contracts property of a
        /// Permission_MDTO that itself sits under a User_MDTO; anything else returns false.
        /// </summary>
        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            if (value is Contract_DTO model
                && path.Parent?.Value is Permission_MDTO parent
                && "Contracts".Equals(path.Property)
                && path.Parent!.Parent?.Value is User_MDTO user)
            {
                // The first three key parts repeat the user id, Entity and Mode that
                // UserPermissionImportHandler uses for the permission, and the contract id is
                // added last; user 42, entity E, mode null and contract 9 give (42, E, null, 9).
                // The wrapper keeps the permission next to the contract for BindParameters.
                modelSet.CompositeKeyMap(TableName)
                    .Add(Tuple.Create<long, string, PermissionMode?, long>(user.Id, parent.Entity, parent.Mode, model.Id)
                        , new UserPermissionContractImportModel(model, parent));

                return true;
            }

            return false;
        }

        #endregion

        #region id mapping

        /// <summary>
        /// Existing rows are keyed by their local (UserPermissionId, ContractId), the same shape
        /// ToLocalKey returns.
        /// </summary>
        public override async Task<IDataTableIdMap> LoadIdMap(
            IDataTableIdGenerator idGenerator
            , Func<DbCommand> dbCommandFactory
            , CancellationToken ct = default)
            => await LoadIdMap<ITuple>($"SELECT {IdColumn}, {UserPermissionIdColumn}, {ContractIdColumn} FROM {TableName}"
                , r => Tuple.Create(r.GetInt64(UserPermissionIdColumn), r.GetInt64(ContractIdColumn))
                , idGenerator
                , dbCommandFactory
                , ct);

        /// <summary>
        /// Translates the import key into local ids in three lookups. For example, (42, E, M, 9)
        /// with Person 42→7, UserPermission (7, E, M)→11 and Contract 9→30 yields (11, 30).
        /// </summary>
        protected override ITuple ToLocalKey(ITuple key
            , IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only the exact tuple type built by TryAdd is accepted; any other key shape throws
            // NotSupportedException.
            if (key is not Tuple<long, string, PermissionMode?, long> tuple)
            {
                throw new NotSupportedException($"Key: {key}");
            }

            if (!((IDataTableIdMap<long>)idSet["Person"]).TryGetId(tuple.Item1, out long personId))
            {
                throw new KeyNotFoundException($"Person:{tuple.Item1}");
            }

            // The UserPermission map is keyed by the local person id rather than the imported user
            // id, so the user id has to be translated first.
            var permissionKey = Tuple.Create(personId, tuple.Item2, tuple.Item3);
            if (!((IDataTableIdMap<ITuple>)idSet["UserPermission"]).TryGetId(permissionKey, out long permissionId))
            {
                throw new KeyNotFoundException($"UserPermission:{permissionKey}");
            }

            // A missing mapping in any of the three maps throws KeyNotFoundException naming the
            // table and the key; the link is not skipped.
            if (!((IDataTableIdMap<long>)idSet["Contract"]).TryGetId(tuple.Item4, out long contractId))
            {
                throw new KeyNotFoundException($"Contract:{tuple.Item4}");
            }

            return Tuple.Create(permissionId, contractId);
        }

        #endregion

        #region fixture configuration

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // In SQLite, INSERT OR REPLACE deletes any row that conflicts on a unique constraint
            // and then inserts. @0 to @4 follow the column list in order.
            cmd.CommandText = @"INSERT OR REPLACE INTO UserPermissionContract (""Id"", ""SyncId"", ""SyncStatus"", ""UserPermissionId"", ""ContractId"") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS … EXCEPT guard lets the update run only when at least one stored column
            // differs from the new values. EXCEPT compares NULLs as equal, so a SyncId that stays
            // NULL counts as unchanged.
            cmd.CommandText = @"UPDATE OR REPLACE UserPermissionContract SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""UserPermissionId"" = @3, ""ContractId"" = @4 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""UserPermissionId"", ""ContractId"" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@0";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@1";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@2";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int32;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@3";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@4";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
        }

        /// <summary>
        /// Models of any other type leave the parameters unbound.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model
            , IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is UserPermissionContractImportModel pm)
            {
                BindId(cmd.Parameters[0], id);
                // Link rows get no sync id and are always marked Synchronized.
                BindSyncId(cmd.Parameters[1], null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                // Both foreign keys are resolved from the permission and contract models through
                // the "UserPermission" and "Contract" tables, not taken from the import key.
                BindForeignKey(cmd.Parameters[3], UserPermissionIdColumn, "UserPermission", pm.Permission, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], ContractIdColumn, "Contract", pm.Contract, modelSet, idSet);
            }
        }
        #endregion

        /// <summary>
        /// Wrapper stored in the composite-key map so that one entry carries both the contract and
        /// the permission it belongs to.
        /// </summary>
        private sealed class UserPermissionContractImportModel
            : IClassCode
            , IHasId
            , IHasLastModified
        {
            public UserPermissionContractImportModel(Contract_DTO contract, Permission_MDTO permission)
            {
                Contract = contract ?? throw new ArgumentNullException(nameof(contract));
                Permission = permission ?? throw new ArgumentNullException(nameof(permission));
            }

            public Contract_DTO Contract { get; }
            public Permission_MDTO Permission { get; }

            /// <summary>
            /// ClassCode, Id and LastModified read and write through to the contract, so the
            /// wrapper's Id is the contract id.
            /// </summary>
            public string ClassCode { get => Contract.ClassCode; set => Contract.ClassCode = value; }
            public long Id { get => Contract.Id; set => Contract.Id = value; }
            public DateTime? LastModified { get => Contract.LastModified; set => Contract.LastModified = value; }
        }
    }
}
