/*
 * Imports LocationAttributeString_DTO objects into the LocationAttributeString table through the
 * UuidImportHandler base. The insert and update builders emit SQLite statements over seven
 * positional parameters, which CreateCommandParameters creates in a fixed order. BindParameters
 * fills those parameters by index from the DTO, the local id and the id maps. Conflicting rows are
 * replaced on insert, and updates apply only when some column changes. Unlike the numeric and
 * datetime variants, Value has no DbType and is nullable.
 */
namespace LordaLin.Imms.Data.Import.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using LordaLin.Imms.Client;

    /// <summary>
    /// DTO handler for LocationAttributeString_DTO inserting and updating model data to LocationAttributeString tables.
    /// </summary>
    internal sealed class LocationAttributeStringImportHandler : UuidImportHandler
    {
        /// <summary>
        /// Passes the base the table name and the DTO type this handler covers.
        /// </summary>
        internal LocationAttributeStringImportHandler()
            : base("LocationAttributeString", typeof(LocationAttributeString_DTO))
        {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // INSERT OR REPLACE makes SQLite delete a row colliding on a unique key, such as the
            // same Id, and then insert, so importing a row again replaces it.
            const string sql = $"INSERT OR REPLACE INTO LocationAttributeString (\"Id\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            DbCommand cmd = dbCommandFactory();
            cmd.CommandText = sql;
            // Insert and update share one parameter layout, so a single binding routine serves
            // both.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // EXISTS over EXCEPT skips the write when nothing changed. If SyncId, SyncStatus,
            // AttributeId, Uuid, Value and LocationId already equal @1 to @6, EXCEPT leaves no
            // row. NULL matches NULL in that comparison, which matters because Value may be null
            // here. Example: a stored Value of "red" with "red" bound and the rest equal affects
            // zero rows, while binding "blue" updates the row.
            const string sql = $"UPDATE OR REPLACE LocationAttributeString SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AttributeId\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"LocationId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\", \"LocationId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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
                // @0 carries the local row id for insert and update key, and it is non-nullable.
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
                // No DbType is set, so the provider's default applies, and null is allowed, unlike
                // Value in the other attribute handlers.
                parameter.Direction = System.Data.ParameterDirection.Input;
                /* VALUE is ANY, governed by the Class Descriptor columns or 'Uuid' use case scenarios. */
                parameter.IsNullable = true;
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
            // A model of a different type binds nothing, and earlier parameter values remain.
            if (model is LocationAttributeString_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                // The DTO's Id goes to SyncId, and the id argument goes to the local Id.
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                // BindForeignKey receives the column name, target table, referenced object,
                // modelSet and idSet, and it determines the value bound.
                BindForeignKey(cmd.Parameters[3], "AttributeId", "EavAttribute", dto.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[4], nameof(LocationAttributeString_DTO.Uuid), typeof(string), dto.Uuid);
                // Value is bound with typeof(string), even though @5 carries no DbType.
                BindValue(cmd.Parameters[5], nameof(LocationAttributeString_DTO.Value), typeof(string), dto.Value);
                BindForeignKey(cmd.Parameters[6], "LocationId", "Location", dto.Location, modelSet, idSet);
            }
        }
    }
}
