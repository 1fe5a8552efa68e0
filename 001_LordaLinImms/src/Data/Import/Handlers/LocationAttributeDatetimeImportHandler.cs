/*
 * Imports LocationAttributeDatetime_DTO objects into the LocationAttributeDatetime table through
 * the UuidImportHandler base. The base receives the table name and DTO type. The insert and update
 * builders produce SQLite statements that share seven positional parameters, which
 * CreateCommandParameters creates in a fixed order. BindParameters later fills those parameters by
 * index from the DTO, the local row id and the id maps. The insert replaces a conflicting row,
 * while the update writes only when a stored column differs from the bound value.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using LordaLin.Imms.Client;

    /// <summary>
    /// DTO handler for LocationAttributeDatetime_DTO inserting and updating model data to LocationAttributeDatetime tables.
    /// </summary>
    internal sealed class LocationAttributeDatetimeImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the base the table name and the DTO type this handler covers.
        /// </summary>
        internal LocationAttributeDatetimeImportHandler()
            : base("LocationAttributeDatetime", typeof(LocationAttributeDatetime_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // INSERT OR REPLACE makes SQLite delete any row that conflicts on a unique key, such
            // as an existing Id, and then insert this one, so importing the same row twice does
            // not raise a constraint error.
            const string sql = $"INSERT OR REPLACE INTO LocationAttributeDatetime (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = sql;
            // Insert and update use one parameter layout, so a single binding routine serves both.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // The EXISTS over EXCEPT keeps unchanged rows from being written. When the stored
            // SyncId, SyncStatus, AttributeId, Uuid, Value and LocationId all equal @1 to @6,
            // EXCEPT yields no row and nothing is updated. EXCEPT treats NULL as equal to NULL.
            // Example: a stored Value of 10:00 bound again as 10:00, with the other columns equal,
            // affects zero rows, while a bound 11:00 updates the one row.
            const string sql = $"UPDATE OR REPLACE LocationAttributeDatetime SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"LocationId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
                // @0 carries the local row id used in the insert and in the update's WHERE, and it
                // is flagged non-nullable.
                parameter.DbType = System.Data.DbType.Int64;
                parameter.IsNullable = false;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@1";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                parameter.DbType = System.Data.DbType.Int64;
                // @1 carries the DTO's own Id stored as SyncId.
                parameter.IsNullable = true;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@2";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // The sync status is bound as a 32-bit integer.
                parameter.DbType = System.Data.DbType.Int32;
                parameter.IsNullable = false;
                cmd.Parameters.Add(parameter);
            }

            {
                const string name = "@3";
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                parameter.Direction = System.Data.ParameterDirection.Input;
                // @3 holds the EavAttribute reference for AttributeId.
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
                // The datetime value column is declared non-nullable.
                parameter.DbType = System.Data.DbType.DateTime;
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
            // A model of any other type binds nothing and leaves the parameter values as they
            // were.
            if (model is LocationAttributeDatetime_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id goes into SyncId, while the id argument becomes the local Id key.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Each foreign key is handed over with its column name, target table and
                // referenced object; turning it into a stored value is left to BindForeignKey with
                // modelSet and idSet.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(LocationAttributeDatetime_DTO.Uuid), typeof(string), dto.Uuid);
                // Value is bound as DateTime, matching the DbType set on @5.
                BindValue(cmd.Parameters[5], nameof(LocationAttributeDatetime_DTO.Value), typeof(DateTime), dto.Value);
                BindForeignKey(cmd.Parameters[6], "LocationId", "Location", dto.Location, modelSet, idSet);
            }
        }
    }
}
