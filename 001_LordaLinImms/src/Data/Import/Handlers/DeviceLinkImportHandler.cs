/*
 * Writes a DeviceLink_DTO into the DeviceLink table through an insert command and a change-only
 * update command that share sixteen positional parameters, @0 to @15. Both builders set their SQL
 * and then call CreateCommandParameters, so each cmd.Parameters[i] is named @i. BindParameters
 * fills them by that index from one model. The local key goes into Id and the DTO's own Id goes
 * into SyncId. Both statements here carry no OR REPLACE clause, so a clash on a unique column
 * fails the statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DeviceLinkImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Gives the base handler the table name DeviceLink and the single DTO type it accepts.
        /// </summary>
        internal DeviceLinkImportHandler()
            : base("DeviceLink", [typeof(DeviceLink_DTO)])
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // A plain INSERT: a row that breaks a uniqueness constraint makes the statement fail
            // instead of replacing the old row.
            cmd.CommandText = "INSERT INTO DeviceLink (\"Id\", \"FromPointId\", \"FromPortId\", \"LastUpdateId\", \"MarkedForPurge\", \"Disabled\", \"ProviderId\", \"TemplateId\", \"ToPointId\", \"ToPortId\", \"SyncId\", \"SyncStatus\", \"Uuid\", \"FromId\", \"ToId\", \"TypeId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The update changes the row only when a stored value differs from the bound one.
            // SELECT columns EXCEPT SELECT parameters is empty when all fifteen match, with NULLs
            // counted as equal, so EXISTS is false. For example, flipping Disabled from 0 to 1
            // while the rest stays the same leaves one row in the EXCEPT result, and the update
            // runs.
            cmd.CommandText = "UPDATE DeviceLink SET \"FromPointId\" = @1, \"FromPortId\" = @2, \"LastUpdateId\" = @3, \"MarkedForPurge\" = @4, \"Disabled\" = @5, \"ProviderId\" = @6, \"TemplateId\" = @7, \"ToPointId\" = @8, \"ToPortId\" = @9, \"SyncId\" = @10, \"SyncStatus\" = @11, \"Uuid\" = @12, \"FromId\" = @13, \"ToId\" = @14, \"TypeId\" = @15 WHERE Id = @0 AND EXISTS (SELECT \"FromPointId\", \"FromPortId\", \"LastUpdateId\", \"MarkedForPurge\", \"Disabled\", \"ProviderId\", \"TemplateId\", \"ToPointId\", \"ToPortId\", \"SyncId\", \"SyncStatus\", \"Uuid\", \"FromId\", \"ToId\", \"TypeId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15)";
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

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@2";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@3";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @4 and @5, MarkedForPurge and Disabled, are non-nullable Booleans, matching the
            // plain bool values bound to them.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@4";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Boolean;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@5";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Boolean;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@6";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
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
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            // @11 holds the sync status as a non-nullable Int32. With @0, @4 and @5, it is one of
            // the four parameters here that are marked non-nullable.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@11";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int32;
            parameter.IsNullable = false;
            cmd.Parameters.Add(parameter);

            // @12 (Uuid) carries no DbType, so its type falls to the provider's default.
            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@12";
            parameter.Direction = ParameterDirection.Input;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@13";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@14";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);

            parameter = cmd.CreateParameter();
            parameter.ParameterName = "@15";
            parameter.Direction = ParameterDirection.Input;
            parameter.DbType = DbType.Int64;
            parameter.IsNullable = true;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Binds one DeviceLink_DTO into whichever command is passed; any other model type binds
        /// nothing. Most values are foreign keys. FromPoint, FromPort, Provider, ToPoint, ToPort,
        /// From and To all name the Device table; Template names AssemblyTemplateElement,
        /// LastUpdate names EntityUpdate and Type names DeviceLinkType.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is DeviceLink_DTO dtoModel)
            {
                BindId(cmd.Parameters[0], id);

                // Seven different columns point at the Device table, and each call pairs its own
                // column with its own DTO property. Swapping two properties would cross the link
                // ends without any error.
                BindForeignKey(cmd.Parameters[1], "FromPointId", "Device", dtoModel.FromPoint, modelSet, idSet);
                BindForeignKey(cmd.Parameters[2], "FromPortId", "Device", dtoModel.FromPort, modelSet, idSet);
                BindForeignKey(cmd.Parameters[3], "LastUpdateId", "EntityUpdate", dtoModel.LastUpdate, modelSet, idSet);
                BindValue(cmd.Parameters[4], "MarkedForPurge", typeof(bool), dtoModel.MarkedForPurge);
                BindValue(cmd.Parameters[5], "Disabled", typeof(bool), dtoModel.Disabled);
                BindForeignKey(cmd.Parameters[6], "ProviderId", "Device", dtoModel.Provider, modelSet, idSet);
                BindForeignKey(cmd.Parameters[7], "TemplateId", "AssemblyTemplateElement", dtoModel.Template, modelSet, idSet);
                BindForeignKey(cmd.Parameters[8], "ToPointId", "Device", dtoModel.ToPoint, modelSet, idSet);
                BindForeignKey(cmd.Parameters[9], "ToPortId", "Device", dtoModel.ToPort, modelSet, idSet);
                // SyncId gets dtoModel.Id, separate from the id bound to @0.
                BindSyncId(cmd.Parameters[10], dtoModel.Id);
                BindSyncStatus(cmd.Parameters[11], dtoModel);
                BindValue(cmd.Parameters[12], "Uuid", typeof(string), dtoModel.Uuid);
                BindForeignKey(cmd.Parameters[13], "FromId", "Device", dtoModel.From, modelSet, idSet);
                BindForeignKey(cmd.Parameters[14], "ToId", "Device", dtoModel.To, modelSet, idSet);
                BindForeignKey(cmd.Parameters[15], "TypeId", "DeviceLinkType", dtoModel.Type, modelSet, idSet);
            }
        }
    }
}
