/*
 * Writes server-assigned ids into queued update snapshots and uploads stored files before entity
 * updates. RefreshCustomFieldValuesAsync resolves server sync ids for EAV values whose Id is still
 * 0 and records each uuid-to-id pair in the shared customFieldSyncIds map. UpdateDependent reads
 * that map to patch the values of later dependent actions that refer to the same uuids, then
 * commits them, so it does nothing until the map has been filled. UploadFileAsync streams a stored
 * file to the server with retries, checks the reply, and merges the server metadata into a
 * FileMetaData row, which may be an older row with the same digest.
 */
using System.Data.Common;
using System.Net;
using System.Net.Http.Headers;

using LordaLin.Imms.Actions.Helpers;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Queue;

public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot>
	where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
	/// <summary>
	/// Passes ids learned by this action on to dependent snapshots, so their values carry server
	/// ids in place of the uuids that were only known locally.
	/// </summary>
	public override async Task UpdateDependent(IEnumerable<IServerUpdateAction> dependentActions, CancellationToken ct = default)
	{
		// With no ids learned there is nothing to patch, so no dependent snapshot is touched or
		// committed.
		if (customFieldSyncIds == null || customFieldSyncIds.Count == 0)
		{
			return;
		}

		var customFieldUuids = customFieldSyncIds.Keys.ToHashSet();
		foreach (var dependentAction in dependentActions)
		{
			if (dependentAction.Snapshot is not IHasActionWithEavValues values)
			{
				continue;
			}

			// Collects the uuids of every value kind, deleted ones included, because a dependent
			// action may point at a newly created value even when it deletes it.
			var valuesUUIDs = (values.ChoiceValues?.Select(it => it.Uuid) ?? [])
				.Union(values.DatetimeValues?.Select(it => it.Uuid) ?? [])
				.Union(values.DoubleValues?.Select(it => it.Uuid) ?? [])
				.Union(values.LongValues?.Select(it => it.Uuid) ?? [])
				.Union(values.StringValues?.Select(it => it.Uuid) ?? [])
				.Union(values.FileValues?.Select(it => it.Uuid) ?? [])

				.Union(values.DeletedValues?.Select(it => it.Uuid) ?? [])
				.Union(values.DeletedFileValues?.Select(it => it.Uuid) ?? []);
			// Snapshots with no overlap are skipped, so they are not committed needlessly.
			if (!valuesUUIDs.Intersect(customFieldUuids).Any())
			{
				continue;
			}

			// Only snapshots that also implement the bindings interface can be committed, so any
			// other snapshot is left unchanged.
			if (values is not IServerUpdateSnapshotBindings bindings)
			{
				continue;
			}

			// Replaces the Id only when the uuid was learned; otherwise it keeps its current Id.
			// For example, with a map of {"a": 42}, a value with uuid "a" and Id 0 gets 42, while
			// a value with uuid "b" keeps its Id.
			values.ChoiceValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.DatetimeValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.DoubleValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.LongValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.StringValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.FileValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);

			values.DeletedValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);
			values.DeletedFileValues?.ForAll(it => it.Id = customFieldSyncIds.TryGetValue(it.Uuid, out var id) ? id : it.Id);

			// Each matching snapshot is committed on its own, once all of its value lists have
			// been patched.
			await bindings.Commit(ct);
		}
	}

	/// <summary>
	/// Fills in Ids for new custom field values after getSyncIds has looked them up in the database
	/// by uuid.
	/// </summary>
	private async Task RefreshCustomFieldValuesAsync<TEavValueDto>(DbContext dc, IEnumerable<TEavValueDto> values, Func<DbContext, IEnumerable<string>, CancellationToken, Task<Dictionary<string, long>>> getSyncIds, CancellationToken ct)
		where TEavValueDto : EavValue_DTO
	{
		// An Id of 0 marks a value that has no server id yet; values that already have an Id are
		// left alone.
		var todo = values.Where(it => it.Id == 0).ToArray();
		if (todo.Length == 0)
		{
			return;
		}

		var uuids = todo.Select(it => it.Uuid);
		var syncIds = await getSyncIds(dc, uuids, ct);
		// If none are found, the map stays null or unchanged, and UpdateDependent has nothing new
		// to propagate.
		if (!syncIds.Any())
		{
			return;
		}

		foreach (var it in todo)
		{
			if (syncIds.TryGetValue(it.Uuid, out var id))
			{
				// The map is created on the first match and shared with UpdateDependent.
				customFieldSyncIds ??= [];
				customFieldSyncIds[it.Uuid] = id;

				it.Id = id;
				// Once the Id is set, the uuid is cleared, so the value is identified by its Id
				// alone; a later call skips it because its Id is no longer 0.
				it.Uuid = null!;
			}
		}
	}

	/// <summary>
	/// Returns the row that now holds the server metadata, which is either fmd or an earlier row
	/// with the same digest; in the second case fmd is marked for removal.
	/// </summary>
	private async Task<FileMetaData> UploadFileAsync(DataContext dc, ImmsClient client, FileMetaData fmd, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(fmd);

		// The size is checked before any network work, so a file that is too large fails without
		// any upload attempt.
		ThrowIfUnsupportedFileSize(fmd.OriginalName, fmd.Size);

		Logger.LogInformation("Uploading file FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}]", fmd.Id, fmd.SyncId ?? 0, fmd.OriginalName ?? String.Empty, Convert.ToHexString(fmd.Digest));
		// The retry helper may run this lambda several times, so each attempt opens its own file
		// stream and form content.
		var r = await HttpRetryHelper.Default.IncrementalBackoffAsync(async () =>
		{
			if (!networkStatusMonitor.IsServerConnectionReady())
			{
				// A connection that is not ready is reported as recoverable, so the upload can be
				// tried again later.
				throw new UploadFileFailedException("Server connection is not ready for file upload", true);
			}

			using (var stream = FileManager.GetFileStream(FileManagerType.File, fmd.Digest))
			{
				var name = GetMultipartFileName(fmd.OriginalName);
				using (var content = CreateUploadMultipartFormDataContent())
				{
					HttpContent c;
					if (BranchBehaviors.IsSynchronousStreamContentEnabled)
					{
						c = new SynchronousStreamContent(stream);
					}
					else
					{
						c = new StreamContent(stream);
					}
					c.Headers.ContentType = MediaTypeHeaderValue.Parse(fmd.ContentType);
					content.Add(c, "file", name);
					return await client.FileUpload.Upload(content, ct);
				}
			}
		}, ct);

		if (r == null)
		{
			Logger.LogInformation("Uploading file FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}] failed with no results", fmd.Id, fmd.SyncId ?? 0, fmd.OriginalName ?? String.Empty, Convert.ToHexString(fmd.Digest));
			throw new UploadFileFailedException("Uploading file failed with no results", isRecoverable: true);
		}
		if (r.StatusCode != HttpStatusCode.OK)
		{
			Logger.LogInformation("Uploading file FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}] failed with status code {StatusCode}", fmd.Id, fmd.SyncId ?? 0, fmd.OriginalName ?? String.Empty, Convert.ToHexString(fmd.Digest), r.StatusCode);
			// Whether the failure counts as recoverable depends on the status code.
			throw new UploadFileFailedException("Uploading file failed with status code " + r.StatusCode.ToString(), isRecoverable: HttpRetryHelper.IsRecoverable(r.StatusCode));
		}
		if (r.Content?.Data == null || !r.Content.Data.Any())
		{
			Logger.LogWarning("Uploading file FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}] failed - empty response data", fmd.Id, fmd.SyncId ?? 0, fmd.OriginalName ?? String.Empty, Convert.ToHexString(fmd.Digest));
			throw new UploadFileFailedException("Uploading file failed - empty response data from server", isRecoverable: true);
		}

		// Single requires exactly one item in the returned data.
		var dto = r.Content.Data.Single();
		if (dto.Id <= 0)
		{
			Logger.LogWarning("Uploading file FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}] failed - server returned invalid ID: {ServerId}", fmd.Id, fmd.SyncId ?? 0, fmd.OriginalName ?? String.Empty, Convert.ToHexString(fmd.Digest), dto.Id);
			throw new UploadFileFailedException($"Uploading file failed - server returned invalid ID: {dto.Id}", isRecoverable: true);
		}

		var newFmd = fmd;
		// When the digest is valid, the row with the lowest Id that has the same digest is reused,
		// so duplicate rows for one file collapse onto a single row; otherwise fmd is used.
		if (TryValidateDigestForLookup(dto.Digest, $"Server returned uploaded file without digest [ServerID: {dto.Id}]", new Dictionary<string, string> { { "ServerId", dto.Id.ToString() }, { "Context", "UploadFileAsync" } }))
		{
			newFmd = await dc.FindFileMetaDataByDigest(dto.Digest)
				.OrderBy(it => it.Id)
				.FirstOrDefaultAsync(ct) ?? fmd;
		}

		newFmd.ContentType = dto.ContentType;
		newFmd.Digest = dto.Digest;
		newFmd.LastModified = dto.LastModified;
		newFmd.OriginalName = dto.OriginalName;
		newFmd.Size = dto.Size;
		newFmd.ThumbnailGenerationFailed = dto.ThumbnailGenerationFailed;
		newFmd.ThumbnailSupported = dto.ThumbnailSupported;
		// The user is matched by server id, and is null when the reply has no user or no local
		// user matches.
		newFmd.User = dto.User is null ? null : await dc.Set<User>().FirstOrDefaultAsync(it => it.SyncId == dto.User.Id, ct);
		newFmd.SyncId = dto.Id;
		newFmd.SyncStatus = DataSyncStatus.Synchronized;

		if (!newFmd.SyncId.HasValue || newFmd.SyncId <= 0)
		{
			Logger.LogError("File upload completed but SyncId was not properly set: [LocalID: {Id}, ServerID: {ServerId}, Name: {Name}, Digest: {Digest}]", newFmd.Id, dto.Id, newFmd.OriginalName ?? String.Empty, Convert.ToHexString(newFmd.Digest));
			throw new UploadFileFailedException($"File upload completed but SyncId was not properly set. Server ID: {dto.Id}", isRecoverable: true);
		}

		// When the data was merged into another row, the original fmd is removed from the context.
		if (newFmd.Id != fmd.Id)
		{
			dc.Remove(fmd);
		}

		Logger.LogInformation("File uploaded FileMetaData: [ID: {Id}, SyncID: {SyncId}, Name: {Name}, Digest: {Digest}]", newFmd.Id, newFmd.SyncId ?? 0, newFmd.OriginalName ?? String.Empty, Convert.ToHexString(newFmd.Digest));
		return newFmd;
	}
}
