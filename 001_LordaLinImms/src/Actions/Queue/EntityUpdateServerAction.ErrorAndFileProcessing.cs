using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Queue;

public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot>
	where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
	/// <summary>
	/// Returns true as soon as one primary-key FK containing this property points at a principal
	/// that FindAsync cannot locate in the tracker or the database.
	/// </summary>
	private static async Task<bool> ReferencesMissingPrincipalAsync(DbContext dc, EntityEntry entry,
		IReadOnlyDictionary<IProperty, object?> restoreValues,
		IProperty property, object? value,
		CancellationToken ct)
	{
		// Only care about non-null FK values — null FKs are fine
		if (value == null)
		{
			return false;
		}

		foreach (var fk in property.GetContainingForeignKeys())
		{
			// Only FKs pointing at a primary key are checked, since FindAsync looks entities up by
			// primary key alone and cannot resolve alternate keys.
			if (!fk.PrincipalKey.IsPrimaryKey())
			{
				continue;
			}

			// Build read-only candidate values using restore overrides when available
			var candidateValues = BuildForeignKeyCandidateValues(entry, restoreValues, fk);

			// A composite FK with any null part does not reference a principal, so it cannot be
			// missing one.
			if (candidateValues.Any(it => it == null))
			{
				continue;
			}

			// Must use the entity type for THIS specific FK, not the root entry's type.
			if (await dc.FindAsync(fk.PrincipalEntityType.ClrType, candidateValues, ct) is null)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Values come back in the FK's property order, which is the order FindAsync expects for a
	/// composite key.
	/// </summary>
	private static object?[] BuildForeignKeyCandidateValues(EntityEntry entry,
		IReadOnlyDictionary<IProperty, object?> restoreValues,
		IForeignKey foreignKey)
	{
		// Use the restore value when present,
		// otherwise fall back to the current snapshot value
		return foreignKey.Properties.Select(fkProperty => restoreValues.TryGetValue(fkProperty, out var restored)
			? restored
			: entry.Property(fkProperty.Name).CurrentValue).ToArray();
	}

	private static bool IsConstraintViolation(Exception exception)
	{
		// Walks the whole InnerException chain, because EF Core wraps the SQLite error in a
		// DbUpdateException, so checking only the outer exception would miss it.
		for (var current = exception; current is not null; current = current.InnerException)
		{
			if (current is SqliteException
			    {
				    // SQLITE_CONSTRAINT is SQLite's primary result code for a constraint failure, which covers
				    // foreign key, unique, not-null and check violations alike.
				    SqliteErrorCode: SQLitePCL.raw.SQLITE_CONSTRAINT
			    })
			{
				return true;
			}
		}

		return false;
	}

	public override Task Log(DataContext dc, ImmsClient client, RequestLog log, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);
		ArgumentNullException.ThrowIfNull(client);

		// Without an action there is no body, so the log keeps its headers, method and path unset.
		if (Snapshot.Action == null)
		{
			return Task.CompletedTask;
		}

		using (var httpRequestMessage = GetHttpRequestForLogging(client))
		{
			if (httpRequestMessage != null)
			{
				var userAgentStr = client.HttpClient.DefaultRequestHeaders.UserAgent.ToString();
				if (!string.IsNullOrEmpty(userAgentStr))
				{
					log.Source = userAgentStr;
				}

				log.Method = httpRequestMessage.Method.ToString();
				log.Path = httpRequestMessage.RequestUri?.AbsolutePath;

				var sb = new System.Text.StringBuilder();

				if (client.HttpClient.DefaultRequestHeaders.Any())
				{
					sb.Append(client.HttpClient.DefaultRequestHeaders);
				}

				if (httpRequestMessage.Headers.Any())
				{
					sb.Append(httpRequestMessage.Headers);
				}

				var cookieHeader = httpRequestMessage.RequestUri is not null 
					? client.Cookies.GetCookieHeader(httpRequestMessage.RequestUri) 
					: null;
				if (!string.IsNullOrEmpty(cookieHeader))
				{
					sb.Append(cookieHeader);
				}

				// Default headers, request headers and the cookie header are joined into one
				// string; null when none exist.
				log.Headers = sb.Length > 0 ? sb.ToString() : null;
			}
		}

		// Indented output is for readability in the request log only; it is not what gets sent.
		var jsonOptions = JsonDtoSerializer.CreateDefaultSettings();
		jsonOptions.WriteIndented = true;
		log.Body = System.Text.Json.JsonSerializer.Serialize(Snapshot.Action, jsonOptions);

		return Task.CompletedTask;
	}

	public override async Task Error(DataContext dc, Exception e, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc);

		// Nothing to undo unless this run recorded uploaded file models; with none, the snapshot
		// is left untouched.
		if (Snapshot is not { } ||
		    Snapshot is not IHasActionWithUpdateFiles and not IHasActionWithEavValues ||
		    uploadedFileTypeModels is null or { Count: 0 })
		{
			return;
		}

		await DoProcessUploadUpdateFilesAsync(dc, ct);
		await DoProcessUploadEavFilesAsync(dc, ct);

		// Changes are saved before the snapshot commit, so the committed snapshot refers to rows
		// already in the database.
		await dc.SaveChangesAsync(ct);
		await Snapshot.Commit(ct);

		// Cleared after a successful commit so a repeated Error call does not process the same
		// uploads twice.
		uploadedFileTypeModels = null;
	}

	protected async Task ProcessSnapshotFilesBeforeSendingAsync(DataContext dc, CancellationToken ct)
	{
		if (Snapshot is not IHasActionWithUpdateFiles and not IHasActionWithEavValues)
		{
			return;
		}

		var hasActionWithUpdateFiles = Snapshot as IHasActionWithUpdateFiles;
		if (hasActionWithUpdateFiles?.UpdateFiles is { } &&
		    hasActionWithUpdateFiles.UpdateFiles.Any(it => it.MetaData is null or { Id: 0 }))
		{
			// A read-only collection cannot be rebuilt, so its entries are sent unchanged even if
			// some lack a server id.
			if (!hasActionWithUpdateFiles.UpdateFiles.IsReadOnly)
			{
				// Keyed by Uuid, so ToDictionary throws if two files from the snapshot share a
				// Uuid.
				var allFileValues = (await Snapshot.Updates.ToAllFilesForUpdateFromSnapshotAsync(dc, ct))
					.ToDictionary(it => it.Uuid,
						it => it);

				var filesNotRequiringNewFiles = hasActionWithUpdateFiles.UpdateFiles
					.Where(it => it.MetaData != null && it.MetaData.Id != 0)
					.ToHashSet();
				var filesRequiringNewFiles =
					hasActionWithUpdateFiles.UpdateFiles.Except(filesNotRequiringNewFiles).ToHashSet();
				// Rebuilding the list keeps only entries that already have a server id or can be
				// given one below, so unresolved entries leave the collection.
				hasActionWithUpdateFiles.UpdateFiles.Clear();

				foreach (var it in filesNotRequiringNewFiles)
				{
					hasActionWithUpdateFiles.UpdateFiles.Add(it);
				}

				foreach (var t in filesRequiringNewFiles)
				{
					if (allFileValues.TryGetValue(t.Uuid, out var it) && it.MetaData is not null
					    && it.MetaData.SyncId is not null and not 0)
					{
						// ReferenceOnly marks the entry as a pointer to a file the server already
						// holds, reusing the local SyncId rather than uploading again.
						t.MetaData = new FileMetaData_DTO()
						{
							Id = it.MetaData.SyncId.GetValueOrDefault(),
							ReferenceOnly = true,
						};

						hasActionWithUpdateFiles.UpdateFiles.Add(t);
					}
				}

				// Whatever is left after this has neither a server id nor a synced local file, and
				// is only logged and reported, not dropped from being sent.
				filesRequiringNewFiles.ExceptWith(hasActionWithUpdateFiles.UpdateFiles);

				if (filesRequiringNewFiles.Any())
				{
					Logger.LogWarning("{Message}, Files: {Files}", AppResources.OneOrMoreUpdateFilesMissingServerId,
						string.Join(", ",
							filesRequiringNewFiles.Select(updateFileDto =>
								updateFileDto.GetDebugStringRepresentation())));

					CrashHelper.TrackError(new UploadFileIdEmptyException(AppResources.OneOrMoreUpdateFilesMissingServerId,
							AppResources.UpdateFiles),
						filesRequiringNewFiles.ToDictionary(it => it.Uuid,
							it => it.FileName));
				}
			}
		}

		var hasActionWithEavValues = Snapshot as IHasActionWithEavValues;
		if (hasActionWithEavValues?.FileValues is null || !hasActionWithEavValues.FileValues.Any(it => it.Value is null or { Id: 0 }))
		{
			return;
		}

		var allExistingFileValues = (await Snapshot.Updates.ToNewEavFilesFromSnapshotAsync(dc, ct))
			.ToDictionary(it => it.Uuid,
				it => it);

		var filesNotRequiringNewFilesFileValues = hasActionWithEavValues.FileValues
			.Where(it => it.Value is not null && it.Value.Id != 0)
			.ToHashSet();
		var filesRequiringNewFilesFileValues =
			hasActionWithEavValues.FileValues.Except(filesNotRequiringNewFilesFileValues).ToHashSet();

		foreach (var t in filesRequiringNewFilesFileValues)
		{
			if (allExistingFileValues.TryGetValue(t.Uuid, out var it) && it.Value is not null
			    && it.Value.SyncId is not null and not 0)
			{
				t.Value = new FileMetaData_DTO()
				{
					Id = it.Value.SyncId.GetValueOrDefault(),
					ReferenceOnly = true,
				};

				// Resolved entries join the kept set, so the ExceptWith below leaves only the ones
				// that still lack a server id.
				filesNotRequiringNewFilesFileValues.Add(t);
			}
		}

		// Unlike the update-file branch, this replaces the values through the snapshot, so
		// unresolved custom-field files are removed from the action.
		hasActionWithEavValues.UpdateFileValues(filesNotRequiringNewFilesFileValues);

		filesRequiringNewFilesFileValues.ExceptWith(filesNotRequiringNewFilesFileValues);

		if (filesRequiringNewFilesFileValues.Any())
		{
			Logger.LogWarning("{Message}, Files: {Files}", AppResources.OneOrMoreCustomFieldFilesMissingServerId,
				string.Join(", ",
					filesRequiringNewFilesFileValues.Select(it =>
						$"Id: {it?.Id}, FileName: {it?.FileName}, UUID: {it?.Uuid}, Digest: {Convert.ToHexString(it?.Value?.Digest ?? [])}")));

			CrashHelper.TrackError(new UploadFileIdEmptyException(AppResources.OneOrMoreCustomFieldFilesMissingServerId,
					AppResources.CustomFieldFiles),
				filesRequiringNewFilesFileValues.ToDictionary(it => it.Uuid,
					it => it.FileName));
		}
	}

