/*
 * Writes task template type records into the TaskTemplateType table from one DTO type. It builds
 * an insert-or-replace and an update that runs only when the stored row differs, and both share
 * twelve positional parameters. BindParameters then fills them in index order. The caller's id
 * becomes the key, the DTO's Id becomes SyncId, and the CreatedBy and UpdatedBy references go
 * through BindForeignKey against Person.
 */
namespace LordaLin.Imms.Data.Import.Handlers {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using LordaLin.Imms.Client;

	internal sealed class TaskTemplateTypeImportHandler : SyncIdImportHandler {
		internal TaskTemplateTypeImportHandler() : base("TaskTemplateType", new Type[] { typeof(TaskTemplateType_DTO) }) {
		}

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// Columns map one-to-one onto @0 to @11 in this order. Reordering a column means
			// reordering the parameter list and the indexes in BindParameters as well.
			cmd.CommandText = "INSERT OR REPLACE INTO TaskTemplateType (\"Id\", \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// The WHERE clause adds a check that at least one column differs. EXCEPT returns the
			// stored row only if it is not identical to the new values, for example when only
			// LastModified has moved. A fully identical row is left alone. NULLs on both sides
			// count as equal here.
			cmd.CommandText = "UPDATE OR REPLACE TaskTemplateType SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3, \"CreatedById\" = @4, \"Description\" = @5, \"Disabled\" = @6, \"LastModified\" = @7, \"Name\" = @8, \"Updated\" = @9, \"UpdatedById\" = @10, \"Uuid\" = @11 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\", \"Description\", \"Disabled\", \"LastModified\", \"Name\", \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11)";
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
			param4.DbType = DbType.DateTime;
			param4.IsNullable = true;
			cmd.Parameters.Add(param4);

			var param5 = cmd.CreateParameter();
			param5.ParameterName = "@4";
			param5.Direction = ParameterDirection.Input;
			param5.DbType = DbType.Int64;
			param5.IsNullable = true;
			cmd.Parameters.Add(param5);

			var param6 = cmd.CreateParameter();
			param6.ParameterName = "@5";
			param6.Direction = ParameterDirection.Input;
			param6.IsNullable = true;
			cmd.Parameters.Add(param6);

			var param7 = cmd.CreateParameter();
			param7.ParameterName = "@6";
			param7.Direction = ParameterDirection.Input;
			// Disabled is bound as typeof(bool) and declared non-nullable. It is the only boolean
			// column in this table.
			param7.DbType = DbType.Boolean;
			param7.IsNullable = false;
			cmd.Parameters.Add(param7);

			var param8 = cmd.CreateParameter();
			param8.ParameterName = "@7";
			param8.Direction = ParameterDirection.Input;
			param8.DbType = DbType.DateTime;
			param8.IsNullable = true;
			cmd.Parameters.Add(param8);

			var param9 = cmd.CreateParameter();
			param9.ParameterName = "@8";
			param9.Direction = ParameterDirection.Input;
			param9.IsNullable = true;
			cmd.Parameters.Add(param9);

			var param10 = cmd.CreateParameter();
			param10.ParameterName = "@9";
			param10.Direction = ParameterDirection.Input;
			param10.DbType = DbType.DateTime;
			param10.IsNullable = true;
			cmd.Parameters.Add(param10);

			var param11 = cmd.CreateParameter();
			param11.ParameterName = "@10";
			param11.Direction = ParameterDirection.Input;
			param11.DbType = DbType.Int64;
			param11.IsNullable = true;
			cmd.Parameters.Add(param11);

			var param12 = cmd.CreateParameter();
			param12.ParameterName = "@11";
			param12.Direction = ParameterDirection.Input;
			param12.IsNullable = true;
			cmd.Parameters.Add(param12);
		}
		/// <summary>
		/// Only TaskTemplateType_DTO models are bound, and any other model leaves the parameters as
		/// they were. Each BindValue call names its column and CLR type, and this must agree with
		/// the DbType and nullability set for the same index above.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
			if(model is TaskTemplateType_DTO taskTemplateTypeDTO) {
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], taskTemplateTypeDTO.Id);
				BindSyncStatus(cmd.Parameters[2], taskTemplateTypeDTO);
				BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), taskTemplateTypeDTO.Created);
				BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", taskTemplateTypeDTO.CreatedBy, modelSet, idSet);
				BindValue(cmd.Parameters[5], "Description", typeof(string), taskTemplateTypeDTO.Description);
				BindValue(cmd.Parameters[6], "Disabled", typeof(bool), taskTemplateTypeDTO.Disabled);
				BindValue(cmd.Parameters[7], "LastModified", typeof(DateTime?), taskTemplateTypeDTO.LastModified);
				BindValue(cmd.Parameters[8], "Name", typeof(string), taskTemplateTypeDTO.Name);
				BindValue(cmd.Parameters[9], "Updated", typeof(DateTime?), taskTemplateTypeDTO.Updated);
				BindForeignKey(cmd.Parameters[10], "UpdatedById", "Person", taskTemplateTypeDTO.UpdatedBy, modelSet, idSet);
				BindValue(cmd.Parameters[11], "Uuid", typeof(string), taskTemplateTypeDTO.Uuid);
			}
		}
	}
}
