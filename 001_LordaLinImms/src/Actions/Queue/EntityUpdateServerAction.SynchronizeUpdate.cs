/*
 * These methods run after the server has answered an update. They copy the ids the server assigned
 * back onto local entities and mark most of them as synchronized, matching DTOs to entities by
 * UUID or, for file metadata, by digest. Every entity they change is loaded through dc, and none
 * of the methods saves changes. The two Refresh methods work the other way: before deletions are
 * sent, they fill in the server id for deletion DTOs whose Id is 0 and drop the DTOs the server
 * never had. The virtual Get…SyncIdsAsync methods return empty maps unless a subclass overrides
 * them.
 */
namespace LordaLin.Imms.Actions.Queue;

// Update record base types
public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    /// <summary>
    /// Only UpdateFile entities behind unsynchronized UpdateFile records in Snapshot.Updates are
    /// considered. A DTO whose UUID matches none of them is ignored.
    /// </summary>
    protected async Task SynchronizeUpdateFilesAsync(
        DataContext dc,
        IEnumerable<UpdateFile_DTO> updateFileDtos,
        CancellationToken ct)
    {
        Dictionary<string, UpdateFile> updateFiles =
            await LoadUnsynchronizedEntitiesByUuidAsync<UpdateFile>(
            dc,
            Snapshot.Updates.Unsynchronized<UpdateFile>(),
            it => it.Uuid,
            ct
        );

        // With no pending files, it returns before the file metadata query runs.
        if (!updateFiles.Any()) return;

        // The keys are byte[], so a lookup only matches if LoadFileMetaDataByDigestAsync builds
        // the dictionary with a comparer that compares array contents, because arrays are
        // otherwise equal only by reference.
        Dictionary<byte[], FileMetaData> fileMetaDataByDigest =
            await LoadFileMetaDataByDigestAsync(dc, updateFileDtos.Select(it => it.MetaData?.Digest), ct);

        foreach (UpdateFile_DTO updateFileDto in updateFileDtos)
        {
            if (updateFiles.TryGetValue(updateFileDto.Uuid, out UpdateFile? updateFile))
            {
                updateFile.SyncId = updateFileDto.Id;
                updateFile.SyncStatus = DataSyncStatus.Synchronized;

                // The metadata id is copied only when TryValidateDigestForLookup returns true for
                // the digest and a local FileMetaData with that digest exists. The UUID and
                // context entries go to that call along with the message.
                if (TryValidateDigestForLookup(
                    updateFileDto.MetaData.Digest,
                    $"Server returned update file with missing digest [UUID: {updateFileDto.Uuid}]",
                    new Dictionary<string, string>
                    {
                        ["Uuid"] = updateFileDto.Uuid,
                        ["Context"] = nameof(ProcessSnapshotFilesBeforeSendingAsync)
                    }) &&
                    fileMetaDataByDigest.TryGetValue(updateFileDto.MetaData.Digest, out FileMetaData? fileMetaData))
                {
                    // Only SyncId is set here. The metadata's SyncStatus is left as it was.
                    fileMetaData.SyncId = updateFileDto.MetaData.Id;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the DTO is null or when the snapshot has no unsynchronized
    /// StateUpdateRecord marked Add.
    /// </summary>
    protected async Task SynchronizeStateUpdateAsync(
        DataContext dc,
        StateUpdateRecord_DTO? stateUpdateRecordDto,
        CancellationToken ct)
    {
        // SingleOrDefault throws if the snapshot holds more than one unsynchronized Add record of
        // this type.
        EntityUpdateRecord? stateUpdateRecord =
            Snapshot.Updates.Unsynchronized<StateUpdateRecord>().SingleOrDefault(it => it.UpdateType == EntityUpdateType.Add);

        if (stateUpdateRecord != null && stateUpdateRecordDto != null)
        {
            // The record holds only a reference, so the entity is loaded from dc before its sync
            // fields are set.
            StateUpdateRecord? stateUpdate = await stateUpdateRecord.FindEntityAsync<StateUpdateRecord>(dc, ct);

            if (stateUpdate != null)
            {
                stateUpdate.SyncId = stateUpdateRecordDto.Id;
                stateUpdate.SyncStatus = DataSyncStatus.Synchronized;
            }
        }
    }

    /// <summary>
    /// Records whose entity cannot be found, or is not a TEntity, are skipped. Add throws if two
    /// entities share a UUID.
    /// </summary>
    private static async Task<Dictionary<string, TEntity>> LoadUnsynchronizedEntitiesByUuidAsync<TEntity>(
        DataContext dc,
        IEnumerable<EntityUpdateRecord> records,
        Func<TEntity, string> uuidSelector,
        CancellationToken ct)
        where TEntity : class
    {
        Dictionary<string, TEntity> entitiesByUuid = [];

        foreach (EntityUpdateRecord record in records)
        {
            if (await record.FindEntityAsync(dc, ct) is TEntity entity)
            {
                entitiesByUuid.Add(uuidSelector(entity), entity);
            }
        }

        return entitiesByUuid;
    }

    /// <summary>
    /// Unlike SynchronizeUpdateFilesAsync, this matches every returned metadata DTO against local
    /// metadata by digest. It does not depend on pending UpdateFile records, and it sets only
    /// SyncId.
    /// </summary>
    protected async Task SynchronizeFileMetadataAsync(DataContext dc, ICollection<UpdateFile_DTO>? updateFileDtos, CancellationToken ct)
    {
        if (updateFileDtos == null) return;

        FileMetaData_DTO[] files = updateFileDtos.Select(it => it.MetaData).ToArray();

        Dictionary<byte[], FileMetaData> metaDataByDigest = await LoadFileMetaDataByDigestAsync(
            dc,
            files.Select(it => it?.Digest),
            ct);

        foreach (FileMetaData_DTO file in files)
        {
            if (TryValidateDigestForLookup(
                file.Digest,
                $"Server returned file metadata with missing digest [ID: {file.Id}]",
                new Dictionary<string, string>
                {
                    ["FileMetaDataId"] = file.Id.ToString(),
                    ["Context"] = nameof(ProcessSnapshotFilesBeforeSendingAsync)
                }) &&
                metaDataByDigest.TryGetValue(file.Digest, out FileMetaData? fileMetaData))
            {
                fileMetaData.SyncId = file.Id;
            }
        }
    }

    /// <summary>
    /// Loads the material and miscellaneous usages of this update by update.Id and pairs each one
    /// with the DTO that has the same UUID. Usages without a DTO stay unchanged, and DTOs without a
    /// local usage are ignored.
    /// </summary>
    protected async Task SynchronizeResourceUsageAsync(DataContext dc, ImmsEntityUpdate_DTO updateDto, ImmsEntityUpdate update, CancellationToken ct)
    {
        ICollection<MaterialUsage_DTO> materialUsageDtos =
            updateDto.MaterialUsages;

        foreach (MaterialUsage materialUsage in
            await dc.Set<MaterialUsage>().Where(it => it.Update.Id == update.Id).ToListAsync(ct))
        {
            MaterialUsage_DTO? materialUsageDto =
                materialUsageDtos.FirstOrDefault(it => it.Uuid == materialUsage.Uuid);

            if (materialUsageDto != null)
            {
                materialUsage.SyncId = materialUsageDto.Id;
                materialUsage.SyncStatus = DataSyncStatus.Synchronized;
            }
        }

        ICollection<MiscellaneousUsage_DTO> miscellaneousUsageDtos =
            updateDto.MiscellaneousUsages;

        foreach (MiscellaneousUsage miscellaneousUsage in
            await dc.Set<MiscellaneousUsage>().Where(it => it.Update.Id == update.Id).ToListAsync(ct))
        {
            MiscellaneousUsage_DTO? miscellaneousUsageDto =
                miscellaneousUsageDtos.FirstOrDefault(it => it.Uuid == miscellaneousUsage.Uuid);

            if (miscellaneousUsageDto != null)
            {
                miscellaneousUsage.SyncId = miscellaneousUsageDto.Id;
                miscellaneousUsage.SyncStatus = DataSyncStatus.Synchronized;
            }
        }
    }

    /// <summary>
    /// BillableLabor is included so that the nested labor entry is loaded and can be synchronized
    /// together with its activity.
    /// </summary>
    protected async Task SynchronizeActivitiesAsync(DataContext dc, ImmsEntityUpdate_DTO updateDto, ImmsEntityUpdate update, CancellationToken ct)
    {
        ICollection<Activity_DTO> activityDtos =
            updateDto.Activities;

        foreach (Activity activity in
            await dc.Set<Activity>()
            .Include(it => it.BillableLabor)
            .Where(it => it.Update.Id == update.Id)
            .ToListAsync(ct))
        {
            Activity_DTO? activityDto =
                activityDtos.FirstOrDefault(it => it.Uuid == activity.Uuid);

            if (activityDto != null)
            {
                activity.SyncId = activityDto.Id;
                activity.SyncStatus = DataSyncStatus.Synchronized;
                activity.Uuid = activityDto.Uuid;

                // The labor is synchronized only when both the server DTO and the local activity
                // have one.
                if (activityDto.BillableLabor != null && activity.BillableLabor != null)
                {
                    activity.BillableLabor.SyncId = activityDto.BillableLabor.Id;
                    activity.BillableLabor.SyncStatus = DataSyncStatus.Synchronized;
                    activity.BillableLabor.Uuid = activityDto.BillableLabor.Uuid;
                }
            }
        }
    }

    /// <summary>
    /// Gives each deletion DTO with Id 0 the server id of the locally removed file that has the
    /// same UUID. A DTO whose file has no SyncId, or cannot be found, is removed from the
    /// collection.
    /// </summary>
    protected async Task RefreshDeletedFilesAsync<TEavFileDto>(
        DbContext dc,
        ICollection<TEavFileDto> deletedFiles,
        CancellationToken ct)
        where TEavFileDto : EavFile_DTO
    {
        // The pending DTOs are copied into an array first, so that removing from deletedFiles
        // inside the loop below does not disturb the enumeration.
        TEavFileDto[] todo = [.. deletedFiles.Where(it => it.Id == 0)];
        if (todo.Length == 0) return;

        // IsSubclassOf excludes EavFile itself, so only Remove records whose type derives from
        // EavFile count.
        HashSet<long> fileIds =
            Snapshot.Updates.Where(it => it.UpdateType == EntityUpdateType.Remove &&
                it.EntityType.IsSubclassOf(typeof(LordaLin.Imms.Data.Entities.EavFile))).Select(it => it.EntityId).ToHashSet();

        // The SyncId filter means files that never reached the server are not found, and their
        // DTOs are dropped. AsNoTracking fits here because the entities are only read.
        LordaLin.Imms.Data.Entities.EavFile[] files = await (dc.Set<LordaLin.Imms.Data.Entities.EavFile>()
            .Where(it => fileIds.Contains(it.Id) && it.SyncId != null).AsNoTracking().ToArrayAsync(ct));

        ILookup<string, LordaLin.Imms.Data.Entities.EavFile> eavFilesByUuid =
            files.ToLookup(it => it.Uuid);

        foreach (TEavFileDto deletedFile in todo)
        {
            // SingleOrDefault throws if two removed files share a UUID.
            LordaLin.Imms.Data.Entities.EavFile? file = eavFilesByUuid[deletedFile.Uuid].SingleOrDefault();

            if (file != null)
            {
                // The query already excluded files with a null SyncId, so the throw would only
                // fire if that filter changed.
                deletedFile.Id = file.SyncId ?? throw new InvalidOperationException("file.SyncId");
            }
            else
            {
                deletedFiles.Remove(deletedFile);
            }
        }
    }

    /// <summary>
    /// Same approach as RefreshDeletedFilesAsync, for EAV values. The removed ids are grouped by
    /// entity type because each value type is queried from its own set through dc.Query(type).
    /// </summary>
    protected async Task RefreshDeletedValuesAsync(
        DbContext dc,
        ICollection<EavValue_DTO> deletedValues,
        CancellationToken ct)
    {
        EavValue_DTO[] todo = [.. deletedValues.Where(it => it.Id == 0)];
        if (todo.Length == 0) return;

        Dictionary<Type, HashSet<long>> removedByType = Snapshot.Updates
            .Where(it => it.UpdateType == EntityUpdateType.Remove && typeof(IEavValue).IsAssignableFrom(it.EntityType))
            .GroupToLists(it => it.EntityType, it => it.EntityId)
            .ToDictionary(it => it.Key, it => it.Value.ToHashSet());

        Dictionary<string, long> syncIdByUuid = [];

        foreach ((Type type, HashSet<long> ids) in removedByType)
        {
            foreach (IEavValue value in await dc.Query(type)
                .Where(it => ids.Contains(it.Id) && it.SyncId != null).Cast<IEavValue>().AsNoTracking().ToArrayAsync(ct))
            {
                // The indexer overwrites, so if two types share a UUID the last one read wins. For
                // example, a removed value with UUID "a" and SyncId 42 sets a pending DTO "a" to
                // Id 42, while a DTO "b" with no match is removed.
                syncIdByUuid[value.Uuid] = value.SyncId ?? throw new InvalidOperationException();
            }
        }

        foreach (EavValue_DTO deletedValue in todo)
        {
            if (syncIdByUuid.TryGetValue(deletedValue.Uuid, out long syncId))
            {
                deletedValue.Id = syncId;
            }
            else
            {
                deletedValues.Remove(deletedValue);
            }
        }
    }

    /// <summary>
    /// Rows without a SyncId are filtered out, so SyncId!.Value is never null here.
    /// ToDictionaryAsync throws if two rows share a UUID.
    /// </summary>
    protected static Task<Dictionary<string, long>> GetCustomFieldValueSyncIdsAsync<T>(DbContext dc, IEnumerable<string> uuids, CancellationToken ct)
        where T : EntityWithId, LordaLin.Imms.Client.IHasUUID =>
        dc.Set<T>()
            .Where(it => uuids.Contains(it.Uuid) && it.SyncId != null)
            .ToDictionaryAsync(
                it => it.Uuid,
                it => it.SyncId!.Value,
                ct);

    /// <summary>
    /// These defaults report no known sync ids. A subclass overrides them, for instance by calling
    /// GetCustomFieldValueSyncIdsAsync with the matching value type.
    /// </summary>
    protected virtual Task<Dictionary<string, long>> GetLongSyncIdsAsync(
        DbContext dc,
        IEnumerable<string> uuids,
        CancellationToken ct) =>
        Task.FromResult(new Dictionary<string, long>());

    protected virtual Task<Dictionary<string, long>> GetDoubleSyncIdsAsync(
        DbContext dc,
        IEnumerable<string> uuids,
        CancellationToken ct) =>
        Task.FromResult(new Dictionary<string, long>());

    protected virtual Task<Dictionary<string, long>> GetDatetimeSyncIdsAsync(
        DbContext dc,
        IEnumerable<string> uuids,
        CancellationToken ct) =>
        Task.FromResult(new Dictionary<string, long>());

    protected virtual Task<Dictionary<string, long>> GetStringSyncIdsAsync(
        DbContext dc,
        IEnumerable<string> uuids,
        CancellationToken ct) =>
        Task.FromResult(new Dictionary<string, long>());

    protected virtual Task<Dictionary<string, long>> GetChoiceSyncIdsAsync(
        DbContext dc,
        IEnumerable<string> uuids,
        CancellationToken ct) =>
        Task.FromResult(new Dictionary<string, long>());
}
