/*
 * Writes BudgetCategory_DTO records into the local BudgetCategory table, with one insert and one
 * update command that share a single list of 13 parameters. CreateInsertCommand and
 * CreateUpdateCommand each get a fresh command from the caller's factory, set the SQL, and add the
 * parameters through CreateCommandParameters. BindParameters then fills those parameters by
 * position from one DTO. It binds the local row key, the record's Id as SyncId, the sync status,
 * the plain values, and the two Person references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers;

using LordaLin.Imms.Client;

internal sealed class BudgetCategoryImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Hands the base class the table name and the single DTO type this handler accepts;
	/// BindParameters ignores any other model type.
	/// </summary>
	internal BudgetCategoryImportHandler()
	:	base("BudgetCategory", [ typeof(BudgetCategory_DTO) ]) {
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// INSERT OR REPLACE means that if a row with the same primary key or another unique value
		// already exists, SQLite removes it and writes this row in its place, rather than failing.
		cmd.CommandText = "INSERT OR REPLACE INTO BudgetCategory (\"Id\","
			+ " \"SyncId\", \"SyncStatus\", \"Created\", \"CreatedById\","
			+ " \"Description\", \"Disabled\", \"LastModified\", \"Name\","
			+ " \"UpdateNotes\", \"Updated\", \"UpdatedById\", \"Uuid\")"
			+ " VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";

		CreateCommandParameters(cmd);

		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
		var cmd = dbCommandFactory();

		// The EXISTS clause makes the update a no-op when nothing changed. The subquery reads the
		// current row's columns and EXCEPTs the bound values, and EXCEPT compares NULLs as equal.
		// Example: stored Name "A" and bound @8 "B" leaves one row, EXISTS is true, and the row is
		// written. If every column already equals its parameter, the result is empty and no row is
		// touched. Id is only matched, never set.
		cmd.CommandText = "UPDATE OR REPLACE BudgetCategory"
			+ " SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Created\" = @3,"
			+ " \"CreatedById\" = @4, \"Description\" = @5, \"Disabled\" = @6,"
			+ " \"LastModified\" = @7, \"Name\" = @8, \"UpdateNotes\" = @9, \"Updated\" = @10,"
			+ " \"UpdatedById\" = @11, \"Uuid\" = @12 WHERE Id = @0"
			+ " AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Created\","
			+ " \"CreatedById\", \"Description\", \"Disabled\","
			+ " \"LastModified\", \"Name\", \"UpdateNotes\", \"Updated\","
			+ " \"UpdatedById\", \"Uuid\" EXCEPT"
			+ " SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12)";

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
		prm3.DbType        = DbType.DateTime;
		prm3.IsNullable    = true;

		cmd.Parameters.Add(prm3);

		var prm4 = cmd.CreateParameter();

		prm4.ParameterName = "@4";
		prm4.Direction     = ParameterDirection.Input;
		prm4.DbType        = DbType.Int64;
		prm4.IsNullable    = true;

		cmd.Parameters.Add(prm4);

		var prm5 = cmd.CreateParameter();

		// Description, Name (@8), UpdateNotes (@9) and Uuid (@12) are strings and get no DbType
		// here.
		prm5.ParameterName = "@5";
		prm5.Direction     = ParameterDirection.Input;
		prm5.IsNullable    = true;

		cmd.Parameters.Add(prm5);

		var prm6 = cmd.CreateParameter();

		prm6.ParameterName = "@6";
		prm6.Direction     = ParameterDirection.Input;
		prm6.DbType        = DbType.Boolean;
		prm6.IsNullable    = false;

		cmd.Parameters.Add(prm6);

		var prm7 = cmd.CreateParameter();

		prm7.ParameterName = "@7";
		prm7.Direction     = ParameterDirection.Input;
		prm7.DbType        = DbType.DateTime;
		prm7.IsNullable    = true;

		cmd.Parameters.Add(prm7);

		var prm8 = cmd.CreateParameter();

		prm8.ParameterName = "@8";
		prm8.Direction     = ParameterDirection.Input;
		prm8.IsNullable    = true;

		cmd.Parameters.Add(prm8);

		var prm9 = cmd.CreateParameter();

		prm9.ParameterName = "@9";
		prm9.Direction     = ParameterDirection.Input;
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
		prm11.DbType        = DbType.Int64;
		prm11.IsNullable    = true;

		cmd.Parameters.Add(prm11);

		var prm12 = cmd.CreateParameter();

		prm12.ParameterName = "@12";
		prm12.Direction     = ParameterDirection.Input;
		prm12.IsNullable    = true;

		cmd.Parameters.Add(prm12);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model,
		IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {

		// A model of any other type returns without binding anything, leaving the parameters as
		// they were.
		if (model is BudgetCategory_DTO r) {
			// @0 gets the local row key passed in by the caller, while the DTO's own Id goes into
			// SyncId. The local key and the remote identity are kept in separate columns.
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], r.Id);

			BindSyncStatus(cmd.Parameters[2], r);

			BindValue(cmd.Parameters[3], nameof(r.Created), typeof(DateTime?), r.Created);

			// The referenced table name and both maps go to the base class helper, which writes
			// the Person reference into CreatedById; UpdatedById at @11 works the same way.
			BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", r.CreatedBy,
				modelSet, idSet);
			BindValue(cmd.Parameters[5], nameof(r.Description), typeof(string), r.Description);
			BindValue(cmd.Parameters[6], nameof(r.Disabled), typeof(bool), r.Disabled);

			BindValue(cmd.Parameters[7], nameof(r.LastModified), typeof(DateTime?),
				r.LastModified);

			BindValue(cmd.Parameters[8], nameof(r.Name), typeof(string), r.Name);
			BindValue(cmd.Parameters[9], nameof(r.UpdateNotes), typeof(string), r.UpdateNotes);
			BindValue(cmd.Parameters[10], nameof(r.Updated), typeof(DateTime?), r.Updated);

			BindForeignKey(cmd.Parameters[11], "UpdatedById", "Person", r.UpdatedBy,
				modelSet, idSet);

			BindValue(cmd.Parameters[12], nameof(r.Uuid), typeof(string), r.Uuid);
		}
	}
}
