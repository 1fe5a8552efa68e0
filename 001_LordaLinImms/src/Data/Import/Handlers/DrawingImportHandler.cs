/*
 * Writes drawing records into the local Drawing table during import, supplying the table-specific
 * SQL and parameter binding on top of the SyncIdImportHandler base. The insert and update commands
 * share one set of 33 positional parameters, @0 to @32, built by a single helper, and
 * BindParameters fills them by index from a Drawing_DTO. The row's Id comes from the caller and
 * the DTO's Id goes into SyncId. References to other records go through BindForeignKey, and the
 * five Designator members are flattened into prefixed columns. Parameter order, SQL placeholders
 * and binding indices must stay in step.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Holds the Drawing column list, each column's parameter type and nullability, and the mapping
    /// from DTO members to columns.
    /// </summary>
    internal sealed class DrawingImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Passes the table name "Drawing" and two model types, Drawing_DTO and Drawing_MDTO, to
        /// the base; BindParameters itself binds only Drawing_DTO instances.
        /// </summary>
        internal DrawingImportHandler()
            : base("Drawing", typeof(Drawing_DTO), typeof(Drawing_MDTO)) { }

        /// <summary>
        /// Takes a fresh command from the caller's factory and only fills in its text and
        /// parameters; values are bound later through BindParameters.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // SQLite's INSERT OR REPLACE deletes any existing row that conflicts on a primary or
            // unique key before inserting, so importing a record again overwrites it instead of
            // failing. The column list puts Id first, then the 32 data columns in the same order
            // as placeholders @1 to @32.
            cmd.CommandText = @"INSERT OR REPLACE INTO Drawing (""Id"", ""AllowSrPlacement"", ""CategoryId"", ""Created"", ""CreatedById"", ""Description"", ""Designator_Discipline"", ""Designator_Modifier"", ""Designator_Revision"", ""Designator_SequenceNumber"", ""Designator_Type"", ""DrawingSetId"", ""FileMetaDataId"", ""FileName"", ""FileType"", ""LastModified"", ""LocationId"", ""Name"", ""TotalDeviceCount"", ""Updated"", ""UpdatedById"", ""Uuid"", ""SyncId"", ""SyncStatus"", ""ModelName"", ""ModelVersion"", ""ProjectName"", ""Urn"", ""ModelVersionDate"", ""ExternalId"", ""ExternalName"", ""PublishingType"", ""RemoteFileURL"") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32)";
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            var cmd = dbCommandFactory();
            // The update writes only when the stored row differs. The correlated EXISTS subquery
            // selects the row's current 32 values EXCEPT the 32 new ones, so it yields a row only
            // if at least one column changed. EXCEPT treats two NULLs as equal, so a Description
            // that is NULL both in the table and in @5 counts as unchanged. Example: if only Name
            // changes from "A" to "B", the subquery returns one row and the update runs; if
            // nothing changed, zero rows are affected. OR REPLACE resolves unique-key conflicts by
            // deleting the clashing row.
            cmd.CommandText = @"UPDATE OR REPLACE Drawing SET ""AllowSrPlacement"" = @1, ""CategoryId"" = @2, ""Created"" = @3, ""CreatedById"" = @4, ""Description"" = @5, ""Designator_Discipline"" = @6, ""Designator_Modifier"" = @7, ""Designator_Revision"" = @8, ""Designator_SequenceNumber"" = @9, ""Designator_Type"" = @10, ""DrawingSetId"" = @11, ""FileMetaDataId"" = @12, ""FileName"" = @13, ""FileType"" = @14, ""LastModified"" = @15, ""LocationId"" = @16, ""Name"" = @17, ""TotalDeviceCount"" = @18, ""Updated"" = @19, ""UpdatedById"" = @20, ""Uuid"" = @21, ""SyncId"" = @22, ""SyncStatus"" = @23, ""ModelName"" = @24, ""ModelVersion"" = @25, ""ProjectName"" = @26, ""Urn"" = @27, ""ModelVersionDate"" = @28, ""ExternalId"" = @29, ""ExternalName"" = @30, ""PublishingType"" = @31, ""RemoteFileURL"" = @32 WHERE Id = @0 AND EXISTS (SELECT ""AllowSrPlacement"", ""CategoryId"", ""Created"", ""CreatedById"", ""Description"", ""Designator_Discipline"", ""Designator_Modifier"", ""Designator_Revision"", ""Designator_SequenceNumber"", ""Designator_Type"", ""DrawingSetId"", ""FileMetaDataId"", ""FileName"", ""FileType"", ""LastModified"", ""LocationId"", ""Name"", ""TotalDeviceCount"", ""Updated"", ""UpdatedById"", ""Uuid"", ""SyncId"", ""SyncStatus"", ""ModelName"", ""ModelVersion"", ""ProjectName"", ""Urn"", ""ModelVersionDate"", ""ExternalId"", ""ExternalName"", ""PublishingType"", ""RemoteFileURL"" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32)";
            // Uses the same parameter builder as the insert, so @0 holds the Id in both commands;
            // here it is used only in the WHERE clause.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            var paramId = cmd.CreateParameter();
            paramId.ParameterName = "@0";
            paramId.Direction = ParameterDirection.Input;
            paramId.DbType = DbType.Int64;
            paramId.IsNullable = false;
            cmd.Parameters.Add(paramId);
            var paramAllowSrPlacement = cmd.CreateParameter();
            paramAllowSrPlacement.ParameterName = "@1";
            paramAllowSrPlacement.Direction = ParameterDirection.Input;
            paramAllowSrPlacement.DbType = DbType.Boolean;
            paramAllowSrPlacement.IsNullable = false;
            cmd.Parameters.Add(paramAllowSrPlacement);
            var paramCategoryId = cmd.CreateParameter();
            paramCategoryId.ParameterName = "@2";
            paramCategoryId.Direction = ParameterDirection.Input;
            paramCategoryId.DbType = DbType.Int64;
            paramCategoryId.IsNullable = true;
            cmd.Parameters.Add(paramCategoryId);
            var paramCreated = cmd.CreateParameter();
            paramCreated.ParameterName = "@3";
            paramCreated.Direction = ParameterDirection.Input;
            paramCreated.DbType = DbType.DateTime;
            paramCreated.IsNullable = true;
            cmd.Parameters.Add(paramCreated);
            var paramCreatedById = cmd.CreateParameter();
            paramCreatedById.ParameterName = "@4";
            paramCreatedById.Direction = ParameterDirection.Input;
            paramCreatedById.DbType = DbType.Int64;
            paramCreatedById.IsNullable = true;
            cmd.Parameters.Add(paramCreatedById);
            // Text columns such as Description get no DbType here, so their type is left to the
            // provider and the bound value. The same holds for the enum-typed
            // Designator_Discipline, Designator_Type and FileType parameters.
            var paramDescription = cmd.CreateParameter();
            paramDescription.ParameterName = "@5";
            paramDescription.Direction = ParameterDirection.Input;
            paramDescription.IsNullable = true;
            cmd.Parameters.Add(paramDescription);
            var paramDesignator_Discipline = cmd.CreateParameter();
            paramDesignator_Discipline.ParameterName = "@6";
            paramDesignator_Discipline.Direction = ParameterDirection.Input;
            paramDesignator_Discipline.IsNullable = true;
            cmd.Parameters.Add(paramDesignator_Discipline);
            var paramDesignator_Modifier = cmd.CreateParameter();
            paramDesignator_Modifier.ParameterName = "@7";
            paramDesignator_Modifier.Direction = ParameterDirection.Input;
            paramDesignator_Modifier.IsNullable = true;
            cmd.Parameters.Add(paramDesignator_Modifier);
            var paramDesignator_Revision = cmd.CreateParameter();
            paramDesignator_Revision.ParameterName = "@8";
            paramDesignator_Revision.Direction = ParameterDirection.Input;
            paramDesignator_Revision.IsNullable = true;
            cmd.Parameters.Add(paramDesignator_Revision);
            // Designator_SequenceNumber is the only Designator column with a fixed type, Int32,
            // matching the int? it is bound from.
            var paramDesignator_SequenceNumber = cmd.CreateParameter();
            paramDesignator_SequenceNumber.ParameterName = "@9";
            paramDesignator_SequenceNumber.Direction = ParameterDirection.Input;
            paramDesignator_SequenceNumber.DbType = DbType.Int32;
            paramDesignator_SequenceNumber.IsNullable = true;
            cmd.Parameters.Add(paramDesignator_SequenceNumber);
            var paramDesignator_Type = cmd.CreateParameter();
            paramDesignator_Type.ParameterName = "@10";
            paramDesignator_Type.Direction = ParameterDirection.Input;
            paramDesignator_Type.IsNullable = true;
            cmd.Parameters.Add(paramDesignator_Type);
            var paramDrawingSetId = cmd.CreateParameter();
            paramDrawingSetId.ParameterName = "@11";
            paramDrawingSetId.Direction = ParameterDirection.Input;
            paramDrawingSetId.DbType = DbType.Int64;
            paramDrawingSetId.IsNullable = true;
            cmd.Parameters.Add(paramDrawingSetId);
            var paramFileMetaDataId = cmd.CreateParameter();
            paramFileMetaDataId.ParameterName = "@12";
            paramFileMetaDataId.Direction = ParameterDirection.Input;
            paramFileMetaDataId.DbType = DbType.Int64;
            paramFileMetaDataId.IsNullable = true;
            cmd.Parameters.Add(paramFileMetaDataId);
            var paramFileName = cmd.CreateParameter();
            paramFileName.ParameterName = "@13";
            paramFileName.Direction = ParameterDirection.Input;
            paramFileName.IsNullable = true;
            cmd.Parameters.Add(paramFileName);
            var paramFileType = cmd.CreateParameter();
            paramFileType.ParameterName = "@14";
            paramFileType.Direction = ParameterDirection.Input;
            paramFileType.IsNullable = true;
            cmd.Parameters.Add(paramFileType);
            var paramLastModified = cmd.CreateParameter();
            paramLastModified.ParameterName = "@15";
            paramLastModified.Direction = ParameterDirection.Input;
            paramLastModified.DbType = DbType.DateTime;
            paramLastModified.IsNullable = true;
            cmd.Parameters.Add(paramLastModified);
            var paramLocationId = cmd.CreateParameter();
            paramLocationId.ParameterName = "@16";
            paramLocationId.Direction = ParameterDirection.Input;
            paramLocationId.DbType = DbType.Int64;
            paramLocationId.IsNullable = true;
            cmd.Parameters.Add(paramLocationId);
            var paramName = cmd.CreateParameter();
            paramName.ParameterName = "@17";
            paramName.Direction = ParameterDirection.Input;
            paramName.IsNullable = true;
            cmd.Parameters.Add(paramName);
            var paramTotalDeviceCount = cmd.CreateParameter();
            paramTotalDeviceCount.ParameterName = "@18";
            paramTotalDeviceCount.Direction = ParameterDirection.Input;
            paramTotalDeviceCount.DbType = DbType.Int64;
            paramTotalDeviceCount.IsNullable = false;
            cmd.Parameters.Add(paramTotalDeviceCount);
            var paramUpdated = cmd.CreateParameter();
            paramUpdated.ParameterName = "@19";
            paramUpdated.Direction = ParameterDirection.Input;
            paramUpdated.DbType = DbType.DateTime;
            paramUpdated.IsNullable = true;
            cmd.Parameters.Add(paramUpdated);
            var paramUpdatedById = cmd.CreateParameter();
            paramUpdatedById.ParameterName = "@20";
            paramUpdatedById.Direction = ParameterDirection.Input;
            paramUpdatedById.DbType = DbType.Int64;
            paramUpdatedById.IsNullable = true;
            cmd.Parameters.Add(paramUpdatedById);
            var paramUuid = cmd.CreateParameter();
            paramUuid.ParameterName = "@21";
            paramUuid.Direction = ParameterDirection.Input;
            paramUuid.IsNullable = true;
            cmd.Parameters.Add(paramUuid);
            // SyncId is a nullable Int64 filled from the DTO's own Id, kept apart from the local
            // Id in @0.
            var paramSyncId = cmd.CreateParameter();
            paramSyncId.ParameterName = "@22";
            paramSyncId.Direction = ParameterDirection.Input;
            paramSyncId.DbType = DbType.Int64;
            paramSyncId.IsNullable = true;
            cmd.Parameters.Add(paramSyncId);
            var paramSyncStatus = cmd.CreateParameter();
            paramSyncStatus.ParameterName = "@23";
            paramSyncStatus.Direction = ParameterDirection.Input;
            paramSyncStatus.DbType = DbType.Int32;
            paramSyncStatus.IsNullable = false;
            cmd.Parameters.Add(paramSyncStatus);
            var paramModelName = cmd.CreateParameter();
            paramModelName.ParameterName = "@24";
            paramModelName.Direction = ParameterDirection.Input;
            paramModelName.IsNullable = true;
            cmd.Parameters.Add(paramModelName);
            var paramModelVersion = cmd.CreateParameter();
            paramModelVersion.ParameterName = "@25";
            paramModelVersion.Direction = ParameterDirection.Input;
            paramModelVersion.DbType = DbType.Int32;
            paramModelVersion.IsNullable = true;
            cmd.Parameters.Add(paramModelVersion);
            var paramProjectName = cmd.CreateParameter();
            paramProjectName.ParameterName = "@26";
            paramProjectName.Direction = ParameterDirection.Input;
            paramProjectName.IsNullable = true;
            cmd.Parameters.Add(paramProjectName);
            var paramUrn = cmd.CreateParameter();
            paramUrn.ParameterName = "@27";
            paramUrn.Direction = ParameterDirection.Input;
            paramUrn.IsNullable = true;
            cmd.Parameters.Add(paramUrn);
            var paramModelVersionDate = cmd.CreateParameter();
            paramModelVersionDate.ParameterName = "@28";
            paramModelVersionDate.Direction = ParameterDirection.Input;
            paramModelVersionDate.DbType = DbType.DateTime;
            paramModelVersionDate.IsNullable = true;
            cmd.Parameters.Add(paramModelVersionDate);
            var paramExternalId = cmd.CreateParameter();
            paramExternalId.ParameterName = "@29";
            paramExternalId.Direction = ParameterDirection.Input;
            paramExternalId.IsNullable = true;
            cmd.Parameters.Add(paramExternalId);
            var paramExternalName = cmd.CreateParameter();
            paramExternalName.ParameterName = "@30";
            paramExternalName.Direction = ParameterDirection.Input;
            paramExternalName.IsNullable = true;
            cmd.Parameters.Add(paramExternalName);
            var paramPublishingType = cmd.CreateParameter();
            paramPublishingType.ParameterName = "@31";
            paramPublishingType.Direction = ParameterDirection.Input;
            paramPublishingType.IsNullable = true;
            cmd.Parameters.Add(paramPublishingType);
            var paramRemoteFileURL = cmd.CreateParameter();
            paramRemoteFileURL.ParameterName = "@32";
            paramRemoteFileURL.Direction = ParameterDirection.Input;
            paramRemoteFileURL.IsNullable = true;
            cmd.Parameters.Add(paramRemoteFileURL);
        }

        /// <summary>
        /// Fills the 33 parameters of either command for one record. id is the local row Id and
        /// model is the incoming record; modelSet and idSet are handed on to BindForeignKey for the
        /// six reference columns. Each BindValue call passes the column name and the declared
        /// member type alongside the value, so a null from a nullable member arrives together with
        /// its type.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Other model types bind nothing here.
            if (model is Drawing_DTO dto)
            {
                // The local Id comes from the caller, not the DTO; the DTO's Id is stored
                // separately as SyncId at index 22.
                BindId(cmd.Parameters[0], id);
                BindValue(cmd.Parameters[1], "AllowSrPlacement", typeof(bool), dto.AllowSrPlacement);
                // Reference members go through BindForeignKey with the target column, the
                // referenced table name and the related object. CategoryId refers to
                // EntityCategory, not to a table named Category.
                BindForeignKey(cmd.Parameters[2], "CategoryId", "EntityCategory", dto.Category, modelSet, idSet);
                BindValue(cmd.Parameters[3], "Created", typeof(DateTime?), dto.Created);
                // CreatedById here and UpdatedById at index 20 both refer to the Person table.
                BindForeignKey(cmd.Parameters[4], "CreatedById", "Person", dto.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[5], "Description", typeof(string), dto.Description);
                // The null-conditional access flattens the nested Designator into five columns. If
                // dto.Designator is null, indices 6 to 10 all receive null, which their nullable
                // parameters accept. Otherwise each column gets its own member; for example, a
                // SequenceNumber of 12 goes to Designator_SequenceNumber as an Int32.
                BindValue(cmd.Parameters[6], "Designator_Discipline", typeof(DrawingNCSEnumsDiscipline?), dto.Designator?.Discipline);
                BindValue(cmd.Parameters[7], "Designator_Modifier", typeof(string), dto.Designator?.Modifier);
                BindValue(cmd.Parameters[8], "Designator_Revision", typeof(string), dto.Designator?.Revision);
                BindValue(cmd.Parameters[9], "Designator_SequenceNumber", typeof(int?), dto.Designator?.SequenceNumber);
                BindValue(cmd.Parameters[10], "Designator_Type", typeof(DrawingNCSEnumsType?), dto.Designator?.Type);
                BindForeignKey(cmd.Parameters[11], "DrawingSetId", "DrawingSet", dto.DrawingSet, modelSet, idSet);
                BindForeignKey(cmd.Parameters[12], "FileMetaDataId", "FileMetaData", dto.FileMetaData, modelSet, idSet);
                BindValue(cmd.Parameters[13], "FileName", typeof(string), dto.FileName);
                BindValue(cmd.Parameters[14], "FileType", typeof(DrawingFileType?), dto.FileType);
                BindValue(cmd.Parameters[15], "LastModified", typeof(DateTime?), dto.LastModified);
                BindForeignKey(cmd.Parameters[16], "LocationId", "Location", dto.Location, modelSet, idSet);
                BindValue(cmd.Parameters[17], "Name", typeof(string), dto.Name);
                // TotalDeviceCount is bound as a non-nullable long, matching its non-nullable
                // Int64 parameter.
                BindValue(cmd.Parameters[18], "TotalDeviceCount", typeof(long), dto.TotalDeviceCount);
                BindValue(cmd.Parameters[19], "Updated", typeof(DateTime?), dto.Updated);
                BindForeignKey(cmd.Parameters[20], "UpdatedById", "Person", dto.UpdatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[21], "Uuid", typeof(string), dto.Uuid);
                // BindSyncId receives the DTO's Id, and BindSyncStatus on the next line receives
                // the whole DTO rather than a fixed status.
                BindSyncId(cmd.Parameters[22], dto.Id);
                BindSyncStatus(cmd.Parameters[23], dto);
                BindValue(cmd.Parameters[24], "ModelName", typeof(string), dto.ModelName);
                BindValue(cmd.Parameters[25], "ModelVersion", typeof(int?), dto.ModelVersion);
                BindValue(cmd.Parameters[26], "ProjectName", typeof(string), dto.ProjectName);
                BindValue(cmd.Parameters[27], "Urn", typeof(string), dto.Urn);
                BindValue(cmd.Parameters[28], "ModelVersionDate", typeof(DateTime?), dto.ModelVersionDate);
                BindValue(cmd.Parameters[29], "ExternalId", typeof(string), dto.ExternalId);
                BindValue(cmd.Parameters[30], "ExternalName", typeof(string), dto.ExternalName);
                BindValue(cmd.Parameters[31], "PublishingType", typeof(string), dto.PublishingType);
                BindValue(cmd.Parameters[32], "RemoteFileURL", typeof(string), dto.RemoteFileURL);
            }
        }
    }
}
