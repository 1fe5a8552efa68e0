/*
 * Writes a user's permissions to the UserPermission table. Each permission is identified by its
 * owning user, its Entity and its Mode rather than by an id of its own. TryAdd stores each
 * permission found under a user's Permissions property and saves the user as state on the key;
 * BindParameters later reads that state back to fill the UserId foreign key. LoadIdMap keys
 * existing rows by (UserId, Entity, Mode), and ToLocalKey maps an import key onto the same shape
 * so each imported permission matches its stored row. UserPermissionContractImportHandler rebuilds
 * this key to look up permission ids.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class UserPermissionImportHandler
        : CompositeKeyImportHandler
    {
        /// <summary>
        /// Column names shared by LoadIdMap's query and the binding calls.
        /// </summary>
        private const string UserIdColumn = "UserId";
        private const string EntityColumn = "Entity";
        private const string ModeColumn = "Mode";

        internal UserPermissionImportHandler()
            : base("UserPermission", typeof(Permission_MDTO))
        {
        }

        #region data model map set processing

        /// <summary>
        /// Only a Permission_MDTO whose parent is a User_MDTO and whose property is Permissions is
        /// taken; anything else returns false.
        /// </summary>
        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            if (value is Permission_MDTO model
                && path.Parent?.Value is User_MDTO user
                && "Permissions".Equals(path.Property))
            {
                // Mode may be null and is still part of the key. Two permissions of one user with
                // equal Entity and Mode produce the same key.
                var key = Tuple.Create<long, string, PermissionMode?>(user.Id, model.Entity, model.Mode);
                modelSet.CompositeKeyMap(TableName)
                    .Add(key, model);
                // The owning user is stored as state for this key because BindParameters receives
                // the permission model without its path.
                modelSet.CompositeKeyMap(TableName)
                    .SetState(key, user);

                return true;
            }

            return false;
        }

        #endregion

        #region id mapping
        public override async Task<IDataTableIdMap> LoadIdMap(
            IDataTableIdGenerator idGenerator
            , Func<DbCommand> dbCommandFactory
            , CancellationToken ct = default)
            => await LoadIdMap<ITuple>($"SELECT {IdColumn}, {UserIdColumn}, {EntityColumn}, {ModeColumn} FROM {TableName}"
                , r => {
                        long userId = r.GetInt64(UserIdColumn);
                        string entity = r.GetString(EntityColumn);
                        // A NULL Mode becomes null. Any other value is read as text and parsed
                        // with Enum.Parse, which throws if the text is neither a PermissionMode
                        // name nor a number.
                        PermissionMode? mode = r.IsDBNull(ModeColumn) ? null : Enum.Parse<PermissionMode>(r.GetString(ModeColumn));
                        return Tuple.Create(userId, entity, mode);
                    }
                , idGenerator
                , dbCommandFactory
                , ct);

        /// <summary>
        /// Only the user id is translated: (42, E, M) with Person 42→7 becomes (7, E, M). Entity
        /// and Mode pass through unchanged.
        /// </summary>
        protected override ITuple ToLocalKey(ITuple key
            , IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Any other key shape throws NotSupportedException, and a person missing from the map
            // throws KeyNotFoundException.
            if (key is not Tuple<long, string, PermissionMode?> tuple)
            {
                throw new NotSupportedException($"Key: {key}");
            }

            if (!((IDataTableIdMap<long>)idSet["Person"]).TryGetId(tuple.Item1, out long personId))
            {
                throw new KeyNotFoundException($"Person:{tuple.Item1}");
            }

            return Tuple.Create(personId, tuple.Item2, tuple.Item3);
        }

        #endregion

        #region fixture configuration

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Parameters follow the column list in order; Global is written even though it is not
            // part of the key.
            cmd.CommandText = @"INSERT OR REPLACE INTO UserPermission (""Id"", ""SyncId"", ""SyncStatus"", ""Entity"", ""Global"", ""Mode"", ""UserId"") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The update runs only when some stored column differs from the new values; EXCEPT
            // compares NULLs as equal.
            cmd.CommandText = @"UPDATE OR REPLACE UserPermission SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""Entity"" = @3, ""Global"" = @4, ""Mode"" = @5, ""UserId"" = @6 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""Entity"", ""Global"", ""Mode"", ""UserId"" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Same positional layout as the SQL: Id, SyncId, SyncStatus, Entity, Global, Mode, UserId.
        /// </summary>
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
                // Entity (@3) and Mode (@5) get no DbType, so their type is left to the provider
                // and the bound value.
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@3";
                prm.Direction = ParameterDirection.Input;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@4";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Boolean;
                prm.IsNullable = false;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@5";
                prm.Direction = ParameterDirection.Input;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
            {
                DbParameter prm = cmd.CreateParameter();
                prm.ParameterName = "@6";
                prm.Direction = ParameterDirection.Input;
                prm.DbType = DbType.Int64;
                prm.IsNullable = true;
                cmd.Parameters.Add(prm);
            }
        }

        /// <summary>
        /// Permissions get no sync id and are always stored as Synchronized.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model
            , IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is Permission_MDTO pm)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], null);
                BindSyncStatus(cmd.Parameters[2], DataSyncStatus.Synchronized);
                BindValue(cmd.Parameters[3], EntityColumn, typeof(string), pm.Entity);
                BindValue(cmd.Parameters[4], "Global", typeof(bool), pm.Global);
                // LoadIdMap reads this column back with GetString or as NULL when it builds its
                // keys.
                BindValue(cmd.Parameters[5], ModeColumn, typeof(PermissionMode?), pm.Mode);
                // UserId comes from the user that TryAdd saved as state, read back with
                // GetStateOrDefault and resolved through the "Person" id map.
                BindForeignKey(cmd.Parameters[6], UserIdColumn, "Person", GetStateOrDefault<User_DTO>(modelSet, model), modelSet, idSet);
            }
        }

        #endregion
    }
}
