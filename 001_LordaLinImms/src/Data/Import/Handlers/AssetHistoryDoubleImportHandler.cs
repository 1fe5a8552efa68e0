/*
 * Writes imported AssetHistoryDouble_DTO records into the AssetHistoryDouble table. It builds an
 * insert command and an update command from a factory, and both share one layout of seven
 * parameters, @0 through @6. BindParameters fills those parameters positionally from a DTO.
 * Because the SQL column lists, the parameter creation order and the binding indexes all follow
 * Id, SyncId, SyncStatus, AttributeId, Uuid, Value and HistoryId, any schema change has to be
 * applied to all three.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    using LordaLin.Imms.Client;

    internal sealed class AssetHistoryDoubleImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Hands the base class this handler's table name and the DTO type it processes.
        /// </summary>
        internal AssetHistoryDoubleImportHandler() : base(
            nameof(AssetHistoryDouble), [typeof(AssetHistoryDouble_DTO)])
        {
        }

        protected override DbCommand CreateInsertCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // OR REPLACE lets SQLite drop a conflicting row on a primary-key or unique clash
            // before inserting, so an Id that is already present is overwritten.
            cmd.CommandText =
"INSERT OR REPLACE INTO " + nameof(AssetHistoryDouble) +
" (\"" + nameof(AssetHistoryDouble.Id) +
"\", \"" + nameof(AssetHistoryDouble.SyncId) +
"\", \"" + nameof(AssetHistoryDouble.SyncStatus) +
"\", \"" + nameof(AssetHistoryDouble.AttributeId) +
"\", \"" + nameof(AssetHistoryDouble.Uuid) +
"\", \"" + nameof(AssetHistoryDouble.Value) +
"\", \"" + nameof(AssetHistoryDouble.HistoryId) +
"\") VALUES(@0, @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(
            Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();

            // The update changes row @0 only if some column differs from its new value. The stored
            // tuple EXCEPT the parameter tuple is empty when all six values match, counting NULLs
            // as equal. For example, Value 2.5 stored and 2.5 bound, with everything else equal,
            // writes nothing. Value 3.0 bound leaves one row, so EXISTS is true.
            cmd.CommandText =
"UPDATE OR REPLACE " + nameof(AssetHistoryDouble) +
" SET \"" + nameof(AssetHistoryDouble.SyncId) +
"\" = @1, \"" + nameof(AssetHistoryDouble.SyncStatus) +
"\" = @2, \"" + nameof(AssetHistoryDouble.AttributeId) +
"\" = @3, \"" + nameof(AssetHistoryDouble.Uuid) +
"\" = @4, \"" + nameof(AssetHistoryDouble.Value) +
"\" = @5, \"" + nameof(AssetHistoryDouble.HistoryId) +
"\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"" + nameof(AssetHistoryDouble.SyncId) +
"\", \"" + nameof(AssetHistoryDouble.SyncStatus) +
"\", \"" + nameof(AssetHistoryDouble.AttributeId) +
"\", \"" + nameof(AssetHistoryDouble.Uuid) +
"\", \"" + nameof(AssetHistoryDouble.Value) +
"\", \"" + nameof(AssetHistoryDouble.HistoryId) +
"\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";

            CreateCommandParameters(cmd);

            return cmd;
        }

        /// <summary>
        /// The creation order of these parameters fixes their indexes, which both command texts and
        /// BindParameters depend on.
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
            param5.DbType = DbType.Double;
            // Value is a REAL NOT NULL column, so this double parameter is non-nullable, like @0
            // and @2.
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
            // The parameters are filled only when the model is an AssetHistoryDouble_DTO.
            if (model is AssetHistoryDouble_DTO m)
            {
                // "Id" INTEGER NOT NULL CONSTRAINT "PK_AssetHistoryDouble" PRIMARY KEY AUTOINCREMENT, 
                BindId(cmd.Parameters[0], id);
                // "SyncId" INTEGER NULL, 
                BindSyncId(cmd.Parameters[1], m.Id);
                // "SyncStatus" INTEGER NOT NULL, 
                BindSyncStatus(cmd.Parameters[2], m);
                // "AttributeId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[3], nameof(m.Attribute) + "Id", nameof(EavAttribute), m.Attribute, modelSet, idSet);
                // "Uuid" TEXT NULL, 
                BindValue(cmd.Parameters[4], nameof(m.Uuid), typeof(string), m.Uuid);
                // "Value" REAL NOT NULL, 
                BindValue(cmd.Parameters[5], nameof(m.Value), typeof(double), m.Value);
                // "HistoryId" INTEGER NULL, 
                BindForeignKey(cmd.Parameters[6], nameof(m.History) + "Id", nameof(AssetHistory), m.History, modelSet, idSet);
            }
        }
    }
}
