/*
 * Imports RequestLog_DTO records into the SQLite RequestLog table through thirteen positional
 * parameters. The constructor ties the handler to its table name and DTO type in
 * SyncIdImportHandler. The insert and update overrides each take a command from the caller's
 * factory, set the SQL and attach a shared parameter list. BindParameters fills that list from a
 * DTO, a local id and the maps that resolve the user reference. The update writes a row only when
 * some column actually changes.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using LordaLin.Imms.Client;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class RequestLogImportHandler
        : SyncIdImportHandler
    {
        internal RequestLogImportHandler()
            : base("RequestLog",typeof(RequestLog_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            // Only SQL text and parameters are added here; the command object itself comes from
            // the factory.
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE removes a row that already holds the same Id or another unique
            // key, then inserts this one, so it never fails on a duplicate.
            cmd.CommandText
                = "INSERT OR REPLACE INTO RequestLog (\"Id\", \"SyncId\", \"SyncStatus\", \"Body\", \"Date\", \"FailureReason\", \"Headers\", \"IpAddress\", \"Method\", \"Path\", \"Source\", \"Successful\", \"UserId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // For example, if every stored column equals the incoming value, SELECT ... EXCEPT
            // SELECT ... returns no row, EXISTS is false and nothing is written. If only
            // FailureReason differs, say NULL stored and "timeout" incoming, one row remains and
            // the update runs. Pairs that are NULL on both sides count as equal under EXCEPT,
            // where a plain <> comparison would yield NULL.
            cmd.CommandText
                = "UPDATE OR REPLACE RequestLog SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Body\" = @3, \"Date\" = @4, \"FailureReason\" = @5, \"Headers\" = @6, \"IpAddress\" = @7, \"Method\" = @8, \"Path\" = @9, \"Source\" = @10, \"Successful\" = @11, \"UserId\" = @12 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Body\", \"Date\", \"FailureReason\", \"Headers\", \"IpAddress\", \"Method\", \"Path\", \"Source\", \"Successful\", \"UserId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(
            DbCommand cmd)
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
            // SyncStatus is an Int32 and marked non-nullable, like Id.
            var syncStatus = cmd.CreateParameter();
            syncStatus.ParameterName = "@2";
            syncStatus.Direction = ParameterDirection.Input;
            syncStatus.DbType = DbType.Int32;
            syncStatus.IsNullable = false;
            cmd.Parameters.Add(syncStatus);
            // Text columns such as Body carry no DbType and are typed from the bound value.
            var body = cmd.CreateParameter();
            body.ParameterName = "@3";
            body.Direction = ParameterDirection.Input;
            body.IsNullable = true;
            cmd.Parameters.Add(body);
            // Date is typed as DateTime but nullable, matching the DateTime? value bound to it.
            var date = cmd.CreateParameter();
            date.ParameterName = "@4";
            date.Direction = ParameterDirection.Input;
            date.DbType = DbType.DateTime;
            date.IsNullable = true;
            cmd.Parameters.Add(date);
            var failureReason = cmd.CreateParameter();
            failureReason.ParameterName = "@5";
            failureReason.Direction = ParameterDirection.Input;
            failureReason.IsNullable = true;
            cmd.Parameters.Add(failureReason);
            var headers = cmd.CreateParameter();
            headers.ParameterName = "@6";
            headers.Direction = ParameterDirection.Input;
            headers.IsNullable = true;
            cmd.Parameters.Add(headers);
            var ipAddress = cmd.CreateParameter();
            ipAddress.ParameterName = "@7";
            ipAddress.Direction = ParameterDirection.Input;
            ipAddress.IsNullable = true;
            cmd.Parameters.Add(ipAddress);
            var method = cmd.CreateParameter();
            method.ParameterName = "@8";
            method.Direction = ParameterDirection.Input;
            method.IsNullable = true;
            cmd.Parameters.Add(method);
            var path = cmd.CreateParameter();
            path.ParameterName = "@9";
            path.Direction = ParameterDirection.Input;
            path.IsNullable = true;
            cmd.Parameters.Add(path);
            var source = cmd.CreateParameter();
            source.ParameterName = "@10";
            source.Direction = ParameterDirection.Input;
            source.IsNullable = true;
            cmd.Parameters.Add(source);
            // Successful is a non-nullable Boolean because the DTO property is a plain bool.
            var successful = cmd.CreateParameter();
            successful.ParameterName = "@11";
            successful.Direction = ParameterDirection.Input;
            successful.DbType = DbType.Boolean;
            successful.IsNullable = false;
            cmd.Parameters.Add(successful);
            // UserId is a nullable Int64 holding a foreign key.
            var userId = cmd.CreateParameter();
            userId.ParameterName = "@12";
            userId.Direction = ParameterDirection.Input;
            userId.DbType = DbType.Int64;
            userId.IsNullable = true;
            cmd.Parameters.Add(userId);
        }

        protected override void BindParameters(
            DbCommand cmd,long id,IClassCode model,
            IDataModelMapSet modelSet,IReadOnlyDictionary<string,IDataTableIdMap> idSet)
        {
            // Only a RequestLog_DTO is bound; for any other model the parameters are left as they
            // are.
            if (model is RequestLog_DTO unpacked) {
                this.BindId(cmd.Parameters[0],id);
                // SyncId takes the DTO's Id, which is separate from the local id at @0.
                this.BindSyncId(cmd.Parameters[1],unpacked.Id);
                this.BindSyncStatus(cmd.Parameters[2],unpacked);
                this.BindValue(cmd.Parameters[3],nameof(unpacked.Body),typeof(string),unpacked.Body);
                this.BindValue(cmd.Parameters[4],nameof(unpacked.Date),typeof(System.DateTime?),unpacked.Date);
                this.BindValue(cmd.Parameters[5],nameof(unpacked.FailureReason),typeof(string),unpacked.FailureReason);
                this.BindValue(cmd.Parameters[6],nameof(unpacked.Headers),typeof(string),unpacked.Headers);
                this.BindValue(cmd.Parameters[7],nameof(unpacked.IpAddress),typeof(string),unpacked.IpAddress);
                this.BindValue(cmd.Parameters[8],nameof(unpacked.Method),typeof(string),unpacked.Method);
                this.BindValue(cmd.Parameters[9],nameof(unpacked.Path),typeof(string),unpacked.Path);
                this.BindValue(cmd.Parameters[10],nameof(unpacked.Source),typeof(string),unpacked.Source);
                this.BindValue(cmd.Parameters[11],nameof(unpacked.Successful),typeof(bool),unpacked.Successful);
                // The user is bound as a reference, not a value. BindForeignKey receives the
                // column name, the target table Person, the referenced object and both maps, and
                // its result goes into @12.
                this.BindForeignKey(cmd.Parameters[12],"UserId","Person",unpacked.User,modelSet,idSet);
            }
        }
    }

}
