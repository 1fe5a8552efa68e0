/*
 * Refreshes one device or a batch of devices from the server and imports the returned bundle of
 * devices, contracts, updates, tasks, cases and form tasks into the local database. Execute
 * resolves the target sync ids, reads related local data, builds a refresh request, calls the
 * server, then assembles a targeted import whose pre-import hook runs a guard and may clear
 * contract and custom-field relations. The import and every later step run with an uncancellable
 * token inside a cache refresh scope. Results are exposed through ImportedData and the refreshed
 * id collections, which are reset at the start of each run.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace LordaLin.Imms.Actions.Network;

public sealed class DeviceDetailsBundleRefreshNetworkAction(IHasUserSession hasUserSession) : DeviceNetworkAction, INetworkAction, IDisposable
{
    private IHasUserSession userSession = hasUserSession;
    private readonly ILogger logger = Logging.GetLogger<DeviceDetailsBundleRefreshNetworkAction>();
    private const string TypeName = nameof(DeviceDetailsBundleRefreshNetworkAction);
    /// <summary>
    /// Set on the first Execute that gets past the empty-target check and kept afterwards, so later
    /// runs of the same instance reuse that start time.
    /// </summary>
    private DateTime? refreshStartedAt;

    public long DeviceSyncId { get; init; }

    public ISet<long>? DeviceSyncIds { get; init; }

    public DateTime? UpdatedAfter { get; init; }

    public DetailsRefreshMode RefreshMode { get; init; }

    internal DateTime? RefreshStartedAt { get; init; }

    public IProgress<ProgressUpdate>? Progress { get; init; }

    internal IReadOnlyCollection<long> RefreshedCaseSyncIds { get; private set; } = [];

    internal IReadOnlyCollection<long> RefreshedDeviceSyncIds { get; private set; } = [];

    internal bool ImportedData { get; private set; }

    /// <summary>
    /// Manual refreshes are reported as interactive and every other mode as non-interactive.
    /// </summary>
    public NetworkActionType ActionType => RefreshMode == DetailsRefreshMode.Manual
        ? NetworkActionType.Interactive
        : NetworkActionType.NonInteractive;

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        // Outputs are cleared first so an early return or a rejected import leaves no values from
        // an earlier run.
        ImportedData = false;
        RefreshedCaseSyncIds = [];
        RefreshedDeviceSyncIds = [];
        var timer = Stopwatch.StartNew();

        logger.LogInformation("Executing {TypeName} ...", TypeName);
        Progress?.Report(new() { Message = AppResources.SynchronizingDevice });

        // Determine target device sync ids
        var targetDeviceSyncIds = ResolveTargetDeviceSyncIds();

        // With no batch set and no positive single id there is nothing to request, so no server
        // call is made.
        if (targetDeviceSyncIds.Count == 0)
        {
            logger.LogInformation("{TypeName} no target device sync ids were supplied", TypeName);
            return;
        }

        // The start time falls back from the field to the init value RefreshStartedAt to the
        // current time, and ??= stores it. For example, a first run with RefreshStartedAt null
        // stores now, and a second run reuses that value.
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt ??= RefreshStartedAt ?? DateTime.Now);

        // Get local device ids
        var localDeviceIds = (await dc.Set<Device>()
            .Where(it => it.SyncId.HasValue &&
                         targetDeviceSyncIds.Contains(it.SyncId.Value))
            .Select(static it => new { it.Id, SyncId = it.SyncId!.Value })
            .ToListAsync(ct))
            .Select(it => it.Id)
            .ToHashSet();

        if (localDeviceIds.Count == 0)
        {
            logger.LogInformation("{TypeName} devices with SyncIds: {SyncIds} do not exist locally", TypeName, string.Join(", ", targetDeviceSyncIds));
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, timer.Elapsed);
            return;
        }

        // Get local device contract sync ids
        var contractSyncIds = await dc.Set<DeviceContract>()
            .Where(it => localDeviceIds.Contains(it.DeviceId) && it.Contract.SyncId.HasValue)
            .Select(it => it.Contract.SyncId!.Value)
            .ToHashSetAsync(ct);

        // Without a resolvable user the refresh stops before any server call, and ImportedData
        // stays false.
        var user = await UserQueries.GetUserAsync(dc, userSession, ct);

        if (user is null)
        {
            logger.LogWarning("{TypeName} could not resolve the active user for refresh", TypeName);
            return;
        }

        var currentProductionCellSyncId = await ResolveCurrentProductionCellSyncIdAsync(dc, ct);

        // The request carries the target ids, the contract sync ids linked to the local devices,
        // the user's production load type, the mode and the optional production cell and
        // UpdatedAfter filter.
        var request = DeviceDetailsRefreshRequestFactory.Create(new()
        {
            DeviceSyncIds = targetDeviceSyncIds,
            IsProductionUser = user.MobileProductionLoadType(),
            RefreshMode = RefreshMode,
            ContractSyncIds = contractSyncIds,
            CurrentProductionCellSyncId = currentProductionCellSyncId,
            UpdatedAfter = UpdatedAfter
        });

        var bundleResult = await client.Device.Refresh(request, ct);

        var refreshed = bundleResult?.Content?.Devices;
        // Only positive, distinct ids that were actually requested count as refreshed. For
        // example, targets {5, 7} and returned ids 5, 5, 9, 0 give [5].
        var refreshedSyncIds = refreshed?
            .Where(it => it is not null && it.Id > 0 && targetDeviceSyncIds.Contains(it.Id))
            .Select(static it => it.Id)
            .Distinct()
            .ToArray() ?? [];
        // Unlike device ids, case ids are not checked against the target set.
        var refreshedCaseSyncIds = bundleResult?.Content?.Srs?
            .Where(static it => it is not null && it.Id > 0)
            .Select(static it => it.Id)
            .Distinct()
            .ToArray() ?? [];
        var incomingFormTaskSyncIds = bundleResult?.Content?.SrFormTasks?
            .Where(static it => it is not null && it.Id > 0)
            .Select(static it => it.Id)
            .ToHashSet() ?? [];
        HttpResult<MobileListResult<DeviceAccDrawing_MDTO>>? accViewerResult = null;

        // Viewer drawings are fetched only for manual refreshes, and this call still honours the
        // caller's token.
        if (RefreshMode == DetailsRefreshMode.Manual)
        {
            accViewerResult = await client.Device.DevicesForAccViewer(new DeviceForAccViewerGetList
            {
                DeviceIds = targetDeviceSyncIds
            }, ct);
        }

        var importBuilder = DataImport.NewTargetedDeviceRefreshImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                // The guard runs inside the import, so a
                // PendingServerUpdateImportRejectedException it raises is caught around RunImport
                // below.
                await importGuard.ThrowIfDeviceImportShouldBeSkippedAsync(
                    dc,
                    targetDeviceSyncIds,
                    ct,
                    refreshedCaseSyncIds.ToHashSet(),
                    incomingFormTaskSyncIds);

                var devices = bundleResult?.Content?.Devices ?? [];

                if (DeviceDetailsRefreshBundleSanitizer.HasExplicitContractSnapshot(bundleResult?.Content))
                    await dc.RemoveDeviceContractRelationsAsync(devices, ct);

                if (DeviceDetailsRefreshBundleSanitizer.ShouldResetDeviceRelations(bundleResult?.Content))
                    await dc.RemoveDeviceCustomFieldRelationsAsync(devices, ct);
            });

        // The local devices are loaded untracked with their related entities so each can be merged
        // into the bundle before import.
        var localDevices = await dc.Set<Device>()
            .AsNoTracking()
            .Include(static it => it.Asset)
            .Include(static it => it.Type)
            .Include(static it => it.State)
            .Include(static it => it.Location)
            .Include(static it => it.Parent)
            .Include(static it => it.Contracts).ThenInclude(static it => it.Contract)
            .Where(it => it.SyncId.HasValue && targetDeviceSyncIds.Contains(it.SyncId.Value))
            .ToListAsync(ct);

        // In automatic mode the existing viewer URLs are captured before import so they can be
        // written back afterwards. In manual mode the map is empty because the URLs come from the
        // viewer call instead.
        var url2SyncMap = RefreshMode == DetailsRefreshMode.Automatic
            ? localDevices
                .Where(static it => it.SyncId.HasValue && !string.IsNullOrWhiteSpace(it.AccModelViewerUrl))
                .ToDictionary(static it => it.SyncId!.Value, static it => it.AccModelViewerUrl)
            : [];

        foreach (var localDevice in localDevices)
            DeviceDetailsRefreshBundleSanitizer.MergeLocalSnapshot(bundleResult?.Content, localDevice);

        DeviceDetailsRefreshBundleSanitizer.NormalizeReferencedObjects(bundleResult?.Content);

        // AddRange returns the builder, so each result is reassigned. Collections missing from the
        // response are simply not added.
        if (refreshed is not null)
            importBuilder = importBuilder.AddRange(refreshed, ct);

        if (bundleResult?.Content?.DeviceContracts is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.DeviceContracts, ct);

        if (bundleResult?.Content?.DeviceUpdates is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.DeviceUpdates, ct);

        if (bundleResult?.Content?.DeviceTasks is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.DeviceTasks, ct);

        if (bundleResult?.Content?.PmTasks is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.PmTasks, ct);

        if (bundleResult?.Content?.Srs is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.Srs, ct);

        if (bundleResult?.Content?.SrUpdates is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.SrUpdates, ct);

        if (bundleResult?.Content?.SrFormTasks is not null)
            importBuilder = importBuilder.AddRange(bundleResult.Content.SrFormTasks, ct);

        var import = importBuilder.Build(ct);

        // This is the last point where cancellation is honoured. After it the local import and
        // cleanup run to completion.
        ct.ThrowIfCancellationRequested();

        var refreshCancellationToken = CancellationToken.None; // Local DB completion must not be cancellable.
        // The scope is disposed in the finally block on every path. Only a successful run reaches
        // Complete.
        var refreshScope = RefreshSessionMemoryCacheInvalidator.BeginRefreshScope();

        try
        {
            var importTimer = Stopwatch.StartNew();

            try
            {
                // Any exception other than the rejection propagates, and the scope is disposed
                // without being completed.
                await import.RunImport(dc, refreshCancellationToken);
            }
            catch (PendingServerUpdateImportRejectedException)
            {
                // A rejected import returns early with no cache invalidation, and the outputs stay
                // empty.
                refreshScope.AbortWithoutInvalidation();
                logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
                return;
            }

            // The outputs are published only after the import has succeeded.
            ImportedData = true;
            RefreshedDeviceSyncIds = refreshedSyncIds;
            RefreshedCaseSyncIds = refreshedCaseSyncIds;

            // Orphaned rows are removed after each successful import. If any rows were deleted,
            // the default cache is cleared when the scope completes.
            var orphanResult = await new DeleteOrphanDataAction().ExecuteWithResultAsync(dc, refreshCancellationToken);

            if (orphanResult.DeletedAnyRows)
                refreshScope.ClearDefaultCacheOnComplete();

            logger.LogInformation("{TypeName} refresh payload import completed. Elapsed: {Elapsed}", TypeName, importTimer.Elapsed);

            if ( RefreshMode == DetailsRefreshMode.Manual)
            {
                // A missing viewer response leads to an empty map, so no device is updated.
                await UpdateDeviceAccModelViewerUrlsAsync(dc, accViewerResult?.Content?.Data, refreshCancellationToken);
            }
            else
            {
                if (url2SyncMap.Count > 0)
                    await UpdateDeviceAccModelViewerUrlsAsync(dc, url2SyncMap, refreshCancellationToken);
            }

            // Every bundle collection is passed, including null ones, together with the full
            // target set rather than only the ids that were refreshed.
            await RefreshSessionMemoryCacheInvalidator.InvalidateDeviceRefreshAsync(
                dc,
                targetDeviceSyncIds,
                refreshCancellationToken,
                bundleResult?.Content?.Devices,
                bundleResult?.Content?.DeviceContracts,
                bundleResult?.Content?.DeviceUpdates,
                bundleResult?.Content?.DeviceTasks,
                bundleResult?.Content?.PmTasks,
                bundleResult?.Content?.Srs,
                bundleResult?.Content?.SrUpdates,
                bundleResult?.Content?.SrFormTasks);

            // Complete must come before the Dispose in the finally block for the completion path
            // of the scope to apply.
            refreshScope.Complete();

            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, timer.Elapsed);
        }
        finally
        {
            refreshScope.Dispose();
        }
    }

    private async Task<long?> ResolveCurrentProductionCellSyncIdAsync(DataContext dc, CancellationToken ct)
    {
        // With no current production cell in the session, the request is sent without one.
        if (userSession.GetCurrentProductionCellId() is not { } productionCellId)
            return null;

        // Also returns null when the cell does not exist locally or has no sync id.
        return await dc.Set<ProductionCell>()
            .Where(it => it.Id == productionCellId && it.SyncId.HasValue)
            .Select(it => (long?)it.SyncId!.Value)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// A non-empty DeviceSyncIds takes precedence and is returned as the same instance. Otherwise a
    /// positive DeviceSyncId gives a one-element set, and zero or a negative value gives an empty
    /// set.
    /// </summary>
    private ISet<long> ResolveTargetDeviceSyncIds()
    {
        // Batch refresh
        if (DeviceSyncIds is { Count: > 0 })
            return DeviceSyncIds;

        // Fallback to single device
        if (DeviceSyncId > 0)
            return new HashSet<long> { DeviceSyncId };

        // nothing to fetch
        return new HashSet<long>();
    }

    private static async Task UpdateDeviceAccModelViewerUrlsAsync(
        DataContext dc,
        IList<DeviceAccDrawing_MDTO>? models,
        CancellationToken ct)
    {
        // Each model's Id is used as a device sync id. A duplicate Id would make ToDictionary
        // throw, and null models give an empty map.
        var urlMap = models?
            .Where(static it => it.Id > 0)
            .ToDictionary(static it => it.Id, static it => it.ModelViewerUrl)
            ?? [];

        if (urlMap.Count == 0)
            return;

        await UpdateDeviceAccModelViewerUrlsAsync(dc, urlMap, ct);
    }

    private static async Task UpdateDeviceAccModelViewerUrlsAsync(
        DataContext dc,
        IReadOnlyDictionary<long, string?> urlMap,
        CancellationToken ct)
    {
        if (urlMap.Count == 0)
            return;

        // Devices are loaded tracked so that the URL assignments below are saved. Devices outside
        // the map are left unchanged.
        var devices = await dc.Set<Device>()
            .Where(it => it.SyncId.HasValue && urlMap.Keys.Contains(it.SyncId.Value))
            .ToListAsync(ct);

        if (devices.Count == 0)
            return;

        // Each loaded device's sync id is a key in the map, so the lookup always finds its entry.
        // That entry may be null, which clears the URL.
        foreach (var device in devices)
            device.AccModelViewerUrl = urlMap.GetValueOrDefault(device.SyncId!.Value);

        // Execute passes CancellationToken.None here, so this save cannot be cancelled.
        await dc.SaveChangesAsync(ct);
    }
}
