/*
 * Writes Budget_DTO records into the local Budget table. It follows the same pattern as the
 * BudgetCategory handler, with 19 positional parameters shared by an insert command and a
 * change-guarded update command. The caller supplies the command factory, the local id and the
 * DTO, plus a model map set and per-table id maps. BindParameters passes those maps on so the
 * Contract, Device and Person references can be bound as foreign keys. Plain fields, nullable
 * dates and enum values go through BindValue, each tagged with its property name and CLR type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

using LordaLin.Imms.Client;

internal sealed class BudgetImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Registers the "Budget" table with Budget_DTO as its only accepted model type.
	/// </summary>
	internal BudgetImportHandler()
	:	base("Budget", [ typeof(Budget_DTO) ]) {
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// There are 19 columns in positional order: Id, SyncId, SyncStatus, the 15 DTO fields
		// alphabetically, then Uuid. VALUES @0 to @18 must line up with both this list and the
		// parameter order below.
		cmd.CommandText = "INSERT OR REPLACE INTO Budget (\"Id\","
			+ " \"SyncId\", \"SyncStatus\", \"CalculationType\", \"ContractId\", \"Created\","
			+ " \"CreatedById\", \"DefaultLifeExpectancyDays\", \"Description\", \"DeviceId\","
			+ " \"EndDate\", \"LifeExpectancyType\", \"Name\", \"StartDate\", \"Status\","
			+ " \"Type\", \"Updated\", \"UpdatedById\", \"Uuid\")"
			+ " VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15,"
			+ " @16, @17, @18)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// The SET list skips Id, which only appears in the WHERE. As in the BudgetCategory
		// handler, EXISTS over SELECT columns EXCEPT SELECT parameters lets the update run only
		// when at least one of the 18 stored values differs from the bound one, with NULL matching
		// NULL. A record that arrives again unchanged therefore leaves the row as it is.
		cmd.CommandText = "UPDATE OR REPLACE Budget"
			+ " SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"CalculationType\" = @3,"
			+ " \"ContractId\" = @4, \"Created\" = @5, \"CreatedById\" = @6,"
			+ " \"DefaultLifeExpectancyDays\" = @7, \"Description\" = @8, \"DeviceId\" = @9,"
			+ " \"EndDate\" = @10, \"LifeExpectancyType\" = @11, \"Name\" = @12,"
			+ " \"StartDate\" = @13, \"Status\" = @14, \"Type\" = @15, \"Updated\" = @16,"
			+ " \"UpdatedById\" = @17, \"Uuid\" = @18 WHERE Id = @0"
			+ " AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"CalculationType\","
			+ " \"ContractId\", \"Created\", \"CreatedById\","
			+ " \"DefaultLifeExpectancyDays\", \"Description\", \"DeviceId\","
			+ " \"EndDate\", \"LifeExpectancyType\", \"Name\", \"StartDate\","
			+ " \"Status\", \"Type\", \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT"
			+ " SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16,"
			+ " @17, @18)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd) {
		var prm0 = cmd.CreateParameter();

		prm0.ParameterName = "@0";
		prm0.Direction     = ParameterDirection.Input;
		prm0.DbType        = DbType.Int64;
		prm0.IsNullable    = false;

		cmd.Parameters.Add(prm0);

		var prm1 = cmd.CreateParameter();

		prm1.ParameterName = "@1";
		prm1.Direction     = ParameterDirection.Input;
		prm1.DbType        = DbType.Int64;
		prm1.IsNullable    = true;

		cmd.Parameters.Add(prm1);

		var prm2 = cmd.CreateParameter();

		prm2.ParameterName = "@2";
		prm2.Direction     = ParameterDirection.Input;
		prm2.DbType        = DbType.Int32;
		prm2.IsNullable    = false;

		cmd.Parameters.Add(prm2);

		var prm3 = cmd.CreateParameter();

		// CalculationType is bound as a nullable enum, so no DbType is set here.
		// LifeExpectancyType (@11), Status (@14) and Type (@15) are set up the same way, as are
		// the string columns.
		prm3.ParameterName = "@3";
		prm3.Direction     = ParameterDirection.Input;
		prm3.IsNullable    = true;

		cmd.Parameters.Add(prm3);

		var prm4 = cmd.CreateParameter();

		prm4.ParameterName = "@4";
		prm4.Direction     = ParameterDirection.Input;
		prm4.DbType        = DbType.Int64;
		prm4.IsNullable    = true;

		cmd.Parameters.Add(prm4);

		var prm5 = cmd.CreateParameter();

		prm5.ParameterName = "@5";
		prm5.Direction     = ParameterDirection.Input;
		prm5.DbType        = DbType.DateTime;
		prm5.IsNullable    = true;

		cmd.Parameters.Add(prm5);

		var prm6 = cmd.CreateParameter();

		prm6.ParameterName = "@6";
		prm6.Direction     = ParameterDirection.Input;
		prm6.DbType        = DbType.Int64;
		prm6.IsNullable    = true;

		cmd.Parameters.Add(prm6);

		var prm7 = cmd.CreateParameter();

		prm7.ParameterName = "@7";
		prm7.Direction     = ParameterDirection.Input;
		// DefaultLifeExpectancyDays is the only non-nullable numeric DTO field here, bound later
		// as int, so the parameter is Int32 with IsNullable false.
		prm7.DbType        = DbType.Int32;
		prm7.IsNullable    = false;

		cmd.Parameters.Add(prm7);

		var prm8 = cmd.CreateParameter();

		prm8.ParameterName = "@8";
		prm8.Direction     = ParameterDirection.Input;
		prm8.IsNullable    = true;

		cmd.Parameters.Add(prm8);

		var prm9 = cmd.CreateParameter();

		prm9.ParameterName = "@9";
		prm9.Direction     = ParameterDirection.Input;
		prm9.DbType        = DbType.Int64;
		prm9.IsNullable    = true;

		cmd.Parameters.Add(prm9);

		var prm10 = cmd.CreateParameter();

		prm10.ParameterName = "@10";
		prm10.Direction     = ParameterDirection.Input;
		prm10.DbType        = DbType.DateTime;
		prm10.IsNullable    = true;

		cmd.Parameters.Add(prm10);

		var prm11 = cmd.CreateParameter();

		prm11.ParameterName = "@11";
		prm11.Direction     = ParameterDirection.Input;
		prm11.IsNullable    = true;

		cmd.Parameters.Add(prm11);

		var prm12 = cmd.CreateParameter();

		prm12.ParameterName = "@12";
		prm12.Direction     = ParameterDirection.Input;
		prm12.IsNullable    = true;

		cmd.Parameters.Add(prm12);

		var prm13 = cmd.CreateParameter();

		prm13.ParameterName = "@13";
		prm13.Direction     = ParameterDirection.Input;
		prm13.DbType        = DbType.DateTime;
		prm13.IsNullable    = true;

		cmd.Parameters.Add(prm13);

		var prm14 = cmd.CreateParameter();

		prm14.ParameterName = "@14";
		prm14.Direction     = ParameterDirection.Input;
		prm14.IsNullable    = true;

		cmd.Parameters.Add(prm14);

		var prm15 = cmd.CreateParameter();

		prm15.ParameterName = "@15";
		prm15.Direction     = ParameterDirection.Input;
		prm15.IsNullable    = true;

		cmd.Parameters.Add(prm15);

		var prm16 = cmd.CreateParameter();

		prm16.ParameterName = "@16";
		prm16.Direction     = ParameterDirection.Input;
		prm16.DbType        = DbType.DateTime;
		prm16.IsNullable    = true;

		cmd.Parameters.Add(prm16);

		var prm17 = cmd.CreateParameter();

		prm17.ParameterName = "@17";
		prm17.Direction     = ParameterDirection.Input;
		prm17.DbType        = DbType.Int64;
		prm17.IsNullable    = true;

		cmd.Parameters.Add(prm17);

		var prm18 = cmd.CreateParameter();

		prm18.ParameterName = "@18";
		prm18.Direction     = ParameterDirection.Input;
		prm18.IsNullable    = true;

		cmd.Parameters.Add(prm18);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
		IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {

		// Binding happens only when the model is a Budget_DTO; for any other model the command
		// keeps whatever values it already had.
		if (model is Budget_DTO r) {
			BindId(cmd.Parameters[0], id);
			// SyncId takes the DTO's Id, while @0 above holds the local key chosen by the caller.
			BindSyncId(cmd.Parameters[1], r.Id);

			BindSyncStatus(cmd.Parameters[2], r);

			// The nullable enum type is passed along with the value so the base class helper knows
			// how to turn CalculationType into a column value, including when it is null.
			BindValue(cmd.Parameters[3], nameof(r.CalculationType), typeof(BudgetCalculationType?),
				r.CalculationType);

			// Contract, Device (@9) and the two Person references each go through the shared
			// foreign-key helper, with the column name and the referenced table name. The helper
			// also receives the model and id maps to resolve the local key.
			BindForeignKey(cmd.Parameters[4], "ContractId", "Contract", r.Contract,
				modelSet, idSet);
			BindValue(cmd.Parameters[5], nameof(r.Created), typeof(DateTime?), r.Created);

			BindForeignKey(cmd.Parameters[6], "CreatedById", "Person", r.CreatedBy,
				modelSet, idSet);

			BindValue(cmd.Parameters[7], nameof(r.DefaultLifeExpectancyDays), typeof(int),
				r.DefaultLifeExpectancyDays);

			BindValue(cmd.Parameters[8], nameof(r.Description), typeof(string), r.Description);

			BindForeignKey(cmd.Parameters[9], "DeviceId", "Device", r.Device, modelSet,
				idSet);

			BindValue(cmd.Parameters[10], nameof(r.EndDate), typeof(DateTime?), r.EndDate);

			BindValue(cmd.Parameters[11], nameof(r.LifeExpectancyType),
				typeof(BudgetAssetLifetimeType?), r.LifeExpectancyType);

			BindValue(cmd.Parameters[12], nameof(r.Name), typeof(string), r.Name);
			BindValue(cmd.Parameters[13], nameof(r.StartDate), typeof(DateTime?), r.StartDate);
			BindValue(cmd.Parameters[14], nameof(r.Status), typeof(BudgetStatus?), r.Status);
			BindValue(cmd.Parameters[15], nameof(r.Type), typeof(BudgetType?), r.Type);
			BindValue(cmd.Parameters[16], nameof(r.Updated), typeof(DateTime?), r.Updated);

			BindForeignKey(cmd.Parameters[17], "UpdatedById", "Person", r.UpdatedBy,
				modelSet, idSet);

			// Uuid is the last parameter, @18, and closes the positional list built in
			// CreateCommandParameters.
			BindValue(cmd.Parameters[18], nameof(r.Uuid), typeof(string), r.Uuid);
		}
	}
}
