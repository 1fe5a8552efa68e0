/*
 * Writes AssetHistoryLong_DTO records into the AssetHistoryLong table during an import. The
 * handler supplies an insert command and an update command. Each is built from the caller's
 * command factory and carries the same seven positional parameters. BindParameters then fills
 * those parameters for one record at a time. The SQL placeholders @0–@6, the order in which
 * CreateCommandParameters adds the parameters, and the indexes BindParameters writes to must all
 * line up.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class AssetHistoryLongImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Hands the base class the target table name and the one DTO type this handler accepts.
        /// </summary>
        internal AssetHistoryLongImportHandler()
            : base("AssetHistoryLong", [typeof(AssetHistoryLong_DTO)]) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite conflict handling: if a row already holds the same
            // primary key or unique value, that row is deleted and this one is written in its
            // place, so importing the same record twice does not fail.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetHistoryLong (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The EXISTS … EXCEPT guard makes the update a no-op when nothing changed. If the
            // stored (5, 0, 3, 'a', 42, 9) equals the bound values, EXCEPT removes the whole row
            // (two NULLs count as equal), EXISTS is false and nothing is written. A difference in
            // any one column lets the update through.
            cmd.CommandText = "UPDATE OR REPLACE AssetHistoryLong SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"HistoryId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Both commands use this layout, so one BindParameters serves either of them. Parameters
        /// are added in index order 0–6 because binding reaches them by position, not by name.
        /// </summary>
        static void CreateCommandParameters(DbCommand cmd)
        {
            var id = cmd.CreateParameter();
            id.ParameterName = "@0";
            id.Direction = ParameterDirection.Input;
            id.DbType = DbType.Int64;
            id.IsNullable = false;
            cmd.Parameters.Add(id);

            var syncId = cmd.CreateParameter();
            syncId.ParameterName = "@1";
            syncId.Direction = ParameterDirection.Input;
            syncId.DbType = DbType.Int64;
            syncId.IsNullable = true;
            cmd.Parameters.Add(syncId);

            var syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@2";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);

            var attribute = cmd.CreateParameter();
            attribute.ParameterName = "@3";
            attribute.Direction = ParameterDirection.Input;
            attribute.DbType = DbType.Int64;
            attribute.IsNullable = true;
            cmd.Parameters.Add(attribute);

            // Uuid gets no DbType, so the provider's default or value-based type applies.
            var uuid = cmd.CreateParameter();
            uuid.ParameterName = "@4";
            uuid.Direction = ParameterDirection.Input;
            uuid.IsNullable = true;
            cmd.Parameters.Add(uuid);

            var value = cmd.CreateParameter();
            value.ParameterName = "@5";
            value.Direction = ParameterDirection.Input;
            value.DbType = DbType.Int64;
            value.IsNullable = false;
            cmd.Parameters.Add(value);

            var history = cmd.CreateParameter();
            history.ParameterName = "@6";
            history.Direction = ParameterDirection.Input;
            history.DbType = DbType.Int64;
            history.IsNullable = true;
            cmd.Parameters.Add(history);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type is skipped, and the parameters keep whatever values they
            // last held.
            if (model is AssetHistoryLong_DTO objModel)
            {
                // The local row id goes into Id, while the DTO's own Id is stored as SyncId.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], objModel.Id);
                BindSyncStatus(cmd.Parameters[2], objModel);
                // Each foreign key is bound from the referenced object together with the model and
                // id maps, along with its column name and the referenced type's name.
                BindForeignKey(cmd.Parameters[3], "AttributeId", nameof(EavAttribute), objModel.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(objModel.Uuid), typeof(string), objModel.Uuid);
                BindValue(cmd.Parameters[5], nameof(objModel.Value), typeof(long), objModel.Value);
                BindForeignKey(cmd.Parameters[6], "HistoryId", nameof(AssetHistory), objModel.History, modelSet, idSet);
            }
        }
    }
}
