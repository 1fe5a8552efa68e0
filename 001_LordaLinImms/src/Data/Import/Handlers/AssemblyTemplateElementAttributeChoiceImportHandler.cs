/*
 * Maps an AssemblyTemplateElementAttributeChoice_DTO onto the table of the same name, using an
 * insert-or-replace statement and a change-only update that share one positional parameter layout.
 * BindParameters fills that layout from the DTO. The element, attribute and value references go
 * through foreign-key binding, the DTO's Id lands in SyncId, and the caller's id fills the Id
 * column.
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
    internal sealed class AssemblyTemplateElementAttributeChoiceImportHandler : UuidImportHandler
    {
        internal AssemblyTemplateElementAttributeChoiceImportHandler()
            : base(nameof(AssemblyTemplateElementAttributeChoice), typeof(AssemblyTemplateElementAttributeChoice_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The column order sets the numbering: Id @0, ElementId @1, SyncId @2, SyncStatus @3,
            // AttributeId @4, Uuid @5 and ValueId @6. Parameter creation and binding both follow
            // it.
            cmd.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementAttributeChoice (\"Id\", \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // A row is rewritten only when some column among @1 to @6 differs from what is stored,
            // and EXCEPT counts NULL as equal to NULL. An identical incoming row therefore changes
            // nothing. UPDATE OR REPLACE removes a row that would clash on a unique key.
            cmd.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementAttributeChoice SET \"ElementId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"AttributeId\" = @4, \"Uuid\" = @5, \"ValueId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"ElementId\", \"SyncId\", \"SyncStatus\", \"AttributeId\", \"Uuid\", \"ValueId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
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

            DbParameter pValueId = cmd.CreateParameter();
            pValueId.ParameterName = "@6";
            pValueId.Direction = ParameterDirection.Input;
            pValueId.DbType = DbType.Int64;
            pValueId.IsNullable = true;
            cmd.Parameters.Add(pValueId);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssemblyTemplateElementAttributeChoice_DTO assemblyTemplateElementAttributeChoice)
            {
                BindId(cmd.Parameters[0], id);
                BindForeignKey(cmd.Parameters[1], "ElementId", "AssemblyTemplateElement", assemblyTemplateElementAttributeChoice.Element, modelSet, idSet);
                // The DTO's Id becomes SyncId at index 2, kept apart from the caller's id at index
                // 0.
                BindSyncId(cmd.Parameters[2], assemblyTemplateElementAttributeChoice.Id);
                BindSyncStatus(cmd.Parameters[3], assemblyTemplateElementAttributeChoice);
                BindForeignKey(cmd.Parameters[4], "AttributeId", "EavAttribute", assemblyTemplateElementAttributeChoice.Attribute, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Uuid", typeof(string), assemblyTemplateElementAttributeChoice.Uuid);
                // ValueId references the AttributeChoice table, whereas ElementId and AttributeId
                // point to AssemblyTemplateElement and EavAttribute.
                BindForeignKey(cmd.Parameters[6], "ValueId", "AttributeChoice", assemblyTemplateElementAttributeChoice.Value, modelSet, idSet);
            }
        }
    }
}
