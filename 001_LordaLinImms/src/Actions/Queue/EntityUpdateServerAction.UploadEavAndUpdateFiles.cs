/*
 * Uploads the local files behind a queued entity update before the update itself is sent, in two
 * flavours: custom-field (EAV) files and update attachment files. Both methods skip entries with
 * missing metadata or missing local data, and they throw UploadFileFailedException when an upload
 * yields no SyncId. For each file that gets a server SyncId, they write that id back into the
 * outgoing DTO and record it in the shared uploadedFileTypeModels field. They then save the
 * DataContext, commit the Snapshot, and clear that field.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Queue;

public abstract partial class EntityUpdateServerAction<TSnapshot>
    where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
	protected async Task UploadEavFilesAsync<TEavFileDto>(DataContext dc, ImmsClient client, IList<TEavFileDto> eavFileDtos, bool isNativeForm, CancellationToken ct = default)
		where TEavFileDto: EavFile_DTO
	{
		// The user may be null, leaving loggedInUserId null; the reuse check below then compares
		// stored UserIds against null.
		var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
		var loggedInUserId = user?.Id;
		
		// The list gathers this call's uploads between here and the Snapshot commit. It is set
		// back to null only after a normal finish.
		uploadedFileTypeModels = [];
		Logger.LogInformation(
			"UploadEavFilesAsync started. FileCount: {FileCount}, IsNativeForm: {IsNativeForm}",
			eavFileDtos.Count,
			isNativeForm);
		DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadEavFilesAsync), "start");

		// Null-Value entries are filtered out here, so the metadata lookup is built only from DTOs
		// that carry metadata.
		var digests = eavFileDtos.Where(it => it.Value != null).Select(it => it.Value.Digest);
		var dbFileMetaDataByDigest = await LoadFileMetaDataByDigestAsync(dc, digests, ct);

		for (var fileIndex = 0; fileIndex < eavFileDtos.Count; fileIndex++)
		{
			var eavFileDto = eavFileDtos[fileIndex];
			if (eavFileDto.Value == null)
			{
				Logger.LogWarning(
					"FileMetaData_DTO object is missing for EavFile_DTO [FileName: {FileName}, UUID: {Uuid}]",
					eavFileDto.FileName,
					eavFileDto.Uuid);
				CrashHelper.TrackError(new InvalidOperationException("FileMetaData_DTO object is missing for EavFile_DTO"), new Dictionary<string, string>
				{
					{ "FileName", eavFileDto.FileName },
					{ "Uuid", eavFileDto.Uuid },
				});
				continue;
			}

			// Reference-only entries point at a file the server already has, so they are passed
			// over without any local file check.
			if (eavFileDto.Value.ReferenceOnly)
			{
				Logger.LogInformation(
					"Skipping already uploaded file - EavFile_DTO [FileName: {FileName}, UUID: {Uuid}] is reference-only",
					eavFileDto.FileName,
					eavFileDto.Uuid);
				continue;
			}

			var digest = eavFileDto.Value.Digest;
			Logger.LogInformation(
				"UploadEavFilesAsync inspecting file {FileIndex}/{FileCount}. FileName: {FileName}, UUID: {Uuid}, Digest: {Digest}, ReferenceOnly: {ReferenceOnly}",
				fileIndex + 1,
				eavFileDtos.Count,
				eavFileDto.FileName,
				eavFileDto.Uuid,
				Convert.ToHexString(digest ?? []),
				eavFileDto.Value.ReferenceOnly);
			if (!FileManager.Exists(FileManagerType.File, digest))
			{
				Logger.LogWarning(
					"FileMetaData_DTO file data is missing in local storage for EavFile_DTO [FileName: {FileName}, UUID: {Uuid}]",
					eavFileDto.FileName,
					eavFileDto.Uuid);
				CrashHelper.TrackError(new InvalidOperationException("FileMetaData file is missing in local storage for EavFile"), new Dictionary<string, string>
				{
					{ "FileName", eavFileDto.FileName },
					{ "Uuid", eavFileDto.Uuid },
				});;
				continue;
			}
			
			// A file whose digest fails validation is skipped here, so the dictionary lookup below
			// only runs on a digest that passed.
			if (!TryValidateDigestForLookup(digest, $"FileMetaData digest is missing for EavFile_DTO [FileName: {eavFileDto.FileName}, UUID: {eavFileDto.Uuid}]", new Dictionary<string, string>
			{
				{ "FileName", eavFileDto.FileName },
				{ "Uuid", eavFileDto.Uuid },
			}))
				continue;

			dbFileMetaDataByDigest.TryGetValue(digest, out var existingFileMetaData);

			// Reuse needs all four conditions: not a native form, a stored match for the digest, a
			// server SyncId on it, and the same owner as the current user. Otherwise the file is
			// uploaded.
			if (!isNativeForm && existingFileMetaData != null && 
			    existingFileMetaData.SyncId != null && existingFileMetaData.UserId == loggedInUserId)
			{
				var oldSyncId = eavFileDto.Value.Id;
				// The DTO's Id is replaced by the server SyncId, so the outgoing payload refers to
				// the existing server copy.
				eavFileDto.Value.Id = existingFileMetaData.SyncId.Value;

				eavFileDto.Value = eavFileDto.Value.ToRefOnly();
				Logger.LogInformation(
					"Existing FileMetaData object was found for EavFile_DTO [FileName: {FileName}, UUID: {Uuid}], FileMetaData: [SyncID: {SyncId}], OldSyncID: {OldSyncId}",
					eavFileDto.FileName, eavFileDto.Uuid, eavFileDto.Value.Id, oldSyncId);
				continue;
			}

			Logger.LogInformation(
				"Uploading file for EavFile_DTO [FileIndex: {FileIndex}/{FileCount}, FileName: {FileName}, UUID: {Uuid}]",
				fileIndex + 1,
				eavFileDtos.Count,
				eavFileDto.FileName,
				eavFileDto.Uuid);
			DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadEavFilesAsync), $"before {nameof(UploadEavFileDtoFileAsync)}");
			Stopwatch? uploadStopwatch = Stopwatch.StartNew();
			var eavFileMetaData = await UploadEavFileDtoFileAsync(dc, client, eavFileDto, ct);
			// A missing result or SyncId aborts the whole batch. DTOs changed earlier in the loop
			// stay changed, but SaveChangesAsync and Commit are not reached.
			if (eavFileMetaData == null || eavFileMetaData.SyncId == null)
			{
				Logger.LogInformation(
					"File upload failed for EavFile [FileName: {FileName}, UUID: {Uuid}]",
					eavFileDto.FileName,
					eavFileDto.Uuid);
				CrashHelper.TrackError(new InvalidOperationException("File upload failed for Eav File"), eavFileMetaData != null ? eavFileMetaData.GetErrorTrackingProperties() : new Dictionary<string, string>() );
				throw new UploadFileFailedException("Uploading eav file failed with SyncID missing", true);
			}

			eavFileDto.Value.Id = eavFileMetaData.SyncId.Value;
			eavFileDto.Value = eavFileDto.Value.ToRefOnly();
			Logger.LogInformation(
				"File uploaded for EavFile [FileIndex: {FileIndex}/{FileCount}, FileName: {FileName}, UUID: {Uuid}], FileMetaData: [ID: {Id}, SyncID: {SyncId}], ElapsedMs: {ElapsedMs}",
				fileIndex + 1,
				eavFileDtos.Count,
				eavFileDto.FileName,
				eavFileDto.Uuid,
				eavFileMetaData.Id,
				eavFileMetaData.SyncId.GetValueOrDefault(),
				uploadStopwatch.ElapsedMilliseconds);
			DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadEavFilesAsync), $"after {nameof(UploadEavFileDtoFileAsync)}");

			uploadedFileTypeModels.Add(new EntityUpdateUploadedFileModel
			{
				FileType = EntityUpdateUploadedFileModelType.CustomFieldFile,
				SyncId = eavFileMetaData.SyncId!.Value,
				Uuid = eavFileDto.Uuid,
			});
			// These locals are cleared between iterations, alongside the memory diagnostics logged
			// around each upload.
			eavFileDto = default!;
			uploadStopwatch = null;
		}

		DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadEavFilesAsync), "before SaveChangesAsync");
		// Database changes are saved before the snapshot commit, so the commit follows persisted
		// state.
		await dc.SaveChangesAsync(ct);
		await Snapshot.Commit(ct);
		Logger.LogInformation(
			"UploadEavFilesAsync completed. FileCount: {FileCount}",
			eavFileDtos.Count);
		DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadEavFilesAsync), "completed");
		uploadedFileTypeModels = null;
	}
	
	protected async Task UploadUpdateFilesAsync(DataContext dc, ImmsClient client, ICollection<UpdateFile_DTO> files, CancellationToken ct = default)
	{
		// The files come from the snapshot's own update list for the session user, not from the
		// files argument. The DTOs are used only to receive the resulting SyncIds.
		var dbFiles = (await Snapshot.Updates.ToNewFilesForUpdateFromSnapshotAsync(dc, HasUserSession.UserSession.UserId, ct)).ToArray();
		
		var fileDtoLookupByUpdateUuid = files.ToLookup(it => it.Uuid);
		
		uploadedFileTypeModels = [];

		foreach (var dbFile in dbFiles)
		{
			// The comparison with null! detects metadata that is null at runtime even though the
			// property is declared non-nullable.
			if (dbFile.MetaData == null!)
			{
				Logger.LogWarning("File: {FileName} update meta data is missing", dbFile.FileName);
				continue;
			}
			
			if (!FileManager.Exists(FileManagerType.File, dbFile.MetaData.Digest))
			{
				Logger.LogWarning("File: {OriginalName} does not exist in local storage", dbFile.MetaData.OriginalName);
				// Only a file that was never synced (SyncId null or 0) is reported. One that
				// already has a server id is just logged and skipped.
				if (dbFile.MetaData.SyncId == null || dbFile.MetaData.SyncId == 0)
				{
					CrashHelper.TrackError(new FileNotFoundException(), dbFile.MetaData.GetErrorTrackingProperties());
				}
				continue;
			}

			await UploadUpdateFileAsync(dc, client, dbFile, ct); 
			// UploadUpdateFileAsync is expected to leave a SyncId on dbFile.MetaData; without one,
			// the batch stops with an exception.
			if (dbFile.MetaData == null!  || dbFile.MetaData.SyncId == null)
			{
				Logger.LogInformation(
					"File upload failed for Update File [FileName: {EavFileFileName}, Id: {EavFileId}, UUID: {EavFileUuid}]",
					dbFile.FileName,
					dbFile.Id,
					dbFile.Uuid);
				CrashHelper.TrackError(new InvalidOperationException("File upload failed for Update File"), dbFile.MetaData.GetErrorTrackingProperties() );
				throw new UploadFileFailedException("Uploading update file failed with SyncID missing", true);
			}
			
			// Single throws if no DTO, or more than one, has this Uuid, so each new update file
			// needs exactly one matching DTO.
			var fileDto = fileDtoLookupByUpdateUuid[dbFile.Uuid!].Single();
			if (fileDto.MetaData == null)
			{
				Logger.LogWarning("File: {FileName} dto meta data is missing", fileDto.FileName);
				continue;
			}
			
			// The DTO metadata Id takes the server SyncId so the update sent afterwards refers to
			// the uploaded file.
			fileDto.MetaData.Id = dbFile.MetaData.SyncId!.Value;
			
			uploadedFileTypeModels.Add(new EntityUpdateUploadedFileModel
			{
				FileType = EntityUpdateUploadedFileModelType.UpdateFile,
				SyncId = dbFile.MetaData.SyncId!.Value,
				Uuid = dbFile.Uuid,
			});
		}

		await dc.SaveChangesAsync(ct);
		await Snapshot.Commit(ct);
		uploadedFileTypeModels = null;
	}
}
