/*
 * Imports LocationAttributeDouble_DTO objects into the LocationAttributeDouble table through the
 * UuidImportHandler base. The two command builders emit SQLite insert and update statements over
 * the same seven positional parameters. CreateCommandParameters creates those parameters in a
 * fixed order, and BindParameters fills them by index. The insert overwrites conflicting rows. The
 * update changes a row only if some column would actually differ, and the Value column is handled
 * as a double.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using LordaLin.Imms.Client;

    /// <summary>
    /// DTO handler for LocationAttributeDouble_DTO inserting and updating model data to LocationAttributeDouble tables.
    /// </summary>
    internal sealed class LocationAttributeDoubleImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the base the table name and the DTO type this handler accepts.
        /// </summary>
        internal LocationAttributeDoubleImportHandler()
            : base("LocationAttributeDouble", typeof(LocationAttributeDouble_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // With INSERT OR REPLACE, SQLite removes a row that clashes on a unique key, such as
            // the same Id, before inserting, so a repeated import replaces the row instead of
            // failing.
            const string sql = $"INSERT OR REPLACE INTO LocationAttributeDouble (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = sql;
            // Insert and update share one parameter layout, so a single binding routine serves
            // both.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // The row is written only when EXISTS finds a stored column set that EXCEPT does not
            // remove, meaning at least one of SyncId, SyncStatus, AttributeId, Uuid, Value or
            // LocationId differs from @1 to @6. EXCEPT counts two NULLs as equal. Example: a
            // stored Value of 2.5 with 2.5 bound and the rest equal affects zero rows, while
            // binding 3.0 updates the row.
            const string sql = $"UPDATE OR REPLACE LocationAttributeDouble SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"LocationId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
                // @0 carries the local row id used as the insert Id and as the update key, and it
                // is non-nullable.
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
                // The double value column is declared non-nullable.
                parameter.DbType = System.Data.DbType.Double;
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
            // Any other model type binds nothing, leaving previous parameter values in place.
            if (model is LocationAttributeDouble_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id is stored as SyncId, and the id argument becomes the local Id.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // Foreign keys go through BindForeignKey with the column name, target table,
                // referenced object, modelSet and idSet, which decide the bound value.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(LocationAttributeDouble_DTO.Uuid), typeof(string), dto.Uuid);
                // Value is bound as double, consistent with @5's DbType.
                BindValue(cmd.Parameters[5], nameof(LocationAttributeDouble_DTO.Value), typeof(double), dto.Value);
                BindForeignKey(cmd.Parameters[6], "LocationId", "Location", dto.Location, modelSet, idSet);
            }
        }
    }
}
