/*
 * Writes ContractDefaultAssignee DTOs into the local ContractDefaultAssignee table. Each row holds
 * two foreign keys, one to a person and one to a contract, plus the shared Id, SyncId and
 * SyncStatus columns. The insert and update statements share five positional parameters, which
 * BindParameters fills by index.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
	internal sealed class ContractDefaultAssigneeImportHandler : SyncIdImportHandler
	{
		internal ContractDefaultAssigneeImportHandler() : base(
			"ContractDefaultAssignee",
			typeof(ContractDefaultAssignee_DTO)) { }

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// INSERT OR REPLACE overwrites an existing row that has the same key instead of
			// raising a conflict.
			cmd.CommandText = "INSERT OR REPLACE INTO ContractDefaultAssignee (\"Id\", \"SyncId\", \"SyncStatus\", \"UserId\", \"ContractId\") VALUES(@0, @1, @2, @3, @4)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// The row is updated only if SyncId, SyncStatus or either foreign key differs. Because
			// EXCEPT treats NULLs as equal, two NULL UserIds count as unchanged.
			cmd.CommandText = "UPDATE OR REPLACE ContractDefaultAssignee SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"UserId\" = @3, \"ContractId\" = @4 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"UserId\", \"ContractId\" EXCEPT SELECT @1, @2, @3, @4)";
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

			// @3 and @4 are nullable Int64 slots for the resolved UserId and ContractId keys.
			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = System.Data.ParameterDirection.Input;
			p3.DbType = System.Data.DbType.Int64;
			p3.IsNullable = true;
			cmd.Parameters.Add(p3);

			var p4 = cmd.CreateParameter();
			p4.ParameterName = "@4";
			p4.Direction = System.Data.ParameterDirection.Input;
			p4.DbType = System.Data.DbType.Int64;
			p4.IsNullable = true;
			cmd.Parameters.Add(p4);

		}

		/// <summary>
		/// Binds only a ContractDefaultAssignee_DTO; any other model leaves the parameters unset.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			if (model is ContractDefaultAssignee_DTO contractDefaultAssignee_DTO)
			{
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], contractDefaultAssignee_DTO.Id);
				BindSyncStatus(cmd.Parameters[2], contractDefaultAssignee_DTO);
					// UserId points at the Person table, so the User property is resolved against
					// "Person" rather than a table named after the column.
					BindForeignKey(cmd.Parameters[3], "UserId", "Person", contractDefaultAssignee_DTO.User, modelSet: modelSet, idSet: idSet);
						BindForeignKey(cmd.Parameters[4], "ContractId", "Contract", contractDefaultAssignee_DTO.Contract, modelSet: modelSet, idSet: idSet);
					}

		}
	}
}
