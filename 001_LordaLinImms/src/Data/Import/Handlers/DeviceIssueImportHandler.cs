/*
 * Maps a DeviceIssue_DTO onto the DeviceIssue table with an insert command and a change-only
 * update command that share fourteen positional parameters, @0 to @13. Each command builder sets
 * its SQL text and then calls CreateCommandParameters, so cmd.Parameters[i] is always the
 * parameter named @i. BindParameters fills them by that index for each model. The Id column takes
 * the local key passed in as id, and SyncId takes the DTO's own Id. Column lists, parameter
 * declarations and bind calls have to be kept in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DeviceIssueImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Hands the table name DeviceIssue and the one accepted DTO type to the base handler.
        /// </summary>
        internal DeviceIssueImportHandler()
            : base("DeviceIssue", [typeof(DeviceIssue_DTO)])
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // INSERT OR REPLACE makes a row that collides on a unique key, such as an existing Id,
            // replace the old one instead of raising an error.
            cmd.CommandText = "INSERT OR REPLACE INTO DeviceIssue (\"Id\", \"CauseId\", \"Disabled\", \"ResolutionId\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"LocationId\", \"ResolveBeforeId\", \"SrId\", \"TimeOccurred\", \"TimeRestored\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXCEPT guard compares all thirteen stored columns with the bound values and lets
            // the update through only when at least one differs. If only TimeRestored moves from
            // NULL to a time, EXCEPT keeps the stored row, EXISTS is true and the row is
            // rewritten. An identical row, NULLs included, is left alone.
            cmd.CommandText = "UPDATE OR REPLACE DeviceIssue SET \"CauseId\" = @1, \"Disabled\" = @2, \"ResolutionId\" = @3, \"SyncId\" = @4, \"SyncStatus\" = @5, \"AssetId\" = @6, \"DeviceId\" = @7, \"LocationId\" = @8, \"ResolveBeforeId\" = @9, \"SrId\" = @10, \"TimeOccurred\" = @11, \"TimeRestored\" = @12, \"Uuid\" = @13 WHERE Id = @0 AND EXISTS (SELECT \"CauseId\", \"Disabled\", \"ResolutionId\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"DeviceId\", \"LocationId\", \"ResolveBeforeId\", \"SrId\", \"TimeOccurred\", \"TimeRestored\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter parameter;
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

            // @2 (Disabled) is a non-nullable Boolean, matching the plain bool bound to it.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@2";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Boolean;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@3";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@4";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@5";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@6";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @7 and @10, the DeviceId and SrId foreign keys, are the only foreign-key parameters
            // marked non-nullable. CauseId, ResolutionId, AssetId, LocationId and ResolveBeforeId
            // all allow NULL.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@7";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@8";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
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
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@11";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@12";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.DateTime;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @13 (Uuid) has no DbType set, leaving its type to the provider's default.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@13";
            parameter.Direction = ParameterDirection.Input;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Binds one DeviceIssue_DTO into whichever of the two commands is passed; any other model
        /// type binds nothing. Seven of the fourteen values are foreign keys handed to
        /// BindForeignKey together with modelSet and idSet.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DeviceIssue_DTO dtoModel)
            {
                BindId(cmd.Parameters[0], id);

                BindForeignKey(cmd.Parameters[1], "CauseId", "ProblemCause", dtoModel.Cause, modelSet, idSet);
                BindValue(cmd.Parameters[2], "Disabled", typeof(bool), dtoModel.Disabled);
                BindForeignKey(cmd.Parameters[3], "ResolutionId", "Resolution", dtoModel.Resolution, modelSet, idSet);
                // SyncId gets dtoModel.Id, while @0 above got the id argument.
                BindSyncId(cmd.Parameters[4], dtoModel.Id);
                BindSyncStatus(cmd.Parameters[5], dtoModel);
                BindForeignKey(cmd.Parameters[6], "AssetId", "Asset", dtoModel.Asset, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "DeviceId", "Device", dtoModel.Device, modelSet, idSet);
                BindForeignKey(cmd.Parameters[8], "LocationId", "Location", dtoModel.Location, modelSet, idSet);
                // ResolveBeforeId refers to the EntityState table, a name that does not follow
                // from the column name.
                BindForeignKey(cmd.Parameters[9], "ResolveBeforeId", "EntityState", dtoModel.ResolveBefore, modelSet, idSet);
                BindForeignKey(cmd.Parameters[10], "SrId", "SR", dtoModel.Sr, modelSet, idSet);
                BindValue(cmd.Parameters[11], "TimeOccurred", typeof(DateTime?), dtoModel.TimeOccurred);
                BindValue(cmd.Parameters[12], "TimeRestored", typeof(DateTime?), dtoModel.TimeRestored);
                BindValue(cmd.Parameters[13], "Uuid", typeof(string), dtoModel.Uuid);
            }
        }
    }
}