#if EAV_UPLOAD_COPY // one-of-several copy: EntityUpdateServerAction.UploadEavAndUpdateFiles.cs holds the UploadEavFilesAsync built on EntityUpdateServerAction.FileUpload.cs's UploadEavFileDtoFileAsync
	protected async Task UploadEavFilesAsync<TEavFileDto>(DataContext dc, ImmsClient client,
		IList<TEavFileDto> eavFileDtos, bool isNativeForm, CancellationToken ct)
		where TEavFileDto : EavFile_DTO
	{
		// A set, so identical DTO and file pairs queue only one upload.
		var eavFileUploadLogic =
			new HashSet<EavFileUploadLogic<TEavFileDto, EavFileMetaData>>();
		{
			foreach (var it in eavFileDtos)
			{
				// Several local rows can share a digest; ordering by Id picks the oldest each
				// time.
				var eavFile = await dc.FindEavFileByDigest(it.Digest)
					.OrderBy(it => it.Id)
					.FirstOrDefaultAsync(ct);

				if (eavFile is null)
				{
					Logger.LogInformation(
						"{FileType} file is missing for File DTO: [ID: {Id}, Name: {Name}, Digest: {Digest}]",
						nameof(EavFile),
						it.Id,
						it.FileName ?? string.Empty,
						Convert.ToHexString(it.Digest));

					CrashHelper.TrackError(new InvalidOperationException(
						$"{nameof(EavFile)} file is missing in local storage"));
					continue;
				}

				if (!FileManager.Exists(FileManagerType.File, eavFile.Digest))
				{
					Logger.LogWarning("File: {OriginalName} does not exist in local storage", eavFile.OriginalName);
					continue;
				}

				eavFileUploadLogic.Add(new EavFileUploadLogic<TEavFileDto, EavFileMetaData>(it, eavFile));

				// A DTO with its own Value also uploads that file; if it is missing locally, only
				// that extra upload is skipped, and the main file stays queued.
				if (it.Value != null)
				{
					var localFile = await dc.FindEavFileByDigest(it.Value.Digest)
						.OrderBy(it => it.Id)
						.FirstOrDefaultAsync(ct);
					if (localFile is null)
					{
						Logger.LogInformation(
							"{FileType} file is missing for File DTO: [ID: {Id}, Name: {Name}, Digest: {Digest}] " +
							"Cannot upload blueprint file as it is missing from local storage",
							nameof(EavFile),
							it.Id,
							it.FileName ?? string.Empty,
							Convert.ToHexString(it.Digest));

						CrashHelper.TrackError(new InvalidOperationException(
							$"{nameof(EavFile)} file is missing in local storage"));
						continue;
					}

					eavFileUploadLogic.Add(new EavFileUploadLogic<TEavFileDto, EavFileMetaData>(it, localFile));
				}
			}
		}

		// Uploads run after every lookup has finished, and the first failure throws, so DTOs after
		// it keep their old Id.
		foreach (var fileTupleIt in eavFileUploadLogic)
		{
			var newFile = await UploadFileAsync(dc, client, fileTupleIt.Model, ct);
			if (newFile == null || newFile.SyncId == null)
			{
				Logger.LogInformation(
					"File upload failed for File DTO: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}]",
					fileTupleIt.Model.Id,
					fileTupleIt.Model.SyncId ?? 0,
					fileTupleIt.Model.OriginalName ?? string.Empty,
					Convert.ToHexString(fileTupleIt.Model.Digest));

				CrashHelper.TrackError(new InvalidOperationException("File upload failed"),
					fileTupleIt.Model.GetErrorTrackingProperties());
				throw new UploadFileFailedException($"Uploading {nameof(EavFile)} file failed with SyncID missing",
					true);
			}

			// The DTO is given the server id so the action refers to the uploaded file.
			fileTupleIt.Dto.Id = (long)newFile.SyncId;
		}
	}
