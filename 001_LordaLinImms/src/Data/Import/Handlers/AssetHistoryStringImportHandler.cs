/*
 * Writes AssetHistoryString_DTO records into the AssetHistoryString table during an import, in the
 * same way as the long-valued handler. The one difference is that Value is text. Its parameter has
 * no DbType and accepts null. An insert command and a change-only update command share one
 * seven-parameter layout, and BindParameters fills that layout by position for each record.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class AssetHistoryStringImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the table name and the single accepted DTO type to the base class.
        /// </summary>
        internal AssetHistoryStringImportHandler()
            : base("AssetHistoryString", [typeof(AssetHistoryString_DTO)]) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // With OR REPLACE, a row that collides on the primary key or a unique column is
            // removed and replaced by this one instead of raising an error.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetHistoryString (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The row is rewritten only when at least one column differs from the bound values.
            // For example, a stored Value 'x' against a bound 'y' leaves a row after EXCEPT, so
            // EXISTS is true and the update runs. Identical values leave nothing and skip the
            // write.
            cmd.CommandText = "UPDATE OR REPLACE AssetHistoryString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"HistoryId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"HistoryId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Index order matters: BindParameters writes to Parameters[0] through [6], so adding these
        /// in another order would put values into the wrong columns.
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

            var uuid = cmd.CreateParameter();
            uuid.ParameterName = "@4";
            uuid.Direction = ParameterDirection.Input;
            uuid.IsNullable = true;
            cmd.Parameters.Add(uuid);

            // Value has no DbType and may be null, so an absent string is accepted here, whereas
            // the long handler marks its Value non-nullable.
            var value = cmd.CreateParameter();
            value.ParameterName = "@5";
            value.Direction = ParameterDirection.Input;
            value.IsNullable = true;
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
            // Other model types fall through without binding anything.
            if (model is AssetHistoryString_DTO objModel)
            {
                BindId(cmd.Parameters[0], id);
                // SyncId takes the DTO's Id, and Id takes the row id passed in by the caller.
                BindSyncId(cmd.Parameters[1], objModel.Id);
                BindSyncStatus(cmd.Parameters[2], objModel);
                BindForeignKey(cmd.Parameters[3], "AttributeId", nameof(EavAttribute), objModel.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(objModel.Uuid), typeof(string), objModel.Uuid);
                // The declared type passed here is string, matching the untyped, nullable Value
                // parameter.
                BindValue(cmd.Parameters[5], nameof(objModel.Value), typeof(string), objModel.Value);
                BindForeignKey(cmd.Parameters[6], "HistoryId", nameof(AssetHistory), objModel.History, modelSet, idSet);
            }
        }
    }
}
