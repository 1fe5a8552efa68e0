/*
 * Writes work form records of four DTO kinds into one WorkFormData table. The DTYPE column tells
 * the kinds apart, and columns that a kind lacks stay null. Both command factories set the SQL
 * text and then add parameters @0 to @18 in column order. BindParameters fills those parameters by
 * position for one model. It binds the shared columns first, then lets any matching subtype block
 * overwrite the discriminator and the columns only that subtype owns.
 */
using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Data.Import.Handlers;

internal sealed class WorkFormDataImportHandler : SyncIdImportHandler
{
	/// <summary>
	/// Registers the table name and the DTO types this handler accepts. The native, PDF and native
	/// MDTO variants all land in this same table, told apart only by DTYPE.
	/// </summary>
	internal WorkFormDataImportHandler() : base("WorkFormData", [typeof(WorkFormData_DTO), typeof(WorkFormNativeData_DTO), typeof(WorkFormNativeData_MDTO), typeof(WorkFormPDFData_DTO)]) { }

	protected override DbCommand CreateInsertCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// INSERT OR REPLACE replaces a row whose Id already exists as a whole instead of failing
		// on the primary key. The column list and @0..@18 must stay in the same order as
		// CreateCommandParameters and the indexes used in BindParameters.
		cmd.CommandText = "INSERT OR REPLACE INTO WorkFormData (\"Id\", \"Created\", \"CreatedById\", \"DeviceId\", \"LastModified\", \"RevisionId\", \"SrId\", \"TaskId\", \"Updated\", \"Uuid\", \"WtId\", \"DTYPE\", \"Comment\", \"DateCompleted\", \"FormResult\", \"FileId\", \"FileName\", \"SyncId\", \"SyncStatus\") VALUES(@0, @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	protected override DbCommand CreateUpdateCommand(Func<DbCommand> dbCommandFactory)
	{
		var cmd = dbCommandFactory();
		// Inside EXISTS, the unqualified column names refer to the row being updated, and EXCEPT
		// removes that row if it equals the new values, with SQLite treating two NULLs as equal
		// there. So the row is written only when at least one column changes. Example: if only
		// Comment differs, EXCEPT yields one row, EXISTS is true and all columns are set; if
		// nothing differs, the row is left untouched.
		cmd.CommandText = "UPDATE OR REPLACE WorkFormData SET \"Created\" = @1, \"CreatedById\" = @2, \"DeviceId\" = @3, \"LastModified\" = @4, \"RevisionId\" = @5, \"SrId\" = @6, \"TaskId\" = @7, \"Updated\" = @8, \"Uuid\" = @9, \"WtId\" = @10, \"DTYPE\" = @11, \"Comment\" = @12, \"DateCompleted\" = @13, \"FormResult\" = @14, \"FileId\" = @15, \"FileName\" = @16, \"SyncId\" = @17, \"SyncStatus\" = @18 WHERE Id = @0 AND EXISTS (SELECT \"Created\", \"CreatedById\", \"DeviceId\", \"LastModified\", \"RevisionId\", \"SrId\", \"TaskId\", \"Updated\", \"Uuid\", \"WtId\", \"DTYPE\", \"Comment\", \"DateCompleted\", \"FormResult\", \"FileId\", \"FileName\", \"SyncId\", \"SyncStatus\" EXCEPT SELECT @1, @2, @3, @4, @5, @6, @7, @8, @9, @10, @11, @12, @13, @14, @15, @16, @17, @18)";
		CreateCommandParameters(cmd);
		return cmd;
	}

