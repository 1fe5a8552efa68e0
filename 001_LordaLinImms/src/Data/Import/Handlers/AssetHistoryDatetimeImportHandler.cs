/*
 * Writes imported AssetHistoryDatetime_DTO records into the AssetHistoryDatetime table using a
 * paired insert command and update command. Each command comes from the supplied factory and gets
 * the same seven parameters, @0 through @6. BindParameters then fills those parameters by position
 * from one DTO. The column order Id, SyncId, SyncStatus, AttributeId, Uuid, Value and HistoryId is
 * shared by both SQL strings, the parameter list and the binding code, so those must stay in step.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using LordaLin.Imms.Client;

    internal sealed class AssetHistoryDatetimeImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Tells the base class which table to write and which DTO type it will be handed.
        /// </summary>
        internal AssetHistoryDatetimeImportHandler() : base(
            nameof(AssetHistoryDatetime), [typeof(AssetHistoryDatetime_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // If a row with the same Id or another unique value already exists, OR REPLACE removes
            // it first, so a repeated import replaces the row rather than raising a constraint
            // error.
            cmd.CommandText =
"INSERT OR REPLACE INTO " + nameof(AssetHistoryDatetime) +
" (\"" + nameof(AssetHistoryDatetime.Id) +
"\", \"" + nameof(AssetHistoryDatetime.SyncId) +
"\", \"" + nameof(AssetHistoryDatetime.SyncStatus) +
"\", \"" + nameof(AssetHistoryDatetime.AttributeId) +
"\", \"" + nameof(AssetHistoryDatetime.Uuid) +
"\", \"" + nameof(AssetHistoryDatetime.Value) +
"\", \"" + nameof(AssetHistoryDatetime.HistoryId) +
"\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // The update targets Id @0 only when the stored columns differ from @1..@6. The
            // correlated SELECT minus the parameter row is empty when every value matches, with
            // NULL equal to NULL. For example, an unchanged Value and HistoryId yield no rows, so
            // EXISTS is false and nothing is written. A changed Value yields one row, so the
            // update proceeds.
            cmd.CommandText =
"UPDATE OR REPLACE " + nameof(AssetHistoryDatetime) +
" SET \"" + nameof(AssetHistoryDatetime.SyncId) +
"\" = @1, \"" + nameof(AssetHistoryDatetime.SyncStatus) +
"\" = @2, \"" + nameof(AssetHistoryDatetime.AttributeId) +
"\" = @3, \"" + nameof(AssetHistoryDatetime.Uuid) +
"\" = @4, \"" + nameof(AssetHistoryDatetime.Value) +
"\" = @5, \"" + nameof(AssetHistoryDatetime.HistoryId) +
"\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"" + nameof(AssetHistoryDatetime.SyncId) +
"\", \"" + nameof(AssetHistoryDatetime.SyncStatus) +
"\", \"" + nameof(AssetHistoryDatetime.AttributeId) +
"\", \"" + nameof(AssetHistoryDatetime.Uuid) +
"\", \"" + nameof(AssetHistoryDatetime.Value) +
"\", \"" + nameof(AssetHistoryDatetime.HistoryId) +
"\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// The parameters are added in column order because both commands and BindParameters refer
        /// to them by position.
        /// </summary>
        private static void CreateCommandParameters(
            DbCommand cmd)
        {
            var param0 = cmd.CreateParameter();
            param0.ParameterName = "@0";
            param0.Direction = ParameterDirection.Input;
            param0.DbType = DbType.Int64;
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
            param4.IsNullable = true;

            cmd.Parameters.Add(param4);

            var param5 = cmd.CreateParameter();
            param5.ParameterName = "@5";
            param5.Direction = ParameterDirection.Input;
            param5.DbType = DbType.DateTime;
            // The Value column is NOT NULL, so this DateTime parameter is marked non-nullable,
            // like @0 and @2.
            param5.IsNullable = false;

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
            // A model that is not an AssetHistoryDatetime_DTO leaves the parameters as they were.
            if (model is AssetHistoryDatetime_DTO m)
            {
                // "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryDatetime" PRIMARY KEY AUTOINCREMENT, 
                BindId(cmd.Parameters[0], id);
                // "SyncId" INTEGER NULL, 
                BindSyncId(cmd.Parameters[1], m.Id);
                // "SyncStatus" INTEGER NOT NULL, 
                BindSyncStatus(cmd.Parameters[2], m);
                // "AttributeId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[3], nameof(m.Attribute) + "Id", nameof(EavAttribute), m.Attribute, modelSet, idSet);
                // "Uuid" TEXT NULL, 
                BindValue(cmd.Parameters[4], nameof(m.Uuid), typeof(string), m.Uuid);
                // "Value" TEXT NOT NULL, 
                BindValue(cmd.Parameters[5], nameof(m.Value), typeof(DateTime), m.Value);
                // "HistoryId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[6], nameof(m.History) + "Id", nameof(AssetHistory), m.History, modelSet, idSet);
            }
        }
    }
}
