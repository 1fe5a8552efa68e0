/*
 * Writes task template records into the TaskTemplate table, where seven DTO kinds share one table
 * and the DTYPE column tells them apart. Each instance builds two commands with the same 22
 * positional parameters: an insert-or-replace, and an update that only fires when some column
 * value differs. It then fills those parameters from a model. The model's own Id goes into SyncId,
 * while the row key comes from the caller's id. References to people, permissions, types,
 * contracts and forms are bound through BindForeignKey instead of as raw values.
 */
namespace LordaLin.Imms.Data.Import.Handlers {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using LordaLin.Imms.Client;

	internal sealed class TaskTemplateImportHandler : SyncIdImportHandler {
		/// <summary>
		/// All seven DTO types listed here are routed to the single TaskTemplate table.
		/// BindParameters sets DTYPE by the model's runtime type, so a row written from any of
		/// these types is marked with its kind.
		/// </summary>
		internal TaskTemplateImportHandler() : base("TaskTemplate", new Type[] { typeof(DeviceTaskTemplate_DTO),typeof(ImmsTaskTemplate_DTO),typeof(SRFormTaskTemplate_DTO),typeof(SRFormTaskTemplate_VDTO),typeof(TaskTemplate_DTO),typeof(WTFormTaskTemplate_DTO),typeof(WTFormTaskTemplate_VDTO) }) {
		}

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			cmd.CommandText = "INSERT OR REPLACE INTO TaskTemplate (\"Id\", \"SyncId\", \"SyncStatus\", \"TemplateId\", \"Color\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"OrderNum\", \"PermissionId\", \"TypeId\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"FormId\", \"AllowPercentComplete\", \"AllowSkip\", \"DefaultDurationMinutes\", \"MinimumDurationMinutes\", \"NormalCrewSize\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
			var cmd = dbCommandFactory();
			// The EXISTS clause compares the stored columns with the new values through EXCEPT.
			// When every column already equals its parameter, the EXCEPT result is empty and no
			// row is touched. SQLite's compound selects treat two NULLs as equal, so a NULL
			// Description matched by a NULL @7 counts as unchanged. Any column added to SET must
			// also be added to both SELECT lists, in the same position.
			cmd.CommandText = "UPDATE OR REPLACE TaskTemplate SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"TemplateId\" = @3, \"Color\" = @4, \"Created\" = @5, \"CreatedById\" = @6, \"Description\" = @7, \"Name\" = @8, \"OrderNum\" = @9, \"PermissionId\" = @10, \"TypeId\" = @11, \"Updated\" = @12, \"UpdatedById\" = @13, \"DTYPE\" = @14, \"ContractId\" = @15, \"FormId\" = @16, \"AllowPercentComplete\" = @17, \"AllowSkip\" = @18, \"DefaultDurationMinutes\" = @19, \"MinimumDurationMinutes\" = @20, \"NormalCrewSize\" = @21 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"TemplateId\", \"Color\", \"Created\", \"CreatedById\", \"Description\", \"Name\", \"OrderNum\", \"PermissionId\", \"TypeId\", \"Updated\", \"UpdatedById\", \"DTYPE\", \"ContractId\", \"FormId\", \"AllowPercentComplete\", \"AllowSkip\", \"DefaultDurationMinutes\", \"MinimumDurationMinutes\", \"NormalCrewSize\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21)";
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
			param5.DbType = DbType.Int32;
			param5.IsNullable = true;
			cmd.Parameters.Add(param5);

			var param6 = cmd.CreateParameter();
			param6.ParameterName = "@5";
			param6.Direction = ParameterDirection.Input;
			param6.DbType = DbType.DateTime;
			param6.IsNullable = true;
			cmd.Parameters.Add(param6);

			var param7 = cmd.CreateParameter();
			param7.ParameterName = "@6";
			param7.Direction = ParameterDirection.Input;
			param7.DbType = DbType.Int64;
			param7.IsNullable = true;
			cmd.Parameters.Add(param7);

