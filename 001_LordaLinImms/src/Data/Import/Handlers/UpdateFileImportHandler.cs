/*
 * Maps UpdateFile_DTO objects onto rows of the UpdateFile table. Unlike the SyncId-based handlers
 * here, this one derives from UuidImportHandler and also stores a Uuid column. TryAdd records the
 * EntityUpdate_DTO that encloses a file in the model path. BindParameters later falls back to that
 * recorded update when the DTO's own Update reference is null. So TryAdd must run for a model
 * before it is bound, or the fallback finds nothing. The parameter list is shared by both SQL
 * commands and filled by index.
 */
using LordaLin.Imms.Client;

using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using UpdateFile_DTO = LordaLin.Imms.Client.UpdateFile_DTO;
using EntityUpdate_DTO = LordaLin.Imms.Client.EntityUpdate_DTO;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class UpdateFileImportHandler : UuidImportHandler
{
	internal UpdateFileImportHandler() : base("UpdateFile", typeof(UpdateFile_DTO))
	{
	}

	/// <summary>
	/// Returns false, recording nothing, when the base rejects the value. Otherwise it keeps the
	/// parent EntityUpdate_DTO as state for this value in modelSet and returns true.
	/// </summary>
	public override bool TryAdd(IDataModelMapSet modelSet, IClassCode value, DataModelPath path)
	{
		if (!base.TryAdd(modelSet, value, path))
			return false;
		// A file reached through a path whose parent is not an EntityUpdate_DTO, or that has no
		// parent, is still added, but no state is stored for it.
		if (path.Parent?.Value is EntityUpdate_DTO update)
			SetState(modelSet, value, update);
		return true;
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		cmd.CommandText = "INSERT OR REPLACE INTO UpdateFile (\"Id\", \"SyncId\", \"SyncStatus\", \"FileName\", \"MetaDataId\", \"UpdateId\", \"Uuid\") VALUES(@0, @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The row changes only when some column differs. For example, a file whose stored
		// FileName, MetaDataId, UpdateId and Uuid all equal the incoming ones leaves EXCEPT empty,
		// so nothing is written.
		cmd.CommandText = "UPDATE OR REPLACE UpdateFile SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FileName\" = @3, \"MetaDataId\" = @4, \"UpdateId\" = @5, \"Uuid\" = @6 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FileName\", \"MetaDataId\", \"UpdateId\", \"Uuid\" EXCEPT SELECT @1, @2, @3, @4, @5, @6)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		var param = cmd.CreateParameter();
		param.ParameterName = "@0";
		param.Direction = ParameterDirection.Input;
		param.DbType = DbType.Int64;
		param.IsNullable = false;
		cmd.Parameters.Add(param);
		var param1 = cmd.CreateParameter();
		param1.ParameterName = "@1";
		param1.Direction = ParameterDirection.Input;
		param1.DbType = DbType.Int64;
		param1.IsNullable = true;
		cmd.Parameters.Add(param1);
		var param2 = cmd.CreateParameter();
		param2.ParameterName = "@2";
		param2.Direction = ParameterDirection.Input;
		param2.DbType = DbType.Int32;
		param2.IsNullable = false;
		cmd.Parameters.Add(param2);
		// @3 (FileName) and @6 (Uuid) carry strings and get no DbType, so the provider's default
		// applies.
		var param3 = cmd.CreateParameter();
		param3.ParameterName = "@3";
		param3.Direction = ParameterDirection.Input;
		param3.IsNullable = true;
		cmd.Parameters.Add(param3);
		var param4 = cmd.CreateParameter();
		param4.ParameterName = "@4";
		param4.Direction = ParameterDirection.Input;
		param4.DbType = DbType.Int64;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		var param5 = cmd.CreateParameter();
		param5.ParameterName = "@5";
		param5.Direction = ParameterDirection.Input;
		param5.DbType = DbType.Int64;
		param5.IsNullable = true;
		cmd.Parameters.Add(param5);
		var param6 = cmd.CreateParameter();
		param6.ParameterName = "@6";
		param6.Direction = ParameterDirection.Input;
		param6.IsNullable = true;
		cmd.Parameters.Add(param6);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For any other model type, nothing is bound.
		if (model is UpdateFile_DTO dto)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dto.Id);
			BindSyncStatus(cmd.Parameters[2], dto);
			BindValue(cmd.Parameters[3], "FileName", typeof(string), dto.FileName);
			BindForeignKey(cmd.Parameters[4], "MetaDataId", "FileMetaData", dto.MetaData, modelSet, idSet);
			// If dto.Update is null, the EntityUpdate_DTO stored by TryAdd is used instead. If
			// neither is present, default(EntityUpdate_DTO) is passed to BindForeignKey.
			BindForeignKey(cmd.Parameters[5], "UpdateId", "EntityUpdate", dto.Update ?? GetStateOrDefault(modelSet, model, default(EntityUpdate_DTO)), modelSet, idSet);
			BindValue(cmd.Parameters[6], "Uuid", typeof(string), dto.Uuid);
		}
	}
}
