/*
 * Writes imported EavFileThumbnail records into the EavFileThumbnail table through its
 * SyncIdImportHandler base. Both commands share one eight-parameter list whose positions match @0
 * to @7. BindParameters fills that list by index from the DTO and links each thumbnail to its
 * FileMetaData and to the EavFile row it belongs to.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

/// <summary>
/// Import handler for the EavFileThumbnail table
/// </summary>
internal sealed class EavFileThumbnailImportHandler(): SyncIdImportHandler(
    "EavFileThumbnail", [ typeof(EavFileThumbnail_DTO) ]
) {
    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        // INSERT OR REPLACE overwrites a row that already holds the same Id or another unique key,
        // so importing the same thumbnail again does not fail.
        cmd.CommandText = "INSERT OR REPLACE INTO EavFileThumbnail (\"Id\", \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }
    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
        var cmd = dbCommandFactory();
        // The EXISTS ... EXCEPT guard skips the write when every column already equals its bound
        // value, with NULLs compared as equal. An unchanged thumbnail therefore gives zero
        // affected rows, and Id (@0) is only used for matching.
        cmd.CommandText = "UPDATE OR REPLACE EavFileThumbnail SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FileMetaDataId\" = @3, \"FileName\" = @4, \"Height\" = @5, \"Width\" = @6, \"ThumbnailForId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
        CreateCommandParameters(cmd);
        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd) {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0"; p0.Direction = ParameterDirection.Input; p0.DbType = DbType.Int64; p0.IsNullable = false;
        cmd.Parameters.Add(p0);
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1"; p1.Direction = ParameterDirection.Input; p1.DbType = DbType.Int64; p1.IsNullable = true;
        cmd.Parameters.Add(p1);
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2"; p2.Direction = ParameterDirection.Input; p2.DbType = DbType.Int32; p2.IsNullable = false;
        cmd.Parameters.Add(p2);
        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3"; p3.Direction = ParameterDirection.Input; p3.DbType = DbType.Int64; p3.IsNullable = true;
        cmd.Parameters.Add(p3);
        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4"; p4.Direction = ParameterDirection.Input; p4.IsNullable = true;
        cmd.Parameters.Add(p4);
        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5"; p5.Direction = ParameterDirection.Input; p5.DbType = DbType.Int32; p5.IsNullable = false;
        cmd.Parameters.Add(p5);
        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6"; p6.Direction = ParameterDirection.Input; p6.DbType = DbType.Int32; p6.IsNullable = false;
        cmd.Parameters.Add(p6);
        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7"; p7.Direction = ParameterDirection.Input; p7.DbType = DbType.Int64; p7.IsNullable = true;
        cmd.Parameters.Add(p7);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
        if (model is EavFileThumbnail_DTO thumb) {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], thumb.Id);
            BindSyncStatus(cmd.Parameters[2], thumb);
            BindForeignKey(cmd.Parameters[3], "FileMetaDataId", "FileMetaData", thumb.FileMetaData, modelSet, idSet);
            BindValue(cmd.Parameters[4], "FileName", typeof(string), thumb.FileName);
            BindValue(cmd.Parameters[5], "Height", typeof(int), thumb.Height);
            BindValue(cmd.Parameters[6], "Width", typeof(int), thumb.Width);
            // ThumbnailForId is looked up under the EavFile table name, which is the table
            // EavFileImportHandler writes. It uses the same modelSet and idSet as the FileMetaData
            // key.
            BindForeignKey(cmd.Parameters[7], "ThumbnailForId", "EavFile", thumb.ThumbnailFor, modelSet, idSet);
        }
    }
}
