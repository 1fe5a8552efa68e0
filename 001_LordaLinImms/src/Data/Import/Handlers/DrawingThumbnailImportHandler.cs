/*
 * Writes DrawingThumbnail rows from DrawingThumbnail_DTO models during import, following the same
 * pattern as the DrawingSet handler. An insert and a change-guarded update share eight positional
 * parameters, @0 to @7, which BindParameters fills by index. Here the sync fields come right after
 * the Id, so the binding order, the parameter creation order and the @N names in both SQL strings
 * must be kept aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Import.Handlers {
    internal sealed class DrawingThumbnailImportHandler : SyncIdImportHandler {
        internal DrawingThumbnailImportHandler()
            : base("DrawingThumbnail", typeof(DrawingThumbnail_DTO)) {
        }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();
            // OR REPLACE turns a uniqueness conflict into replacement of the existing row, so
            // importing an Id that is already present overwrites that row.
            cmd.CommandText = "INSERT OR REPLACE INTO DrawingThumbnail (\"Id\", \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory) {
            var cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause skips the write when all seven stored values already
            // equal @1 to @7, so re-importing an unchanged thumbnail leaves its row untouched.
            cmd.CommandText = "UPDATE OR REPLACE DrawingThumbnail SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"FileMetaDataId\" = @3, \"FileName\" = @4, \"Height\" = @5, \"Width\" = @6, \"ThumbnailForId\" = @7 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"FileMetaDataId\", \"FileName\", \"Height\", \"Width\", \"ThumbnailForId\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// The creation order here is the binding order. Index 1 is SyncId and index 2 is
        /// SyncStatus, unlike in DrawingSet, and the remaining parameters follow the column lists
        /// of both commands.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd) {
            var parmId = cmd.CreateParameter();
            parmId.ParameterName = "@0";
            parmId.Direction = ParameterDirection.Input;
            parmId.DbType = DbType.Int64;
            parmId.IsNullable = false;
            cmd.Parameters.Add(parmId);

            var parmSyncId = cmd.CreateParameter();
            parmSyncId.ParameterName = "@1";
            parmSyncId.Direction = ParameterDirection.Input;
            parmSyncId.DbType = DbType.Int64;
            parmSyncId.IsNullable = true;
            cmd.Parameters.Add(parmSyncId);

            var parmSyncStatus = cmd.CreateParameter();
            parmSyncStatus.ParameterName = "@2";
            parmSyncStatus.Direction = ParameterDirection.Input;
            parmSyncStatus.DbType = DbType.Int32;
            parmSyncStatus.IsNullable = false;
            cmd.Parameters.Add(parmSyncStatus);

            var parmFileMetaDataId = cmd.CreateParameter();
            parmFileMetaDataId.ParameterName = "@3";
            parmFileMetaDataId.Direction = ParameterDirection.Input;
            parmFileMetaDataId.DbType = DbType.Int64;
            parmFileMetaDataId.IsNullable = true;
            cmd.Parameters.Add(parmFileMetaDataId);

            // FileName leaves its DbType to the provider, as the text columns of DrawingSet do.
            var parmFileName = cmd.CreateParameter();
            parmFileName.ParameterName = "@4";
            parmFileName.Direction = ParameterDirection.Input;
            parmFileName.IsNullable = true;
            cmd.Parameters.Add(parmFileName);

            // Height, and Width at @6, are non-nullable Int32 values and are bound with
            // typeof(Int32).
            var parmHeight = cmd.CreateParameter();
            parmHeight.ParameterName = "@5";
            parmHeight.Direction = ParameterDirection.Input;
            parmHeight.DbType = DbType.Int32;
            parmHeight.IsNullable = false;
            cmd.Parameters.Add(parmHeight);

            var parmWidth = cmd.CreateParameter();
            parmWidth.ParameterName = "@6";
            parmWidth.Direction = ParameterDirection.Input;
            parmWidth.DbType = DbType.Int32;
            parmWidth.IsNullable = false;
            cmd.Parameters.Add(parmWidth);

            var parmThumbnailForId = cmd.CreateParameter();
            parmThumbnailForId.ParameterName = "@7";
            parmThumbnailForId.Direction = ParameterDirection.Input;
            parmThumbnailForId.DbType = DbType.Int64;
            parmThumbnailForId.IsNullable = true;
            cmd.Parameters.Add(parmThumbnailForId);
        }

        /// <summary>
        /// Binds one thumbnail. The local id goes to Id and the DTO's Id goes to SyncId, as in
        /// DrawingSet. Both foreign keys are resolved through modelSet and idSet: FileMetaData
        /// against the FileMetaData table and ThumbnailFor against Drawing. Any other model type
        /// binds nothing.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, Int64 id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet) {
            if (model is DrawingThumbnail_DTO dtoModel) {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dtoModel.Id);
                BindSyncStatus(cmd.Parameters[2], dtoModel);
                BindForeignKey(cmd.Parameters[3], "FileMetaDataId", "FileMetaData", dtoModel.FileMetaData, modelSet, idSet);
                BindValue(cmd.Parameters[4], "FileName", typeof(String), dtoModel.FileName);
                BindValue(cmd.Parameters[5], "Height", typeof(Int32), dtoModel.Height);
                BindValue(cmd.Parameters[6], "Width", typeof(Int32), dtoModel.Width);
                BindForeignKey(cmd.Parameters[7], "ThumbnailForId", "Drawing", dtoModel.ThumbnailFor, modelSet, idSet);
            }
        }
    }
}