	private static void CreateCommandParameters(DbCommand cmd)
	{
		// @0 => Id INTEGER NOT NULL PRIMARY KEY
		var idParam = cmd.CreateParameter();
		idParam.ParameterName = "@0";
		idParam.Direction = System.Data.ParameterDirection.Input;
		idParam.DbType = System.Data.DbType.Int64;
		idParam.IsNullable = false;
		cmd.Parameters.Add(idParam);

		// @1 => Created TEXT NULL
		var createdParam = cmd.CreateParameter();
		createdParam.ParameterName = "@1";
		createdParam.Direction = System.Data.ParameterDirection.Input;
		// The column holds TEXT but the parameter is typed DateTime, so converting the date to
		// stored text is left to the provider. LastModified, Updated and DateCompleted are handled
		// the same way.
		createdParam.DbType = System.Data.DbType.DateTime;
		createdParam.IsNullable = true;
		cmd.Parameters.Add(createdParam);

		// @2 => CreatedById INTEGER NULL
		var createdByIdParam = cmd.CreateParameter();
		createdByIdParam.ParameterName = "@2";
		createdByIdParam.Direction = System.Data.ParameterDirection.Input;
		createdByIdParam.DbType = System.Data.DbType.Int64;
		createdByIdParam.IsNullable = true;
		cmd.Parameters.Add(createdByIdParam);
		// @3 => DeviceId INTEGER NULL
		var deviceIdParam = cmd.CreateParameter();
		deviceIdParam.ParameterName = "@3";
		deviceIdParam.Direction = System.Data.ParameterDirection.Input;
		deviceIdParam.DbType = System.Data.DbType.Int64;
		deviceIdParam.IsNullable = true;
		cmd.Parameters.Add(deviceIdParam);

		// @4 => LastModified TEXT NULL
		var lastModifiedParam = cmd.CreateParameter();
		lastModifiedParam.ParameterName = "@4";
		lastModifiedParam.Direction = System.Data.ParameterDirection.Input;
		lastModifiedParam.DbType = System.Data.DbType.DateTime;
		lastModifiedParam.IsNullable = true;
		cmd.Parameters.Add(lastModifiedParam);

		// @5 => RevisionId INTEGER NULL
		var revisionIdParam = cmd.CreateParameter();
		revisionIdParam.ParameterName = "@5";
		revisionIdParam.Direction = System.Data.ParameterDirection.Input;
		revisionIdParam.DbType = System.Data.DbType.Int64;
		revisionIdParam.IsNullable = true;
		cmd.Parameters.Add(revisionIdParam);

		// @6 => SrId INTEGER NULL
		var srIdParam = cmd.CreateParameter();
		srIdParam.ParameterName = "@6";
		srIdParam.Direction = System.Data.ParameterDirection.Input;
		srIdParam.DbType = System.Data.DbType.Int64;
		srIdParam.IsNullable = true;
		cmd.Parameters.Add(srIdParam);

		// @7 => TaskId INTEGER NULL
		var taskIdParam = cmd.CreateParameter();
		taskIdParam.ParameterName = "@7";
		taskIdParam.Direction = System.Data.ParameterDirection.Input;
		taskIdParam.DbType = System.Data.DbType.Int64;
		taskIdParam.IsNullable = true;
		cmd.Parameters.Add(taskIdParam);

		// @8 => Updated TEXT NULL
		var updatedParam = cmd.CreateParameter();
		updatedParam.ParameterName = "@8";
		updatedParam.Direction = System.Data.ParameterDirection.Input;
		updatedParam.DbType = System.Data.DbType.DateTime;
		updatedParam.IsNullable = true;
		cmd.Parameters.Add(updatedParam);

		// @9 => Uuid TEXT NULL
		var uuidParam = cmd.CreateParameter();
		// No DbType is set for this parameter or for DTYPE, Comment, FormResult and FileName, so
		// their type comes from the provider's default or from the value bound later.
		uuidParam.ParameterName = "@9";
		uuidParam.Direction = System.Data.ParameterDirection.Input;
		uuidParam.IsNullable = true;
		cmd.Parameters.Add(uuidParam);

		// @10 => WtId INTEGER NULL
		var wtIdParam = cmd.CreateParameter();
		wtIdParam.ParameterName = "@10";
		wtIdParam.Direction = System.Data.ParameterDirection.Input;
		wtIdParam.DbType = System.Data.DbType.Int64;
		wtIdParam.IsNullable = true;
		cmd.Parameters.Add(wtIdParam);

		// @11 => DTYPE TEXT NOT NULL
		var dtypeParam = cmd.CreateParameter();
		dtypeParam.ParameterName = "@11";
		dtypeParam.Direction = System.Data.ParameterDirection.Input;
		dtypeParam.IsNullable = false;
		cmd.Parameters.Add(dtypeParam);

		// @12 => Comment TEXT NULL
		var commentParam = cmd.CreateParameter();
		commentParam.ParameterName = "@12";
		commentParam.Direction = System.Data.ParameterDirection.Input;
		commentParam.IsNullable = true;
		cmd.Parameters.Add(commentParam);

		// @13 => DateCompleted TEXT NULL
		var dateCompletedParam = cmd.CreateParameter();
		dateCompletedParam.ParameterName = "@13";
		dateCompletedParam.Direction = System.Data.ParameterDirection.Input;
		dateCompletedParam.DbType = System.Data.DbType.DateTime;
		dateCompletedParam.IsNullable = true;
		cmd.Parameters.Add(dateCompletedParam);
		// @14 => FormResult TEXT NULL
		var formResultParam = cmd.CreateParameter();
		formResultParam.ParameterName = "@14";
		formResultParam.Direction = System.Data.ParameterDirection.Input;
		formResultParam.IsNullable = true;
		cmd.Parameters.Add(formResultParam);

		// @15 => FileId INTEGER NULL
		var fileIdParam = cmd.CreateParameter();
		fileIdParam.ParameterName = "@15";
		fileIdParam.Direction = System.Data.ParameterDirection.Input;
		fileIdParam.DbType = System.Data.DbType.Int64;
		fileIdParam.IsNullable = true;
		cmd.Parameters.Add(fileIdParam);

		// @16 => FileName TEXT NULL
		var fileNameParam = cmd.CreateParameter();
		fileNameParam.ParameterName = "@16";
		fileNameParam.Direction = System.Data.ParameterDirection.Input;
		fileNameParam.IsNullable = true;
		cmd.Parameters.Add(fileNameParam);

		// @17 => SyncId INTEGER NULL
		var syncIdParam = cmd.CreateParameter();
		syncIdParam.ParameterName = "@17";
		syncIdParam.Direction = System.Data.ParameterDirection.Input;
		syncIdParam.DbType = System.Data.DbType.Int64;
		syncIdParam.IsNullable = true;
		cmd.Parameters.Add(syncIdParam);

		// @18 => SyncStatus INTEGER NOT NULL
		var syncStatusParam = cmd.CreateParameter();
		syncStatusParam.ParameterName = "@18";
		syncStatusParam.Direction = System.Data.ParameterDirection.Input;
		syncStatusParam.DbType = System.Data.DbType.Int32;
		syncStatusParam.IsNullable = false;
		cmd.Parameters.Add(syncStatusParam);
	}

