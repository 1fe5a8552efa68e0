/*
 * Writes ContractFormTemplate DTOs into the local ContractFormTemplate table. Each row links a
 * contract to an optional file-metadata record and keeps a file name. The insert and update
 * statements share six positional parameters, which BindParameters fills by index from the DTO.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers
{
	internal sealed class ContractFormTemplateImportHandler : SyncIdImportHandler
	{
		internal ContractFormTemplateImportHandler() : base(
			"ContractFormTemplate",
			typeof(ContractFormTemplate_DTO)) { }

		protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// INSERT OR REPLACE overwrites an existing row that has the same key instead of
			// failing.
			cmd.CommandText = "INSERT OR REPLACE INTO ContractFormTemplate (\"Id\", \"SyncId\", \"SyncStatus\", \"ContractId\", \"FileMetaDataId\", \"FileName\") VALUES(@0, @1, @2, @3, @4, @5)";
			CreateCommandParameters(cmd);
			return cmd;
		}

		protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
		{
			var cmd = dbCommandFactory();
			// The update runs only when some column differs. For example, a change in FileName
			// alone makes the EXCEPT result non-empty, so the row is rewritten.
			cmd.CommandText = "UPDATE OR REPLACE ContractFormTemplate SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContractId\" = @3, \"FileMetaDataId\" = @4, \"FileName\" = @5 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContractId\", \"FileMetaDataId\", \"FileName\" EXCEPT SELECT @1, @2, @3, @4, @5)";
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

			// ContractId is declared non-nullable, unlike FileMetaDataId at @4.
			var p3 = cmd.CreateParameter();
			p3.ParameterName = "@3";
			p3.Direction = System.Data.ParameterDirection.Input;
			p3.DbType = System.Data.DbType.Int64;
			p3.IsNullable = false;
			cmd.Parameters.Add(p3);

			var p4 = cmd.CreateParameter();
			p4.ParameterName = "@4";
			p4.Direction = System.Data.ParameterDirection.Input;
			p4.DbType = System.Data.DbType.Int64;
			p4.IsNullable = true;
			cmd.Parameters.Add(p4);

			var p5 = cmd.CreateParameter();
			p5.ParameterName = "@5";
			p5.Direction = System.Data.ParameterDirection.Input;
			// DbType.String not set: Allow inference based on parameter value.
			p5.IsNullable = true;
			cmd.Parameters.Add(p5);

		}

		/// <summary>
		/// Binds only a ContractFormTemplate_DTO; any other model leaves the parameters unset.
		/// </summary>
		protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
		{
			if (model is ContractFormTemplate_DTO contractFormTemplate_DTO)
			{
				BindId(cmd.Parameters[0], id);
				BindSyncId(cmd.Parameters[1], contractFormTemplate_DTO.Id);
				BindSyncStatus(cmd.Parameters[2], contractFormTemplate_DTO);
						// Both foreign keys receive the related DTO, the target table name and the
						// lookup sets. The contract resolves against "Contract" and the file
						// metadata against "FileMetaData".
						BindForeignKey(cmd.Parameters[3], "ContractId", "Contract", contractFormTemplate_DTO.Contract, modelSet: modelSet, idSet: idSet);
						BindForeignKey(cmd.Parameters[4], "FileMetaDataId", "FileMetaData", contractFormTemplate_DTO.FileMetaData, modelSet: modelSet, idSet: idSet);
						BindValue(cmd.Parameters[5], "FileName", typeof(string), contractFormTemplate_DTO.FileName);
					}

		}
	}
}
