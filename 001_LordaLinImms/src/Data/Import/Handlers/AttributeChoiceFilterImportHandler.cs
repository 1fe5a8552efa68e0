/*
 * Writes AttributeChoiceFilter_DTO records into the local AttributeChoiceFilter table, using one
 * set of five positional parameters for both its insert and its update statement. The base class
 * is given the table name and DTO type, and it asks for the commands through the factory
 * overrides. BindParameters then fills the parameters by index for each record. The local row id,
 * the record's own Id kept as SyncId, a sync status and two local keys that both point into
 * AttributeChoice make up each row.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AttributeChoiceFilter_DTO records from synchronised data onto the local AttributeChoiceFilter table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AttributeChoiceFilterImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Hands the table name and the single DTO type this handler accepts to
        /// SyncIdImportHandler.
        /// </summary>
        internal AttributeChoiceFilterImportHandler()
            : base("AttributeChoiceFilter", typeof(AttributeChoiceFilter_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // In SQLite, an INSERT OR REPLACE that collides with an existing row on a primary or
            // unique key deletes that row and then inserts the new one. The column list lines up
            // with @0 to @4.
            cmd.CommandText = "INSERT OR REPLACE INTO AttributeChoiceFilter (\"Id\", \"SyncId\", \"SyncStatus\", \"FilterById\", \"FilteredId\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // Inside EXISTS, the bare column names refer to the row picked by Id = @0. For
            // example, with a stored row of 7, 1, 10, 11 bound against 7, 1, 10, 12, EXCEPT
            // returns the stored row and the update runs. If everything matches, it returns
            // nothing and the row is left as it is. SQLite counts NULLs as equal in EXCEPT, so
            // NULL against NULL counts as unchanged.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AttributeChoiceFilter SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FilterById\" = @3, \"FilteredId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FilterById\", \"FilteredId\" EXCEPT SELECT @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Both commands share this, so the order of Add calls fixes the index that BindParameters
        /// uses for each placeholder. Reordering these blocks would bind values to the wrong
        /// columns.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            DbParameter pFilterById = cmd.CreateParameter();
            pFilterById.ParameterName = "@3";
            pFilterById.Direction = ParameterDirection.Input;
            pFilterById.DbType = DbType.Int64;
            pFilterById.IsNullable = false;
            cmd.Parameters.Add(pFilterById);

            DbParameter pFilteredId = cmd.CreateParameter();
            pFilteredId.ParameterName = "@4";
            pFilteredId.Direction = ParameterDirection.Input;
            pFilteredId.DbType = DbType.Int64;
            pFilteredId.IsNullable = false;
            cmd.Parameters.Add(pFilteredId);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only an AttributeChoiceFilter_DTO gets bound. For any other model, no parameter is
            // touched.
            if (model is AttributeChoiceFilter_DTO attributeChoiceFilter)
            {
                // @0 takes the local row id passed in, while the DTO's own Id goes to the SyncId
                // column.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], attributeChoiceFilter.Id);
                BindSyncStatus(cmd.Parameters[2], attributeChoiceFilter);
                // FilterBy and Filtered both resolve against the AttributeChoice table, so one row
                // links two choices.
                BindForeignKey(cmd.Parameters[3], "FilterById", "AttributeChoice", attributeChoiceFilter.FilterBy, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "FilteredId", "AttributeChoice", attributeChoiceFilter.Filtered, modelSet, idSet);
            }
        }
    }
}