			var param8 = cmd.CreateParameter();
			// Description and Name get no DbType, which leaves the type at the provider's default
			// for the parameter it creates. The same holds for DTYPE at @14.
			param8.ParameterName = "@7";
			param8.Direction = ParameterDirection.Input;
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
			param10.DbType = DbType.Int32;
			param10.IsNullable = false;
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
			param12.DbType = DbType.Int64;
			param12.IsNullable = true;
			cmd.Parameters.Add(param12);

			var param13 = cmd.CreateParameter();
			param13.ParameterName = "@12";
			param13.Direction = ParameterDirection.Input;
			param13.DbType = DbType.DateTime;
			param13.IsNullable = true;
			cmd.Parameters.Add(param13);

			var param14 = cmd.CreateParameter();
			param14.ParameterName = "@13";
			param14.Direction = ParameterDirection.Input;
			param14.DbType = DbType.Int64;
			param14.IsNullable = true;
			cmd.Parameters.Add(param14);

			// DTYPE is the only non-nullable parameter without a DbType. Each matching block in
			// BindParameters writes it through BindDiscriminator.
			var param15 = cmd.CreateParameter();
			param15.ParameterName = "@14";
			param15.Direction = ParameterDirection.Input;
			param15.IsNullable = false;
			cmd.Parameters.Add(param15);

			var param16 = cmd.CreateParameter();
			param16.ParameterName = "@15";
			param16.Direction = ParameterDirection.Input;
			param16.DbType = DbType.Int64;
			param16.IsNullable = true;
			cmd.Parameters.Add(param16);

			var param17 = cmd.CreateParameter();
			param17.ParameterName = "@16";
			param17.Direction = ParameterDirection.Input;
			param17.DbType = DbType.Int64;
			param17.IsNullable = true;
			cmd.Parameters.Add(param17);

			var param18 = cmd.CreateParameter();
			param18.ParameterName = "@17";
			param18.Direction = ParameterDirection.Input;
			param18.DbType = DbType.Boolean;
			param18.IsNullable = false;
			cmd.Parameters.Add(param18);

			var param19 = cmd.CreateParameter();
			param19.ParameterName = "@18";
			param19.Direction = ParameterDirection.Input;
			param19.DbType = DbType.Boolean;
			param19.IsNullable = false;
			cmd.Parameters.Add(param19);

			var param20 = cmd.CreateParameter();
			param20.ParameterName = "@19";
			param20.Direction = ParameterDirection.Input;
			param20.DbType = DbType.Int32;
			param20.IsNullable = false;
			cmd.Parameters.Add(param20);

			var param21 = cmd.CreateParameter();
			param21.ParameterName = "@20";
			param21.Direction = ParameterDirection.Input;
			param21.DbType = DbType.Int32;
			param21.IsNullable = false;
			cmd.Parameters.Add(param21);

