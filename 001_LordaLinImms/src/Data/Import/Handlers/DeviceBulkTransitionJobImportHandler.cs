using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace LordaLin.Imms.Data.Import.Handlers {
	/// <summary>
	/// Class that handles importing DeviceBulkTransitionJob DTO objects into the local database's DeviceBulkTransitionJob table.
	/// </summary>
	internal sealed class DeviceBulkTransitionJobImportHandler : SyncIdImportHandler {
		/// <summary>
		/// Initializes a new instance the <see cref="DeviceBulkTransitionJobImportHandler"/> class.
		/// </summary>
		internal DeviceBulkTransitionJobImportHandler()
			: base("DeviceBulkTransitionJob",
				  new Type[] { typeof(global::LordaLin.Imms.Client.DeviceBulkTransitionJob_DTO)}
			) {
		}

		/// <summary>
		/// Create the initial insert command that will be used to insert a model with a given
		/// id. Any command created should have the correct name and types for the parameters.
		/// They should be bound by name.
		/// </summary>
		/// <returns>The command to use to insert data.</returns>
		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
			DbCommand cmd = dbCommandFactory();
			// Columns and the placeholders @0 to @22 pair up by position, and
			// CreateCommandParameters adds the parameters in that same order, so a new column must
			// be added in the same place in this list, the VALUES list, the UPDATE and the
			// parameter list. INSERT OR REPLACE deletes any row that clashes on a unique key and
			// writes a new one, so re-importing an existing Id overwrites every column.
			cmd.CommandText = "INSERT OR REPLACE INTO DeviceBulkTransitionJob (\"Id\", \"Comment\", \"DeviceIds\", \"EffectiveTime\", \"EnforceDependencyTransition\", \"TargetStateId\", \"Undo\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		/// <summary>
		/// Create the initial update command that will be used to update a model with a given id.
		/// The command should update the model without regard for whether or not
		/// the data for the model already exists in the database.
		/// </summary>
		/// <returns>The command to use to update the object.</returns>
		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
			DbCommand cmd = dbCommandFactory();
			// The EXISTS … EXCEPT clause makes the update a no-op when the stored row already
			// equals the bound values, so unchanged records are not rewritten. EXCEPT compares
			// NULLs as equal, so a NULL column matched against a NULL parameter counts as
			// unchanged, which a plain "=" comparison would not give.
			cmd.CommandText = "UPDATE OR REPLACE DeviceBulkTransitionJob SET \"Comment\" = @1, \"DeviceIds\" = @2, \"EffectiveTime\" = @3, \"EnforceDependencyTransition\" = @4, \"TargetStateId\" = @5, \"Undo\" = @6, \"SyncId\" = @7, \"SyncStatus\" = @8, \"Attempt\" = @9, \"CancelRequested\" = @10, \"CancelRequestedAt\" = @11, \"CancelRequestedById\" = @12, \"Completed\" = @13, \"CreatedById\" = @14, \"Created\" = @15, \"LastUpdated\" = @16, \"Messages\" = @17, \"ProcessedCount\" = @18, \"Started\" = @19, \"Status\" = @20, \"Submitted\" = @21, \"Success\" = @22 WHERE Id = @0 AND EXISTS (SELECT \"Comment\", \"DeviceIds\", \"EffectiveTime\", \"EnforceDependencyTransition\", \"TargetStateId\", \"Undo\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		/// <summary>
		/// Create the command parameters for the database command.
		/// </summary>
		/// <param name="cmd">The command to create the parameters for.</param>
		private static void CreateCommandParameters(DbCommand cmd) {
			// The parameter order sets the indexes that BindParameters uses, so Parameters[n] must
			// stay the parameter named "@n".
			DbParameter idParam = cmd.CreateParameter();
			idParam.ParameterName = "@0";
			idParam.Direction = ParameterDirection.Input;
			idParam.DbType = System.Data.DbType.Int64;
			idParam.IsNullable = false;
			cmd.Parameters.Add(idParam);

			// Comment, DeviceIds and Messages have no DbType, so the provider infers the type from
			// whatever value is bound.
			var commentParam = cmd.CreateParameter();
			commentParam.ParameterName = "@1";
			commentParam.Direction = ParameterDirection.Input;
			commentParam.IsNullable = true;
			cmd.Parameters.Add(commentParam);

			var deviceIdsParam = cmd.CreateParameter();
			deviceIdsParam.ParameterName = "@2";
			deviceIdsParam.Direction = ParameterDirection.Input;
			deviceIdsParam.IsNullable = true;
			cmd.Parameters.Add(deviceIdsParam);

			var effectiveTimeParam = cmd.CreateParameter();
			effectiveTimeParam.ParameterName = "@3";
			effectiveTimeParam.Direction = ParameterDirection.Input;
			effectiveTimeParam.DbType = System.Data.DbType.DateTime;
			effectiveTimeParam.IsNullable = true;
			cmd.Parameters.Add(effectiveTimeParam);

			var enforceDependencyTransitionParam = cmd.CreateParameter();
			enforceDependencyTransitionParam.ParameterName = "@4";
			enforceDependencyTransitionParam.Direction = ParameterDirection.Input;
			enforceDependencyTransitionParam.DbType = System.Data.DbType.Boolean;
			enforceDependencyTransitionParam.IsNullable = false;
			cmd.Parameters.Add(enforceDependencyTransitionParam);

			var targetStateIdParam = cmd.CreateParameter();
			targetStateIdParam.ParameterName = "@5";
			targetStateIdParam.Direction = ParameterDirection.Input;
			targetStateIdParam.DbType = System.Data.DbType.Int64;
			targetStateIdParam.IsNullable = true;
			cmd.Parameters.Add(targetStateIdParam);

			var undoParam = cmd.CreateParameter();
			undoParam.ParameterName = "@6";
			undoParam.Direction = ParameterDirection.Input;
			undoParam.DbType = System.Data.DbType.Boolean;
			undoParam.IsNullable = false;
			cmd.Parameters.Add(undoParam);

			// SyncId may be null but SyncStatus may not, so a record always carries a status even
			// before it has a sync id.
			var syncIdParam = cmd.CreateParameter();
			syncIdParam.ParameterName = "@7";
			syncIdParam.Direction = ParameterDirection.Input;
			syncIdParam.DbType = System.Data.DbType.Int64;
			syncIdParam.IsNullable = true;
			cmd.Parameters.Add(syncIdParam);

			var syncStatusParam = cmd.CreateParameter();
			syncStatusParam.ParameterName = "@8";
			syncStatusParam.Direction = ParameterDirection.Input;
			syncStatusParam.DbType = System.Data.DbType.Int32;
			syncStatusParam.IsNullable = false;
			cmd.Parameters.Add(syncStatusParam);

			var attemptParam = cmd.CreateParameter();
			attemptParam.ParameterName = "@9";
			attemptParam.Direction = ParameterDirection.Input;
			attemptParam.DbType = System.Data.DbType.Int32;
			attemptParam.IsNullable = true;
			cmd.Parameters.Add(attemptParam);

			var cancelRequestedParam = cmd.CreateParameter();
			cancelRequestedParam.ParameterName = "@10";
			cancelRequestedParam.Direction = ParameterDirection.Input;
			cancelRequestedParam.DbType = System.Data.DbType.Boolean;
			cancelRequestedParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedParam);

			var cancelRequestedAtParam = cmd.CreateParameter();
			cancelRequestedAtParam.ParameterName = "@11";
			cancelRequestedAtParam.Direction = ParameterDirection.Input;
			cancelRequestedAtParam.DbType = System.Data.DbType.DateTime;
			cancelRequestedAtParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedAtParam);

			var cancelRequestedByIdParam = cmd.CreateParameter();
			cancelRequestedByIdParam.ParameterName = "@12";
			cancelRequestedByIdParam.Direction = ParameterDirection.Input;
			cancelRequestedByIdParam.DbType = System.Data.DbType.Int64;
			cancelRequestedByIdParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedByIdParam);

			var completedParam = cmd.CreateParameter();
			completedParam.ParameterName = "@13";
			completedParam.Direction = ParameterDirection.Input;
			completedParam.DbType = System.Data.DbType.DateTime;
			completedParam.IsNullable = true;
			cmd.Parameters.Add(completedParam);

			var createdByIdParam = cmd.CreateParameter();
			createdByIdParam.ParameterName = "@14";
			createdByIdParam.Direction = ParameterDirection.Input;
			createdByIdParam.DbType = System.Data.DbType.Int64;
			createdByIdParam.IsNullable = true;
			cmd.Parameters.Add(createdByIdParam);

			var createdParam = cmd.CreateParameter();
			createdParam.ParameterName = "@15";
			createdParam.Direction = ParameterDirection.Input;
			createdParam.DbType = System.Data.DbType.DateTime;
			createdParam.IsNullable = true;
			cmd.Parameters.Add(createdParam);

			var lastUpdatedParam = cmd.CreateParameter();
			lastUpdatedParam.ParameterName = "@16";
			lastUpdatedParam.Direction = ParameterDirection.Input;
			lastUpdatedParam.DbType = System.Data.DbType.DateTime;
			lastUpdatedParam.IsNullable = true;
			cmd.Parameters.Add(lastUpdatedParam);

			var messagesParam = cmd.CreateParameter();
			messagesParam.ParameterName = "@17";
			messagesParam.Direction = ParameterDirection.Input;
			messagesParam.IsNullable = true;
			cmd.Parameters.Add(messagesParam);

			var processedCountParam = cmd.CreateParameter();
			processedCountParam.ParameterName = "@18";
			processedCountParam.Direction = ParameterDirection.Input;
			processedCountParam.DbType = System.Data.DbType.Int32;
			processedCountParam.IsNullable = true;
			cmd.Parameters.Add(processedCountParam);

			var startedParam = cmd.CreateParameter();
			startedParam.ParameterName = "@19";
			startedParam.Direction = ParameterDirection.Input;
			startedParam.DbType = System.Data.DbType.DateTime;
			startedParam.IsNullable = true;
			cmd.Parameters.Add(startedParam);

			var statusParam = cmd.CreateParameter();
			statusParam.ParameterName = "@20";
			statusParam.Direction = ParameterDirection.Input;
			statusParam.DbType = System.Data.DbType.Int32;
			statusParam.IsNullable = true;
			cmd.Parameters.Add(statusParam);

			var submittedParam = cmd.CreateParameter();
			submittedParam.ParameterName = "@21";
			submittedParam.Direction = ParameterDirection.Input;
			submittedParam.DbType = System.Data.DbType.DateTime;
			submittedParam.IsNullable = true;
			cmd.Parameters.Add(submittedParam);

			var successParam = cmd.CreateParameter();
			successParam.ParameterName = "@22";
			successParam.Direction = ParameterDirection.Input;
			successParam.DbType = System.Data.DbType.Boolean;
			successParam.IsNullable = true;
			cmd.Parameters.Add(successParam);
		}

		/// <summary>
		/// Bind the values of the model to the parameters of the command. The command will have the same
		/// number of parameters as <see cref="SyncTableImportHandler.SchemaColumnCount(Type)"/> returns for the
		/// handled type or <c>0</c> if <paramref name="modelType"/> isn't handled by the import handler. The command
		/// is already prepared, so only the <see cref="DbParameter.Value"/> of the parameter need be set.
		/// </summary>
		/// <param name="cmd">The command to bind the values to.</param>
		/// <param name="id">The id of the model.</param>
		/// <param name="model">The model to get the values from.</param>
		/// <param name="modelSet">The set of single table data models being imported.</param>
		/// <param name="idSet">The mapping of data ids from the model set to the database.</param>
		protected override void BindParameters(DbCommand cmd, long id, global::LordaLin.Imms.Client.IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
			// A model of any other type leaves every parameter unbound, and the command then runs
			// with the values from the previous bind.
			if(model is global::LordaLin.Imms.Client.DeviceBulkTransitionJob_DTO dto) {
				BindId(cmd.Parameters[0], id);
				BindValue(cmd.Parameters[1], "Comment", typeof(string), dto.Comment);
				BindValue(cmd.Parameters[2], "DeviceIds", typeof(string), dto.DeviceIds);
				BindValue(cmd.Parameters[3], "EffectiveTime", typeof(DateTime?), dto.EffectiveTime);
				BindValue(cmd.Parameters[4], "EnforceDependencyTransition", typeof(bool), dto.EnforceDependencyTransition);
				// TargetStateId, CancelRequestedById and CreatedById are resolved through idSet
				// into local ids of the EntityState and Person tables instead of being copied from
				// the DTO.
				BindForeignKey(cmd.Parameters[5], "TargetStateId", "EntityState", dto.TargetState, modelSet, idSet);
				BindValue(cmd.Parameters[6], "Undo", typeof(bool), dto.Undo);
				// The DTO's own Id becomes SyncId, while the local primary key comes from the id
				// argument, so the two ids are kept apart.
				BindSyncId(cmd.Parameters[7], dto.Id);
				BindSyncStatus(cmd.Parameters[8], dto);
				BindValue(cmd.Parameters[9], "Attempt", typeof(int?), dto.Attempt);
				BindValue(cmd.Parameters[10], "CancelRequested", typeof(bool?), dto.CancelRequested);
				BindValue(cmd.Parameters[11], "CancelRequestedAt", typeof(DateTime?), dto.CancelRequestedAt);
				BindForeignKey(cmd.Parameters[12], "CancelRequestedById", "Person", dto.CancelRequestedBy, modelSet, idSet);
				BindValue(cmd.Parameters[13], "Completed", typeof(DateTime?), dto.Completed);
				BindForeignKey(cmd.Parameters[14], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);
				BindValue(cmd.Parameters[15], "Created", typeof(DateTime?), dto.Created);
				BindValue(cmd.Parameters[16], "LastUpdated", typeof(DateTime?), dto.LastUpdated);
				BindValue(cmd.Parameters[17], "Messages", typeof(string), dto.Messages);
				BindValue(cmd.Parameters[18], "ProcessedCount", typeof(int?), dto.ProcessedCount);
				BindValue(cmd.Parameters[19], "Started", typeof(DateTime?), dto.Started);
				// Status is bound as a nullable enum against an Int32 parameter, so its stored
				// form is the enum's integer value.
				BindValue(cmd.Parameters[20], "Status", typeof(global::LordaLin.Imms.Client.ProcessingStatus?), dto.Status);
				BindValue(cmd.Parameters[21], "Submitted", typeof(DateTime?), dto.Submitted);
				BindValue(cmd.Parameters[22], "Success", typeof(bool?), dto.Success);
			}
		}
	}
}