#endif

	protected async Task UploadFormDataFileAsync(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		if (Snapshot is not IHasActionWithWorkFormDataFile snapshot || snapshot.WorkFormDataFile is null)
		{
			Logger.LogWarning("WorkFormDataFile object is missing");
			CrashHelper.TrackError(new InvalidOperationException("WorkFormDataFile object is missing"));
			return;
		}

		var digest = snapshot.WorkFormDataFile.Digest;
		var context = $"WorkFormDataFile digest is missing [ID: {snapshot.WorkFormDataFile.Id}, Name: {snapshot.WorkFormDataFile.OriginalName}]";
		var additionalData = new Dictionary<string, string>
		{
			["FileMetaDataId"] = snapshot.WorkFormDataFile.Id.ToString(),
			["Context"] = "UploadFormDataFileAsync"
		};

		if (!TryValidateDigestForLookup(digest, context, additionalData))
			return;

		var file = await dc.FindFileMetaDataByDigest(digest)
			.OrderBy(it => it.Id)
			.FirstOrDefaultAsync(ct);

		if (file == null)
		{
			Logger.LogInformation("WorkFormDataFile file is missing for File DTO: [ID: {Id}, Name: {Name}, Digest: {Digest}]",
				snapshot.WorkFormDataFile.Id, 
				snapshot.WorkFormDataFile.OriginalName ?? string.Empty, 
				Convert.ToHexString(snapshot.WorkFormDataFile.Digest));
			CrashHelper.TrackError(new InvalidOperationException("WorkFormDataFile file is missing in local storage"));
			return;
		}

		if (!FileManager.Exists(FileManagerType.File, file.Digest))
		{
			Logger.LogWarning("File: {OriginalName} does not exist in local storage", file.OriginalName);
			// A missing local file is reported only when it was never synced; one that already has
			// a SyncId is left out of the report.
			if (file.SyncId is null or 0)
			{
				CrashHelper.TrackError(new FileNotFoundException(), file.GetErrorTrackingProperties());
			}
			return;
		}

		var newFile = await UploadFileAsync(dc, client, file, ct);
		if (newFile == null || newFile.SyncId == null)
		{
			Logger.LogInformation(
				"File upload failed for Form Data File: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}]",
				file.Id,
				file.SyncId ?? 0,
				file.OriginalName ?? string.Empty,
				Convert.ToHexString(file.Digest));

			CrashHelper.TrackError(new InvalidOperationException("File upload failed for Form Data File"),
				file.GetErrorTrackingProperties());
			throw new UploadFileFailedException("Uploading form data file failed with SyncID missing", true);
		}

		// The null check above already guarantees SyncId, so this throw only guards against that
		// check changing.
		snapshot.WorkFormDataFile.Id = newFile.SyncId ?? throw new InvalidOperationException(nameof(newFile.SyncId));
	}

	protected virtual ValueTask<EntityUpdate?> LoadEntityUpdateAsync(DataContext dc, CancellationToken ct)
	{
		// Single() throws unless the snapshot holds exactly one insert of an EntityUpdate subtype.
		var entityUpdateId = Snapshot.Updates
			.Where(it => it.UpdateType == EntityUpdateType.Add &&
			             it.EntityType.IsSubclassOf(typeof(EntityUpdate)))
			.Select(it => it.EntityId)
			.Single();

		return dc.Set<EntityUpdate>().FindAsync(new object[] { entityUpdateId }, ct);
	}

	protected ValueTask<TaskSet?> LoadTaskSetAsync(DbContext dc, CancellationToken ct)
	{
		// This matches TaskSet exactly rather than subclasses, and Single() still requires exactly
		// one such insert.
		var entityUpdateId = Snapshot.Updates
			.Where(it => it is { UpdateType: EntityUpdateType.Add, EntityType: var entityType } &&
			             entityType == typeof(TaskSet))
			.Select(it => it.EntityId)
			.Single();

		return dc.Set<TaskSet>().FindAsync(new object[] { entityUpdateId }, ct);
	}

	protected async Task ProcessUploadFilesAsync(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		if (Snapshot is not IHasActionWithUpdateFiles hasActionWithUpdateFiles)
		{
			return;
		}

		if (hasActionWithUpdateFiles.UpdateFiles is { Count: not 0 })
		{
			await UploadUpdateFilesAsync(dc, client, hasActionWithUpdateFiles.UpdateFiles, ct);
		}
	}

	protected async Task ProcessCustomFieldsAsync(DataContext dc, ImmsClient client, CancellationToken ct)
	{
		if (Snapshot is not IHasActionWithEavValues hasActionWithEavValues)
		{
			return;
		}

		if (hasActionWithEavValues.FileValues is { Count: not 0 })
		{
			await UploadEavFilesAsync(dc, client, hasActionWithEavValues.FileValues, false, ct);
		}

#if BLUEPRINT_UPLOAD_COPY // other version: IHasActionWithEavValues and the DTOs that implement it carry no BluePrintValues here
		if (hasActionWithEavValues.BluePrintValues is { Count: not 0 })
		{
			await UploadEavFilesAsync(dc, client, hasActionWithEavValues.BluePrintValues, true, ct);
		}
#endif
	}
}
