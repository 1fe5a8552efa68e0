/*
 * Writes imported AssetHistoryChoice_DTO records into the AssetHistoryChoice table through one
 * insert command and one update command. Both commands are built from the caller's factory and
 * share one set of seven positional parameters, which BindParameters fills from a model. The SQL
 * column lists, CreateCommandParameters and BindParameters all depend on the same order: Id,
 * SyncId, SyncStatus, AttributeId, Uuid, ValueId and HistoryId map to @0 through @6. Adding or
 * moving a column therefore means changing all three places together.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using LordaLin.Imms.Client;

    internal sealed class AssetHistoryChoiceImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the base class the table name and the one DTO type this handler accepts.
        /// </summary>
        internal AssetHistoryChoiceImportHandler() : base(
            nameof(AssetHistoryChoice), [typeof(AssetHistoryChoice_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // With INSERT OR REPLACE, SQLite deletes any existing row whose primary key or unique
            // column clashes before it inserts, so importing the same Id again overwrites that row
            // instead of failing.
            cmd.CommandText =
"INSERT OR REPLACE INTO " + nameof(AssetHistoryChoice) +
" (\"" + nameof(AssetHistoryChoice.Id) +
"\", \"" + nameof(AssetHistoryChoice.SyncId) +
"\", \"" + nameof(AssetHistoryChoice.SyncStatus) +
"\", \"" + nameof(AssetHistoryChoice.AttributeId) +
"\", \"" + nameof(AssetHistoryChoice.Uuid) +
"\", \"" + nameof(AssetHistoryChoice.ValueId) +
"\", \"" + nameof(AssetHistoryChoice.HistoryId) +
"\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // The WHERE clause limits the update to row @0, and EXISTS skips the write when
            // nothing would change, because EXCEPT treats NULLs as equal. A stored row (1, 0, 4,
            // 'a', 7, 9) against identical values in @1..@6 leaves an empty set, so nothing is
            // written. A new HistoryId of 10 leaves one row, so the update runs.
            cmd.CommandText =
"UPDATE OR REPLACE " + nameof(AssetHistoryChoice) +
" SET \"" + nameof(AssetHistoryChoice.SyncId) +
"\" = @1, \"" + nameof(AssetHistoryChoice.SyncStatus) +
"\" = @2, \"" + nameof(AssetHistoryChoice.AttributeId) +
"\" = @3, \"" + nameof(AssetHistoryChoice.Uuid) +
"\" = @4, \"" + nameof(AssetHistoryChoice.ValueId) +
"\" = @5, \"" + nameof(AssetHistoryChoice.HistoryId) +
"\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"" + nameof(AssetHistoryChoice.SyncId) +
"\", \"" + nameof(AssetHistoryChoice.SyncStatus) +
"\", \"" + nameof(AssetHistoryChoice.AttributeId) +
"\", \"" + nameof(AssetHistoryChoice.Uuid) +
"\", \"" + nameof(AssetHistoryChoice.ValueId) +
"\", \"" + nameof(AssetHistoryChoice.HistoryId) +
"\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// BindParameters reads these parameters by index, so the Add order here must match the
        /// column order in both command texts.
        /// </summary>
        private static void CreateCommandParameters(
            DbCommand cmd)
        {
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
            // Only @0 (Id) and @2 (SyncStatus) are NOT NULL columns, so only those two parameters
            // are marked non-nullable.
            param0.IsNullable = false;

            cmd.Parameters.Add(param0);

            var param1 = cmd.CreateParameter();
            param1.ParameterName = "@1";
            param1.Direction = ParameterDirection.Input;
            param1.DbType = DbType.Int64;
            param1.IsNullable = true;

            cmd.Parameters.Add(param1);

            var param2 = cmd.CreateParameter();
            param2.ParameterName = "@2";
            param2.Direction = ParameterDirection.Input;
            param2.DbType = DbType.Int32;
            param2.IsNullable = false;

            cmd.Parameters.Add(param2);

            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.DbType = DbType.Int64;
            param3.IsNullable = true;

            cmd.Parameters.Add(param3);

            var param4 = cmd.CreateParameter();
            param4.ParameterName = "@4";
            param4.Direction = ParameterDirection.Input;
            // Uuid is the only parameter without an assigned DbType, so it stays at the provider's
            // default.
            param4.IsNullable = true;

            cmd.Parameters.Add(param4);

            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.Int64;
            param5.IsNullable = true;

            cmd.Parameters.Add(param5);

            var param6 = cmd.CreateParameter();
            param6.ParameterName = "@6";
            param6.Direction = ParameterDirection.Input;
            param6.DbType = DbType.Int64;
            param6.IsNullable = true;

            cmd.Parameters.Add(param6);
        }

        protected override void BindParameters(
            DbCommand cmd,
            long id,
            IClassCode model,
            IDataModelMapSet modelSet,
            IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing.
            if (model is AssetHistoryChoice_DTO m)
            {
                // "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryChoice" PRIMARY KEY AUTOINCREMENT, 
                BindId(cmd.Parameters[0], id);
                // "SyncId" INTEGER NULL, 
                BindSyncId(cmd.Parameters[1], m.Id);
                // "SyncStatus" INTEGER NOT NULL, 
                BindSyncStatus(cmd.Parameters[2], m);
                // "AttributeId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[3], nameof(m.Attribute) + "Id", nameof(EavAttribute), m.Attribute, modelSet, idSet);
                // "Uuid" TEXT NULL, 
                BindValue(cmd.Parameters[4], nameof(m.Uuid), typeof(string), m.Uuid);
                // "ValueId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[5], nameof(m.Value) + "Id", nameof(AttributeChoice), m.Value, modelSet, idSet);
                // "HistoryId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[6], nameof(m.History) + "Id", nameof(AssetHistory), m.History, modelSet, idSet);
            }
        }
    }
}
