/*
 * Turns a DeviceInheritedEavJob_DTO into a row of the DeviceInheritedEavJob table. It does this
 * with an insert command and a change-only update command that share nineteen positional
 * parameters, @0 to @18. Both command builders set their SQL text and then call
 * CreateCommandParameters, so cmd.Parameters[i] is the parameter named @i. BindParameters fills
 * those positions by index for each imported model, putting the local key in Id and the DTO's own
 * Id in SyncId. The column lists, the parameter declarations and the bind calls must stay in the
 * same order, or values land in the wrong columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DeviceInheritedEavJobImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the single DTO type this handler accepts to the
        /// SyncIdImportHandler base.
        /// </summary>
        internal DeviceInheritedEavJobImportHandler()
            : base("DeviceInheritedEavJob", [typeof(DeviceInheritedEavJob_DTO)])
        { }

        /// <summary>
        /// Takes a fresh command from the factory, sets its text before adding parameters, and
        /// returns it unbound, ready for BindParameters.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE is SQLite's conflict clause. When the new row breaks a uniqueness
            // constraint, such as an existing Id, the old row is deleted and this one is written.
            // Importing the same record twice therefore leaves one row instead of failing.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceInheritedEavJob (\"Id\", \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\", \"Flags\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Uses the same parameter set as the insert, so one BindParameters call serves either
        /// command.
        /// </summary>
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS (SELECT columns EXCEPT SELECT parameters) guard changes the row only when
            // some value differs. For example, stored Attempt 1 against bound Attempt 2 leaves the
            // stored row in the EXCEPT result, so EXISTS is true and the update runs; if all 18
            // values match, the result is empty and nothing is touched. EXCEPT treats two NULLs as
            // equal, so a NULL CancelRequestedAt against a NULL parameter counts as unchanged. @0
            // appears only in the WHERE clause.
            cmd.CommandText = "UPDATE OR REPLACE DeviceInheritedEavJob SET \"DeviceId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"Attempt\" = @4, \"CancelRequested\" = @5, \"CancelRequestedAt\" = @6, \"CancelRequestedById\" = @7, \"Completed\" = @8, \"CreatedById\" = @9, \"Created\" = @10, \"LastUpdated\" = @11, \"Messages\" = @12, \"ProcessedCount\" = @13, \"Started\" = @14, \"Status\" = @15, \"Submitted\" = @16, \"Success\" = @17, \"Flags\" = @18 WHERE Id = @0 AND EXISTS (SELECT \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\", \"Flags\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter parameter;
            // @0 carries the local row key and is marked non-nullable.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@0";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@1";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@2";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @3 holds the sync status as an Int32. Together with @0 and @18, it is one of only
            // three parameters here marked non-nullable.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@3";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@4";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@5";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Boolean;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@6";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@7";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@8";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@9";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@10";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@11";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @12, bound from the Messages string, gets no DbType, so its type is left to the
            // provider's default.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@12";
            parameter.Direction = ParameterDirection.Input;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@13";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@14";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @15 is declared Int32, while BindParameters passes a ProcessingStatus? value for it.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@15";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@16";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@17";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Boolean;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @18 is non-nullable, matching the plain int Flags value bound to it.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@18";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Fills the parameters of whichever command is passed, insert or update, for one model.
        /// The id argument becomes the Id column, while dtoModel.Id becomes SyncId, so the local
        /// key and the DTO's own id are kept apart.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // A model of any other type binds nothing.
            if (model is DeviceInheritedEavJob_DTO dtoModel)
            {
                BindId(cmd.Parameters[0], id);

                // Each foreign key call takes the column name, the referenced table's name, the
                // referenced object, and modelSet and idSet. The table name need not match the
                // column: CancelRequestedById and CreatedById both name Person.
                BindForeignKey(cmd.Parameters[1], "DeviceId", "Device", dtoModel.Device, modelSet, idSet);
                BindSyncId(cmd.Parameters[2], dtoModel.Id);
                // The sync status is taken from the whole DTO, not from a single property.
                BindSyncStatus(cmd.Parameters[3], dtoModel);
                BindValue(cmd.Parameters[4], "Attempt", typeof(int?), dtoModel.Attempt);
                BindValue(cmd.Parameters[5], "CancelRequested", typeof(bool?), dtoModel.CancelRequested);
                BindValue(cmd.Parameters[6], "CancelRequestedAt", typeof(DateTime?), dtoModel.CancelRequestedAt);
                BindForeignKey(cmd.Parameters[7], "CancelRequestedById", "Person", dtoModel.CancelRequestedBy, modelSet, idSet);
                BindValue(cmd.Parameters[8], "Completed", typeof(DateTime?), dtoModel.Completed);
                BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", dtoModel.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[10], "Created", typeof(DateTime?), dtoModel.Created);
                BindValue(cmd.Parameters[11], "LastUpdated", typeof(DateTime?), dtoModel.LastUpdated);
                BindValue(cmd.Parameters[12], "Messages", typeof(string), dtoModel.Messages);
                BindValue(cmd.Parameters[13], "ProcessedCount", typeof(int?), dtoModel.ProcessedCount);
                BindValue(cmd.Parameters[14], "Started", typeof(DateTime?), dtoModel.Started);
                BindValue(cmd.Parameters[15], "Status", typeof(ProcessingStatus?), dtoModel.Status);
                BindValue(cmd.Parameters[16], "Submitted", typeof(DateTime?), dtoModel.Submitted);
                BindValue(cmd.Parameters[17], "Success", typeof(bool?), dtoModel.Success);
                BindValue(cmd.Parameters[18], "Flags", typeof(int), dtoModel.Flags);
            }
        }
    }
}
