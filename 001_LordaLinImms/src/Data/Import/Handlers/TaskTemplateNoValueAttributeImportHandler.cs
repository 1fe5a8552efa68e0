/*
 * Writes links between a task template and an EAV attribute into the TaskTemplateNoValueAttribute
 * table. It accepts one DTO type. It builds an insert-or-replace and a change-only update over the
 * same five positional parameters, then binds the attribute and template references through
 * BindForeignKey and the DTO's Id as SyncId.
 */
namespace LordaLin.Imms.Data.Import.Handlers {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using LordaLin.Imms.Client;

	internal sealed class TaskTemplateNoValueAttributeImportHandler : SyncIdImportHandler {
		internal TaskTemplateNoValueAttributeImportHandler() : base("TaskTemplateNoValueAttribute", new Type[] { typeof(TaskTemplateNoValueAttribute_DTO) }) {
		}

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// Unlike the other handlers, this column order puts SyncId at @3 and SyncStatus at @4.
			// The parameter types added below follow that order: @3 is Int64 and @4 is Int32.
			cmd.CommandText = "INSERT OR REPLACE INTO TaskTemplateNoValueAttribute (\"Id\", \"AttributeId\", \"TaskTemplateId\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// The update runs only when at least one of the four columns differs from @1 to @4.
			// EXCEPT yields a row only in that case, and it treats matching NULLs as equal.
			cmd.CommandText = "UPDATE OR REPLACE TaskTemplateNoValueAttribute SET \"AttributeId\" = @1, \"TaskTemplateId\" = @2, \"SyncId\" = @3, \"SyncStatus\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"AttributeId\", \"TaskTemplateId\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		/// <summary>
		/// Each parameter's position equals its name number, because BindParameters fills the
		/// parameters by index. SyncStatus at index 4 is the only non-nullable value besides the
		/// key.
		/// </summary>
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
			param3.DbType = DbType.Int64;
			param3.IsNullable = true;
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
			param5.DbType = DbType.Int32;
			param5.IsNullable = false;
			cmd.Parameters.Add(param5);
		}
		/// <summary>
		/// A model that is not a TaskTemplateNoValueAttribute_DTO binds nothing. Both references
		/// are resolved against the tables named here, "EavAttribute" and "TaskTemplate".
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
			if(model is TaskTemplateNoValueAttribute_DTO taskTemplateNoValueAttributeDTO) {
				BindId(cmd.Parameters[0], id);
				BindForeignKey(cmd.Parameters[1], "AttributeId", "EavAttribute", taskTemplateNoValueAttributeDTO.Attribute, modelSet, idSet);
				BindForeignKey(cmd.Parameters[2], "TaskTemplateId", "TaskTemplate", taskTemplateNoValueAttributeDTO.TaskTemplate, modelSet, idSet);
				BindSyncId(cmd.Parameters[3], taskTemplateNoValueAttributeDTO.Id);
				BindSyncStatus(cmd.Parameters[4], taskTemplateNoValueAttributeDTO);
			}
		}
	}
}
