/*
 * Writes imported file metadata records into the FileMetaData table, keyed for lookup by their
 * Digest bytes. The constructor hands the base handler three things: the table name, the key
 * column and the two model types this handler is registered for. The base class then asks it for
 * insert and update commands and for a key per model. Both commands share one positional parameter
 * layout built by CreateCommandParameters, and BindParameters fills that layout from a
 * FileMetaData_DTO, so the SQL column order, the parameter creation order and the bind indices
 * must stay in step.
 */
using System.Data;
using System.Data.Common;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class FileMetaDataImportHandler : BinaryKeyImportHandler
{
    internal FileMetaDataImportHandler() : base("FileMetaData", "Digest", new[] { typeof(FileMetaData_DTO), typeof(WorkFormDataFileMetaData_MDTO) })
    {
    }

    /// <summary>
    /// The key is the model's Digest. The cast is direct, so a model of any other type makes this
    /// throw InvalidCastException rather than return null.
    /// </summary>
    protected override object GetKey(IModelId value)
    {
        return ((FileMetaData_DTO)value).Digest;
    }

    protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // INSERT OR REPLACE makes SQLite remove any row that collides on a unique or primary key
        // and write this one in its place, so re-importing the same Id overwrites instead of
        // failing.
        cmd.CommandText = "INSERT OR REPLACE INTO FileMetaData (\"Id\", \"SyncId\", \"SyncStatus\", \"ContentType\", \"Digest\", \"LastModified\", \"OriginalName\", \"Size\", \"ThumbnailGenerationFailed\", \"UserId\", \"ThumbnailSupported\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
    {
        var cmd = dbCommandFactory();

        // Id (@0) is only matched, never set. The EXISTS ... EXCEPT clause lets the update run
        // only when at least one stored column differs from the new values, and EXCEPT counts
        // NULLs as equal. If every value matches, EXCEPT returns no row and nothing is written. If
        // Size changes from 100 to 200, one row remains and the update proceeds.
        cmd.CommandText = "UPDATE OR REPLACE FileMetaData SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"ContentType\" = @3, \"Digest\" = @4, \"LastModified\" = @5, \"OriginalName\" = @6, \"Size\" = @7, \"ThumbnailGenerationFailed\" = @8, \"UserId\" = @9, \"ThumbnailSupported\" = @10 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"ContentType\", \"Digest\", \"LastModified\", \"OriginalName\", \"Size\", \"ThumbnailGenerationFailed\", \"UserId\", \"ThumbnailSupported\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10)";

        CreateCommandParameters(cmd);

        return cmd;
    }

    private static void CreateCommandParameters(DbCommand cmd)
    {
        var p0 = cmd.CreateParameter();
        p0.ParameterName = "@0";
        p0.Direction = ParameterDirection.Input;
        p0.DbType = DbType.Int64;
        p0.IsNullable = false;

        cmd.Parameters.Add(p0);

        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@1";
        p1.Direction = ParameterDirection.Input;
        p1.DbType = DbType.Int64;
        p1.IsNullable = true;

        cmd.Parameters.Add(p1);

        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@2";
        p2.Direction = ParameterDirection.Input;
        p2.DbType = DbType.Int32;
        p2.IsNullable = false;

        cmd.Parameters.Add(p2);

        var p3 = cmd.CreateParameter();
        p3.ParameterName = "@3";
        p3.Direction = ParameterDirection.Input;
        p3.IsNullable = true;

        cmd.Parameters.Add(p3);

        var p4 = cmd.CreateParameter();
        p4.ParameterName = "@4";
        p4.Direction = ParameterDirection.Input;
        p4.DbType = DbType.Binary;
        p4.IsNullable = true;

        cmd.Parameters.Add(p4);

        var p5 = cmd.CreateParameter();
        p5.ParameterName = "@5";
        p5.Direction = ParameterDirection.Input;
        p5.DbType = DbType.DateTime;
        p5.IsNullable = true;

        cmd.Parameters.Add(p5);

        var p6 = cmd.CreateParameter();
        p6.ParameterName = "@6";
        p6.Direction = ParameterDirection.Input;
        p6.IsNullable = true;

        cmd.Parameters.Add(p6);

        var p7 = cmd.CreateParameter();
        p7.ParameterName = "@7";
        p7.Direction = ParameterDirection.Input;
        p7.DbType = DbType.Int64;
        p7.IsNullable = false;

        cmd.Parameters.Add(p7);

        var p8 = cmd.CreateParameter();
        p8.ParameterName = "@8";
        p8.Direction = ParameterDirection.Input;
        p8.DbType = DbType.Boolean;
        p8.IsNullable = false;

        cmd.Parameters.Add(p8);

        var p9 = cmd.CreateParameter();
        p9.ParameterName = "@9";
        p9.Direction = ParameterDirection.Input;
        p9.DbType = DbType.Int64;
        p9.IsNullable = true;

        cmd.Parameters.Add(p9);

        var p10 = cmd.CreateParameter();
        p10.ParameterName = "@10";
        p10.Direction = ParameterDirection.Input;
        p10.DbType = DbType.Boolean;
        p10.IsNullable = false;

        cmd.Parameters.Add(p10);
    }

    protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
    {
        // Only a FileMetaData_DTO binds anything; for any other model this call sets no parameter.
        if (model is FileMetaData_DTO model2)
        {
            BindId(cmd.Parameters[0], id);
            BindSyncId(cmd.Parameters[1], model2.Id);
            BindSyncStatus(cmd.Parameters[2], model2);
            BindValue(cmd.Parameters[3], "ContentType", typeof(String), model2.ContentType);
            BindValue(cmd.Parameters[4], "Digest", typeof(Byte[]), model2.Digest);
            BindValue(cmd.Parameters[5], "LastModified", typeof(DateTime?), model2.LastModified);
            BindValue(cmd.Parameters[6], "OriginalName", typeof(String), model2.OriginalName);
            BindValue(cmd.Parameters[7], "Size", typeof(Int64), model2.Size);
            BindValue(cmd.Parameters[8], "ThumbnailGenerationFailed", typeof(Boolean), model2.ThumbnailGenerationFailed);
            // UserId is filled from the User reference. Person is named as its target table, and
            // the model and id maps are passed along for resolving it.
            BindForeignKey(cmd.Parameters[9], "UserId", "Person", model2.User, modelSet, idSet);
            BindValue(cmd.Parameters[10], "ThumbnailSupported", typeof(Boolean), model2.ThumbnailSupported);
        }
    }
}
