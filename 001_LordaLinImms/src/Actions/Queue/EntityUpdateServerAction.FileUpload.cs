/*
 * Uploads locally stored files to the server and aligns local file metadata with the server's
 * reply, as part of a generic entity update action. UploadFileAsync checks the size, then, inside
 * a retry helper, opens the local file by digest, builds a multipart body and posts it. It then
 * validates the response and copies the server's fields into an existing or new FileMetaData found
 * by digest. UploadUpdateFileAsync and UploadEavFileDtoFileAsync send update files and
 * custom-field file values through it. The two DoProcess methods copy server sync ids recorded in
 * the shared uploadedFileTypeModels list back onto the snapshot's local update files and EAV file
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using EavFile_DTO = LordaLin.Imms.Client.EavFile_DTO;
using FileMetaData_DTO = LordaLin.Imms.Client.FileMetaData_DTO;
using FileMetaData = LordaLin.Imms.Data.Entities.FileMetaData;
using User = LordaLin.Imms.Data.Entities.User;

namespace LordaLin.Imms.Actions.Queue
{
	public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot>
		where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
	{
		/// <summary>
		/// Every failure surfaces as UploadFileFailedException with an isRecoverable flag. It is
		/// false for an unsupported size and taken from HttpRetryHelper.IsRecoverable for a non-OK
		/// status. Every other failure checked here sets it to true.
		/// </summary>
		private async Task<FileMetaData> UploadFileAsync(DataContext dc, ImmsClient client, FileMetaData_DTO fileDto, System.Threading.CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(fileDto);
			// The size check runs before any stream is opened or request is sent, so an oversized
			// file never reaches the retry loop.
			ThrowIfUnsupportedFileSize(fileDto.OriginalName, fileDto.Size);

			// A single stopwatch spans every attempt, so each logged ElapsedMs includes earlier
			// failed attempts and any waiting between them.
			var elapsed = System.Diagnostics.Stopwatch.StartNew();
			Logger.LogInformation("Uploading file FileMetaData_DTO: [ID: {Id} Name: {Name}, Digest: {Digest}, ContentType: {ContentType}]",
				fileDto.Id, fileDto.OriginalName ?? string.Empty, Convert.ToHexString(fileDto.Digest), fileDto.ContentType);
			DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "before upload retry helper");

			// The lambda runs once per attempt. Each run reopens the local stream and builds a new
			// multipart body, and the using declarations dispose both when that attempt returns or
			// throws.
			var result    = await HttpRetryHelper.Default.IncrementalBackoffAsync(async () =>
							{
								// Readiness is rechecked on every attempt, and the thrown
								// exception is flagged recoverable.
								if (!networkStatusMonitor.IsServerConnectionReady())
								{
									throw new UploadFileFailedException("Server connection is not ready for file upload", isRecoverable: true);
								}

								if (Logger.IsEnabled(LogLevel.Information))
								{
									Logger.LogInformation(
										"UploadFileAsync opening local stream. FileName: {FileName}, Digest: {Digest}, ContentType: {ContentType}, IsDtoUploadPath: {IsDtoUploadPath}",
										fileDto.OriginalName ?? string.Empty,
										Convert.ToHexString(fileDto.Digest),
										fileDto.ContentType,
										true);
								}

								DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "before opening local stream");
								// The local file is located by its content digest, not by name or
								// id.
								using var stream     = FileManager.GetFileStream(FileManagerType.File, fileDto.Digest);
								// The length is only logged, so an unknown length (null) does not
								// stop the upload.
								var stream_length = TryGetStreamLength(stream);
								Logger.LogInformation(
									"UploadFileAsync opened local stream. FileName: {FileName}, Digest: {Digest}, StreamLength: {StreamLength}, ContentType: {ContentType}",
									fileDto.OriginalName ?? string.Empty,
									Convert.ToHexString(fileDto.Digest),
									stream_length,
									fileDto.ContentType);
								DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "after opening local stream");
								var fileName               = GetMultipartFileName(fileDto.OriginalName);
								using var content          = CreateUploadMultipartFormDataContent();
								// The same flag also picks the outer container in
								// CreateUploadMultipartFormDataContent, so the part type and the
								// container always switch together. 81920 is passed as the buffer
								// size.
								HttpContent streamContent = BranchBehaviors.IsSynchronousStreamContentEnabled
									? new SynchronousStreamContent(stream, 81920)
									: new StreamContent(stream);
								// MediaTypeHeaderValue.Parse throws FormatException for a
								// malformed ContentType, and that throw happens inside the retry
								// lambda.
								streamContent.Headers.ContentType = MediaTypeHeaderValue.Parse(fileDto.ContentType);
								// The part goes under form field "file", with quotes, backslashes
								// and control characters in the name replaced.
								content.Add(streamContent, "file", fileName);
								Logger.LogInformation("UploadFileAsync starting HTTP upload. FileName: {FileName}, Digest: {Digest}, ContentType: {ContentType}, UsesSynchronousStreamContent: {UsesSynchronousStreamContent}",
									fileName,
									Convert.ToHexString(fileDto.Digest),
									fileDto.ContentType,
									BranchBehaviors.IsSynchronousStreamContentEnabled);
								DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "before client.FileUpload.Upload");
								// The response may be null, so the log below reads StatusCode
								// through ?.
								var response = await client.FileUpload.Upload(content, ct);
								Logger.LogInformation("UploadFileAsync HTTP upload completed. FileName: {FileName}, Digest: {Digest}, StatusCode: {StatusCode}, ElapsedMs: {ElapsedMs}",
									fileName,
									Convert.ToHexString(fileDto.Digest),
									response?.StatusCode,
									elapsed.ElapsedMilliseconds);
								DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "after client.FileUpload.Upload");

								return response;
							}, ct);

			if (result == null)
			{
				Logger.LogInformation("Uploading file FileMetaData_DTO: [ID: {Id}, Name: {Name}, Digest: {Digest}] failed with no results", fileDto.Id, fileDto.OriginalName ?? string.Empty, Convert.ToHexString(fileDto.Digest));

				throw new UploadFileFailedException("Uploading file failed with no results", isRecoverable: true);
			}
		
			// Only 200 counts as success. Any other status, even another 2xx, throws here.
			if (result.StatusCode != System.Net.HttpStatusCode.OK)
			{
				Logger.LogInformation("Uploading file FileMetaData: [ID: {Id}, Name: {Name}, Digest: {Digest}] failed with status code {StatusCode}. ElapsedMs: {ElapsedMs}", fileDto.Id, fileDto.OriginalName ?? string.Empty, Convert.ToHexString(fileDto.Digest), result.StatusCode, elapsed.ElapsedMilliseconds);

				throw new UploadFileFailedException("Uploading file failed with status code " + result.StatusCode,
					isRecoverable: HttpRetryHelper.IsRecoverable(result.StatusCode));
			}

			if (result.Content?.Data == null || !result.Content.Data.Any())
			{
				Logger.LogWarning("Uploading file FileMetaData: [ID: {Id}, Name: {Name}, Digest: {Digest}] failed - empty response data", fileDto.Id, fileDto.OriginalName ?? string.Empty, Convert.ToHexString(fileDto.Digest));

				throw new UploadFileFailedException("Uploading file failed - empty response data from server",
					isRecoverable: true);
			}

			// Single throws InvalidOperationException if the server returns more than one item. An
			// empty list was already rejected above.
			var newFileDto = result.Content.Data.Single();

			if (newFileDto.Digest == null)
			{
				Logger.LogWarning("Uploading file FileMetaData: [ID: {Id}, Name: {Name}] failed - server returned invalid Digest: {ServerId}", fileDto.Id, fileDto.OriginalName ?? string.Empty, newFileDto.Id);
				throw new UploadFileFailedException($"Uploading file failed - server returned invalid Digest: {newFileDto.Id}", isRecoverable: true);
			}

			if (newFileDto.Id <= 0)
			{
				Logger.LogWarning("Uploading file FileMetaData: [ID: {Id}, Name: {Name}, Digest: {Digest}] failed - server returned invalid ID: {ServerId}", fileDto.Id, fileDto.OriginalName ?? string.Empty, Convert.ToHexString(fileDto.Digest), newFileDto.Id);
				throw new UploadFileFailedException($"Uploading file failed - server returned invalid ID: {newFileDto.Id}", isRecoverable: true);
			}

			// If rows with this digest already exist, the one with the lowest Id is reused and
			// overwritten. Otherwise a new, untracked FileMetaData is filled in.
			var existingMetaData = await dc.FindFileMetaDataByDigest(newFileDto.Digest!)
				.OrderBy(it => it.Id)
				.FirstOrDefaultAsync(ct);
			
			var fileMetaData = existingMetaData ?? new FileMetaData();

			// Update file metadata with server response
			fileMetaData.ContentType = newFileDto.ContentType;
			fileMetaData.Digest = newFileDto.Digest;
			fileMetaData.LastModified = newFileDto.LastModified;
			fileMetaData.OriginalName = newFileDto.OriginalName;
			fileMetaData.Size = newFileDto.Size;
			fileMetaData.ThumbnailGenerationFailed = newFileDto.ThumbnailGenerationFailed;
			fileMetaData.ThumbnailSupported = newFileDto.ThumbnailSupported;

			// Set user reference
			fileMetaData.User = newFileDto.User != null
				? await dc.Set<User>().FirstOrDefaultAsync(it => it.SyncId == newFileDto.User.Id, ct)
				: null;

			// Synchronize the SyncId and SyncStatus with the server's ID
			fileMetaData.SyncId = newFileDto.Id;
			// The user link set just above is null when the DTO has no user or when no local User
			// has that SyncId. SyncId takes the server Id, which was already checked to be
			// positive.
			fileMetaData.SyncStatus = DataSyncStatus.Synchronized;

			// Verify that SyncId was properly set
			if (fileMetaData.SyncId is null or <= 0)
			{
				// Because the Id check above already passed, this branch fires only if the
				// assigned SyncId does not read back as a positive value.
				Logger.LogError("File upload completed but SyncId was not properly set: [LocalID: {Id}, ServerID: {ServerId}, Name: {Name}, Digest: {Digest}]", fileMetaData.Id, newFileDto.Id, fileMetaData.OriginalName ?? string.Empty, Convert.ToHexString(fileMetaData.Digest));
				throw new UploadFileFailedException(
					$"File upload completed but SyncId was not properly set. Server ID: {newFileDto.Id}",
					isRecoverable: true);
			}

			Logger.LogInformation("File uploaded FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}]", fileMetaData.Id, fileMetaData.SyncId, fileMetaData.OriginalName ?? string.Empty, Convert.ToHexString(fileMetaData.Digest));
			Logger.LogInformation("Uploading file FileMetaData_DTO completed. LocalID: {Id}, ServerSyncId: {SyncId}, ElapsedMs: {ElapsedMs}", fileDto.Id, fileMetaData.SyncId, elapsed.ElapsedMilliseconds);
			DiagnosticMemoryLogger.LogDiagnosticMemory(Logger, nameof(UploadFileAsync), "after upload retry helper");

			return fileMetaData;
		}

		/// <summary>
		/// Non-seekable streams, and any exception from Length, both give null, since the value
		/// only feeds a log line.
		/// </summary>
		private static long? TryGetStreamLength(Stream stream)
		{
			try
			{
				return stream.CanSeek ? stream.Length : null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Null or whitespace names become "fileName". Otherwise the length is kept and each quote,
		/// backslash or control character becomes an underscore, so a name like a"b.txt becomes
		/// a_b.txt.
		/// </summary>
		private static string GetMultipartFileName(string? originalName)
		{
			if (string.IsNullOrWhiteSpace(originalName))
			{
				return "fileName";
			}

			var sanitized = string.Create(originalName.Length, originalName, static (fileName, source) =>
			{
				for (var i = 0; i < source.Length; i++)
				{
					var ch = source[i];
					fileName[i] = ch is '"' or '\\' || char.IsControl(ch) ? '_' : ch;
				}
			});

			return sanitized;
		}

		/// <summary>
		/// FileSizePolicy decides which sizes are allowed. A rejected size is flagged
		/// non-recoverable, so it is not treated as a transient failure.
		/// </summary>
		private static void ThrowIfUnsupportedFileSize(string? fileName, long size)
		{
			if (FileSizePolicy.IsSupportedSize(size))
			{
				return;
			}

			throw new UploadFileFailedException(
				FileSizePolicy.GetUnsupportedFileSizeMessage(fileName, size),
				isRecoverable: false);
		}

		private static MultipartFormDataContent CreateUploadMultipartFormDataContent()
		{
			return BranchBehaviors.IsSynchronousStreamContentEnabled
				? new DiskBackedMultipartFormDataContent()
				: new MultipartFormDataContent();
		}

		/// <summary>
		/// Replaces the update file's metadata with the entity returned by the upload, and passes
		/// on any exception unchanged.
		/// </summary>
		private async Task UploadUpdateFileAsync(DataContext dc, ImmsClient client, UpdateFile file, System.Threading.CancellationToken ct)
		{
			file.MetaData = await UploadFileAsync(dc, client, file.MetaData, ct);
		}

		/// <summary>
		/// Uploads only the file metadata held in Value. A null Value hits ThrowIfNull in
		/// UploadFileAsync.
		/// </summary>
		private Task<FileMetaData> UploadEavFileDtoFileAsync<TEavFileDto>(DataContext dc, ImmsClient client, TEavFileDto eavFileDto, System.Threading.CancellationToken ct) where TEavFileDto : EavFile_DTO
		{
			return UploadFileAsync(dc, client, eavFileDto.Value, ct);
		}
		
		/// <summary>
		/// Entries with FileType UpdateFile in uploadedFileTypeModels carry server sync ids. Here
		/// they are copied onto both the snapshot-derived files and the matching local update
		/// files, paired by Uuid.
		/// </summary>
		private async Task DoProcessUploadUpdateFilesAsync(DataContext dc, System.Threading.CancellationToken ct)
		{

			var updateFileModels = uploadedFileTypeModels.Where(fileModel => fileModel.FileType == EntityUpdateUploadedFileModelType.UpdateFile).ToList();

			// Nothing is done when no update-file models were recorded or when the snapshot
			// carries no update files.
			if (updateFileModels.Count == 0 || Snapshot is not IHasActionWithUpdateFiles actionWithUpdateFiles)
			{
				return;
			}
			
			var allFilesForUpdate = await Snapshot.Updates.ToAllFilesForUpdateFromSnapshotAsync(dc, ct);
			
			foreach (var uploadedFile in allFilesForUpdate)
			{
				// Snapshot files with no recorded model for their Uuid keep their current ids.
				var uploadedFileModel = updateFileModels.FirstOrDefault(it => it.Uuid == uploadedFile.Uuid);

				if (uploadedFileModel == null)
				{
					continue;
				}
				
				uploadedFile.MetaData.SyncId = uploadedFileModel.SyncId;
				
				// Single throws if zero or several local update files share the Uuid, and
				// UpdateFiles! assumes the list is not null.
				var localUpdateFile = actionWithUpdateFiles.UpdateFiles!.Single(it => it.Uuid == uploadedFile.Uuid);
				// A recorded model with a null SyncId stops the loop with
				// InvalidOperationException, leaving the files that come after it unchanged.
				localUpdateFile.MetaData.Id = uploadedFile.MetaData.SyncId ?? throw new InvalidOperationException("newFile.MetaData.SyncId");

				Logger.LogInformation("Post-error processing of update file, syncId: {MetadataId}, name: {FileName}",
					localUpdateFile.MetaData.Id, localUpdateFile.FileName);
			}
		}

		/// <summary>
		/// Mirrors the update-file pass for custom-field files. For each one, a SyncId already
		/// stored locally for the same digest is preferred over the one in the recorded model.
		/// </summary>
		private async Task DoProcessUploadEavFilesAsync(DataContext dc, System.Threading.CancellationToken ct)
		{
			var eavFileModels = uploadedFileTypeModels.Where(fileModel => fileModel.FileType == EntityUpdateUploadedFileModelType.CustomFieldFile).ToList();
			
			if (eavFileModels.Count == 0 || Snapshot is not IHasActionWithEavValues actionWithEavValues)
			{
				return;
			}
			
			// The uploads are turned into an array because they are enumerated twice: once for
			// digests and once in the loop.
			var allEavFileUploads = (await Snapshot.Updates.ToNewEavFilesFromSnapshotAsync(dc, ct))
				.ToArray();
			var fileMetaDataByDigest = await LoadFileMetaDataByDigestAsync(
				dc,
				allEavFileUploads.Select(it => it.Value?.Digest),
				ct);
			
			foreach (var newFile in allEavFileUploads)
			{
				if (newFile.Value == null)
				{
					continue;
				}
				
				// A file is handled only when both a local EAV value and a recorded model exist
				// for its Uuid.
				var eavFileValue = actionWithEavValues.FileValues!.FirstOrDefault(it => it.Uuid == newFile.Uuid);
				var uploadedFileModel = eavFileModels.FirstOrDefault(it => it.Uuid == newFile.Uuid);

				if (eavFileValue == null || uploadedFileModel == null)
				{
					continue;
				}

				// A missing or empty digest is logged and reported through CrashHelper, and the
				// file is skipped without throwing.
				if (!TryValidateDigestForLookup(
					    newFile.Value.Digest,
					    "Post-error processing missing digest [UUID: " + newFile.Uuid + "]",
					    new Dictionary<string, string>
					    {
						    ["Uuid"] = newFile.Uuid,
						    ["Context"] = nameof(DoProcessUploadEavFilesAsync)
					    }))
				{
					continue;
				}

				// This branch writes the persisted SyncId and moves on without logging. Only the
				// fallback below logs.
				if (fileMetaDataByDigest.TryGetValue(newFile.Value.Digest, out var persistedFileMetaData)
				    && persistedFileMetaData.SyncId.HasValue)
				{
					eavFileValue.Value.Id = persistedFileMetaData.SyncId.Value;
					continue;
				}

				eavFileValue.Value.Id = uploadedFileModel.SyncId;

				Logger.LogInformation("Post-error processing of eav file, syncId: {MetadataId}, name: {FileName}",
					eavFileValue.Value.Id, eavFileValue.FileName);
			}
		}

		/// <summary>
		/// Null and empty digests are dropped, and duplicates are merged by byte content through
		/// the structural comparer. The dictionary uses the same comparer, so a lookup with a
		/// different array holding the same bytes still finds its entry.
		/// </summary>
		private static async Task<Dictionary<byte[], FileMetaData>> LoadFileMetaDataByDigestAsync(
			DbContext dc,
			IEnumerable<byte[]?> fileDigests,
			System.Threading.CancellationToken ct)
		{
			var normalizedDigests = fileDigests
				.Where(it => it is { Length: > 0 })
				.Distinct(StructuralEqualityComparer<byte[]>.Default)
				.ToArray()!;
			var filesByDigest = new Dictionary<byte[], FileMetaData>(StructuralEqualityComparer<byte[]>.Default);

			if (normalizedDigests.Length == 0)
			{
				return filesByDigest;
			}

			var fileMetaDataMatches = await dc.FindFileMetaDataByDigestsAsync(normalizedDigests, ct);

			foreach (var fileMetaData in fileMetaDataMatches)
			{
				// TryAdd keeps the first row returned for a digest, so later rows with the same
				// digest are ignored.
				filesByDigest.TryAdd(fileMetaData.Digest, fileMetaData);
			}

			return filesByDigest;
		}

		/// <summary>
		/// Returns true for any non-empty digest. For a null or empty one it logs warningMessage,
		/// reports the error with trackingProperties and returns false.
		/// </summary>
		private bool TryValidateDigestForLookup(
			byte[]? digest,
			string warningMessage,
			Dictionary<string, string> trackingProperties)
		{
			if (digest is { Length: > 0 })
			{
				return true;
			}

			Logger.LogWarning(warningMessage);
			CrashHelper.TrackError(
				new InvalidOperationException("File digest is missing"),
				trackingProperties,
				null,
				true);
			return false;
		}

		private readonly partial record struct RestorePropertyAccessor(EntityEntry Entry, PropertyEntry PropertyEntry)
		{
			/// <summary>
			/// CurrentValue reads and writes straight through to the change tracker's
			/// PropertyEntry, so a set changes the tracked entity's current value.
			/// </summary>
			public object? CurrentValue
			{
				get => PropertyEntry.CurrentValue;
				set => PropertyEntry.CurrentValue = value;
			}
		}

		/// <summary>
		/// The lookup runs once per closed generic type when it is initialized. If the named
		/// private static method is not found, the throw surfaces as a TypeInitializationException
		/// on first use of that type.
		/// </summary>
		private static readonly System.Reflection.MethodInfo FindLogicalReplacementEntityIdCoreMethod =
			typeof(EntityUpdateServerAction<TSnapshot>).GetMethod(
				nameof(FindLogicalReplacementEntityIdCoreAsync),
				System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
			?? throw new InvalidOperationException("Could not find FindLogicalReplacementEntityIdCoreAsync");
	}
}
