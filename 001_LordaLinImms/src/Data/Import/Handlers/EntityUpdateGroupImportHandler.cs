/*
 * Imports EntityUpdateGroup DTOs into the EntityUpdateGroup table, which has no subtypes and one
 * data column, Kind. Both commands share the four positional parameters built by
 * CreateCommandParameters, and BindParameters fills them so the same binding serves either
 * command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Generated import handler for DTO EntityUpdateGroup_DTO → table EntityUpdateGroup.
    /// Handles inserts and updates.
    /// </summary>
    internal sealed class EntityUpdateGroupImportHandler : SyncIdImportHandler
    {
        internal EntityUpdateGroupImportHandler() : base("EntityUpdateGroup", new Type[] { typeof(EntityUpdateGroup_DTO) }) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // INSERT OR REPLACE replaces a row whose key already exists instead of failing.
            cmd.CommandText = "INSERT OR REPLACE INTO EntityUpdateGroup (\"Id\", \"SyncId\", \"SyncStatus\", \"Kind\") VALUES(@0, @1, @2, @3)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update runs only when SyncId, SyncStatus or Kind differs from the bound values,
            // with EXCEPT treating NULLs as equal. Otherwise no row is changed.
            cmd.CommandText = "UPDATE OR REPLACE EntityUpdateGroup SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Kind\" = @3 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Kind\" EXCEPT SELECT @1, @2, @3)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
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

            // Kind (@3) is the only parameter here without a DbType.
            var param3 = cmd.CreateParameter();
            param3.ParameterName = "@3";
            param3.Direction = ParameterDirection.Input;
            param3.IsNullable = true;
            cmd.Parameters.Add(param3);
        }

        /// <summary>
        /// Parameters are bound only when the model is an EntityUpdateGroup_DTO, and any other
        /// model leaves them untouched.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Base type binding: EntityUpdateGroup
            if (model is EntityUpdateGroup_DTO m0)
            {
                // @0 takes the local id argument, while the DTO's Id is stored as SyncId in @1.
                BindId(cmd.Parameters["@0"], id);
                BindSyncId(cmd.Parameters["@1"], m0.Id);
                BindSyncStatus(cmd.Parameters["@2"], m0);
                BindValue(cmd.Parameters["@3"], "Kind", typeof(string), m0.Kind);
            }
        }
    }
}
