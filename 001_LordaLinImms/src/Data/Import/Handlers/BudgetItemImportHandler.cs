/*
 * Writes BudgetItem_DTO records into the local BudgetItem table using 22 positional parameters
 * shared by an insert command and a change-guarded update command. BindParameters maps one DTO
 * onto those parameters. It binds six references as foreign keys (AssetModel, AssetType, Budget,
 * BudgetCategory, Device and two Person links) and splits UnitCost into separate amount and
 * currency columns. Budget and BudgetCategory are tables written by the other two handlers in this
 * set. The command is built first, then bound for each record, so the parameter order created here
 * must stay in step with the indexes used when binding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

using LordaLin.Imms.Client;

internal sealed class BudgetItemImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Gives the base class the "BudgetItem" table name and BudgetItem_DTO as the only model type
	/// it handles.
	/// </summary>
	internal BudgetItemImportHandler()
	:	base("BudgetItem", [ typeof(BudgetItem_DTO) ]) {
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// UnitCost is stored as two flattened columns, UnitCost_Amount and UnitCost_Currency, at
		// @17 and @18, not as a single value.
		cmd.CommandText = "INSERT OR REPLACE INTO BudgetItem (\"Id\","
			+ " \"SyncId\", \"SyncStatus\", \"AssetModelId\","
			+ " \"AssetTypeId\", \"AverageReplacements\", \"BudgetId\","
			+ " \"BudgetCategoryId\", \"Created\", \"CreatedById\","
			+ " \"Description\", \"DeviceId\", \"IndividualReplacements\","
			+ " \"Installed\", \"InstalledTotal\", \"Lifetime\", \"Quantity\","
			+ " \"UnitCost_Amount\", \"UnitCost_Currency\", \"Updated\", \"UpdatedById\","
			+ " \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13,"
			+ " @14, @15, @16, @17, @18, @19, @20, @21)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// The row with Id @0 is rewritten only when the EXISTS subquery finds a difference. It
		// compares the 21 stored columns with the 21 bound values through EXCEPT, where NULL
		// counts as equal to NULL. Example: if only Quantity changed from 4 to 5, the subquery
		// returns one row and the update runs. An identical record returns nothing and leaves the
		// row unchanged. OR REPLACE lets SQLite remove other rows that would clash on a unique
		// value.
		cmd.CommandText = "UPDATE OR REPLACE BudgetItem"
			+ " SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetModelId\" = @3,"
			+ " \"AssetTypeId\" = @4, \"AverageReplacements\" = @5, \"BudgetId\" = @6,"
			+ " \"BudgetCategoryId\" = @7, \"Created\" = @8, \"CreatedById\" = @9,"
			+ " \"Description\" = @10, \"DeviceId\" = @11, \"IndividualReplacements\" = @12,"
			+ " \"Installed\" = @13, \"InstalledTotal\" = @14, \"Lifetime\" = @15,"
			+ " \"Quantity\" = @16, \"UnitCost_Amount\" = @17, \"UnitCost_Currency\" = @18,"
			+ " \"Updated\" = @19, \"UpdatedById\" = @20, \"Uuid\" = @21 WHERE Id = @0"
			+ " AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetModelId\","
			+ " \"AssetTypeId\", \"AverageReplacements\", \"BudgetId\","
			+ " \"BudgetCategoryId\", \"Created\","
			+ " \"CreatedById\", \"Description\", \"DeviceId\","
			+ " \"IndividualReplacements\", \"Installed\", \"InstalledTotal\","
			+ " \"Lifetime\", \"Quantity\", \"UnitCost_Amount\", \"UnitCost_Currency\","
			+ " \"Updated\", \"UpdatedById\", \"Uuid\" EXCEPT"
			+ " SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14,"
			+ " @15, @16, @17, @18, @19, @20, @21)";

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

		prm3.ParameterName = "@3";
		prm3.Direction     = ParameterDirection.Input;
		prm3.DbType        = DbType.Int64;
		prm3.IsNullable    = true;

		cmd.Parameters.Add(prm3);

		var prm4 = cmd.CreateParameter();

		prm4.ParameterName = "@4";
		prm4.Direction     = ParameterDirection.Input;
		prm4.DbType        = DbType.Int64;
		prm4.IsNullable    = true;

		cmd.Parameters.Add(prm4);

		var prm5 = cmd.CreateParameter();

		// AverageReplacements, IndividualReplacements, Installed, InstalledTotal and Quantity are
		// non-nullable long counts. They are Int64 with IsNullable false, matching the
		// typeof(long) used when binding.
		prm5.ParameterName = "@5";
		prm5.Direction     = ParameterDirection.Input;
		prm5.DbType        = DbType.Int64;
		prm5.IsNullable    = false;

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
		prm7.DbType        = DbType.Int64;
		prm7.IsNullable    = true;

		cmd.Parameters.Add(prm7);

		var prm8 = cmd.CreateParameter();

		prm8.ParameterName = "@8";
		prm8.Direction     = ParameterDirection.Input;
		prm8.DbType        = DbType.DateTime;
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
		prm10.IsNullable    = true;

		cmd.Parameters.Add(prm10);

		var prm11 = cmd.CreateParameter();

		prm11.ParameterName = "@11";
		prm11.Direction     = ParameterDirection.Input;
		prm11.DbType        = DbType.Int64;
		prm11.IsNullable    = true;

		cmd.Parameters.Add(prm11);

		var prm12 = cmd.CreateParameter();

		prm12.ParameterName = "@12";
		prm12.Direction     = ParameterDirection.Input;
		prm12.DbType        = DbType.Int64;
		prm12.IsNullable    = false;

		cmd.Parameters.Add(prm12);

		var prm13 = cmd.CreateParameter();

		prm13.ParameterName = "@13";
		prm13.Direction     = ParameterDirection.Input;
		prm13.DbType        = DbType.Int64;
		prm13.IsNullable    = false;

		cmd.Parameters.Add(prm13);

		var prm14 = cmd.CreateParameter();

		prm14.ParameterName = "@14";
		prm14.Direction     = ParameterDirection.Input;
		prm14.DbType        = DbType.Int64;
		prm14.IsNullable    = false;

		cmd.Parameters.Add(prm14);

		var prm15 = cmd.CreateParameter();

		// Lifetime is the one int field in this list, so this parameter is Int32, unlike the Int64
		// counts around it.
		prm15.ParameterName = "@15";
		prm15.Direction     = ParameterDirection.Input;
		prm15.DbType        = DbType.Int32;
		prm15.IsNullable    = false;

		cmd.Parameters.Add(prm15);

		var prm16 = cmd.CreateParameter();

		prm16.ParameterName = "@16";
		prm16.Direction     = ParameterDirection.Input;
		prm16.DbType        = DbType.Int64;
		prm16.IsNullable    = false;

		cmd.Parameters.Add(prm16);

		var prm17 = cmd.CreateParameter();

		// The amount part of UnitCost uses Decimal and stays nullable, because an item without a
		// UnitCost binds null here.
		prm17.ParameterName = "@17";
		prm17.Direction     = ParameterDirection.Input;
		prm17.DbType        = DbType.Decimal;
		prm17.IsNullable    = true;

		cmd.Parameters.Add(prm17);

		var prm18 = cmd.CreateParameter();

		// The currency is a nullable enum and gets no DbType, like the string columns Description
		// and Uuid.
		prm18.ParameterName = "@18";
		prm18.Direction     = ParameterDirection.Input;
		prm18.IsNullable    = true;

		cmd.Parameters.Add(prm18);

		var prm19 = cmd.CreateParameter();

		prm19.ParameterName = "@19";
		prm19.Direction     = ParameterDirection.Input;
		prm19.DbType        = DbType.DateTime;
		prm19.IsNullable    = true;

		cmd.Parameters.Add(prm19);

		var prm20 = cmd.CreateParameter();

		prm20.ParameterName = "@20";
		prm20.Direction     = ParameterDirection.Input;
		prm20.DbType        = DbType.Int64;
		prm20.IsNullable    = true;

		cmd.Parameters.Add(prm20);

		var prm21 = cmd.CreateParameter();

		prm21.ParameterName = "@21";
		prm21.Direction     = ParameterDirection.Input;
		prm21.IsNullable    = true;

		cmd.Parameters.Add(prm21);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
		IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {

		// Nothing is bound unless the model is a BudgetItem_DTO.
		if (model is BudgetItem_DTO r) {
			BindId(cmd.Parameters[0], id);
			// The DTO's Id becomes SyncId; the caller's id is the local key written at @0 and
			// matched in the update's WHERE.
			BindSyncId(cmd.Parameters[1], r.Id);

			BindSyncStatus(cmd.Parameters[2], r);

			// Each foreign-key call names the local column and the referenced table, then leaves
			// the reference, the model map set and the id maps to the base class helper to produce
			// the local key.
			BindForeignKey(cmd.Parameters[3], "AssetModelId", "AssetModel", r.AssetModel,
				modelSet, idSet);

			BindForeignKey(cmd.Parameters[4], "AssetTypeId", "AssetType", r.AssetType,
				modelSet, idSet);

			BindValue(cmd.Parameters[5], nameof(r.AverageReplacements), typeof(long),
				r.AverageReplacements);

			// This references the Budget table written by BudgetImportHandler, and the next call
			// references BudgetCategory, written by BudgetCategoryImportHandler.
			BindForeignKey(cmd.Parameters[6], "BudgetId", "Budget", r.Budget, modelSet,
				idSet);

			BindForeignKey(cmd.Parameters[7], "BudgetCategoryId", "BudgetCategory",
				r.BudgetCategory, modelSet, idSet);

			BindValue(cmd.Parameters[8], nameof(r.Created), typeof(DateTime?), r.Created);

			BindForeignKey(cmd.Parameters[9], "CreatedById", "Person", r.CreatedBy,
				modelSet, idSet);

			BindValue(cmd.Parameters[10], nameof(r.Description), typeof(string), r.Description);

			BindForeignKey(cmd.Parameters[11], "DeviceId", "Device", r.Device, modelSet,
				idSet);

			BindValue(cmd.Parameters[12], nameof(r.IndividualReplacements), typeof(long),
				r.IndividualReplacements);

			BindValue(cmd.Parameters[13], nameof(r.Installed), typeof(long), r.Installed);

			BindValue(cmd.Parameters[14], nameof(r.InstalledTotal), typeof(long),
				r.InstalledTotal);

			BindValue(cmd.Parameters[15], nameof(r.Lifetime), typeof(int), r.Lifetime);
			BindValue(cmd.Parameters[16], nameof(r.Quantity), typeof(long), r.Quantity);
			// The names are literal strings because there is no single property to take nameof
			// from. The null-conditional access binds null to both amount and currency when
			// UnitCost is null, instead of throwing.
			BindValue(cmd.Parameters[17], "UnitCost_Amount", typeof(decimal?), r.UnitCost?.Amount);

			BindValue(cmd.Parameters[18], "UnitCost_Currency", typeof(InternationalCurrency?),
				r.UnitCost?.Currency);

			BindValue(cmd.Parameters[19], nameof(r.Updated), typeof(DateTime?), r.Updated);

			BindForeignKey(cmd.Parameters[20], "UpdatedById", "Person", r.UpdatedBy,
				modelSet, idSet);

			// Uuid is the last parameter, @21, ending the list that must match the 22 columns in
			// both SQL statements.
			BindValue(cmd.Parameters[21], nameof(r.Uuid), typeof(string), r.Uuid);
		}
	}
}
