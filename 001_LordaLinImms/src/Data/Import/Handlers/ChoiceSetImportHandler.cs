/*
 * Writes choice-set records taken from client DTOs into the local ChoiceSet table, keeping the
 * plain choice set and its five attribute- or form-specific variants in one table that the DTYPE
 * column tells apart. The base handler is given the table name and the six DTO types this handler
 * accepts. The insert and update commands share one list of eight positional parameters.
 * BindParameters fills those parameters by index from a single model, so the column lists,
 * parameter order and bind indexes must all stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
	internal sealed class ChoiceSetImportHandler : SyncIdImportHandler
	{
		internal ChoiceSetImportHandler() : base(
			"ChoiceSet",
			typeof(AssetAttributeChoiceSet_DTO),
			typeof(ChoiceSet_DTO),
			typeof(DeviceAttributeChoiceSet_DTO),
			typeof(LocationAttributeChoiceSet_DTO),
			typeof(SRAttributeChoiceSet_DTO),
			typeof(WorkFormChoiceSet_DTO)) { }

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// INSERT OR REPLACE is the SQLite conflict form: a row that clashes on the primary key
			// or a unique constraint is deleted and the new row is written, so importing the same
			// Id again overwrites it instead of failing.
			cmd.CommandText = "INSERT OR REPLACE INTO ChoiceSet (\"Id\", \"SyncId\", \"SyncStatus\", \"Description\", \"Name\", \"Ordinal\", \"Uuid\", \"DTYPE\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// The EXISTS ... EXCEPT guard updates the row only if at least one stored column
			// differs from the incoming values. EXCEPT treats NULLs as equal. For example, if the
			// stored row matches @1 to @7 exactly, even with Description NULL on both sides, the
			// EXCEPT result is empty and nothing is written; if only Name changes from 'A' to 'B',
			// one row survives and the update runs.
			cmd.CommandText = "UPDATE OR REPLACE ChoiceSet SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"Description\" = @3, \"Name\" = @4, \"Ordinal\" = @5, \"Uuid\" = @6, \"DTYPE\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"Description\", \"Name\", \"Ordinal\", \"Uuid\", \"DTYPE\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		private static void CreateCommandParameters(DbCommand cmd)
		{
			// @0 is the local row id; the update's WHERE clause uses it as the key, so it is
			// declared non-nullable.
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

			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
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
			// Ordinal is typed Boolean here and bound with typeof(bool) below; the two must change
			// together.
			p5.DbType = System.Data.DbType.Boolean;
			p5.IsNullable = false;
			cmd.Parameters.Add(p5);

			var p6 = cmd.CreateParameter();
			p6.ParameterName = "@6";
			p6.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p6.IsNullable = true;
			cmd.Parameters.Add(p6);

			// @7 carries the DTYPE discriminator; every block in BindParameters writes a type name
			// into it.
			var p7 = cmd.CreateParameter();
			p7.ParameterName = "@7";
			p7.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p7.IsNullable = false;
			cmd.Parameters.Add(p7);

		}

		/// <summary>
		/// Runs independent type checks against the model, not an else-if chain. The ChoiceSet_DTO
		/// block binds every column and a base discriminator. Each later block only rewrites
		/// parameter 7, so when a model passes more than one check, the last matching block decides
		/// DTYPE. A model that matches no check leaves every parameter unbound.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			if (model is ChoiceSet_DTO choiceSet_DTO)
			{
				// The caller's local id goes into the Id column, while the DTO's own Id is stored
				// as SyncId.
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], choiceSet_DTO.Id);
				BindSyncStatus(cmd.Parameters[2], choiceSet_DTO);
						BindValue(cmd.Parameters[3], "Description", typeof(string), choiceSet_DTO.Description);
						BindValue(cmd.Parameters[4], "Name", typeof(string), choiceSet_DTO.Name);
						BindValue(cmd.Parameters[5], "Ordinal", typeof(bool), choiceSet_DTO.Ordinal);
						BindValue(cmd.Parameters[6], "Uuid", typeof(string), choiceSet_DTO.Uuid);
					// The base name is written first so that the subtype checks below can
					// overwrite it.
					BindDiscriminator(cmd.Parameters[7], nameof(ChoiceSet));

			}

			// A model that does not also pass the ChoiceSet_DTO check gets nothing but parameter 7
			// from this block; the other five variant blocks behave the same way.
			if (model is AssetAttributeChoiceSet_DTO assetAttributeChoiceSet_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(AssetAttributeChoiceSet));

			}

			if (model is DeviceAttributeChoiceSet_DTO deviceAttributeChoiceSet_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(DeviceAttributeChoiceSet));

			}

			if (model is LocationAttributeChoiceSet_DTO locationAttributeChoiceSet_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(LocationAttributeChoiceSet));

			}

			if (model is SRAttributeChoiceSet_DTO sRAttributeChoiceSet_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(SRAttributeChoiceSet));

			}

			if (model is WorkFormChoiceSet_DTO workFormChoiceSet_DTO)
			{
						BindDiscriminator(cmd.Parameters[7], nameof(WorkFormChoiceSet));

			}

		}
	}
}
