/*
 * Copies asset-issue records from synchronised data into the local AssetIssue table using
 * SQLite-style write statements, with one AssetIssue_DTO per row. CreateInsertCommand and
 * CreateUpdateCommand each take a new command from the caller's factory, set its SQL text and
 * attach the same 67 positional parameters, @0 to @66, through CreateCommandParameters.
 * BindParameters is then called for each record and writes values into those parameters by index.
 * The column order in both SQL texts, the order parameters are created in and the binding indices
 * must therefore agree exactly. The local row key arrives as the id argument, separate from the
 * DTO's own Id, which is stored in the SyncId column.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace LordaLin.Imms.Data.Import.Handlers
{
    /// <summary>
    /// Maps AssetIssue_DTO records from synchronised data onto the local AssetIssue table, with related
    /// records stored as local keys.
    /// </summary>
    internal sealed class AssetIssueImportHandler : SyncIdImportHandler
    {
        /// <summary>
        /// Gives the base class the target table name and the DTO type it works with.
        /// BindParameters below only binds models of that same type, so the two must stay in step.
        /// </summary>
        internal AssetIssueImportHandler()
            : base("AssetIssue", typeof(AssetIssue_DTO))
        { }

        /// <summary>
        /// Builds the insert form of the write. INSERT OR REPLACE is SQLite conflict handling: if
        /// the new row collides with an existing row on a primary key or unique constraint, the old
        /// row is deleted and the new one is written. Importing the same Id again therefore
        /// overwrites the row instead of failing.
        /// </summary>
        protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
        {
            // The command object comes from the caller's factory, so this method only sets its
            // text and parameters. Connection and transaction are whatever the factory attached.
            DbCommand cmd = dbCommandFactory();
            // Column k in this list pairs with placeholder @k, and @k is the k-th parameter added
            // by CreateCommandParameters. Id is @0, SyncId @1 and SyncStatus @2, and the remaining
            // columns follow in alphabetical order up to WtUUID at @66. Adding or removing a
            // column means changing this list, the VALUES list, both parts of the UPDATE text,
            // CreateCommandParameters and BindParameters together.
            cmd.CommandText = "INSERT OR REPLACE INTO AssetIssue (\"Id\", \"SyncId\", \"SyncStatus\", \"AssetId\", \"AssetModelId\", \"AssetModelManufacturerId\", \"AssetModelManufacturerPurgedDate\", \"AssetModelManufacturerUUID\", \"AssetModelPurgedDate\", \"AssetModelUUID\", \"AssetOwnerId\", \"AssetOwnerPurgedDate\", \"AssetOwnerUUID\", \"AssetPurgedDate\", \"AssetTypeId\", \"AssetTypePurgedDate\", \"AssetTypeUUID\", \"AssetUUID\", \"Created\", \"CreatedById\", \"Deployed\", \"Description\", \"DeviceId\", \"DeviceIssueId\", \"DeviceIssuePurgedDate\", \"DeviceIssueUUID\", \"DevicePurgedDate\", \"DeviceTypeId\", \"DeviceTypePurgedDate\", \"DeviceTypeUUID\", \"DeviceUUID\", \"DowntimeEnd\", \"DowntimeMinutes\", \"DowntimeStart\", \"IssueTimeOccurred\", \"IssueTimeRestored\", \"LocationId\", \"LocationPurgedDate\", \"LocationUUID\", \"LogId\", \"LogPurgedDate\", \"LogUUID\", \"Name\", \"ProblemCauseId\", \"ProblemCausePurgedDate\", \"ProblemCauseUUID\", \"Removed\", \"ResolutionId\", \"ResolutionPurgedDate\", \"ResolutionType\", \"ResolutionUUID\", \"SerialNum\", \"ServiceTimeMinutes\", \"SrClosed\", \"SrContractId\", \"SrContractPurgedDate\", \"SrContractUUID\", \"SrId\", \"SrPurgedDate\", \"SrReportedOn\", \"SrUUID\", \"Tag\", \"Uuid\", \"WtClosed\", \"WtId\", \"WtPurgedDate\", \"WtUUID\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66)";
            // Shares one parameter layout with the update command, so a single BindParameters
            // implementation serves both statements.
            CreateCommandParameters(cmd);
            return cmd;
        }

        protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
        {
            // In the command text below, the inner SELECT has no FROM clause, so its column names
            // refer to the AssetIssue row being updated and the comparison runs for each row.
            // SQLite's EXCEPT treats two NULLs as equal, so a NULL column meeting a NULL parameter
            // counts as unchanged. Example: a stored row and an incoming record that differ only
            // in Name, 'Pump A' against 'Pump B', leave one row after EXCEPT, so EXISTS is true
            // and the row is rewritten. If Name also matched, EXCEPT yields no rows and nothing
            // changes. When no row has Id @0, nothing is updated either.
            DbCommand cmd = dbCommandFactory();
            // The EXISTS ... EXCEPT clause touches the row only when at least one column differs.
            cmd.CommandText = "UPDATE OR REPLACE AssetIssue SET \"SyncId\" = @1, \"SyncStatus\" = @2, \"AssetId\" = @3, \"AssetModelId\" = @4, \"AssetModelManufacturerId\" = @5, \"AssetModelManufacturerPurgedDate\" = @6, \"AssetModelManufacturerUUID\" = @7, \"AssetModelPurgedDate\" = @8, \"AssetModelUUID\" = @9, \"AssetOwnerId\" = @10, \"AssetOwnerPurgedDate\" = @11, \"AssetOwnerUUID\" = @12, \"AssetPurgedDate\" = @13, \"AssetTypeId\" = @14, \"AssetTypePurgedDate\" = @15, \"AssetTypeUUID\" = @16, \"AssetUUID\" = @17, \"Created\" = @18, \"CreatedById\" = @19, \"Deployed\" = @20, \"Description\" = @21, \"DeviceId\" = @22, \"DeviceIssueId\" = @23, \"DeviceIssuePurgedDate\" = @24, \"DeviceIssueUUID\" = @25, \"DevicePurgedDate\" = @26, \"DeviceTypeId\" = @27, \"DeviceTypePurgedDate\" = @28, \"DeviceTypeUUID\" = @29, \"DeviceUUID\" = @30, \"DowntimeEnd\" = @31, \"DowntimeMinutes\" = @32, \"DowntimeStart\" = @33, \"IssueTimeOccurred\" = @34, \"IssueTimeRestored\" = @35, \"LocationId\" = @36, \"LocationPurgedDate\" = @37, \"LocationUUID\" = @38, \"LogId\" = @39, \"LogPurgedDate\" = @40, \"LogUUID\" = @41, \"Name\" = @42, \"ProblemCauseId\" = @43, \"ProblemCausePurgedDate\" = @44, \"ProblemCauseUUID\" = @45, \"Removed\" = @46, \"ResolutionId\" = @47, \"ResolutionPurgedDate\" = @48, \"ResolutionType\" = @49, \"ResolutionUUID\" = @50, \"SerialNum\" = @51, \"ServiceTimeMinutes\" = @52, \"SrClosed\" = @53, \"SrContractId\" = @54, \"SrContractPurgedDate\" = @55, \"SrContractUUID\" = @56, \"SrId\" = @57, \"SrPurgedDate\" = @58, \"SrReportedOn\" = @59, \"SrUUID\" = @60, \"Tag\" = @61, \"Uuid\" = @62, \"WtClosed\" = @63, \"WtId\" = @64, \"WtPurgedDate\" = @65, \"WtUUID\" = @66 WHERE Id = @0 AND EXISTS (SELECT \"SyncId\", \"SyncStatus\", \"AssetId\", \"AssetModelId\", \"AssetModelManufacturerId\", \"AssetModelManufacturerPurgedDate\", \"AssetModelManufacturerUUID\", \"AssetModelPurgedDate\", \"AssetModelUUID\", \"AssetOwnerId\", \"AssetOwnerPurgedDate\", \"AssetOwnerUUID\", \"AssetPurgedDate\", \"AssetTypeId\", \"AssetTypePurgedDate\", \"AssetTypeUUID\", \"AssetUUID\", \"Created\", \"CreatedById\", \"Deployed\", \"Description\", \"DeviceId\", \"DeviceIssueId\", \"DeviceIssuePurgedDate\", \"DeviceIssueUUID\", \"DevicePurgedDate\", \"DeviceTypeId\", \"DeviceTypePurgedDate\", \"DeviceTypeUUID\", \"DeviceUUID\", \"DowntimeEnd\", \"DowntimeMinutes\", \"DowntimeStart\", \"IssueTimeOccurred\", \"IssueTimeRestored\", \"LocationId\", \"LocationPurgedDate\", \"LocationUUID\", \"LogId\", \"LogPurgedDate\", \"LogUUID\", \"Name\", \"ProblemCauseId\", \"ProblemCausePurgedDate\", \"ProblemCauseUUID\", \"Removed\", \"ResolutionId\", \"ResolutionPurgedDate\", \"ResolutionType\", \"ResolutionUUID\", \"SerialNum\", \"ServiceTimeMinutes\", \"SrClosed\", \"SrContractId\", \"SrContractPurgedDate\", \"SrContractUUID\", \"SrId\", \"SrPurgedDate\", \"SrReportedOn\", \"SrUUID\", \"Tag\", \"Uuid\", \"WtClosed\", \"WtId\", \"WtPurgedDate\", \"WtUUID\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18, @19, @20, @21, @22, @23, @24, @25, @26, @27, @28, @29, @30, @31, @32, @33, @34, @35, @36, @37, @38, @39, @40, @41, @42, @43, @44, @45, @46, @47, @48, @49, @50, @51, @52, @53, @54, @55, @56, @57, @58, @59, @60, @61, @62, @63, @64, @65, @66)";
            // @0 appears only in the WHERE clause here, yet it is still created and bound. The
            // shared parameter list and BindParameters both rely on index 0 being the local Id.
            CreateCommandParameters(cmd);
            return cmd;
        }

        private static void CreateCommandParameters(DbCommand cmd)
        {
            // The local row key, filled from the id argument of BindParameters rather than from
            // any property of the DTO.
            DbParameter pId = cmd.CreateParameter();
            pId.ParameterName = "@0";
            // Every parameter in this method is input-only. Neither statement returns values
            // through parameters.
            pId.Direction = ParameterDirection.Input;
            pId.DbType = DbType.Int64;
            pId.IsNullable = false;
            cmd.Parameters.Add(pId);

            // Receives the DTO's own Id in BindParameters. It is marked nullable, unlike the local
            // Id at @0.
            DbParameter pSyncId = cmd.CreateParameter();
            pSyncId.ParameterName = "@1";
            pSyncId.Direction = ParameterDirection.Input;
            pSyncId.DbType = DbType.Int64;
            pSyncId.IsNullable = true;
            cmd.Parameters.Add(pSyncId);

            // Int32 rather than Int64, the only parameter of that width. BindSyncStatus works out
            // its value from the whole DTO.
            DbParameter pSyncStatus = cmd.CreateParameter();
            pSyncStatus.ParameterName = "@2";
            pSyncStatus.Direction = ParameterDirection.Input;
            pSyncStatus.DbType = DbType.Int32;
            pSyncStatus.IsNullable = false;
            cmd.Parameters.Add(pSyncStatus);

            // First of the 16 foreign-key parameters that BindParameters fills through
            // BindForeignKey. The other Int64 parameters are Id, SyncId and the two minute counts,
            // 20 in all.
            DbParameter pAssetId = cmd.CreateParameter();
            pAssetId.ParameterName = "@3";
            pAssetId.Direction = ParameterDirection.Input;
            pAssetId.DbType = DbType.Int64;
            pAssetId.IsNullable = true;
            cmd.Parameters.Add(pAssetId);

            DbParameter pAssetModelId = cmd.CreateParameter();
            pAssetModelId.ParameterName = "@4";
            pAssetModelId.Direction = ParameterDirection.Input;
            pAssetModelId.DbType = DbType.Int64;
            pAssetModelId.IsNullable = true;
            cmd.Parameters.Add(pAssetModelId);

            DbParameter pAssetModelManufacturerId = cmd.CreateParameter();
            pAssetModelManufacturerId.ParameterName = "@5";
            pAssetModelManufacturerId.Direction = ParameterDirection.Input;
            pAssetModelManufacturerId.DbType = DbType.Int64;
            pAssetModelManufacturerId.IsNullable = true;
            cmd.Parameters.Add(pAssetModelManufacturerId);

            // Each related record is also mirrored by a PurgedDate and UUID pair such as this one
            // and the next. BindParameters copies these directly from DTO properties through
            // BindValue, not through key resolution.
            DbParameter pAssetModelManufacturerPurgedDate = cmd.CreateParameter();
            pAssetModelManufacturerPurgedDate.ParameterName = "@6";
            pAssetModelManufacturerPurgedDate.Direction = ParameterDirection.Input;
            pAssetModelManufacturerPurgedDate.DbType = DbType.DateTime;
            pAssetModelManufacturerPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pAssetModelManufacturerPurgedDate);

            // UUID parameters carry no DbType, and BindParameters declares them as string when
            // binding.
            DbParameter pAssetModelManufacturerUUID = cmd.CreateParameter();
            pAssetModelManufacturerUUID.ParameterName = "@7";
            pAssetModelManufacturerUUID.Direction = ParameterDirection.Input;
            pAssetModelManufacturerUUID.IsNullable = true;
            cmd.Parameters.Add(pAssetModelManufacturerUUID);

            DbParameter pAssetModelPurgedDate = cmd.CreateParameter();
            pAssetModelPurgedDate.ParameterName = "@8";
            pAssetModelPurgedDate.Direction = ParameterDirection.Input;
            pAssetModelPurgedDate.DbType = DbType.DateTime;
            pAssetModelPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pAssetModelPurgedDate);

            // Same pattern as @7: a string-typed UUID for the related asset model, nullable and
            // with no DbType.
            DbParameter pAssetModelUUID = cmd.CreateParameter();
            pAssetModelUUID.ParameterName = "@9";
            pAssetModelUUID.Direction = ParameterDirection.Input;
            pAssetModelUUID.IsNullable = true;
            cmd.Parameters.Add(pAssetModelUUID);

            DbParameter pAssetOwnerId = cmd.CreateParameter();
            pAssetOwnerId.ParameterName = "@10";
            pAssetOwnerId.Direction = ParameterDirection.Input;
            pAssetOwnerId.DbType = DbType.Int64;
            pAssetOwnerId.IsNullable = true;
            cmd.Parameters.Add(pAssetOwnerId);

            DbParameter pAssetOwnerPurgedDate = cmd.CreateParameter();
            pAssetOwnerPurgedDate.ParameterName = "@11";
            pAssetOwnerPurgedDate.Direction = ParameterDirection.Input;
            pAssetOwnerPurgedDate.DbType = DbType.DateTime;
            pAssetOwnerPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pAssetOwnerPurgedDate);

            DbParameter pAssetOwnerUUID = cmd.CreateParameter();
            pAssetOwnerUUID.ParameterName = "@12";
            pAssetOwnerUUID.Direction = ParameterDirection.Input;
            pAssetOwnerUUID.IsNullable = true;
            cmd.Parameters.Add(pAssetOwnerUUID);

            DbParameter pAssetPurgedDate = cmd.CreateParameter();
            pAssetPurgedDate.ParameterName = "@13";
            pAssetPurgedDate.Direction = ParameterDirection.Input;
            pAssetPurgedDate.DbType = DbType.DateTime;
            pAssetPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pAssetPurgedDate);

            DbParameter pAssetTypeId = cmd.CreateParameter();
            pAssetTypeId.ParameterName = "@14";
            pAssetTypeId.Direction = ParameterDirection.Input;
            pAssetTypeId.DbType = DbType.Int64;
            pAssetTypeId.IsNullable = true;
            cmd.Parameters.Add(pAssetTypeId);

            DbParameter pAssetTypePurgedDate = cmd.CreateParameter();
            pAssetTypePurgedDate.ParameterName = "@15";
            pAssetTypePurgedDate.Direction = ParameterDirection.Input;
            pAssetTypePurgedDate.DbType = DbType.DateTime;
            pAssetTypePurgedDate.IsNullable = true;
            cmd.Parameters.Add(pAssetTypePurgedDate);

            DbParameter pAssetTypeUUID = cmd.CreateParameter();
            pAssetTypeUUID.ParameterName = "@16";
            pAssetTypeUUID.Direction = ParameterDirection.Input;
            pAssetTypeUUID.IsNullable = true;
            cmd.Parameters.Add(pAssetTypeUUID);

            DbParameter pAssetUUID = cmd.CreateParameter();
            pAssetUUID.ParameterName = "@17";
            pAssetUUID.Direction = ParameterDirection.Input;
            pAssetUUID.IsNullable = true;
            cmd.Parameters.Add(pAssetUUID);

            // Created is nullable, like every DateTime parameter in this list.
            DbParameter pCreated = cmd.CreateParameter();
            pCreated.ParameterName = "@18";
            pCreated.Direction = ParameterDirection.Input;
            pCreated.DbType = DbType.DateTime;
            pCreated.IsNullable = true;
            cmd.Parameters.Add(pCreated);

            DbParameter pCreatedById = cmd.CreateParameter();
            pCreatedById.ParameterName = "@19";
            pCreatedById.Direction = ParameterDirection.Input;
            pCreatedById.DbType = DbType.Int64;
            pCreatedById.IsNullable = true;
            cmd.Parameters.Add(pCreatedById);

            // Deployed and Removed at @46 are plain nullable dates of the issue itself, not purge
            // dates of a related record.
            DbParameter pDeployed = cmd.CreateParameter();
            pDeployed.ParameterName = "@20";
            pDeployed.Direction = ParameterDirection.Input;
            pDeployed.DbType = DbType.DateTime;
            pDeployed.IsNullable = true;
            cmd.Parameters.Add(pDeployed);

            // Description, like Name, SerialNum and Tag, is free text, bound as string with no
            // DbType.
            DbParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@21";
            pDescription.Direction = ParameterDirection.Input;
            pDescription.IsNullable = true;
            cmd.Parameters.Add(pDescription);

            DbParameter pDeviceId = cmd.CreateParameter();
            pDeviceId.ParameterName = "@22";
            pDeviceId.Direction = ParameterDirection.Input;
            pDeviceId.DbType = DbType.Int64;
            pDeviceId.IsNullable = true;
            cmd.Parameters.Add(pDeviceId);

            DbParameter pDeviceIssueId = cmd.CreateParameter();
            pDeviceIssueId.ParameterName = "@23";
            pDeviceIssueId.Direction = ParameterDirection.Input;
            pDeviceIssueId.DbType = DbType.Int64;
            pDeviceIssueId.IsNullable = true;
            cmd.Parameters.Add(pDeviceIssueId);

            DbParameter pDeviceIssuePurgedDate = cmd.CreateParameter();
            pDeviceIssuePurgedDate.ParameterName = "@24";
            pDeviceIssuePurgedDate.Direction = ParameterDirection.Input;
            pDeviceIssuePurgedDate.DbType = DbType.DateTime;
            pDeviceIssuePurgedDate.IsNullable = true;
            cmd.Parameters.Add(pDeviceIssuePurgedDate);

            DbParameter pDeviceIssueUUID = cmd.CreateParameter();
            pDeviceIssueUUID.ParameterName = "@25";
            pDeviceIssueUUID.Direction = ParameterDirection.Input;
            pDeviceIssueUUID.IsNullable = true;
            cmd.Parameters.Add(pDeviceIssueUUID);

            DbParameter pDevicePurgedDate = cmd.CreateParameter();
            pDevicePurgedDate.ParameterName = "@26";
            pDevicePurgedDate.Direction = ParameterDirection.Input;
            pDevicePurgedDate.DbType = DbType.DateTime;
            pDevicePurgedDate.IsNullable = true;
            cmd.Parameters.Add(pDevicePurgedDate);

            DbParameter pDeviceTypeId = cmd.CreateParameter();
            pDeviceTypeId.ParameterName = "@27";
            pDeviceTypeId.Direction = ParameterDirection.Input;
            pDeviceTypeId.DbType = DbType.Int64;
            pDeviceTypeId.IsNullable = true;
            cmd.Parameters.Add(pDeviceTypeId);

            DbParameter pDeviceTypePurgedDate = cmd.CreateParameter();
            pDeviceTypePurgedDate.ParameterName = "@28";
            pDeviceTypePurgedDate.Direction = ParameterDirection.Input;
            pDeviceTypePurgedDate.DbType = DbType.DateTime;
            pDeviceTypePurgedDate.IsNullable = true;
            cmd.Parameters.Add(pDeviceTypePurgedDate);

            DbParameter pDeviceTypeUUID = cmd.CreateParameter();
            pDeviceTypeUUID.ParameterName = "@29";
            pDeviceTypeUUID.Direction = ParameterDirection.Input;
            pDeviceTypeUUID.IsNullable = true;
            cmd.Parameters.Add(pDeviceTypeUUID);

            DbParameter pDeviceUUID = cmd.CreateParameter();
            pDeviceUUID.ParameterName = "@30";
            pDeviceUUID.Direction = ParameterDirection.Input;
            pDeviceUUID.IsNullable = true;
            cmd.Parameters.Add(pDeviceUUID);

            DbParameter pDowntimeEnd = cmd.CreateParameter();
            pDowntimeEnd.ParameterName = "@31";
            pDowntimeEnd.Direction = ParameterDirection.Input;
            pDowntimeEnd.DbType = DbType.DateTime;
            pDowntimeEnd.IsNullable = true;
            cmd.Parameters.Add(pDowntimeEnd);

            // DowntimeMinutes is one of the two non-nullable values besides Id and SyncStatus.
            // BindParameters binds it as a plain long, so every record supplies a number, with 0
            // being a valid value.
            DbParameter pDowntimeMinutes = cmd.CreateParameter();
            pDowntimeMinutes.ParameterName = "@32";
            pDowntimeMinutes.Direction = ParameterDirection.Input;
            pDowntimeMinutes.DbType = DbType.Int64;
            pDowntimeMinutes.IsNullable = false;
            cmd.Parameters.Add(pDowntimeMinutes);

            DbParameter pDowntimeStart = cmd.CreateParameter();
            pDowntimeStart.ParameterName = "@33";
            pDowntimeStart.Direction = ParameterDirection.Input;
            pDowntimeStart.DbType = DbType.DateTime;
            pDowntimeStart.IsNullable = true;
            cmd.Parameters.Add(pDowntimeStart);

            DbParameter pIssueTimeOccurred = cmd.CreateParameter();
            pIssueTimeOccurred.ParameterName = "@34";
            pIssueTimeOccurred.Direction = ParameterDirection.Input;
            pIssueTimeOccurred.DbType = DbType.DateTime;
            pIssueTimeOccurred.IsNullable = true;
            cmd.Parameters.Add(pIssueTimeOccurred);

            DbParameter pIssueTimeRestored = cmd.CreateParameter();
            pIssueTimeRestored.ParameterName = "@35";
            pIssueTimeRestored.Direction = ParameterDirection.Input;
            pIssueTimeRestored.DbType = DbType.DateTime;
            pIssueTimeRestored.IsNullable = true;
            cmd.Parameters.Add(pIssueTimeRestored);

            DbParameter pLocationId = cmd.CreateParameter();
            pLocationId.ParameterName = "@36";
            pLocationId.Direction = ParameterDirection.Input;
            pLocationId.DbType = DbType.Int64;
            pLocationId.IsNullable = true;
            cmd.Parameters.Add(pLocationId);

            DbParameter pLocationPurgedDate = cmd.CreateParameter();
            pLocationPurgedDate.ParameterName = "@37";
            pLocationPurgedDate.Direction = ParameterDirection.Input;
            pLocationPurgedDate.DbType = DbType.DateTime;
            pLocationPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pLocationPurgedDate);

            DbParameter pLocationUUID = cmd.CreateParameter();
            pLocationUUID.ParameterName = "@38";
            pLocationUUID.Direction = ParameterDirection.Input;
            pLocationUUID.IsNullable = true;
            cmd.Parameters.Add(pLocationUUID);

            DbParameter pLogId = cmd.CreateParameter();
            pLogId.ParameterName = "@39";
            pLogId.Direction = ParameterDirection.Input;
            pLogId.DbType = DbType.Int64;
            pLogId.IsNullable = true;
            cmd.Parameters.Add(pLogId);

            DbParameter pLogPurgedDate = cmd.CreateParameter();
            pLogPurgedDate.ParameterName = "@40";
            pLogPurgedDate.Direction = ParameterDirection.Input;
            pLogPurgedDate.DbType = DbType.DateTime;
            pLogPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pLogPurgedDate);

            DbParameter pLogUUID = cmd.CreateParameter();
            pLogUUID.ParameterName = "@41";
            pLogUUID.Direction = ParameterDirection.Input;
            pLogUUID.IsNullable = true;
            cmd.Parameters.Add(pLogUUID);

            // Name at @42 is one of the values the update's EXCEPT check compares, so a change in
            // Name alone is enough to rewrite the row.
            DbParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@42";
            pName.Direction = ParameterDirection.Input;
            pName.IsNullable = true;
            cmd.Parameters.Add(pName);

            DbParameter pProblemCauseId = cmd.CreateParameter();
            pProblemCauseId.ParameterName = "@43";
            pProblemCauseId.Direction = ParameterDirection.Input;
            pProblemCauseId.DbType = DbType.Int64;
            pProblemCauseId.IsNullable = true;
            cmd.Parameters.Add(pProblemCauseId);

            DbParameter pProblemCausePurgedDate = cmd.CreateParameter();
            pProblemCausePurgedDate.ParameterName = "@44";
            pProblemCausePurgedDate.Direction = ParameterDirection.Input;
            pProblemCausePurgedDate.DbType = DbType.DateTime;
            pProblemCausePurgedDate.IsNullable = true;
            cmd.Parameters.Add(pProblemCausePurgedDate);

            DbParameter pProblemCauseUUID = cmd.CreateParameter();
            pProblemCauseUUID.ParameterName = "@45";
            pProblemCauseUUID.Direction = ParameterDirection.Input;
            pProblemCauseUUID.IsNullable = true;
            cmd.Parameters.Add(pProblemCauseUUID);

            DbParameter pRemoved = cmd.CreateParameter();
            pRemoved.ParameterName = "@46";
            pRemoved.Direction = ParameterDirection.Input;
            pRemoved.DbType = DbType.DateTime;
            pRemoved.IsNullable = true;
            cmd.Parameters.Add(pRemoved);

            DbParameter pResolutionId = cmd.CreateParameter();
            pResolutionId.ParameterName = "@47";
            pResolutionId.Direction = ParameterDirection.Input;
            pResolutionId.DbType = DbType.Int64;
            pResolutionId.IsNullable = true;
            cmd.Parameters.Add(pResolutionId);

            DbParameter pResolutionPurgedDate = cmd.CreateParameter();
            pResolutionPurgedDate.ParameterName = "@48";
            pResolutionPurgedDate.Direction = ParameterDirection.Input;
            pResolutionPurgedDate.DbType = DbType.DateTime;
            pResolutionPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pResolutionPurgedDate);

            // ResolutionType holds an enum value. No DbType is set, so how the enum is stored
            // depends on BindValue and the provider.
            DbParameter pResolutionType = cmd.CreateParameter();
            pResolutionType.ParameterName = "@49";
            pResolutionType.Direction = ParameterDirection.Input;
            pResolutionType.IsNullable = true;
            cmd.Parameters.Add(pResolutionType);

            DbParameter pResolutionUUID = cmd.CreateParameter();
            pResolutionUUID.ParameterName = "@50";
            pResolutionUUID.Direction = ParameterDirection.Input;
            pResolutionUUID.IsNullable = true;
            cmd.Parameters.Add(pResolutionUUID);

            DbParameter pSerialNum = cmd.CreateParameter();
            pSerialNum.ParameterName = "@51";
            pSerialNum.Direction = ParameterDirection.Input;
            pSerialNum.IsNullable = true;
            cmd.Parameters.Add(pSerialNum);

            // The second non-nullable minute count, bound as a long like DowntimeMinutes at @32.
            DbParameter pServiceTimeMinutes = cmd.CreateParameter();
            pServiceTimeMinutes.ParameterName = "@52";
            pServiceTimeMinutes.Direction = ParameterDirection.Input;
            pServiceTimeMinutes.DbType = DbType.Int64;
            pServiceTimeMinutes.IsNullable = false;
            cmd.Parameters.Add(pServiceTimeMinutes);

            DbParameter pSrClosed = cmd.CreateParameter();
            pSrClosed.ParameterName = "@53";
            pSrClosed.Direction = ParameterDirection.Input;
            pSrClosed.DbType = DbType.DateTime;
            pSrClosed.IsNullable = true;
            cmd.Parameters.Add(pSrClosed);

            DbParameter pSrContractId = cmd.CreateParameter();
            pSrContractId.ParameterName = "@54";
            pSrContractId.Direction = ParameterDirection.Input;
            pSrContractId.DbType = DbType.Int64;
            pSrContractId.IsNullable = true;
            cmd.Parameters.Add(pSrContractId);

            DbParameter pSrContractPurgedDate = cmd.CreateParameter();
            pSrContractPurgedDate.ParameterName = "@55";
            pSrContractPurgedDate.Direction = ParameterDirection.Input;
            pSrContractPurgedDate.DbType = DbType.DateTime;
            pSrContractPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pSrContractPurgedDate);

            DbParameter pSrContractUUID = cmd.CreateParameter();
            pSrContractUUID.ParameterName = "@56";
            pSrContractUUID.Direction = ParameterDirection.Input;
            pSrContractUUID.IsNullable = true;
            cmd.Parameters.Add(pSrContractUUID);

            // SrId is the foreign key for the related SR record. Its date and UUID companions
            // follow at @58 and @60, with SrReportedOn between them.
            DbParameter pSrId = cmd.CreateParameter();
            pSrId.ParameterName = "@57";
            pSrId.Direction = ParameterDirection.Input;
            pSrId.DbType = DbType.Int64;
            pSrId.IsNullable = true;
            cmd.Parameters.Add(pSrId);

            DbParameter pSrPurgedDate = cmd.CreateParameter();
            pSrPurgedDate.ParameterName = "@58";
            pSrPurgedDate.Direction = ParameterDirection.Input;
            pSrPurgedDate.DbType = DbType.DateTime;
            pSrPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pSrPurgedDate);

            DbParameter pSrReportedOn = cmd.CreateParameter();
            pSrReportedOn.ParameterName = "@59";
            pSrReportedOn.Direction = ParameterDirection.Input;
            pSrReportedOn.DbType = DbType.DateTime;
            pSrReportedOn.IsNullable = true;
            cmd.Parameters.Add(pSrReportedOn);

            DbParameter pSrUUID = cmd.CreateParameter();
            pSrUUID.ParameterName = "@60";
            pSrUUID.Direction = ParameterDirection.Input;
            pSrUUID.IsNullable = true;
            cmd.Parameters.Add(pSrUUID);

            DbParameter pTag = cmd.CreateParameter();
            pTag.ParameterName = "@61";
            pTag.Direction = ParameterDirection.Input;
            pTag.IsNullable = true;
            cmd.Parameters.Add(pTag);

            // Uuid comes from the DTO's Uuid property and is kept apart from both the local Id at
            // @0 and SyncId at @1.
            DbParameter pUuid = cmd.CreateParameter();
            pUuid.ParameterName = "@62";
            pUuid.Direction = ParameterDirection.Input;
            pUuid.IsNullable = true;
            cmd.Parameters.Add(pUuid);

            DbParameter pWtClosed = cmd.CreateParameter();
            pWtClosed.ParameterName = "@63";
            pWtClosed.Direction = ParameterDirection.Input;
            pWtClosed.DbType = DbType.DateTime;
            pWtClosed.IsNullable = true;
            cmd.Parameters.Add(pWtClosed);

            // WtId is the last foreign-key parameter. Its purge date and UUID follow at @65 and
            // @66.
            DbParameter pWtId = cmd.CreateParameter();
            pWtId.ParameterName = "@64";
            pWtId.Direction = ParameterDirection.Input;
            pWtId.DbType = DbType.Int64;
            pWtId.IsNullable = true;
            cmd.Parameters.Add(pWtId);

            DbParameter pWtPurgedDate = cmd.CreateParameter();
            pWtPurgedDate.ParameterName = "@65";
            pWtPurgedDate.Direction = ParameterDirection.Input;
            pWtPurgedDate.DbType = DbType.DateTime;
            pWtPurgedDate.IsNullable = true;
            cmd.Parameters.Add(pWtPurgedDate);

            // Last parameter, index 66. The count here must match the 67 placeholders in each SQL
            // text.
            DbParameter pWtUUID = cmd.CreateParameter();
            pWtUUID.ParameterName = "@66";
            pWtUUID.Direction = ParameterDirection.Input;
            pWtUUID.IsNullable = true;
            cmd.Parameters.Add(pWtUUID);

        }

        /// <summary>
        /// Fills all 67 parameters for one record. id is the local row key chosen by the caller,
        /// model is the record from synchronised data, and modelSet and idSet are passed through to
        /// BindForeignKey for each related record. Every call overwrites every parameter value, so
        /// the same command can be bound again for the next record.
        /// </summary>
        protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
        {
            // Only an AssetIssue_DTO is bound. Any other model type returns without touching the
            // parameters, which keep the values they held before.
            if (model is AssetIssue_DTO assetIssue)
            {
                // Indices here are positions in cmd.Parameters, so index i must be the @i
                // parameter created in CreateCommandParameters. Reordering that method without
                // changing these indices would put values into the wrong columns.
                BindId(cmd.Parameters[0], id);
                // The DTO's Id becomes SyncId, while the local key at index 0 comes from the id
                // argument.
                BindSyncId(cmd.Parameters[1], assetIssue.Id);
                // BindSyncStatus receives the whole DTO rather than one property to produce the
                // status value.
                BindSyncStatus(cmd.Parameters[2], assetIssue);
                // BindForeignKey takes the column name, the name of the table the related record
                // belongs to, the related record from the DTO and both lookup sets. As the calls
                // below show, the table name is not always the column stem.
                BindForeignKey(cmd.Parameters[3], "AssetId", "Asset", assetIssue.Asset, modelSet, idSet);
                BindForeignKey(cmd.Parameters[4], "AssetModelId", "AssetModel", assetIssue.AssetModel, modelSet, idSet);
                // The manufacturer of the asset model resolves against the Organization table, as
                // does AssetOwner at index 10.
                BindForeignKey(cmd.Parameters[5], "AssetModelManufacturerId", "Organization", assetIssue.AssetModelManufacturer, modelSet, idSet);
                // BindValue receives the column name and a declared type alongside the value. For
                // every purge date the type is DateTime?, matching the nullable DateTime
                // parameter.
                BindValue(cmd.Parameters[6], "AssetModelManufacturerPurgedDate", typeof(DateTime?), assetIssue.AssetModelManufacturerPurgedDate);
                // The string type matches the UUID parameters, which were created without a
                // DbType.
                BindValue(cmd.Parameters[7], "AssetModelManufacturerUUID", typeof(string), assetIssue.AssetModelManufacturerUUID);
                BindValue(cmd.Parameters[8], "AssetModelPurgedDate", typeof(DateTime?), assetIssue.AssetModelPurgedDate);
                BindValue(cmd.Parameters[9], "AssetModelUUID", typeof(string), assetIssue.AssetModelUUID);
                BindForeignKey(cmd.Parameters[10], "AssetOwnerId", "Organization", assetIssue.AssetOwner, modelSet, idSet);
                BindValue(cmd.Parameters[11], "AssetOwnerPurgedDate", typeof(DateTime?), assetIssue.AssetOwnerPurgedDate);
                BindValue(cmd.Parameters[12], "AssetOwnerUUID", typeof(string), assetIssue.AssetOwnerUUID);
                // AssetPurgedDate and AssetUUID sit at 13 and 17, away from AssetId at 3.
                // Positions follow the alphabetical column order, not the grouping of related
                // fields.
                BindValue(cmd.Parameters[13], "AssetPurgedDate", typeof(DateTime?), assetIssue.AssetPurgedDate);
                BindForeignKey(cmd.Parameters[14], "AssetTypeId", "AssetType", assetIssue.AssetType, modelSet, idSet);
                BindValue(cmd.Parameters[15], "AssetTypePurgedDate", typeof(DateTime?), assetIssue.AssetTypePurgedDate);
                BindValue(cmd.Parameters[16], "AssetTypeUUID", typeof(string), assetIssue.AssetTypeUUID);
                BindValue(cmd.Parameters[17], "AssetUUID", typeof(string), assetIssue.AssetUUID);
                BindValue(cmd.Parameters[18], "Created", typeof(DateTime?), assetIssue.Created);
                // CreatedBy resolves against the Person table.
                BindForeignKey(cmd.Parameters[19], "CreatedById", "Person", assetIssue.CreatedBy, modelSet, idSet);
                BindValue(cmd.Parameters[20], "Deployed", typeof(DateTime?), assetIssue.Deployed);
                BindValue(cmd.Parameters[21], "Description", typeof(string), assetIssue.Description);
                BindForeignKey(cmd.Parameters[22], "DeviceId", "Device", assetIssue.Device, modelSet, idSet);
                BindForeignKey(cmd.Parameters[23], "DeviceIssueId", "DeviceIssue", assetIssue.DeviceIssue, modelSet, idSet);
                BindValue(cmd.Parameters[24], "DeviceIssuePurgedDate", typeof(DateTime?), assetIssue.DeviceIssuePurgedDate);
                BindValue(cmd.Parameters[25], "DeviceIssueUUID", typeof(string), assetIssue.DeviceIssueUUID);
                BindValue(cmd.Parameters[26], "DevicePurgedDate", typeof(DateTime?), assetIssue.DevicePurgedDate);
                BindForeignKey(cmd.Parameters[27], "DeviceTypeId", "DeviceType", assetIssue.DeviceType, modelSet, idSet);
                BindValue(cmd.Parameters[28], "DeviceTypePurgedDate", typeof(DateTime?), assetIssue.DeviceTypePurgedDate);
                BindValue(cmd.Parameters[29], "DeviceTypeUUID", typeof(string), assetIssue.DeviceTypeUUID);
                BindValue(cmd.Parameters[30], "DeviceUUID", typeof(string), assetIssue.DeviceUUID);
                BindValue(cmd.Parameters[31], "DowntimeEnd", typeof(DateTime?), assetIssue.DowntimeEnd);
                // typeof(long), not long?, matches the non-nullable parameter set up for
                // DowntimeMinutes.
                BindValue(cmd.Parameters[32], "DowntimeMinutes", typeof(long), assetIssue.DowntimeMinutes);
                BindValue(cmd.Parameters[33], "DowntimeStart", typeof(DateTime?), assetIssue.DowntimeStart);
                BindValue(cmd.Parameters[34], "IssueTimeOccurred", typeof(DateTime?), assetIssue.IssueTimeOccurred);
                BindValue(cmd.Parameters[35], "IssueTimeRestored", typeof(DateTime?), assetIssue.IssueTimeRestored);
                BindForeignKey(cmd.Parameters[36], "LocationId", "Location", assetIssue.Location, modelSet, idSet);
                BindValue(cmd.Parameters[37], "LocationPurgedDate", typeof(DateTime?), assetIssue.LocationPurgedDate);
                BindValue(cmd.Parameters[38], "LocationUUID", typeof(string), assetIssue.LocationUUID);
                // The Log reference resolves against AssetIssueJobLog, a table name unlike the
                // column stem.
                BindForeignKey(cmd.Parameters[39], "LogId", "AssetIssueJobLog", assetIssue.Log, modelSet, idSet);
                BindValue(cmd.Parameters[40], "LogPurgedDate", typeof(DateTime?), assetIssue.LogPurgedDate);
                BindValue(cmd.Parameters[41], "LogUUID", typeof(string), assetIssue.LogUUID);
                BindValue(cmd.Parameters[42], "Name", typeof(string), assetIssue.Name);
                BindForeignKey(cmd.Parameters[43], "ProblemCauseId", "ProblemCause", assetIssue.ProblemCause, modelSet, idSet);
                BindValue(cmd.Parameters[44], "ProblemCausePurgedDate", typeof(DateTime?), assetIssue.ProblemCausePurgedDate);
                BindValue(cmd.Parameters[45], "ProblemCauseUUID", typeof(string), assetIssue.ProblemCauseUUID);
                BindValue(cmd.Parameters[46], "Removed", typeof(DateTime?), assetIssue.Removed);
                BindForeignKey(cmd.Parameters[47], "ResolutionId", "Resolution", assetIssue.Resolution, modelSet, idSet);
                BindValue(cmd.Parameters[48], "ResolutionPurgedDate", typeof(DateTime?), assetIssue.ResolutionPurgedDate);
                // The enum type is passed as AssetIssueResolutionType?, so converting the enum
                // value for storage is left to BindValue.
                BindValue(cmd.Parameters[49], "ResolutionType", typeof(AssetIssueResolutionType?), assetIssue.ResolutionType);
                BindValue(cmd.Parameters[50], "ResolutionUUID", typeof(string), assetIssue.ResolutionUUID);
                BindValue(cmd.Parameters[51], "SerialNum", typeof(string), assetIssue.SerialNum);
                // ServiceTimeMinutes is the other non-nullable long, paired with the IsNullable
                // false parameter at 52.
                BindValue(cmd.Parameters[52], "ServiceTimeMinutes", typeof(long), assetIssue.ServiceTimeMinutes);
                BindValue(cmd.Parameters[53], "SrClosed", typeof(DateTime?), assetIssue.SrClosed);
                // SrContract resolves against the Contract table.
                BindForeignKey(cmd.Parameters[54], "SrContractId", "Contract", assetIssue.SrContract, modelSet, idSet);
                BindValue(cmd.Parameters[55], "SrContractPurgedDate", typeof(DateTime?), assetIssue.SrContractPurgedDate);
                BindValue(cmd.Parameters[56], "SrContractUUID", typeof(string), assetIssue.SrContractUUID);
                // Sr here and Wt at index 64 resolve against tables named SR and WT.
                BindForeignKey(cmd.Parameters[57], "SrId", "SR", assetIssue.Sr, modelSet, idSet);
                BindValue(cmd.Parameters[58], "SrPurgedDate", typeof(DateTime?), assetIssue.SrPurgedDate);
                BindValue(cmd.Parameters[59], "SrReportedOn", typeof(DateTime?), assetIssue.SrReportedOn);
                BindValue(cmd.Parameters[60], "SrUUID", typeof(string), assetIssue.SrUUID);
                BindValue(cmd.Parameters[61], "Tag", typeof(string), assetIssue.Tag);
                // The DTO's Uuid is bound as a plain value, unlike its Id, which went to SyncId at
                // index 1.
                BindValue(cmd.Parameters[62], "Uuid", typeof(string), assetIssue.Uuid);
                BindValue(cmd.Parameters[63], "WtClosed", typeof(DateTime?), assetIssue.WtClosed);
                BindForeignKey(cmd.Parameters[64], "WtId", "WT", assetIssue.Wt, modelSet, idSet);
                BindValue(cmd.Parameters[65], "WtPurgedDate", typeof(DateTime?), assetIssue.WtPurgedDate);
                // Last binding, at index 66. The bindings must cover every parameter, because an
                // index left unbound keeps whatever value it last held.
                BindValue(cmd.Parameters[66], "WtUUID", typeof(string), assetIssue.WtUUID);
            }
        }
    }
}
