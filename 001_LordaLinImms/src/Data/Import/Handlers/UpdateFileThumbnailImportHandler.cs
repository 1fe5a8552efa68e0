/*
 * Maps UpdateFileThumbnail_DTO objects onto rows of the UpdateFileThumbnail table. The thumbnail
 * links to two other records: its FileMetaDataId points at FileMetaData, and its ThumbnailForId
 * points at the UpdateFile row it belongs to. Its image size is stored in two not-nullable integer
 * columns, Height and Width. Both command factories share the parameter list from
 * CreateCommandParameters. BindParameters fills it by position, so the SQL placeholder order @0 to
 * @7, the add order and the bind indexes must stay in step.
 */
using LordaLin.Imms.Client;

using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

using UpdateFileThumbnail_DTO = LordaLin.Imms.Client.UpdateFileThumbnail_DTO;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class UpdateFileThumbnailImportHandler : SyncIdImportHandler
{
	internal UpdateFileThumbnailImportHandler() : base("UpdateFileThumbnail", typeof(UpdateFileThumbnail_DTO))
	{
	}

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE makes SQLite remove any row that clashes on a unique key before
		// inserting this one.
		cmd.CommandText = "INSERT OR REPLACE INTO UpdateFileThumbnail (\"Id\", \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// The EXISTS … EXCEPT guard skips rows that would not change. For example, a thumbnail
		// stored at Height 120 and Width 160 that arrives with the same size and references
		// produces an empty EXCEPT, so zero rows are updated. A Width of 200 yields one row and
		// the update runs.
		cmd.CommandText = "UPDATE OR REPLACE UpdateFileThumbnail SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FileMetaDataId\" = @3, \"FileName\" = @4, \"Height\" = @5, \"Width\" = @6, \"ThumbnailForId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	/// <summary>
	/// Parameters follow placeholder order. Id, SyncStatus, Height and Width are not nullable; the
	/// sync id, both foreign keys and the file name may be NULL.
	/// </summary>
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
		var param3 = cmd.CreateParameter();
		param3.ParameterName = "@3";
		param3.Direction = ParameterDirection.Input;
		param3.DbType = DbType.Int64;
		param3.IsNullable = true;
		cmd.Parameters.Add(param3);
		var param4 = cmd.CreateParameter();
		param4.ParameterName = "@4";
		// @4 holds FileName as a string and is given no DbType, so the provider's default applies.
		param4.Direction = ParameterDirection.Input;
		param4.IsNullable = true;
		cmd.Parameters.Add(param4);
		var param5 = cmd.CreateParameter();
		param5.ParameterName = "@5";
		param5.Direction = ParameterDirection.Input;
		param5.DbType = DbType.Int32;
		param5.IsNullable = false;
		cmd.Parameters.Add(param5);
		var param6 = cmd.CreateParameter();
		param6.ParameterName = "@6";
		param6.Direction = ParameterDirection.Input;
		param6.DbType = DbType.Int32;
		param6.IsNullable = false;
		cmd.Parameters.Add(param6);
		var param7 = cmd.CreateParameter();
		param7.ParameterName = "@7";
		param7.Direction = ParameterDirection.Input;
		param7.DbType = DbType.Int64;
		param7.IsNullable = true;
		cmd.Parameters.Add(param7);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// For any other model type, nothing is bound.
		if (model is UpdateFileThumbnail_DTO dto)
		{
			BindId(cmd.Parameters[0], id);
			BindSyncId(cmd.Parameters[1], dto.Id);
			BindSyncStatus(cmd.Parameters[2], dto);
			BindForeignKey(cmd.Parameters[3], "FileMetaDataId", "FileMetaData", dto.FileMetaData, modelSet, idSet);
			BindValue(cmd.Parameters[4], "FileName", typeof(string), dto.FileName);
			BindValue(cmd.Parameters[5], "Height", typeof(int), dto.Height);
			BindValue(cmd.Parameters[6], "Width", typeof(int), dto.Width);
			// "UpdateFile" names the referenced table, so ThumbnailForId is resolved against the
			// rows written by the UpdateFile handler.
			BindForeignKey(cmd.Parameters[7], "ThumbnailForId", "UpdateFile", dto.ThumbnailFor, modelSet, idSet);
		}
	}
}
