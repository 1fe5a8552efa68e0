using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Refreshes a device from the "Fix errors" screen.
/// This intentionally fetches only the device, its updates and its tasks; it skips expensive
/// device update dependencies and SR/form-task expansion so large devices stay responsive.
/// </summary>
public sealed class DeviceErrorProcessorRefreshNetworkAction : DeviceNetworkAction
{
    /// <summary>
    /// Also, protected task ids are removed both from nested device tasks and from the flat task
    /// list, so neither path overwrites them.
    /// </summary>
    private const string TypeName = nameof(DeviceErrorProcessorRefreshNetworkAction);

    private readonly ILogger logger = Logging.GetLogger<DeviceErrorProcessorRefreshNetworkAction>();
    private DateTime? refreshStartedAt;

    public long DeviceId { get; init; }

    public ISet<long> ProtectedTaskSyncIds { get; init; } = new HashSet<long>();

    public ISet<long> ExcludedServerUpdateJobIds { get; init; } = new HashSet<long>();

    internal bool ImportedData { get; private set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        ImportedData = false;
        ct.ThrowIfCancellationRequested();
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Set only once per instance, so a rerun of the same action keeps the first start time.
        // Local work changed after that moment makes the guard reject the import.
        refreshStartedAt ??= DateTime.Now;
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt.Value, ExcludedServerUpdateJobIds);

        // Keep these TOP-LEVEL filters for error fixing to avoid over-fetching.
        // Child rows are intentionally not fetched or imported by this action.
        var deviceResult = await client.Device.EntityById(
            DeviceId,
            contractIds: null,
            includeDeviceLinks: true,
            includeDeviceTasks: true,
            ct: ct);

        // IMPORTANT: scope SUB-QUERIES to the same single device id.
        // This avoids pulling record_update graph for every SR found for the device. records can have thousands of records.
        var deviceIds = new HashSet<long> { DeviceId };

        var deviceUpdatesResult = await client.DeviceUpdate.Entities(new DeviceUpdateFetchData
        {
            DeviceIds = deviceIds,

            // Error fixing only updates the device and its Task records.
            // Do not fetch or import SRs and their RecordUpdates here.
            SkipDependencies = true
        }, ct);

        var tasksResult = await client.Task.Entities(
            workCenterIds: null,
            productionCellIds: null,
            deviceIds: deviceIds,
            taskTypeId: null,
            incomplete: false,
            metadataLastModified: null,
            skipDependencies: true,
            ct: ct);

        var tasks = tasksResult.Content.Data;
        // Removing the tasks here, before import, leaves the local rows with those ids unchanged.
        if (ProtectedTaskSyncIds.Count > 0)
        {
            foreach (var device in deviceResult.Content.Data.Where(device => device.DeviceTasks?.Count > 0))
            {
                device.DeviceTasks = device
                    .DeviceTasks!
                    .Where(task => !ProtectedTaskSyncIds.Contains(task.Id))
                    .ToArray();
            }

            tasks = [.. tasks.Where(task => !ProtectedTaskSyncIds.Contains(task.Id))];
        }

        var import = DataImport
            .NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                // The guard runs first, so a rejected refresh never removes the device relations.
                await importGuard.ThrowIfDeviceImportShouldBeSkippedAsync(dc, deviceIds, ct);
                await HttpResultExtensions.RemoveDeviceRelationsAsync(dc, deviceResult.Content.Data, true, ct);
            })
            .AddRange(deviceResult.Content.Data, ct)
            .AddRange(deviceUpdatesResult.Content.Data, ct)
            .AddRange(tasks, ct)
            .Build(ct);

        logger.LogInformation("{TypeName} data import built. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
        ct.ThrowIfCancellationRequested();

        // A rejected import aborts this scope without invalidation, because nothing changed.
        // Caches are cleared only after a successful import.
        using var cacheInvalidationScope = RefreshSessionMemoryCacheInvalidator.BeginRefreshScope();

        try
        {
            await import.RunImport(dc, ct);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            cacheInvalidationScope.AbortWithoutInvalidation();
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }

        // Set only after RunImport succeeds; a rejection leaves it false.
        ImportedData = true;
        await RefreshSessionMemoryCacheInvalidator.InvalidateDeviceRefreshAsync(
            dc,
            DeviceId,
            ct,
            deviceResult.Content.Data,
            deviceUpdatesResult.Content.Data,
            tasks);
        cacheInvalidationScope.Complete();
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}
