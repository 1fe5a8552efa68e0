/*
 * Maps an AssemblyTemplateElementAttributeChoiceCondition_DTO onto a row of the table of the same
 * name. It uses an insert-or-replace statement and an update that only writes when a column has
 * changed. Both commands share the positional layout from CreateCommandParameters, and
 * BindParameters fills it so that Parameters[n] always carries placeholder @n.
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
    internal sealed class AssemblyTemplateElementAttributeChoiceConditionImportHandler : SyncIdImportHandler
    {
        internal AssemblyTemplateElementAttributeChoiceConditionImportHandler()
            : base(nameof(AssemblyTemplateElementAttributeChoiceCondition), typeof(AssemblyTemplateElementAttributeChoiceCondition_DTO))
        { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // Here the two foreign keys come before SyncId and SyncStatus, so SyncId is @3 and
            // SyncStatus is @4. This order differs from the Activity handler and must be mirrored
            // in the parameter list and in BindParameters.
            cmd.CommandText = "INSERT OR REPLACE INTO AssemblyTemplateElementAttributeChoiceCondition (\"Id\", \"ChoiceId\", \"TemplateElementId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXCEPT test skips the write when ChoiceId, TemplateElementId, SyncId and
            // SyncStatus already equal @1 to @4, with NULL matching NULL. Id @0 only selects the
            // row. UPDATE OR REPLACE removes any other row that the new values would clash with on
            // a unique key.
            cmd.CommandText = "UPDATE OR REPLACE AssemblyTemplateElementAttributeChoiceCondition SET \"ChoiceId\" = @1, \"TemplateElementId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"ChoiceId\", \"TemplateElementId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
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

            DbParameter pChoiceId = cmd.CreateParameter();
            pChoiceId.ParameterName = "@1";
            pChoiceId.Direction = ParameterDirection.Input;
            pChoiceId.DbType = DbType.Int64;
            pChoiceId.IsNullable = true;
            cmd.Parameters.Add(pChoiceId);

            DbParameter pTemplateElementId = cmd.CreateParameter();
            pTemplateElementId.ParameterName = "@2";
            pTemplateElementId.Direction = ParameterDirection.Input;
            pTemplateElementId.DbType = DbType.Int64;
            pTemplateElementId.IsNullable = true;
            cmd.Parameters.Add(pTemplateElementId);

            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@3";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@4";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is AssemblyTemplateElementAttributeChoiceCondition_DTO assemblyTemplateElementAttributeChoiceCondition)
            {
                BindId(cmd.Parameters[0], id);
                BindForeignKey(cmd.Parameters[1], "ChoiceId", "AttributeChoice", assemblyTemplateElementAttributeChoiceCondition.Choice, modelSet, idSet);
                BindForeignKey(cmd.Parameters[2], "TemplateElementId", "AssemblyTemplateElement", assemblyTemplateElementAttributeChoiceCondition.TemplateElement, modelSet, idSet);
                // The DTO's own Id goes into SyncId at index 3, which is distinct from the local
                // id bound at index 0.
                BindSyncId(cmd.Parameters[3], assemblyTemplateElementAttributeChoiceCondition.Id);
                BindSyncStatus(cmd.Parameters[4], assemblyTemplateElementAttributeChoiceCondition);
            }
        }
    }
}
