/*
 * Refreshes one device from the server into the local database. It first checks that the device
 * exists locally, then fetches the device, its hierarchy updates, cases, links, tasks and viewer
 * model data, and builds a single data import from whatever came back. A guard that runs before
 * the import can reject it, in which case the cache scope is aborted and nothing else happens.
 * After a successful import it deletes orphaned rows, stores the model viewer URL, invalidates
 * cached refresh data and completes the cache scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class DeviceRefreshNetworkAction : DeviceNetworkAction, INetworkAction
{
    private const string TypeName = nameof(DeviceRefreshNetworkAction);
    /// <summary>
    /// Set on the first Execute and then reused, so later runs on the same instance compare local
    /// changes against the first start time, not the current one.
    /// </summary>
    private DateTime? refreshStartedAt;
    private readonly ILogger logger = Logging.GetLogger<DeviceRefreshNetworkAction>();

    public long DeviceId { get; set; }
    internal DateTime? RefreshStartedAt { get; init; }
    public IProgress<ViewModels.ProgressUpdate>? Progress { get; set; }
    /// <summary>
    /// Reset at the start of every Execute and set to true only after the import has run without
    /// being rejected.
    /// </summary>
    internal bool ImportedData { get; private set; }

    public async Task Execute(Data.DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        ImportedData = false;
        ct.ThrowIfCancellationRequested();

        var sw = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        Progress?.Report(new ViewModels.ProgressUpdate
        {
            Message = AppResources.SynchronizingDevice
        });
        // The start time is taken from the field, then from RefreshStartedAt, then from now. For
        // example, with RefreshStartedAt set to 10:00 and no earlier run, the field becomes 10:00
        // and keeps that value on later calls.
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt ??= RefreshStartedAt ?? DateTime.Now);

        {
            // If there is no local device, nothing is fetched or imported, and ImportedData stays
            // false.
            if (!await dc.Set<Data.Entities.Device>().AnyAsync(it => it.SyncId == DeviceId, ct))
            {
                logger.LogInformation("{TypeName} device with SyncId: {SyncId} does not exist locally", TypeName, DeviceId);
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, sw.Elapsed);
                return;
            }

            // The requests are awaited one after another. Any of them may yield null content, and
            // later steps handle that.
            var result = await client.Device.EntityById(DeviceId, ct: ct);
            var updateResult = await client.Device.UpdatesForHierarchy(DeviceId, skipTypes: SkipTypes, ct: ct);
            var caseResult = await client.Device.CaseEntitiesForDevice(DeviceId, null, null, null, false, false, true, ct);
            var linkResult = await client.DeviceLink.Entities(DeviceId.ToOneEntryHashSet(), isParentId: true, ct: ct);
            var taskResult = await client.PMTask.EntitiesForDevicesAndForms(DeviceId, isModelCodeOnly: true, ct: ct);
            var deviceTaskResult = await client.DeviceTask.EntitiesForDevices(DeviceId, ct: ct);
            var accModelResult = await client.Device.DevicesForAccViewer(new()
            {
                DeviceIds = DeviceId.ToOneEntryHashSet()
            }, ct: ct);
            // Server IDs of the incoming cases and their form tasks, with nulls and non-positive
            // IDs dropped, are passed to the guard.
            var incomingCaseSyncIds = caseResult?.Content?.Data?
                .Where(it => it != null && it.Id > 0)
                .Select(it => it.Id)
                .ToHashSet() ?? [];
            var incomingFormTaskSyncIds = caseResult?.Content?.Data?
                .Where(it => it?.FormTasks != null)
                .SelectMany(it => it.FormTasks ?? [])
                .Where(it => it != null && it.Id > 0)
                .Select(it => it.Id)
                .ToHashSet() ?? [];
            // The guard runs before the relations of the fetched devices are removed, so a
            // rejection throws before any local relation is deleted.
            var importBuilder = DataImport.NewDataModelImport(dc)
                .RunBeforeImport(async (dc2, ct2) =>
                {
                    await importGuard.ThrowIfDeviceImportShouldBeSkippedAsync(
                        dc2,
                        new HashSet<long> { DeviceId },
                        ct2,
                        incomingCaseSyncIds: incomingCaseSyncIds,
                        incomingFormTaskSyncIds: incomingFormTaskSyncIds);
                    await HttpResultExtensions.RemoveDeviceRelationsAsync(dc2, result?.Content?.Data ?? [], false, ct2);
                });
            // Only non-null batches are added. The viewer model result is not imported; it is used
            // only for the URL update after the import.
            if (result?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(result.Content.Data, ct);
            if (updateResult?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(updateResult.Content.Data, ct);
            if (caseResult?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(caseResult.Content.Data, ct);
            if (linkResult?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(linkResult.Content.Data, ct);
            if (taskResult?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(taskResult.Content.Data, ct);
            if (deviceTaskResult?.Content?.Data != null)
                importBuilder = importBuilder.AddRange(deviceTaskResult.Content.Data, ct);
            var import = importBuilder.Build(ct);

            logger.LogInformation("{TypeName} data import built. Elapsed: {Elapsed}", TypeName, sw.Elapsed);

            ct.ThrowIfCancellationRequested();

            // From here on, the import and cache steps use an uncancellable token, so cancelling
            // ct cannot stop them partway through.
            var cacheScopeMutationToken = CancellationToken.None;
            using var refreshCacheScope = RefreshSessionMemoryCacheInvalidator.BeginRefreshScope();
            try
            {
                await import.RunImport(dc, cacheScopeMutationToken);
            }
            catch (PendingServerUpdateImportRejectedException)
            {
                // Nothing was imported, so the cache is left as it is. The early return keeps
                // ImportedData false.
                refreshCacheScope.AbortWithoutInvalidation();
                logger.LogInformation(
                    "{TypeName} skipped import because related local work changed after the refresh started",
                    TypeName);
                return;
            }
            ImportedData = true;
            // The default cache is cleared on completion only when the orphan cleanup actually
            // removed rows.
            if ((await new DeleteOrphanDataAction()
                .ExecuteWithResultAsync(dc, cacheScopeMutationToken))
                .DeletedAnyRows)
            {
                refreshCacheScope.ClearDefaultCacheOnComplete();
            }
            await UpdateDeviceAccModelViewerUrlAsync(dc, DeviceId, accModelResult?.Content?.Data, cacheScopeMutationToken);
            await RefreshSessionMemoryCacheInvalidator.InvalidateDeviceRefreshAsync(
                dc,
                DeviceId,
                cacheScopeMutationToken,
                result?.Content?.Data,
                updateResult?.Content?.Data,
                caseResult?.Content?.Data,
                linkResult?.Content?.Data,
                taskResult?.Content?.Data,
                deviceTaskResult?.Content?.Data);
            refreshCacheScope.Complete();
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, sw.Elapsed);
        }
    }

    private static async Task UpdateDeviceAccModelViewerUrlAsync(
        Data.DataContext dc,
        long deviceSyncId,
        IList<DeviceAccDrawing_MDTO>? models,
        CancellationToken ct)
    {
        // Non-positive sync IDs are ignored and nothing is saved.
        if (deviceSyncId <= 0)
        {
            return;
        }

        // When the model list is null or has no entry for this device, the URL is null, and the
        // stored URL is then overwritten with null.
        var modelViewerUrl = models?.FirstOrDefault(it => it.Id == deviceSyncId)?.ModelViewerUrl;
        var device = await dc.Set<Data.Entities.Device>().FirstOrDefaultAsync(
            it => it.SyncId == deviceSyncId,
            ct);
        // A device that has disappeared since the existence check is skipped without error.
        if (device == null)
        {
            return;
        }

        device.AccModelViewerUrl = modelViewerUrl;
        await dc.SaveChangesAsync(ct);
    }
}