	protected override void BindParameters(DbCommand cmd, long id, IClassCode model, IDataModelMapSet modelSet, IReadOnlyDictionary<string, IDataTableIdMap> idSet)
	{
		// The type checks are independent ifs, not else-if, and run in this order. A model
		// matching several types passes through each matching block, and each later block
		// overwrites DTYPE and the subtype columns set before it. Example: a PDF DTO that is also
		// a WorkFormData_DTO first gets DTYPE WorkFormData with null file columns, then DTYPE
		// WorkFormPDFData with its FileId and FileName.
		if (model is WorkFormData_DTO)
		{
			var workFormData = (WorkFormData_DTO)model;
			// Id receives the local id passed in, while the DTO's own Id goes into SyncId further
			// down, so both numberings sit side by side in one row.
			BindId(cmd.Parameters[0], id);
			BindValue(cmd.Parameters[1], "Created", typeof(DateTime?), workFormData.Created);
			BindForeignKey(cmd.Parameters[2], "CreatedById", "Person", workFormData.CreatedBy, modelSet, idSet);
			BindForeignKey(cmd.Parameters[3], "DeviceId", "Device", workFormData.Device, modelSet, idSet);
			BindValue(cmd.Parameters[4], "LastModified", typeof(DateTime?), workFormData.LastModified);
			BindForeignKey(cmd.Parameters[5], "RevisionId", "WorkFormRevision", workFormData.Revision, modelSet, idSet);
			BindForeignKey(cmd.Parameters[6], "SrId", "SR", workFormData.Sr, modelSet, idSet);
			BindForeignKey(cmd.Parameters[7], "TaskId", "Task", workFormData.Task, modelSet, idSet);
			BindValue(cmd.Parameters[8], "Updated", typeof(DateTime?), workFormData.Updated);
			BindValue(cmd.Parameters[9], "Uuid", typeof(string), workFormData.Uuid);
			BindForeignKey(cmd.Parameters[10], "WtId", "WT", workFormData.Wt, modelSet, idSet);
			BindDiscriminator(cmd.Parameters[11], "WorkFormData");
			// Comment, FormResult, FileId and FileName belong to the subtypes and are bound to
			// null here; the blocks below replace them when the model is one of those subtypes.
			BindValue(cmd.Parameters[12], "Comment", typeof(string), null);
			BindValue(cmd.Parameters[13], "DateCompleted", typeof(DateTime?), workFormData.DateCompleted);
			BindValue(cmd.Parameters[14], "FormResult", typeof(WorkFormResult?), null);
			BindValue(cmd.Parameters[15], "FileId", typeof(long?), null);
			BindValue(cmd.Parameters[16], "FileName", typeof(string), null);
			BindSyncId(cmd.Parameters[17], workFormData.Id);
			BindSyncStatus(cmd.Parameters[18], workFormData);
		}

		if (model is WorkFormNativeData_DTO)
		{
			var workFormNativeData = (WorkFormNativeData_DTO)model;
			// Native form data sets its discriminator and its two own columns. FileId and FileName
			// keep the nulls from the base block when that block ran.
			BindDiscriminator(cmd.Parameters[11], "WorkFormNativeData");
			BindValue(cmd.Parameters[12], "Comment", typeof(string), workFormNativeData.Comment);
			BindValue(cmd.Parameters[14], "FormResult", typeof(WorkFormResult?), workFormNativeData.FormResult);
		}

		if (model is WorkFormPDFData_DTO)
		{
			var workFormPdfData = (WorkFormPDFData_DTO)model;
			BindDiscriminator(cmd.Parameters[11], "WorkFormPDFData");
			// The file is stored as a foreign key into the FileMetaData table, with its name kept
			// separately in FileName.
			BindForeignKey(cmd.Parameters[15], "FileId", "FileMetaData", workFormPdfData.File, modelSet, idSet);
			BindValue(cmd.Parameters[16], "FileName", typeof(string), workFormPdfData.FileName);
		}

		if (model is WorkFormNativeData_MDTO)
		{
			// The MDTO variant only sets DTYPE to WorkFormNativeData, the same value as the native
			// DTO. It binds none of the other columns here.
			BindDiscriminator(cmd.Parameters[11], "WorkFormNativeData");
		}
	}
}
