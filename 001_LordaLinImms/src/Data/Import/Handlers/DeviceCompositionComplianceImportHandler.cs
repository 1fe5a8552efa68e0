using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace LordaLin.Imms.Data.Import.Handlers {
	/// <summary>
	/// Class that handles importing DeviceCompositionCompliance DTO objects into the local database's DeviceCompositionCompliance table.
	/// </summary>
	internal sealed class DeviceCompositionComplianceImportHandler : SyncIdImportHandler {
		/// <summary>
		/// Initializes a new instance the <see cref="DeviceCompositionComplianceImportHandler"/> class.
		/// </summary>
		internal DeviceCompositionComplianceImportHandler()
			: base("DeviceCompositionCompliance",
				  new Type[] { typeof(global::LordaLin.Imms.Client.DeviceCompositionCompliance_DTO)}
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
			// Compliance_* columns flatten the nested Compliance object into this row. Columns
			// pair with @0 to @7 by position, and INSERT OR REPLACE overwrites an existing Id.
			cmd.CommandText = "INSERT OR REPLACE INTO DeviceCompositionCompliance (\"Id\", \"Compliance_Defined\", \"Compliance_ComplianceMessage\", \"Compliance_NonCompliant\", \"DeviceId\", \"Type\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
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
			// The update runs only if some stored column differs from its bound value, with NULL
			// matching NULL, so an unchanged record is never rewritten.
			cmd.CommandText = "UPDATE OR REPLACE DeviceCompositionCompliance SET \"Compliance_Defined\" = @1, \"Compliance_ComplianceMessage\" = @2, \"Compliance_NonCompliant\" = @3, \"DeviceId\" = @4, \"Type\" = @5, \"SyncId\" = @6, \"SyncStatus\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"Compliance_Defined\", \"Compliance_ComplianceMessage\", \"Compliance_NonCompliant\", \"DeviceId\", \"Type\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		/// <summary>
		/// Create the command parameters for the database command.
		/// </summary>
		/// <param name="cmd">The command to create the parameters for.</param>
		private static void CreateCommandParameters(DbCommand cmd) {
			DbParameter idParam = cmd.CreateParameter();
			idParam.ParameterName = "@0";
			idParam.Direction = ParameterDirection.Input;
			idParam.DbType = System.Data.DbType.Int64;
			idParam.IsNullable = false;
			cmd.Parameters.Add(idParam);

			// Compliance_Defined lets a missing Compliance object be told apart from one whose
			// fields are all null.
			var compliance_DefinedParam = cmd.CreateParameter();
			compliance_DefinedParam.ParameterName = "@1";
			compliance_DefinedParam.Direction = ParameterDirection.Input;
			compliance_DefinedParam.DbType = System.Data.DbType.Boolean;
			compliance_DefinedParam.IsNullable = true;
			cmd.Parameters.Add(compliance_DefinedParam);

			var compliance_ComplianceMessageParam = cmd.CreateParameter();
			compliance_ComplianceMessageParam.ParameterName = "@2";
			compliance_ComplianceMessageParam.Direction = ParameterDirection.Input;
			compliance_ComplianceMessageParam.IsNullable = true;
			cmd.Parameters.Add(compliance_ComplianceMessageParam);

			var compliance_NonCompliantParam = cmd.CreateParameter();
			compliance_NonCompliantParam.ParameterName = "@3";
			compliance_NonCompliantParam.Direction = ParameterDirection.Input;
			compliance_NonCompliantParam.DbType = System.Data.DbType.Boolean;
			compliance_NonCompliantParam.IsNullable = true;
			cmd.Parameters.Add(compliance_NonCompliantParam);

			var deviceIdParam = cmd.CreateParameter();
			deviceIdParam.ParameterName = "@4";
			deviceIdParam.Direction = ParameterDirection.Input;
			deviceIdParam.DbType = System.Data.DbType.Int64;
			deviceIdParam.IsNullable = true;
			cmd.Parameters.Add(deviceIdParam);

			// Type has no DbType, so the provider infers it from the bound enum value.
			var typeParam = cmd.CreateParameter();
			typeParam.ParameterName = "@5";
			typeParam.Direction = ParameterDirection.Input;
			typeParam.IsNullable = true;
			cmd.Parameters.Add(typeParam);

			var syncIdParam = cmd.CreateParameter();
			syncIdParam.ParameterName = "@6";
			syncIdParam.Direction = ParameterDirection.Input;
			syncIdParam.DbType = System.Data.DbType.Int64;
			syncIdParam.IsNullable = true;
			cmd.Parameters.Add(syncIdParam);

			var syncStatusParam = cmd.CreateParameter();
			syncStatusParam.ParameterName = "@7";
			syncStatusParam.Direction = ParameterDirection.Input;
			syncStatusParam.DbType = System.Data.DbType.Int32;
			syncStatusParam.IsNullable = false;
			cmd.Parameters.Add(syncStatusParam);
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
			// Any other model type leaves all parameters holding their previous values.
			if(model is global::LordaLin.Imms.Client.DeviceCompositionCompliance_DTO dto) {
				BindId(cmd.Parameters[0], id);
				// True when Compliance is present and NULL otherwise, never false. For example, a
				// DTO with no Compliance stores NULL here and NULL in the message and flag
				// columns.
				BindValue(cmd.Parameters[1], "Compliance_Defined", typeof(bool?), dto.Compliance != null ? true : null);
				BindValue(cmd.Parameters[2], "Compliance_ComplianceMessage", typeof(string), dto.Compliance?.ComplianceMessage);
				// Declared as bool, but the value is null when Compliance is absent, so the stored
				// flag is NULL in that case.
				BindValue(cmd.Parameters[3], "Compliance_NonCompliant", typeof(bool), dto.Compliance?.NonCompliant);
				// DeviceId is resolved through idSet into a local Device id.
				BindForeignKey(cmd.Parameters[4], "DeviceId", "Device", dto.Device, modelSet, idSet);
				BindValue(cmd.Parameters[5], "Type", typeof(global::LordaLin.Imms.Client.CompositionComplianceType?), dto.Type);
				BindSyncId(cmd.Parameters[6], dto.Id);
				BindSyncStatus(cmd.Parameters[7], dto);
			}
		}
	}
}
