/*
 * Writes drawing pins into the local DrawingPin table during import. Each pin has two float
 * coordinates, X and Y, and an optional reference to a drawing. The insert and update commands
 * share one six-parameter set, @0 to @5, which BindParameters fills by index. The update uses the
 * same EXISTS ... EXCEPT test as the Drawing handler, so unchanged rows are not rewritten.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    internal sealed class DrawingPinImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name and the single model type DrawingPin_DTO to the base.
        /// </summary>
        internal DrawingPinImportHandler()
            : base("DrawingPin", typeof(DrawingPin_DTO)) { }

        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = @"INSERT OR REPLACE INTO DrawingPin (""Id"", ""SyncId"", ""SyncStatus"", ""DrawingId"", ""X"", ""Y"") VALUES(@0, @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            cmd.CommandText = @"UPDATE OR REPLACE DrawingPin SET ""SyncId"" = @1, ""SyncStatus"" = @2, ""DrawingId"" = @3, ""X"" = @4, ""Y"" = @5 WHERE Id = @0 AND EXISTS (SELECT ""SyncId"", ""SyncStatus"", ""DrawingId"", ""X"", ""Y"" EXCEPT SELECT @1, @2, @3, @4, @5)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        /// <summary>
        /// Adds the parameters in the order the SQL placeholders and the binding indices expect.
        /// Id, SyncStatus, X and Y are non-nullable; SyncId and DrawingId accept null. X and Y are
        /// Single, matching the float members bound to them.
        /// </summary>
        private static void CreateCommandParameters(DbCommand cmd)
        {
            var paramId = cmd.CreateParameter();
            paramId.ParameterName = "@0";
            paramId.Direction = ParameterDirection.Input;
            paramId.DbType = DbType.Int64;
            paramId.IsNullable = false;
            cmd.Parameters.Add(paramId);
            var paramSyncId = cmd.CreateParameter();
            paramSyncId.ParameterName = "@1";
            paramSyncId.Direction = ParameterDirection.Input;
            paramSyncId.DbType = DbType.Int64;
            paramSyncId.IsNullable = true;
            cmd.Parameters.Add(paramSyncId);
            var paramSyncStatus = cmd.CreateParameter();
            paramSyncStatus.ParameterName = "@2";
            paramSyncStatus.Direction = ParameterDirection.Input;
            paramSyncStatus.DbType = DbType.Int32;
            paramSyncStatus.IsNullable = false;
            cmd.Parameters.Add(paramSyncStatus);
            var paramDrawingId = cmd.CreateParameter();
            paramDrawingId.ParameterName = "@3";
            paramDrawingId.Direction = ParameterDirection.Input;
            paramDrawingId.DbType = DbType.Int64;
            paramDrawingId.IsNullable = true;
            cmd.Parameters.Add(paramDrawingId);
            var paramX = cmd.CreateParameter();
            paramX.ParameterName = "@4";
            paramX.Direction = ParameterDirection.Input;
            paramX.DbType = DbType.Single;
            paramX.IsNullable = false;
            cmd.Parameters.Add(paramX);
            var paramY = cmd.CreateParameter();
            paramY.ParameterName = "@5";
            paramY.Direction = ParameterDirection.Input;
            paramY.DbType = DbType.Single;
            paramY.IsNullable = false;
            cmd.Parameters.Add(paramY);
        }

        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // The local Id comes from the caller and the DTO's Id becomes SyncId; DrawingId is
            // bound through BindForeignKey against the Drawing table. A model of any other type
            // binds nothing.
            if (model is DrawingPin_DTO dto)
            {
                BindId(cmd.Parameters[0], id);
                BindSyncId(cmd.Parameters[1], dto.Id);
                BindSyncStatus(cmd.Parameters[2], dto);
                BindForeignKey(cmd.Parameters[3], "DrawingId", "Drawing", dto.Drawing, modelSet, idSet);
                BindValue(cmd.Parameters[4], "X", typeof(float), dto.X);
                BindValue(cmd.Parameters[5], "Y", typeof(float), dto.Y);
            }
        }
    }
}
