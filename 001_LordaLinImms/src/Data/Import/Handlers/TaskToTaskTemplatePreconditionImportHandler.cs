/*
 * Writes precondition rows to the TaskToTaskTemplatePrecondition table. Each row ties a link
 * record to the task template that must come before it. The handler builds an insert-or-replace
 * and an update that skips identical rows, both over the same five positional parameters.
 * BindParameters fills them from the one accepted DTO type, and both references are resolved
 * through BindForeignKey.
 */
namespace LordaLin.Imms.Data.Import.Handlers {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using LordaLin.Imms.Client;

	internal sealed class TaskToTaskTemplatePreconditionImportHandler : SyncIdImportHandler {
		internal TaskToTaskTemplatePreconditionImportHandler() : base("TaskToTaskTemplatePrecondition", new Type[] { typeof(TaskToTaskTemplatePrecondition_DTO) }) {
		}

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// @3 and @4 hold the two foreign keys, LinkId and PrecedingTaskTemplateId. Their
			// parameters are nullable Int64.
			cmd.CommandText = "INSERT OR REPLACE INTO TaskToTaskTemplatePrecondition (\"Id\", \"SyncId\", \"SyncStatus\", \"LinkId\", \"PrecedingTaskTemplateId\") VALUES(@0, @1, @2, @3, @4)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// The update only writes when one of SyncId, SyncStatus, LinkId or
			// PrecedingTaskTemplateId changes. With all four equal, EXCEPT leaves nothing for
			// EXISTS to find.
			cmd.CommandText = "UPDATE OR REPLACE TaskToTaskTemplatePrecondition SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"LinkId\" = @3, \"PrecedingTaskTemplateId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"LinkId\", \"PrecedingTaskTemplateId\" EXCEPT SELECT @1, @2, @3, @4)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		private static void CreateCommandParameters(DbCommand cmd) {
			var param1 = cmd.CreateParameter();
			param1.ParameterName = "@0";
			param1.Direction = ParameterDirection.Input;
			param1.DbType = DbType.Int64;
			param1.IsNullable = false;
			cmd.Parameters.Add(param1);

			var param2 = cmd.CreateParameter();
			param2.ParameterName = "@1";
			param2.Direction = ParameterDirection.Input;
			param2.DbType = DbType.Int64;
			param2.IsNullable = true;
			cmd.Parameters.Add(param2);

			var param3 = cmd.CreateParameter();
			param3.ParameterName = "@2";
			param3.Direction = ParameterDirection.Input;
			param3.DbType = DbType.Int32;
			param3.IsNullable = false;
			cmd.Parameters.Add(param3);

			var param4 = cmd.CreateParameter();
			param4.ParameterName = "@3";
			param4.Direction = ParameterDirection.Input;
			param4.DbType = DbType.Int64;
			param4.IsNullable = true;
			cmd.Parameters.Add(param4);

			var param5 = cmd.CreateParameter();
			param5.ParameterName = "@4";
			param5.Direction = ParameterDirection.Input;
			param5.DbType = DbType.Int64;
			param5.IsNullable = true;
			cmd.Parameters.Add(param5);
		}
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
			if(model is TaskToTaskTemplatePrecondition_DTO taskToTaskTemplatePreconditionDTO) {
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], taskToTaskTemplatePreconditionDTO.Id);
				BindSyncStatus(cmd.Parameters[2], taskToTaskTemplatePreconditionDTO);
				// The Link reference resolves against "TaskSetEntityStateTaskTemplateLink".
				// PrecedingTaskTemplate resolves against "TaskTemplate", the table filled by the
				// task template handler.
				BindForeignKey(cmd.Parameters[3], "LinkId", "TaskSetEntityStateTaskTemplateLink", taskToTaskTemplatePreconditionDTO.Link, modelSet, idSet);
				BindForeignKey(cmd.Parameters[4], "PrecedingTaskTemplateId", "TaskTemplate", taskToTaskTemplatePreconditionDTO.PrecedingTaskTemplate, modelSet, idSet);
			}
		}
	}
}
