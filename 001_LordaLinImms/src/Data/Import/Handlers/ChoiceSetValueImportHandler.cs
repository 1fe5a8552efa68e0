/*
 * Writes ChoiceSetValue DTOs into the local ChoiceSetValue table. Each row links to its parent
 * choice set through the ChoiceSetId foreign key. The insert and update statements share one list
 * of seven positional parameters, which BindParameters fills by index from a ChoiceSetValue_DTO.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
	internal sealed class ChoiceSetValueImportHandler : SyncIdImportHandler
	{
		internal ChoiceSetValueImportHandler() : base(
			"ChoiceSetValue",
			typeof(ChoiceSetValue_DTO)) { }

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// INSERT OR REPLACE overwrites any existing row that has the same key instead of
			// failing; ChoiceSetId is the last column and is bound as parameter @6.
			cmd.CommandText = "INSERT OR REPLACE INTO ChoiceSetValue (\"Id\", \"SyncId\", \"SyncStatus\", \"Magnitude\", \"Uuid\", \"Value\", \"ChoiceSetId\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// The update runs only if some column differs. For example, if Magnitude is stored as
			// NULL and @3 is NULL, EXCEPT treats the two as equal, so an otherwise unchanged row
			// is skipped.
			cmd.CommandText = "UPDATE OR REPLACE ChoiceSetValue SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Magnitude\" = @3, \"Uuid\" = @4, \"Value\" = @5, \"ChoiceSetId\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Magnitude\", \"Uuid\", \"Value\", \"ChoiceSetId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		private static void CreateCommandParameters(DbCommand cmd)
		{
			var p0 = cmd.CreateParameter();
			p0.ParameterName = "@0";
			p0.Direction = System.Data.ParameterDirection.Input;
			p0.DbType = System.Data.DbType.Int64;
			p0.IsNullable = false;
			cmd.Parameters.Add(p0);

			var p1 = cmd.CreateParameter();
			p1.ParameterName = "@1";
			p1.Direction = System.Data.ParameterDirection.Input;
			p1.DbType = System.Data.DbType.Int64;
			p1.IsNullable = true;
			cmd.Parameters.Add(p1);

			var p2 = cmd.CreateParameter();
			p2.ParameterName = "@2";
			p2.Direction = System.Data.ParameterDirection.Input;
			p2.DbType = System.Data.DbType.Int32;
			p2.IsNullable = false;
			cmd.Parameters.Add(p2);

			// Magnitude is a nullable Int32 so it can hold the DTO's int? value, including null.
			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = System.Data.ParameterDirection.Input;
			p3.DbType = System.Data.DbType.Int32;
			p3.IsNullable = true;
			cmd.Parameters.Add(p3);

			var p4 = cmd.CreateParameter();
			p4.ParameterName = "@4";
			p4.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p4.IsNullable = true;
			cmd.Parameters.Add(p4);

			var p5 = cmd.CreateParameter();
			p5.ParameterName = "@5";
			p5.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p5.IsNullable = true;
			cmd.Parameters.Add(p5);

			// @6 holds the resolved ChoiceSet key as a nullable Int64.
			var p6 = cmd.CreateParameter();
			p6.ParameterName = "@6";
			p6.Direction = System.Data.ParameterDirection.Input;
			p6.DbType = System.Data.DbType.Int64;
			p6.IsNullable = true;
			cmd.Parameters.Add(p6);

		}

		/// <summary>
		/// Binds only when the model is a ChoiceSetValue_DTO; any other model leaves the command's
		/// parameters untouched.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			if (model is ChoiceSetValue_DTO choiceSetValue_DTO)
			{
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], choiceSetValue_DTO.Id);
				BindSyncStatus(cmd.Parameters[2], choiceSetValue_DTO);
						BindValue(cmd.Parameters[3], "Magnitude", typeof(int?), choiceSetValue_DTO.Magnitude);
						BindValue(cmd.Parameters[4], "Uuid", typeof(string), choiceSetValue_DTO.Uuid);
						BindValue(cmd.Parameters[5], "Value", typeof(string), choiceSetValue_DTO.Value);
						// The related ChoiceSet DTO is passed with the target table name and both
						// lookup sets, and the result lands in the ChoiceSetId column.
						BindForeignKey(cmd.Parameters[6], "ChoiceSetId", "ChoiceSet", choiceSetValue_DTO.ChoiceSet, modelSet: modelSet, idSet: idSet);
					}

		}
	}
}
