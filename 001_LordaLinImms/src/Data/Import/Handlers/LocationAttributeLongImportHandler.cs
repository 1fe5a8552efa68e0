/*
 * Imports LocationAttributeLong_DTO objects into the LocationAttributeLong table through the
 * UuidImportHandler base. The two builders create SQLite insert and update statements with a
 * shared layout of seven positional parameters, made in a fixed order by CreateCommandParameters.
 * BindParameters fills those parameters by index. The insert replaces a conflicting row, and the
 * update skips rows whose stored values already match. Value is a 64-bit integer here.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using LordaLin.Imms.Client;

    /// <summary>
    /// DTO handler for LocationAttributeLong_DTO inserting and updating model data to LocationAttributeLong tables.
    /// </summary>
    internal sealed class LocationAttributeLongImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the base the table name and the DTO type this handler handles.
        /// </summary>
        internal LocationAttributeLongImportHandler()
            : base("LocationAttributeLong", typeof(LocationAttributeLong_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // INSERT OR REPLACE lets SQLite drop a row that conflicts on a unique key, such as a
            // matching Id, and insert the new one, so re-imports overwrite instead of erroring.
            const string sql = $"INSERT OR REPLACE INTO LocationAttributeLong (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = sql;
            // Insert and update share one parameter layout, so a single binding routine serves
            // both.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // EXISTS over EXCEPT leaves unchanged rows alone. If every stored column from SyncId
            // to LocationId equals its bound @1 to @6 value, EXCEPT removes the only row and the
            // update is skipped. NULLs compare as equal there. Example: a stored Value of 42 with
            // 42 bound and the rest equal affects zero rows, while binding 43 updates one row.
            const string sql = $"UPDATE OR REPLACE LocationAttributeLong SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"LocationId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = sql;
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            {
                const string name = "@0";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // @0 carries the local row id for the insert Id and the update key, and it is
                // non-nullable.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = false;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@1";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // @1 carries the DTO's Id stored as SyncId.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = true;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@2";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // The sync status is a 32-bit integer.
                parameter.DbType = System.Data.DbType.Int32;
                parameter.IsNullable = false;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@3";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // @3 holds the EavAttribute reference.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = true;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@4";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                /* UUID is ANY, governed by the Class Descriptor columns use case scenarios. */
                parameter.IsNullable = true;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@5";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // The long value column shares Int64 with the id columns and is non-nullable.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = false;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@6";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // @6 holds the Location reference.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = true;
                cmd.Parameters.Add(parameter);
            }
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Models of another type bind nothing, so the parameters keep their earlier values.
            if (model is LocationAttributeLong_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id fills SyncId, and the id argument fills the local Id.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Foreign keys are bound through BindForeignKey from the column name, target table
                // and referenced object, together with modelSet and idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(LocationAttributeLong_DTO.Uuid), typeof(string), dto.Uuid);
                // Value is bound as long, in line with @5's Int64 type.
                BindValue(cmd.Parameters[5], nameof(LocationAttributeLong_DTO.Value), typeof(long), dto.Value);
                BindForeignKey(cmd.Parameters[6], "LocationId", "Location", dto.Location, modelSet, idSet);
            }
        }
    }
}
