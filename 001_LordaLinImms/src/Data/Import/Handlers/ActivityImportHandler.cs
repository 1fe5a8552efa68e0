/*
 * Maps an Activity_DTO onto one row of the Activity table through two prepared SQLite statements:
 * an insert-or-replace, and an update that only writes when some column differs. Both statements
 * share one parameter layout, built by position so that Parameters[n] is always placeholder @n,
 * and BindParameters fills that layout from a DTO. TryAdd runs first, while the model set is being
 * filled, and records the enclosing ImmsEntityUpdate_DTO for an activity that was nested under
 * one. BindParameters later reads that record back as the fallback for the UpdateId foreign key.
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
    internal sealed class ActivityImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes nameof(Activity), the string "Activity", which matches the table named in both
        /// SQL statements, together with the DTO type that BindParameters expects.
        /// </summary>
        internal ActivityImportHandler()
            : base(nameof(Activity), typeof(Activity_DTO))
        { }

        /// <summary>
        /// Returns false without recording anything when the base rejects the value, so a rejected
        /// activity leaves no parent state behind.
        /// </summary>
        public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
        {
            if (!base.TryAdd(modelSet, value, path))
                return false;

            // The pattern fails when the path has no parent or the parent holds something other
            // than an ImmsEntityUpdate_DTO, and then nothing is stored. The value must implement
            // IModelId or the cast throws. The parent is stored under the DTO's own Id in this
            // table's key map, where the UpdateId fallback in BindParameters asks for
            // ImmsEntityUpdate_DTO state for the same model.
            if ((path.Parent?.Value as ImmsEntityUpdate_DTO) is ImmsEntityUpdate_DTO parent)
                modelSet.KeyMap(TableName).SetState(((IModelId)value).Id, parent);

            return true;
        }

        /// <summary>
        /// INSERT OR REPLACE means a row that collides on a unique key, such as an existing Id, is
        /// deleted and replaced instead of failing the statement.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The column order fixes the placeholder numbers, from Id at @0 and SyncId at @1
            // through IntegrationError at @19. CreateCommandParameters and BindParameters must
            // keep exactly this order.
            cmd.CommandText = "INSERT OR REPLACE INTO Activity (\"Id\", \"SyncId\", \"SyncStatus\", \"AssigneeId\", \"BillableLaborId\", \"CategoryId\", \"ContractId\", \"Description\", \"Disabled\", \"Duration\", \"EndDate\", \"IntegrationResult\", \"Mileage\", \"SrId\", \"StartDate\", \"TaskId\", \"UpdateId\", \"Uuid\", \"WtId\", \"IntegrationError\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
            CreateCommandParameters(cmd);
            return cmd;
        }
        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            DbCommand cmd = dbCommandFactory();
            // The EXISTS/EXCEPT clause turns the update into a no-op when every stored column
            // already equals the incoming value. With stored Mileage 10, incoming 10 and
            // everything else equal, the EXCEPT result is empty and no row is written. With
            // incoming 12, the stored row survives the EXCEPT and the update runs. EXCEPT treats
            // two NULLs as equal, so a NULL column meeting a NULL parameter is not a change.
            cmd.CommandText = "UPDATE OR REPLACE Activity SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssigneeId\" = @3, \"BillableLaborId\" = @4, \"CategoryId\" = @5, \"ContractId\" = @6, \"Description\" = @7, \"Disabled\" = @8, \"Duration\" = @9, \"EndDate\" = @10, \"IntegrationResult\" = @11, \"Mileage\" = @12, \"SrId\" = @13, \"StartDate\" = @14, \"TaskId\" = @15, \"UpdateId\" = @16, \"Uuid\" = @17, \"WtId\" = @18, \"IntegrationError\" = @19 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssigneeId\", \"BillableLaborId\", \"CategoryId\", \"ContractId\", \"Description\", \"Disabled\", \"Duration\", \"EndDate\", \"IntegrationResult\", \"Mileage\", \"SrId\", \"StartDate\", \"TaskId\", \"UpdateId\", \"Uuid\", \"WtId\", \"IntegrationError\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Adds twenty input parameters in placeholder order, and both statements reuse it so the
        /// same binding works for either command. Only the local Id, SyncStatus and Disabled are
        /// marked non-nullable; every other parameter is nullable.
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

            DbParameter pAssigneeId = cmd.CreateParameter();
            pAssigneeId.ParameterName = "@3";
            pAssigneeId.Direction = ParameterDirection.Input;
            pAssigneeId.DbType = DbType.Int64;
            pAssigneeId.IsNullable = true;
            cmd.Parameters.Add(pAssigneeId);

            DbParameter pBillableLaborId = cmd.CreateParameter();
            pBillableLaborId.ParameterName = "@4";
            pBillableLaborId.Direction = ParameterDirection.Input;
            pBillableLaborId.DbType = DbType.Int64;
            pBillableLaborId.IsNullable = true;
            cmd.Parameters.Add(pBillableLaborId);

            DbParameter pCategoryId = cmd.CreateParameter();
            pCategoryId.ParameterName = "@5";
            pCategoryId.Direction = ParameterDirection.Input;
            pCategoryId.DbType = DbType.Int64;
            pCategoryId.IsNullable = true;
            cmd.Parameters.Add(pCategoryId);

            DbParameter pContractId = cmd.CreateParameter();
            pContractId.ParameterName = "@6";
            pContractId.Direction = ParameterDirection.Input;
            pContractId.DbType = DbType.Int64;
            pContractId.IsNullable = true;
            cmd.Parameters.Add(pContractId);

            // Description, IntegrationResult, Uuid and IntegrationError get no DbType, so their
            // type is left to the provider and the value bound later.
            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@7";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            DbParameter pDisabled = cmd.CreateParameter();
            pDisabled.ParameterName = "@8";
            pDisabled.Direction = ParameterDirection.Input;
            pDisabled.DbType = DbType.Boolean;
            pDisabled.IsNullable = false;
            cmd.Parameters.Add(pDisabled);

            DbParameter pDuration = cmd.CreateParameter();
            pDuration.ParameterName = "@9";
            pDuration.Direction = ParameterDirection.Input;
            pDuration.DbType = DbType.Int32;
            pDuration.IsNullable = true;
            cmd.Parameters.Add(pDuration);

            DbParameter pEndDate = cmd.CreateParameter();
            pEndDate.ParameterName = "@10";
            pEndDate.Direction = ParameterDirection.Input;
            pEndDate.DbType = DbType.DateTime;
            pEndDate.IsNullable = true;
            cmd.Parameters.Add(pEndDate);

            DbParameter pIntegrationResult = cmd.CreateParameter();
            pIntegrationResult.ParameterName = "@11";
            pIntegrationResult.Direction = ParameterDirection.Input;
            pIntegrationResult.IsNullable = true;
            cmd.Parameters.Add(pIntegrationResult);

            DbParameter pMileage = cmd.CreateParameter();
            pMileage.ParameterName = "@12";
            pMileage.Direction = ParameterDirection.Input;
            pMileage.DbType = DbType.Int32;
            pMileage.IsNullable = true;
            cmd.Parameters.Add(pMileage);

            DbParameter pSrId = cmd.CreateParameter();
            pSrId.ParameterName = "@13";
            pSrId.Direction = ParameterDirection.Input;
            pSrId.DbType = DbType.Int64;
            pSrId.IsNullable = true;
            cmd.Parameters.Add(pSrId);

            DbParameter pStartDate = cmd.CreateParameter();
            pStartDate.ParameterName = "@14";
            pStartDate.Direction = ParameterDirection.Input;
            pStartDate.DbType = DbType.DateTime;
            pStartDate.IsNullable = true;
            cmd.Parameters.Add(pStartDate);

            DbParameter pTaskId = cmd.CreateParameter();
            pTaskId.ParameterName = "@15";
            pTaskId.Direction = ParameterDirection.Input;
            pTaskId.DbType = DbType.Int64;
            pTaskId.IsNullable = true;
            cmd.Parameters.Add(pTaskId);

            DbParameter pUpdateId = cmd.CreateParameter();
            pUpdateId.ParameterName = "@16";
            pUpdateId.Direction = ParameterDirection.Input;
            pUpdateId.DbType = DbType.Int64;
            pUpdateId.IsNullable = true;
            cmd.Parameters.Add(pUpdateId);

            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@17";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            DbParameter pWtId = cmd.CreateParameter();
            pWtId.ParameterName = "@18";
            pWtId.Direction = ParameterDirection.Input;
            pWtId.DbType = DbType.Int64;
            pWtId.IsNullable = true;
            cmd.Parameters.Add(pWtId);

            DbParameter pIntegrationError = cmd.CreateParameter();
            pIntegrationError.ParameterName = "@19";
            pIntegrationError.Direction = ParameterDirection.Input;
            pIntegrationError.IsNullable = true;
            cmd.Parameters.Add(pIntegrationError);

        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            if (model is Activity_DTO activity)
            {
                // The row's Id comes from the id argument, while the DTO's own Id is stored in
                // SyncId on the next line, so the two are separate keys.
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], activity.Id);
                BindSyncStatus(cmd.Parameters[2], activity);
                // Each foreign key receives its column name, the table it points to and the
                // referenced DTO, along with the model set and id maps handed in by the caller.
                BindForeignKey(cmd.Parameters[3], "AssigneeId", "Person", activity.Assignee, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "BillableLaborId", "BillableLabor", activity.BillableLabor, modelSet, idSet);
                BindForeignKey(cmd.Parameters[5], "CategoryId", "ActivityCategory", activity.Category, modelSet, idSet);
                BindForeignKey(cmd.Parameters[6], "ContractId", "Contract", activity.Contract, modelSet, idSet);
                BindValue(cmd.Parameters[7], "Description", typeof(string), activity.Description);
                BindValue(cmd.Parameters[8], "Disabled", typeof(Boolean), activity.Disabled);
                BindValue(cmd.Parameters[9], "Duration", typeof(int?), activity.Duration);
                BindValue(cmd.Parameters[10], "EndDate", typeof(DateTime?), activity.EndDate);
                BindValue(cmd.Parameters[11], "IntegrationResult", typeof(ActivityIntegrationResult?), activity.IntegrationResult);
                BindValue(cmd.Parameters[12], "Mileage", typeof(int?), activity.Mileage);
                BindForeignKey(cmd.Parameters[13], "SrId", "SR", activity.Sr, modelSet, idSet);
                BindValue(cmd.Parameters[14], "StartDate", typeof(DateTime?), activity.StartDate);
                BindForeignKey(cmd.Parameters[15], "TaskId", "Task", activity.Task, modelSet, idSet);
                // When the activity has no Update of its own, the ImmsEntityUpdate_DTO that TryAdd
                // recorded for this model is used instead. This keeps an activity imported inside
                // an entity update linked to it. If neither is present, the default is passed.
                BindForeignKey(cmd.Parameters[16], "UpdateId", "EntityUpdate", activity.Update ?? this.GetStateOrDefault<ImmsEntityUpdate_DTO>(modelSet, model), modelSet, idSet);
                BindValue(cmd.Parameters[17], "Uuid", typeof(string), activity.Uuid);
                BindForeignKey(cmd.Parameters[18], "WtId", "WT", activity.Wt, modelSet, idSet);
                BindValue(cmd.Parameters[19], "IntegrationError", typeof(string), activity.IntegrationError);
            }
        }
    }
}
