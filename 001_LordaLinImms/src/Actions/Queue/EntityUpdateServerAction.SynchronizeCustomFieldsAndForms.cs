/*
 * Copies server-assigned ids onto local entities after an upload: matched EAV values, work form
 * data and file metadata get the server id as SyncId and are marked Synchronized.
 * SynchronizeWorkFormData checks for a SyncId conflict, then hands off to native or PDF handling
 * by DTO type. Custom fields are matched by UUID first; EAV files with no UUID match fall back to
 * matching by file digest plus attribute SyncId. No method here saves; they only modify entities
 * obtained through dc.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Queue;

public abstract partial class EntityUpdateServerAction<TSnapshot>
    : ServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    #region Methods

    protected async Task SynchronizeCustomFieldsAsync(
        DataContext dc,
        IList<EavValue_DTO> eavValueDtos,
        CancellationToken ct)
    {
        // Assigned before the early return below, so the shared customFieldSyncIds map is filled
        // even when no local field matches; a duplicate Uuid in the DTOs makes ToDictionary throw.
        customFieldSyncIds = eavValueDtos.ToDictionary(it => it.Uuid, it => it.Id);
        
        // Local entities for the snapshot's unsynchronized EAV values, keyed by their Uuid so each
        // server DTO can be matched by Uuid.
        var customFields = await LoadUnsynchronizedEntitiesByUuidAsync<IEavValue>(dc, Snapshot.Updates.Unsynchronized<IEavValue>(), it => it.Uuid, ct);
        
        // With no local candidates nothing can be matched, so none of the queries below run.
        if (customFields.Count == 0) return;
        
        var customFieldFiles = customFields.Values.Where(it => it is EavFile).Cast<EavFile>().ToList();
        var fileIds = customFieldFiles.Where(it => it.ValueId.HasValue).Select(it => it.ValueId!.Value).ToHashSet();
        // Keyed by digest with a structural comparer because byte arrays otherwise compare by
        // reference; two rows with the same digest would make ToDictionaryAsync throw.
        var files = fileIds.Count != 0
            ? await dc.Set<FileMetaData>().Where(it => fileIds.Contains(it.Id))
                .ToDictionaryAsync(it => it.Digest, StructuralEqualityComparer<byte[]>.Default, ct)
            : new Dictionary<byte[], FileMetaData>();
        var fileAttributeIds = customFieldFiles.Where(it => it.AttributeId.HasValue).Select(it => it.AttributeId!.Value).ToHashSet();
        var fileAttributes = fileAttributeIds.Count != 0
            ? await dc.Set<EavAttribute>()
                .Where(it => fileAttributeIds.Contains(it.Id))
                .ToListAsync(ct)
            : new List<EavAttribute>();
        var fileAttributesById = fileAttributes.ToDictionary(it => it.Id);
        // Several local EavFile values can point at the same stored file, so they are grouped by
        // ValueId and told apart later by attribute.
        var customFieldFilesByValueId = customFieldFiles
            .Where(it => it.ValueId.HasValue)
            .GroupBy(it => it.ValueId!.Value)
            .ToDictionary(it => it.Key,
                it => it
                    .ToList());
        var eavFileSyncIds = eavValueDtos
            .Where(it => it is EavFile_DTO)
            .Select(it => it.Id)
            .ToHashSet();
        // Server ids that some local EavFile already holds; a DTO with such an id skips the digest
        // fallback, so a second local row never takes the same SyncId.
        var existingEavFileSyncIds = eavFileSyncIds.Count != 0
            ? await dc.Set<EavFile>()
                .Where(it => it.SyncId != null && eavFileSyncIds.Contains(it.SyncId.Value))
                .Select(it => it.SyncId!.Value)
                .ToListAsync(ct)
            : [];
        // A separate digest lookup built from the DTOs' own file digests, used after a match to
        // give the file metadata its server id.
        var filesForEavFilesByDigest = await LoadFileMetaDataByDigestAsync(
            dc,
            eavValueDtos.OfType<EavFile_DTO>().Select(it => it.Value?.Digest),
            ct);
        
        foreach (var eavValueDto in eavValueDtos)
        {
            IEavValue? eavValue = null;

            // A Uuid match takes priority; the digest fallback runs only when the DTO's Uuid is
            // not among the local unsynchronized values.
            if (customFields.TryGetValue(eavValueDto.Uuid, out var knownCustomField))
            {
                eavValue = knownCustomField;
            }
            else if (eavValueDto is EavFile_DTO { Value: not null } eavFileDto
                     && !existingEavFileSyncIds.Contains(eavFileDto.Id)
                     && eavFileDto.Value.Digest is not null
                     && files.TryGetValue(eavFileDto.Value.Digest, out var file))
            {
                var dtoAttributeId = eavValueDto.Attribute?.Id;
                if (customFieldFilesByValueId.TryGetValue(file.Id, out var matchingFiles))
                {
                    // Picks the first local file whose attribute's SyncId equals the DTO's
                    // attribute id. Example: rows for file 7 with attributes whose SyncIds are 10
                    // and 11; a DTO with Attribute.Id 11 matches the second. A null DTO attribute
                    // only matches an attribute with a null SyncId.
                    eavValue = matchingFiles.FirstOrDefault(it =>
                        it.AttributeId.HasValue
                        && fileAttributesById.TryGetValue(it.AttributeId.Value, out var attribute)
                        && dtoAttributeId == attribute.SyncId);
                }
            }

            // DTOs with no local counterpart are skipped without logging.
            if (eavValue is null) continue;

            // Every IEavValue reaching here must derive from DataEntity, otherwise the cast
            // throws.
            var eavEntity = (DataEntity)eavValue;
            eavEntity.SyncId = eavValueDto.Id;
            eavEntity.SyncStatus = DataSyncStatus.Synchronized;
            
            if (eavValueDto is EavFile_DTO { Value: not null } eavFileDtoWithFile)
            {
                // The server file id is copied only when the digest passes validation and a local
                // file with that digest was loaded above.
                if (TryValidateDigestForLookup(eavFileDtoWithFile.Value.Digest, $"Server returned EAV file with missing digest [UUID: {eavFileDtoWithFile.Uuid}]", new Dictionary<string, string> { { "Uuid", eavFileDtoWithFile.Uuid }, { "Context", "ProcessSnapshotFilesBeforeSendingAsync" } })
                    && filesForEavFilesByDigest.TryGetValue(eavFileDtoWithFile.Value.Digest, out var matchFile))
                {
                    matchFile.SyncId = eavFileDtoWithFile.Value.Id;
                }
            }
        }
    }

    protected async Task SynchronizeWorkFormData(
        DataContext dc,
        WorkFormData workFormData,
        WorkFormData_DTO workFormDataDto,
        CancellationToken ct)
    {
        if (workFormData is null || workFormDataDto is null)
        {
            return;
        }
        
        // Another local row already holds this server id; taking it too would give two rows one
        // SyncId, so the conflict is logged and this form data, with its nested values, stays
        // unsynchronized.
        var existingWorkFormData = await dc.Set<WorkFormData>().FirstOrDefaultAsync(it => it.SyncId == workFormDataDto.Id && it.Id != workFormData.Id, ct);
        if (existingWorkFormData is not null)
        {
            Logger.LogError("{WorkFormData} (Id: {Id}, SyncId: {SyncId}) conflict -- Client UUID: {ClientUuid}, Server UUID: {ServerUuid}", workFormData.GetType().Name, workFormData.Id, workFormDataDto.Id, workFormData.Uuid, existingWorkFormData.Uuid);
            return;
        }

        workFormData.SyncId = workFormDataDto.Id;
        workFormData.SyncStatus = DataSyncStatus.Synchronized;

        // Other DTO types only receive the SyncId and status set above.
        switch (workFormDataDto)
        {
            case WorkFormNativeData_MDTO nativeFormData:
                await SynchronizeNativeFormDataAsync(dc, nativeFormData, ct);
                break;
            case WorkFormPDFData_DTO pdfFormData:
                await SynchronizePdfFormData(dc, pdfFormData, workFormData, ct);
                break;
        }
    }
    
    protected async Task SynchronizeNativeFormDataAsync(
        DataContext dc,
        WorkFormNativeData_MDTO nativeFormData,
        CancellationToken ct)
    {
        // Same Uuid-keyed local lookup as in SynchronizeCustomFieldsAsync; if it is empty, no
        // values or files are updated.
        var eavValueDtosByUuid = await LoadUnsynchronizedEntitiesByUuidAsync<IEavValue>(dc, Snapshot.Updates.Unsynchronized<IEavValue>(), it => it.Uuid, ct);

        if (eavValueDtosByUuid.Count == 0) return;
            
        // All six typed value collections are flattened into one list; a null collection adds
        // nothing, and order does not matter because matching is by Uuid.
        var eavValueDtos = new List<EavValue_DTO>(nativeFormData.DataChoiceValues?.Select(it => it.Value) ?? []);
        eavValueDtos.AddRange(nativeFormData.DataLongValues?.Select(it => it.Value) ?? []);
        eavValueDtos.AddRange(nativeFormData.DataDoubleValues?.Select(it => it.Value) ?? []);
        eavValueDtos.AddRange(nativeFormData.DataDatetimeValues?.Select(it => it.Value) ?? []);
        eavValueDtos.AddRange(nativeFormData.DataStringValues?.Select(it => it.Value) ?? []);
        eavValueDtos.AddRange(nativeFormData.DataFileValues?.Select(it => it.Value) ?? []);

        foreach (var eavValueDto in eavValueDtos)
        {
            if (eavValueDtosByUuid.TryGetValue(eavValueDto.Uuid, out var knownEavValue))
            {
                var knownEntity = (DataEntity)knownEavValue;
                knownEntity.SyncId = eavValueDto.Id;
                knownEntity.SyncStatus = DataSyncStatus.Synchronized;
            }
        }

        if (nativeFormData.DataFileValues is not null)
        {
            // Only local file values that were unsynchronized are considered when resolving file
            // metadata.
            var workFormValueFileIds = eavValueDtosByUuid.Values.OfType<WorkFormValueFile>().Select(it => it.Id).ToList();
            var workFormValueFiles = await dc.Set<WorkFormValueFile>()
                .Include(it => it.Value)
                .Where(it => workFormValueFileIds.Contains(it.Id))
                .Select(it => it.Value)
                .ToListAsync(ct);
            // Empty or missing digests are skipped, and TryAdd keeps the first file when two share
            // a digest.
            var filesByDigest = new Dictionary<byte[], FileMetaData>(StructuralEqualityComparer<byte[]>.Default);
            foreach (var workFormValueFile in workFormValueFiles)
            {
                var digest = workFormValueFile?.Digest;
                if (digest is not null && digest.Length > 0)
                {
                    filesByDigest.TryAdd(workFormValueFile!.Digest, workFormValueFile!);
                }
            }

            // Each server file value gives its id to the local file with an equal digest; values
            // without a digest or match are ignored.
            foreach (var dateFileValuesValue in nativeFormData.DataFileValues!.Select(it => it.Value?.Value))
            {
                var digest = dateFileValuesValue?.Digest;
                if (digest is not null && digest.Length > 0 && filesByDigest.TryGetValue(dateFileValuesValue!.Digest, out var regularFile))
                {
                    regularFile.SyncId = dateFileValuesValue.Id;
                }
            }
        }
    }

    protected async Task SynchronizePdfFormData(DataContext dc, WorkFormPDFData_DTO pdfFormData, WorkFormData workFormData, CancellationToken ct)
    {
        // Both the DTO and the local PDF data must carry a file, otherwise nothing changes.
        if (pdfFormData.File is null || workFormData is not WorkFormPDFData { File: not null } pdfData)
        {
            return;
        }
        
        // If a local file already holds the server file id, it replaces the attached one so two
        // rows do not share a SyncId; otherwise the attached file takes the server id.
        var existingFile = await dc.Set<FileMetaData>().Where(it => it.SyncId == pdfFormData.File.Id).FirstOrDefaultAsync(ct);
        if (existingFile is not null)
        {
            pdfData.File = existingFile;
        }
        else
        {
            pdfData.File.SyncId = pdfFormData.File.Id;
            pdfData.File.SyncStatus = DataSyncStatus.Synchronized;
        }
    }
    #endregion
}
