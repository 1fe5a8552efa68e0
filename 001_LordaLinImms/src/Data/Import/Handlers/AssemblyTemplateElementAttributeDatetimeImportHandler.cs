/*
 * Maps an AssemblyTemplateElementAttributeDatetime_DTO onto the table of the same name, whose
 * Value column is a date-time. An insert-or-replace statement and a change-only update share one
 * positional parameter layout, and BindParameters fills it so that Parameters[n] is placeholder
 * @n. The caller's id becomes the row Id and the DTO's own Id is kept in SyncId. The element and
 * attribute are bound as foreign keys.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class AssemblyTemplateElementAttributeDatetimeImportHandler : UuidImportHandler
    {
        internal AssemblyTemplateElementAttributeDatetimeImportHandler()
            : base(nameof(AssemblyTemplateElementAttributeDatetime), typeof(AssemblyTemplateElementAttributeDatetime_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Value is @6, after Uuid at @5. Apart from the type of @6, the layout matches the
            // Choice and Double handlers, so the indices used in binding line up the same way.
            cmd.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementAttributeDatetime (\"Id\", \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The update runs only when at least one of the columns @1 to @6 differs from the
            // stored row. For example, a Value one second later than the stored one triggers it.
            // An unchanged row is not rewritten, and NULL compared with NULL counts as equal.
            cmd.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementAttributeDatetime SET \"ElementId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"Value\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"Value\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            DbParameter pElementId = cmd.CreateParameter();
            pElementId.ParameterName = "@1";
            pElementId.Direction = ParameterDirection.Input;
            pElementId.DbType = DbType.Int64;
            pElementId.IsNullable = true;
            cmd.Parameters.Add(pElementId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@2";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@3";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            DbParameter pAttributeId = cmd.CreateParameter();
            pAttributeId.ParameterName = "@4";
            pAttributeId.Direction = ParameterDirection.Input;
            pAttributeId.DbType = DbType.Int64;
            pAttributeId.IsNullable = true;
            cmd.Parameters.Add(pAttributeId);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@5";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            // Unlike the Activity dates, this parameter is non-nullable, matching the plain
            // DateTime type given when it is bound.
            DbParameter pValue = cmd.CreateParameter();
            pValue.ParameterName = "@6";
            pValue.Direction = ParameterDirection.Input;
            pValue.DbType = DbType.DateTime;
            pValue.IsNullable = false;
            cmd.Parameters.Add(pValue);

        }

        /// <summary>
        /// Binds by index in column order, so reordering a line shifts values into the wrong
        /// columns. A model of another type binds nothing.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssemblyTemplateElementAttributeDatetime_DTO assemblyTemplateElementAttributeDatetime)
            {
                BindId(cmd.Parameters[0], id);
                BindForeignKey(cmd.Parameters[1], "ElementId", "AssemblyTemplateElement", assemblyTemplateElementAttributeDatetime.Element, modelSet, idSet);
                // The DTO's own Id is written to SyncId at index 2, separate from the local id at
                // index 0.
                BindSyncId(cmd.Parameters[2], assemblyTemplateElementAttributeDatetime.Id);
                BindSyncStatus(cmd.Parameters[3], assemblyTemplateElementAttributeDatetime);
                BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", assemblyTemplateElementAttributeDatetime.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Uuid", typeof(string), assemblyTemplateElementAttributeDatetime.Uuid);
                // Value is bound with typeof(DateTime), not DateTime?, consistent with the
                // non-nullable parameter declared for @6.
                BindValue(cmd.Parameters[6], "Value", typeof(DateTime), assemblyTemplateElementAttributeDatetime.Value);
            }
        }
    }
}
