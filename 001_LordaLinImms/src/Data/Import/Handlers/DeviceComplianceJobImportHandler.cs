using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace LordaLin.Imms.Data.Import.Handlers {
	/// <summary>
	/// Class that handles importing DeviceComplianceJob DTO objects into the local database's DeviceComplianceJob table.
	/// </summary>
	internal sealed class DeviceComplianceJobImportHandler : SyncIdImportHandler {
		/// <summary>
		/// Initializes a new instance the <see cref="DeviceComplianceJobImportHandler"/> class.
		/// </summary>
		internal DeviceComplianceJobImportHandler()
			: base("DeviceComplianceJob",
				  new Type[] { typeof(global::LordaLin.Imms.Client.DeviceComplianceJob_DTO)}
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
			// Columns and the placeholders @0 to @17 pair up by position with the parameters added
			// in CreateCommandParameters. INSERT OR REPLACE overwrites every column when the Id
			// already exists.
			cmd.CommandText = "INSERT OR REPLACE INTO DeviceComplianceJob (\"Id\", \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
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
			// The EXISTS … EXCEPT clause skips the write when every stored column already equals
			// its bound value, with NULL counted as equal to NULL. The SELECT list must stay in
			// the same order as the SET list and the EXCEPT SELECT list.
			cmd.CommandText = "UPDATE OR REPLACE DeviceComplianceJob SET \"DeviceId\" = @1, \"SyncId\" = @2, \"SyncStatus\" = @3, \"Attempt\" = @4, \"CancelRequested\" = @5, \"CancelRequestedAt\" = @6, \"CancelRequestedById\" = @7, \"Completed\" = @8, \"CreatedById\" = @9, \"Created\" = @10, \"LastUpdated\" = @11, \"Messages\" = @12, \"ProcessedCount\" = @13, \"Started\" = @14, \"Status\" = @15, \"Submitted\" = @16, \"Success\" = @17 WHERE Id = @0 AND EXISTS (SELECT \"DeviceId\", \"SyncId\", \"SyncStatus\", \"Attempt\", \"CancelRequested\", \"CancelRequestedAt\", \"CancelRequestedById\", \"Completed\", \"CreatedById\", \"Created\", \"LastUpdated\", \"Messages\", \"ProcessedCount\", \"Started\", \"Status\", \"Submitted\", \"Success\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		/// <summary>
		/// Create the command parameters for the database command.
		/// </summary>
		/// <param name="cmd">The command to create the parameters for.</param>
		private static void CreateCommandParameters(DbCommand cmd) {
			// Parameters must be added in the order @0 to @17, because BindParameters reaches each
			// one by index.
			DbParameter idParam = cmd.CreateParameter();
			idParam.ParameterName = "@0";
			idParam.Direction = ParameterDirection.Input;
			idParam.DbType = System.Data.DbType.Int64;
			idParam.IsNullable = false;
			cmd.Parameters.Add(idParam);

			var deviceIdParam = cmd.CreateParameter();
			deviceIdParam.ParameterName = "@1";
			deviceIdParam.Direction = ParameterDirection.Input;
			deviceIdParam.DbType = System.Data.DbType.Int64;
			deviceIdParam.IsNullable = true;
			cmd.Parameters.Add(deviceIdParam);

			var syncIdParam = cmd.CreateParameter();
			syncIdParam.ParameterName = "@2";
			syncIdParam.Direction = ParameterDirection.Input;
			syncIdParam.DbType = System.Data.DbType.Int64;
			syncIdParam.IsNullable = true;
			cmd.Parameters.Add(syncIdParam);

			var syncStatusParam = cmd.CreateParameter();
			syncStatusParam.ParameterName = "@3";
			syncStatusParam.Direction = ParameterDirection.Input;
			syncStatusParam.DbType = System.Data.DbType.Int32;
			syncStatusParam.IsNullable = false;
			cmd.Parameters.Add(syncStatusParam);

			var attemptParam = cmd.CreateParameter();
			attemptParam.ParameterName = "@4";
			attemptParam.Direction = ParameterDirection.Input;
			attemptParam.DbType = System.Data.DbType.Int32;
			attemptParam.IsNullable = true;
			cmd.Parameters.Add(attemptParam);

			var cancelRequestedParam = cmd.CreateParameter();
			cancelRequestedParam.ParameterName = "@5";
			cancelRequestedParam.Direction = ParameterDirection.Input;
			cancelRequestedParam.DbType = System.Data.DbType.Boolean;
			cancelRequestedParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedParam);

			var cancelRequestedAtParam = cmd.CreateParameter();
			cancelRequestedAtParam.ParameterName = "@6";
			cancelRequestedAtParam.Direction = ParameterDirection.Input;
			cancelRequestedAtParam.DbType = System.Data.DbType.DateTime;
			cancelRequestedAtParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedAtParam);

			var cancelRequestedByIdParam = cmd.CreateParameter();
			cancelRequestedByIdParam.ParameterName = "@7";
			cancelRequestedByIdParam.Direction = ParameterDirection.Input;
			cancelRequestedByIdParam.DbType = System.Data.DbType.Int64;
			cancelRequestedByIdParam.IsNullable = true;
			cmd.Parameters.Add(cancelRequestedByIdParam);

			var completedParam = cmd.CreateParameter();
			completedParam.ParameterName = "@8";
			completedParam.Direction = ParameterDirection.Input;
			completedParam.DbType = System.Data.DbType.DateTime;
			completedParam.IsNullable = true;
			cmd.Parameters.Add(completedParam);

			var createdByIdParam = cmd.CreateParameter();
			createdByIdParam.ParameterName = "@9";
			createdByIdParam.Direction = ParameterDirection.Input;
			createdByIdParam.DbType = System.Data.DbType.Int64;
			createdByIdParam.IsNullable = true;
			cmd.Parameters.Add(createdByIdParam);

			var createdParam = cmd.CreateParameter();
			createdParam.ParameterName = "@10";
			createdParam.Direction = ParameterDirection.Input;
			createdParam.DbType = System.Data.DbType.DateTime;
			createdParam.IsNullable = true;
			cmd.Parameters.Add(createdParam);

			var lastUpdatedParam = cmd.CreateParameter();
			lastUpdatedParam.ParameterName = "@11";
			lastUpdatedParam.Direction = ParameterDirection.Input;
			lastUpdatedParam.DbType = System.Data.DbType.DateTime;
			lastUpdatedParam.IsNullable = true;
			cmd.Parameters.Add(lastUpdatedParam);

			// Messages has no DbType, so its type is inferred from the bound value.
			var messagesParam = cmd.CreateParameter();
			messagesParam.ParameterName = "@12";
			messagesParam.Direction = ParameterDirection.Input;
			messagesParam.IsNullable = true;
			cmd.Parameters.Add(messagesParam);

			var processedCountParam = cmd.CreateParameter();
			processedCountParam.ParameterName = "@13";
			processedCountParam.Direction = ParameterDirection.Input;
			processedCountParam.DbType = System.Data.DbType.Int32;
			processedCountParam.IsNullable = true;
			cmd.Parameters.Add(processedCountParam);

			var startedParam = cmd.CreateParameter();
			startedParam.ParameterName = "@14";
			startedParam.Direction = ParameterDirection.Input;
			startedParam.DbType = System.Data.DbType.DateTime;
			startedParam.IsNullable = true;
			cmd.Parameters.Add(startedParam);

			var statusParam = cmd.CreateParameter();
			statusParam.ParameterName = "@15";
			statusParam.Direction = ParameterDirection.Input;
			statusParam.DbType = System.Data.DbType.Int32;
			statusParam.IsNullable = true;
			cmd.Parameters.Add(statusParam);

			var submittedParam = cmd.CreateParameter();
			submittedParam.ParameterName = "@16";
			submittedParam.Direction = ParameterDirection.Input;
			submittedParam.DbType = System.Data.DbType.DateTime;
			submittedParam.IsNullable = true;
			cmd.Parameters.Add(submittedParam);

			var successParam = cmd.CreateParameter();
			successParam.ParameterName = "@17";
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
			// Any other model type leaves the parameters holding whatever was bound last.
			if(model is global::LordaLin.Imms.Client.DeviceComplianceJob_DTO dto) {
				BindId(cmd.Parameters[0], id);
				// DeviceId, CancelRequestedById and CreatedById are mapped through idSet into
				// local Device and Person ids, not taken as-is from the DTO.
				BindForeignKey(cmd.Parameters[1], "DeviceId", "Device", dto.Device, modelSet, idSet);
				// The DTO Id is stored as SyncId, while Id (@0) is the local key passed in as id.
				BindSyncId(cmd.Parameters[2], dto.Id);
				BindSyncStatus(cmd.Parameters[3], dto);
				BindValue(cmd.Parameters[4], "Attempt", typeof(int?), dto.Attempt);
				BindValue(cmd.Parameters[5], "CancelRequested", typeof(bool?), dto.CancelRequested);
				BindValue(cmd.Parameters[6], "CancelRequestedAt", typeof(DateTime?), dto.CancelRequestedAt);
				BindForeignKey(cmd.Parameters[7], "CancelRequestedById", "Person", dto.CancelRequestedBy, modelSet, idSet);
				BindValue(cmd.Parameters[8], "Completed", typeof(DateTime?), dto.Completed);
				BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);
				BindValue(cmd.Parameters[10], "Created", typeof(DateTime?), dto.Created);
				BindValue(cmd.Parameters[11], "LastUpdated", typeof(DateTime?), dto.LastUpdated);
				BindValue(cmd.Parameters[12], "Messages", typeof(string), dto.Messages);
				BindValue(cmd.Parameters[13], "ProcessedCount", typeof(int?), dto.ProcessedCount);
				BindValue(cmd.Parameters[14], "Started", typeof(DateTime?), dto.Started);
				BindValue(cmd.Parameters[15], "Status", typeof(global::LordaLin.Imms.Client.ProcessingStatus?), dto.Status);
				BindValue(cmd.Parameters[16], "Submitted", typeof(DateTime?), dto.Submitted);
				BindValue(cmd.Parameters[17], "Success", typeof(bool?), dto.Success);
			}
		}
	}
}