			var param22 = cmd.CreateParameter();
			param22.ParameterName = "@21";
			param22.Direction = ParameterDirection.Input;
			param22.DbType = DbType.Int32;
			param22.IsNullable = false;
			cmd.Parameters.Add(param22);
		}
		/// <summary>
		/// The type checks are separate ifs, not else-ifs. A model that matches several of them
		/// gets every matching block, in order, and a later block's discriminator overwrites an
		/// earlier one. A model that matches none leaves every parameter untouched.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
			if(model is TaskTemplate_DTO taskTemplateDTO) {
				// The caller's id becomes the row key. The DTO's own Id goes into SyncId instead.
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], taskTemplateDTO.Id);
				BindSyncStatus(cmd.Parameters[2], taskTemplateDTO);
				BindValue(cmd.Parameters[3], "TemplateId", typeof(long?), taskTemplateDTO.TemplateId);
				BindValue(cmd.Parameters[4], "Color", typeof(int?), taskTemplateDTO.Color);
				BindValue(cmd.Parameters[5], "Created", typeof(DateTime?), taskTemplateDTO.Created);
				// This is an object reference, not a raw number. It is passed with the referenced
				// table name "Person" plus modelSet and idSet, and BindForeignKey derives the
				// column value from these.
				BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", taskTemplateDTO.CreatedBy, modelSet, idSet);
				BindValue(cmd.Parameters[7], "Description", typeof(string), taskTemplateDTO.Description);
				BindValue(cmd.Parameters[8], "Name", typeof(string), taskTemplateDTO.Name);
				BindValue(cmd.Parameters[9], "OrderNum", typeof(int), taskTemplateDTO.OrderNum);
				BindForeignKey(cmd.Parameters[10], "PermissionId", "Permission", taskTemplateDTO.Permission, modelSet, idSet);
				BindForeignKey(cmd.Parameters[11], "TypeId", "TaskTemplateType", taskTemplateDTO.Type, modelSet, idSet);
				BindValue(cmd.Parameters[12], "Updated", typeof(DateTime?), taskTemplateDTO.Updated);
				BindForeignKey(cmd.Parameters[13], "UpdatedById", "Person", taskTemplateDTO.UpdatedBy, modelSet, idSet);
				BindDiscriminator(cmd.Parameters[14], "TaskTemplate");
				// ContractId and FormId start as null for a plain template. Subtype blocks further
				// down overwrite @15 or @16 when the model also matches their type.
				BindValue(cmd.Parameters[15], "ContractId", typeof(long?), null);
				BindValue(cmd.Parameters[16], "FormId", typeof(long?), null);
				BindValue(cmd.Parameters[17], "AllowPercentComplete", typeof(bool), taskTemplateDTO.AllowPercentComplete);
				BindValue(cmd.Parameters[18], "AllowSkip", typeof(bool), taskTemplateDTO.AllowSkip);
				BindValue(cmd.Parameters[19], "DefaultDurationMinutes", typeof(int), taskTemplateDTO.DefaultDurationMinutes);
				BindValue(cmd.Parameters[20], "MinimumDurationMinutes", typeof(int), taskTemplateDTO.MinimumDurationMinutes);
				BindValue(cmd.Parameters[21], "NormalCrewSize", typeof(int), taskTemplateDTO.NormalCrewSize);
			}
			// Suppose a model passes both this check and the TaskTemplate_DTO check. It ends with
			// DTYPE "ImmsTaskTemplate" and ContractId resolved from its Contract, and FormId keeps
			// the null bound above.
			if(model is ImmsTaskTemplate_DTO immsTaskTemplateDTO) {
				BindDiscriminator(cmd.Parameters[14], "ImmsTaskTemplate");
				BindForeignKey(cmd.Parameters[15], "ContractId", "Contract", immsTaskTemplateDTO.Contract, modelSet, idSet);
			}
			if(model is DeviceTaskTemplate_DTO) {
				BindDiscriminator(cmd.Parameters[14], "DeviceTaskTemplate");
			}
			// SR and WT form templates write the same FormId column from their Form reference,
			// against the WorkForm table. They differ only in the DTYPE value.
			if(model is SRFormTaskTemplate_DTO sRFormTaskTemplateDTO) {
				BindDiscriminator(cmd.Parameters[14], "SRFormTaskTemplate");
				BindForeignKey(cmd.Parameters[16], "FormId", "WorkForm", sRFormTaskTemplateDTO.Form, modelSet, idSet);
			}
			if(model is WTFormTaskTemplate_DTO wTFormTaskTemplateDTO) {
				BindDiscriminator(cmd.Parameters[14], "WTFormTaskTemplate");
				BindForeignKey(cmd.Parameters[16], "FormId", "WorkForm", wTFormTaskTemplateDTO.Form, modelSet, idSet);
			}
			// These two blocks set only DTYPE and bind no Form reference. FormId therefore keeps
			// whatever an earlier block left in @16.
			if(model is SRFormTaskTemplate_VDTO) {
				BindDiscriminator(cmd.Parameters[14], "SRFormTaskTemplate");
			}
			if(model is WTFormTaskTemplate_VDTO) {
				BindDiscriminator(cmd.Parameters[14], "WTFormTaskTemplate");
			}
		}
	}
}
