/*
 * Refreshes one locally stored case from the server, optionally with its devices, replacing its
 * local relations with the fresh data and then deleting orphaned data. It returns early when the
 * case is not stored locally or the server returns no data. It skips the import when the
 * pending-update guard rejects it. Before importing, local file metadata not yet synced is linked
 * to server ids by matching digests against file DTOs found anywhere in the downloaded object
 * graphs.
 */
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class CaseRefreshNetworkAction : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = nameof(CaseRefreshNetworkAction);

    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<CaseRefreshNetworkAction>();
    private DateTime? refreshStartedAt;

    public long CaseId { get; set; }
    public bool DownloadDevices { get; set; }
    public IProgress<ProgressUpdate>? Progress { get; set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var stepWatch = Stopwatch.StartNew();
        // Only cases already present locally are refreshed; no request is sent for an unknown id.
        var srExists = await dc.Set<SR>()
            .AsNoTracking()
            .AnyAsync(it => it.SyncId == CaseId, ct);
        if (!srExists)
        {
            logger.LogInformation("{TypeName}: Case with Sync Id: {SyncId}, does not exist in local persistence",
                TypeName, CaseId);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
            return;
        }

        Progress?.Report(new ProgressUpdate { Message = AppResources.SynchronizingCase });

        // Fixed on the first call and reused by later calls on the same instance, so the guard
        // compares against that first moment.
        var refreshStartedAt = this.refreshStartedAt ??= DateTime.Now;
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt);
        var result = await client.SR.EntityById(CaseId, updateSyncTimestamp: true, ct: ct);
        if (result?.Content?.Data is null)
        {
            logger.LogInformation("{TypeName}: Case with Sync Id: {SyncId}, does not exist on server",
                TypeName, CaseId);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
            return;
        }

        HttpResult<MobileListResult<Device_MDTO>>? devicesResult = null;
        if (DownloadDevices)
        {
            devicesResult = await client.SR.DeviceForSR(CaseId, updateSyncTimestamp: true, ct: ct);
        }

        // From here on, building, importing and orphan cleanup use CancellationToken.None, so the
        // caller's token no longer stops the work once the data is downloaded.
        var emptyCancellationToken = CancellationToken.None;

        var diBuilder = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                await importGuard.ThrowIfCaseImportShouldBeSkippedAsync(dc, CaseId, null, null, null, ct);
                await result.RemoveAllSrRelationsAsync(dc, ct);
                await result.RemoveWtRelationsAsync(dc, ct);
                await UpdateFileMetadataObjectsAsync(dc, result.Content!.Data!, ct);
                if (devicesResult is not null)
                {
                    await UpdateFileMetadataObjectsAsync(dc, devicesResult.Content!.Data!, ct);
                }
                await dc.SaveChangesAsync(ct);
            });

        if (result.Content?.Data is not null)
        {
            diBuilder = diBuilder.AddRange(result.Content.Data, emptyCancellationToken);
        }
        if (devicesResult?.Content?.Data is not null)
        {
            diBuilder.AddRange(devicesResult.Content.Data, emptyCancellationToken);
        }

        var di = diBuilder.Build(emptyCancellationToken);
        logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        try
        {
            await di.RunImport(dc, emptyCancellationToken);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }

        // Reached only after a successful import, since a rejection returns above.
        await new DeleteOrphanDataAction().Execute(dc, emptyCancellationToken);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    /// <summary>
    /// Finds local file metadata records with no SyncId and Default status whose digest matches a
    /// downloaded file DTO. It sets each one's SyncId to that DTO's Id and marks it Synchronized.
    /// The changes are only staged with UpdateRange and are saved by the caller.
    /// </summary>
    private static async Task UpdateFileMetadataObjectsAsync<T>(DbContext dc, IEnumerable<T> data, CancellationToken ct)
        where T : IClassCode
    {
        var fileDtoObjects = GetFileMetaDataDtoObjects(data);
        // No file DTOs means no database query is made.
        if (fileDtoObjects.Count == 0) return;
        var fileMetaDataObjects = await dc.FindFileMetaDataByDigestsAsync<FileMetaData>(fileDtoObjects.Select(it => it.Digest!), q => q.Where(it => it.SyncId == null && it.SyncStatus == DataSyncStatus.Default), ct);
        if (fileMetaDataObjects.Count == 0) return;
        fileMetaDataObjects.ForAll(it =>
        {
            // Digests are byte arrays, so they are compared by content, not by reference.
            it.SyncId = fileDtoObjects.First(dto => StructuralEqualityComparer<byte[]>.Default.Equals(dto.Digest, it.Digest)).Id;
            it.SyncStatus = DataSyncStatus.Synchronized;
        });
        dc.UpdateRange(fileMetaDataObjects);
    }

    private static ICollection<FileMetaData_DTO> GetFileMetaDataDtoObjects<T>(IEnumerable<T> data) where T : IClassCode
    {
        // Keyed by DTO Id, so a file reached several times in the walk is kept once. DTOs without
        // a digest are ignored because they cannot be matched.
        var files = new Dictionary<long, FileMetaData_DTO>();
        foreach (var it in data)
        {
            DataModelWalker.Walk(it, (dto, _) =>
            {
                if (dto is FileMetaData_DTO file && file.Digest is not null)
                {
                    files[file.Id] = file;
                }
                return true;
            });
        }
        return files.Values;
    }
}
