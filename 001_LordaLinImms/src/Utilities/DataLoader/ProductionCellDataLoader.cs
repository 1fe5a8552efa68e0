/*
 * Synchronizes production-cell data for the selected contracts. It downloads and processes
 * production-cell configurations, deletes and rebuilds contracts whose configuration asks for it,
 * then for each contract pulls production-cell data, form tasks, PM tasks and updated devices.
 * While doing so it collects device, case and work-ticket sync ids, and the device sync ids
 * gathered in devicesInProductionCellsSyncIds drive every later step: reference-only parent
 * devices, drawing-device mappings, device updates, ACC models, open cases and batch drawing
 * downloads. The first load passes each requested contract to the base loader, while later runs
 * resync tracked contracts from their last sync date unless a full-reload flag in the session
 * setting store forces a full sync. A production-cell slice that fails to deserialize is skipped,
 * logged and reported, and it sets that flag instead of aborting the load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.DataLoader.Progress;
using Sentry;

namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
/// Loads the data/models need for the <see cref="DataLoaderType"/> of <see cref="DataLoaderType.ProductionCell"/> and
/// keeps track of updated models in the <see cref="ISettingStore"/> for faster loading in the future as only updated data
/// will be loaded.
/// </summary>
public sealed class ProductionCellDataLoader(
    IDataActionExecutor dataActionExecutor,
    INetworkActionExecutor networkActionExecutor,
    IMemoryMonitor memoryMonitor,
    IDrawingManager drawingManager,
    IDeviceBorderColorCacheManager deviceBorderColorCacheManager,
    IDownloadManager downloadManager,
    IFileManager fileManager,
    IHasUserSession hasUserSession,
    IServerUpdateQueueService serverUpdateQueueService,
    IEventBus eventBus,
    IFeedbackModelProcessor feedbackModelProcessor,
    ILocalSettingManager localSettingManager,
    IProductionCellConfigurationManager productionCellConfigurationManager,
    DataLoadConfiguration configuration)
    : BaseContractDataLoader(dataActionExecutor, networkActionExecutor, memoryMonitor, drawingManager, deviceBorderColorCacheManager, downloadManager, fileManager,
        hasUserSession, serverUpdateQueueService, eventBus, feedbackModelProcessor, localSettingManager, configuration)
{
    /// <summary>
    /// The optimal maximum batch size for local queries against the Contract sq-lite database.
    /// See "Evaluating performance" https://www.sqlite.org/np1queryprob.html.
    /// SQLite has a maximum number of query variables allowed by default, which is JSQLITE_MAX_VARIABLE_NUMBER, SQLITE_MAX_VARIABLE_NUMBER, which defaults to 999 but is often raised to 32766.
    /// See https://www.sqlite.org/limits.html.
    /// The MAUI and MacOS distributions have this limit raised 32766.
    /// We have found 1500 to give the best results for our queries.
    /// </summary>
    public const int MaxBatchSize = 1500;
    /// <summary>
    /// Assigning the constructor parameter to a field rejects a null manager when the instance is
    /// constructed, not on first use.
    /// </summary>
    private readonly IProductionCellConfigurationManager productionCellConfigurationManager =
        productionCellConfigurationManager ?? throw new ArgumentNullException(nameof(productionCellConfigurationManager));
    /// <summary>
    /// Device sync ids gathered from production-cell data, PM tasks and locally known updated
    /// devices, then widened with their reference-only parent devices. Later steps only add to this
    /// set, and each of them returns early when it is empty.
    /// </summary>
    private readonly HashSet<long> devicesInProductionCellsSyncIds = new();

    /// <summary>
    /// Records drawing sync ids for devices that are in production cells
    /// These are the drawing sync ids that will actually be downloaded in the cloned work order
    /// </summary>
    private readonly HashSet<long> drawingSyncIdsForDevicesInProductionCells = new();
    /// <summary>
    /// Replaced by the result of the configuration manager's Process call in DoLoadDataAsync. Until
    /// then it is empty, so DoSynchronizeLoaderSpecificDataAsync would skip every contract and
    /// ResolveShouldBeDeletedContractSyncIds would return nothing.
    /// </summary>
    private List<ProductionCellContractLoadConfiguration> contractLoadConfigurations = [];
    /// <summary>
    /// Set when a deserialization failure requests a full reload during the current
    /// synchronization. ClearConsumedFullReloadFlagIfNeeded then keeps the durable flag instead of
    /// clearing the request that was just made; DoDataSynchronizationAsync resets the marker both
    /// on entry and in its finally block.
    /// </summary>
    private bool reloadFlagWasRequestedDuringSynchronization;

    /// <summary>
    /// Writes the durable flag, so GetNeedsFullReloadFlag returns true on every later run until
    /// ClearNeedsFullReloadFlag is called.
    /// </summary>
    internal static void SetNeedsFullReloadFlag(ISettingStore store)
    {
        ArgumentNullException.ThrowIfNull(store);

        store.Set("ProductionCellLoaderNeedsFullReload", true);
    }

    internal static void ClearNeedsFullReloadFlag(ISettingStore store)
    {
        ArgumentNullException.ThrowIfNull(store);

        store.Set("ProductionCellLoaderNeedsFullReload", false);

        /*
         * NB: Force-full sync is execution-scoped, so the durable flag and the transient sync flag must be cleared
         * together. If only NeedsFullReload is cleared, an unverified request can remain alive and trigger an extra
         * sync later.
         */
        store.Set("ProductionCellForceFullSyncNextTime", false);
    }

    /// <summary>
    /// True when either the durable reload flag or the transient force-full-sync flag is set; both
    /// keys default to false when absent.
    /// </summary>
    internal static bool GetNeedsFullReloadFlag(ISettingStore store)
    {
        ArgumentNullException.ThrowIfNull(store);

        return store.Get("ProductionCellLoaderNeedsFullReload", false)
               || store.Get("ProductionCellForceFullSyncNextTime", false);
    }

    /// <summary>
    /// Null means no updatedAfter filter, which is a full sync. For example, forceFullSyncNextTime
    /// false with a stored last sync date yields that date as Unix milliseconds, while true yields
    /// null regardless of the date.
    /// </summary>
    internal static long? ResolveContractUpdatedAfterForSync(
        bool forceFullSyncNextTime,
        DateTime lastSynchronizationDate)
    {
        return forceFullSyncNextTime
            ? null
            : lastSynchronizationDate.ToUnixTimeMilliseconds();
    }

    /// <inheritdoc />
    protected override DataLoaderType GetDataLoaderType()
    {
        return DataLoaderType.ProductionCell;
    }

    /// <inheritdoc />
    public override async Task LoadDataAsync(CancellationToken ct)
    {
        // Times the data load together with work-form resolution for the completion log.
        var totalWatch = Stopwatch.StartNew();

        Logger.LogInformation("Executing {TypeName} LoadDataAsync...", nameof(ProductionCellDataLoader));

        await DoLoadDataAsync(ct);
        // Runs only after DoLoadDataAsync completes; an exception from the load skips work-form
        // resolution and the completion log.
        await ResolveWorkFormDataAsync(ct);

        Logger.LogInformation("{TypeName} LoadDataAsync completed. Elapsed: {Elapsed}",
            nameof(ProductionCellDataLoader), totalWatch.Elapsed);
    }

    /// <inheritdoc />
    protected override async Task DoLoadDataAsync(CancellationToken ct)
    {
        // A null selection becomes an empty set, so the later Count check skips
        // SetLoadingContractSyncIds.
        var allSelectedContractSyncIds = Configuration.AllSelectedContractSyncIds ?? new HashSet<long>();
        var contractCount = Configuration.ContractSyncIdsToLoad?.Count ?? 0;
        // The contract count is put into the progress tokens only when more than one contract is
        // loaded; with zero or one contract the tokens are left default.
        CurrentProgressTokens = contractCount > 1 ? new DataLoadProgressTokens { ContractCount = contractCount } : new DataLoadProgressTokens();

        // The user captured before synchronization is handed on to every per-contract load below.
        var userBeforeSynchronization = await DoLoadCurrentUserAsync(ct);
        // Configurations are downloaded first and then processed for the requested contracts; the
        // processed list decides both which contracts are rebuilt and which production cells are
        // requested per contract.
        await productionCellConfigurationManager.Download(Configuration.Progress, ct);
        contractLoadConfigurations = await productionCellConfigurationManager.Process(Configuration.ContractSyncIdsToLoad, ct);

        // Contracts whose processed configuration asks for their local data to be deleted and
        // reloaded.
        var shouldBeDeletedContractSyncIds = ResolveShouldBeDeletedContractSyncIds();

        // Deletion happens before static data sync and before loading, so the reload refills
        // tables that have just been cleared rather than merging into stale rows.
        await DeleteLocalContractDataIfNeededAsync(shouldBeDeletedContractSyncIds, ct);
        await SynchronizeStaticDataIfNeededAsync(shouldBeDeletedContractSyncIds, ct);
        await RemoveDeletedEntitiesAsync(ct);

        // Steps after this read devicesInProductionCellsSyncIds, which
        // DoSynchronizeLoaderSpecificDataAsync fills while contracts are loaded.
        await DoLoadProductionCellsAsync(Configuration.ContractSyncIdsToLoad, Configuration.UpdatedAfter, userBeforeSynchronization, ct);
        // Runs even when no contracts are requested; with no collected devices it only reports its
        // progress step.
        await GetReferenceOnlyDevicesAsync(ct);

        // Every remaining download depends on contracts to load; with none, only the session
        // update and auto-selection below run.
        if (Configuration.ContractSyncIdsToLoad is { Count: > 0 })
        {
            await DoDownloadDeviceUpdatesAsync(ct);
            // Drawing sync ids are passed as null, so mappings are looked up by contract and
            // restricted to production-cell devices.
            await LoadDrawingDeviceDataAsync(Configuration.ContractSyncIdsToLoad, null, ct);
            // Note: This step must happen after DoLoadCoreEntityDataAsync and LoadDrawingDeviceDataAsync so that Run Files can be required.
            await LoadDeviceAccModelsForProductionCellAsync(Configuration.ContractSyncIdsToLoad, ct);
            // Open cases are fetched for the collected devices, including reference-only parents
            // added by GetReferenceOnlyDevicesAsync.
            await DoDownloadOpenCasesAsync(ct);
            await GenerateDeviceColorBorderCacheAsync(ct);
            // Note: This must occur at the end of "DoLoadDataAsync" after the Drawing, DrawingDevice,
            // and Device tables have been updated to avoid foreign key mismatches.
            await GenerateBatchDrawingDownloadsAsync(ct, true);
        }

        // Records the full selection in the session only when it is non-empty.
        if (allSelectedContractSyncIds.Count > 0)
        {
            HasUserSession.SetLoadingContractSyncIds(Configuration.AllSelectedContractSyncIds);
        }

        // Uses the contract ids the session holds for this loader type, not only the ones loaded
        // in this run.
        await DoAutoSelectTopLevelSystemIfNeededAsync(HasUserSession.GetContractSyncIdsForDataLoaderType(GetDataLoaderType()), ct);
    }

    /// <inheritdoc />
    protected override Task ResolveWorkFormDataAsync(CancellationToken ct)
    {
        // The step is reported before resolution starts so progress moves on even if the resolver
        // has nothing to do.
        ReportStep(DataLoadProgressStep.ResolvingWorkForms);
        return new WorkFormProductionCellDataLoaderResolver(DataActionExecutor, DownloadManager, FileManager, HasUserSession, Configuration.ContractSyncIdsToLoad)
            .Resolve(ct);
    }

    /// <inheritdoc />
    protected override async Task GetReferenceOnlyDevicesAsync(CancellationToken ct)
    {
        // With no production-cell devices the step is still reported so progress does not stall on
        // it.
        if (devicesInProductionCellsSyncIds.Count == 0)
        {
            ReportStep(DataLoadProgressStep.LoadingDeviceData);
            return;
        }

        // The first pass downloads the whole shared set itself; later passes download only the
        // newly found parents.
        var deviceSyncIds = devicesInProductionCellsSyncIds;

        // Walks up the device hierarchy one level per pass. Each pass downloads the current batch,
        // then queries the local database for reference-only parents of those devices, which
        // become the next batch and are added to the shared set. For example, device A with
        // reference-only parent P gives {A}, then {P}, then P's reference-only parent or an empty
        // set, which ends the loop.
        while (deviceSyncIds.Count != 0)
        {
            try
            {
                await DownloadReferenceDeviceBatchAsync(deviceSyncIds, ct);
            }
            catch (HttpStatusCodeException notFoundException) when (notFoundException.StatusCode == HttpStatusCode.NotFound)
            {
                /* This indicates that the device  no longer exists, has been disabled, or the user no longer has access,
                 and should be ignored.*/
                notFoundException.OnIgnoredException();
                Logger.LogDebug(notFoundException, "Device is either not found / user has no access / disabled");
                break;
            }

            // The query runs after the download so parent rows stored by that download can be
            // found locally.
            deviceSyncIds = await DataActionExecutor.Run(async (dc, ct) =>
                {
                    return await GetReferenceDeviceSyncIdsAsync(dc, deviceSyncIds, MaxBatchSize, ct);
                }, ct);

            if (deviceSyncIds.Count > 0)
            {
                devicesInProductionCellsSyncIds.UnionWith(deviceSyncIds);
            }
        }
    }

    private async Task DownloadReferenceDeviceBatchAsync(HashSet<long> deviceSyncIds, CancellationToken ct)
    {
        // At or below AppConstants.DeviceCountForBatching a single request is made. Larger sets
        // are ordered ascending and split into batches of that size, with cancellation checked
        // before each batch.
        if (deviceSyncIds.Count <= AppConstants.DeviceCountForBatching)
        {
            await new GetDevicesNetworkAction(deviceSyncIds)
                .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingDeviceData))
                .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

            return;
        }

        await CollectionMemoryHelper.ProcessInBatchesAsync(
            deviceSyncIds.OrderBy(syncId => syncId),
            AppConstants.DeviceCountForBatching,
            async batch =>
            {
                ct.ThrowIfCancellationRequested();

                await new GetDevicesNetworkAction(batch.ToHashSet())
                    .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingDeviceData))
                    .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
            });
    }

    /// <inheritdoc />
    protected override async Task LoadDrawingDeviceDataAsync(
        ISet<long>? contractSyncIds,
        ISet<long>? drawingSyncIds,
        CancellationToken ct)
    {
        // Nothing to scope the request by; the step is still reported so progress advances.
        if (contractSyncIds is null or { Count: 0 } && drawingSyncIds is null or { Count: 0 })
        {
            ReportStep(DataLoadProgressStep.LoadingDrawingDeviceMappings);
            return;
        }

        // Mappings are only requested for production-cell devices, so an empty set means there is
        // nothing to request.
        if (devicesInProductionCellsSyncIds.Count == 0)
        {
            ReportStep(DataLoadProgressStep.LoadingDrawingDeviceMappings);
            return;
        }

        // Restricts the request to production-cell devices, so only drawings containing those
        // devices are mapped.
        var networkAction = new GetDrawingDevicesNetworkAction(contractSyncIds, drawingSyncIds)
        {
            DeviceSyncIds = devicesInProductionCellsSyncIds,
        };

        await networkAction
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingDrawingDeviceMappings))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

        // Drawing ids are read from the action after it has run and accumulated for
        // GenerateBatchDrawingDownloadsAsync.
        if (networkAction.DrawingSyncIds is { Count: > 0 })
        {
            drawingSyncIdsForDevicesInProductionCells.UnionWith(networkAction.DrawingSyncIds);
        }
    }

    private async Task LoadDeviceAccModelsForProductionCellAsync(
        ISet<long> contractSyncIds,
        CancellationToken ct)
    {
        if (contractSyncIds is not { Count: > 0 })
        {
            return;
        }

        // Unlike the other steps, this uses every local device linked to any of the contracts, not
        // only production-cell devices.
        var deviceSyncIds = await GetDeviceSyncIdsForContractSyncIdsAsync(contractSyncIds, ct);
        if (deviceSyncIds.Count == 0)
        {
            return;
        }

        await LoadDeviceAccModelsByDeviceAsync(deviceSyncIds, ct);
    }

    private Task<HashSet<long>> GetDeviceSyncIdsForContractSyncIdsAsync(
        ISet<long> contractSyncIds,
        CancellationToken ct)
    {
        return DataActionExecutor.Run(
            async (dc, ct) =>
            {
                // Devices or contracts without a SyncId are excluded, so only server-known rows
                // are matched and the casts to long cannot see null.
                var deviceSyncIds = dc.Set<Device>()
                    .Where(device => device.SyncId != null
                                     && device.Contracts.Any(deviceContract =>
                                         deviceContract.Contract.SyncId != null &&
                                         contractSyncIds.Contains((long)deviceContract.Contract.SyncId)))
                    .Select(device => (long)device.SyncId!);

                return await deviceSyncIds.ToHashSetAsync(ct);
            },
            ct);
    }

    /// <inheritdoc />
    protected override async Task DoSynchronizeLoaderSpecificDataAsync(
        ISet<long>? contractSyncIds,
        Dictionary<long, string>? syncIdToContractNameDictionary,
        long? updatedAfter,
        User userBeforeSynchronization,
        CancellationToken ct)
    {
        // A null contractSyncIds or syncIdToContractNameDictionary throws here because both are
        // dereferenced with the null-forgiving operator.
        foreach (var contractSyncId in contractSyncIds!)
        {
            var currentProductionCellLoadConfigurations =
                contractLoadConfigurations.FirstOrDefault(c => c.ContractSyncId == contractSyncId);

            // Contracts with no processed configuration are skipped entirely, and their previous
            // configurations are not updated in the session.
            if (currentProductionCellLoadConfigurations is null)
            {
                continue;
            }

            var productionCellCaseSyncIds = new HashSet<long>();
            var workTicketSyncIds = new HashSet<long>();
            // A contract flagged for delete-and-reload drops its updatedAfter, so every request
            // below fetches its full data.
            var shouldForceFullContractSync = currentProductionCellLoadConfigurations.ShouldDeleteAndReloadContractData;
            var productionCellUpdatedAfter = shouldForceFullContractSync ? null : updatedAfter;
            // Missing names fall back to AppResources.UnknownInternal and are used only for
            // progress text.
            var contractName = syncIdToContractNameDictionary!.GetValueOrDefault(contractSyncId, AppResources.UnknownInternal);

            // One request per production cell, each limited to that cell's system element type
            // ids.
            foreach (var productionCellLoadConfiguration in currentProductionCellLoadConfigurations.LoadConfigurations)
            {
                var getProductionCellDataNetworkAction = new GetProductionCellDataNetworkAction(
                        new HashSet<long> { contractSyncId },
                        new HashSet<long> { productionCellLoadConfiguration.SyncId },
                        productionCellLoadConfiguration.SystemElementTypeIds,
                        HasUserSession,
                        productionCellUpdatedAfter)
                {
                    Progress = Configuration.Progress,
                };

                try
                {
                    await getProductionCellDataNetworkAction
                        .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingProductionCells, new DataLoadProgressTokens { ContractName = contractName }))
                        .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
                }
                catch (ProductionCellDataDeserializationException ex)
                {
                    // NB: Historical server data can no longer be deserialized by this client version.
                    // Skip only the poisoned slice so one archived system does not block the rest of the sync.
                    HandleRecoverableDeserializationFailure(ex, contractSyncId, productionCellLoadConfiguration, productionCellUpdatedAfter);
                    continue;
                }

                // Ids are collected only after a successful request, and they feed the form-task,
                // PM-task and device steps below.
                devicesInProductionCellsSyncIds.UnionWith(getProductionCellDataNetworkAction.AllDeviceSyncIdsForRequest);
                productionCellCaseSyncIds.UnionWith(getProductionCellDataNetworkAction.AllCaseSyncIdsForRequest);
                workTicketSyncIds.UnionWith(getProductionCellDataNetworkAction.AllWorkTicketSyncIdsForRequest);
            }

            // Form tasks are requested only when the production cells returned at least one case
            // or work ticket.
            if (productionCellCaseSyncIds.Count > 0 || workTicketSyncIds.Count > 0)
            {
                await new GetFormTasksByContractNetworkAction(
                        contractSyncId,
                        productionCellUpdatedAfter,
                        productionCellCaseSyncIds,
                        workTicketSyncIds)
                    .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingFormTasks, new DataLoadProgressTokens { ContractName = contractName }))
                    .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
            }

            if (productionCellCaseSyncIds.Count > 0)
            {
                // Keeps only the cases whose local category has type Pm; other case types get no
                // task request.
                var pmCaseSyncIds = await DataActionExecutor.Run(
                    (dc, ct) => GetPmCaseSyncIdsOnlyAsync(dc, productionCellCaseSyncIds, ct), ct);

                if (pmCaseSyncIds.Count > 0)
                {
                    var getTasksByContractNetworkAction = new GetTasksByContractNetworkAction(contractSyncId, productionCellUpdatedAfter, pmCaseSyncIds, null);

                    await getTasksByContractNetworkAction
                        .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingTasks, new DataLoadProgressTokens { ContractName = contractName }))
                        .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

                    // Devices referenced by these PM tasks join the production-cell device set.
                    devicesInProductionCellsSyncIds.UnionWith(getTasksByContractNetworkAction.DeviceSyncIds);
                }
            }

            // Updated devices are looked up only on incremental syncs; a null updatedAfter means a
            // full fetch was already requested.
            if (productionCellUpdatedAfter != null)
            {
                await LoadUpdatedDevicesFromServerAsync(contractSyncId, contractName, productionCellUpdatedAfter.Value, ct);
            }

            // Stored after every cell of the contract has been attempted, including slices skipped
            // by deserialization failures.
            HasUserSession.SetPreviousProductionCellLoadConfigurations(contractSyncId, currentProductionCellLoadConfigurations);
        }
    }

    /// <summary>
    /// Gets a list of unique reference-only <see cref="Device"/> entity sync ids
    /// </summary>
    public static async Task<HashSet<long>> GetReferenceDeviceSyncIdsAsync(DataContext dc, HashSet<long> deviceSyncIds, int maxBatchSize, CancellationToken ct)
    {
        // Counts above MaxBatchSize are split into batches of that size and the per-batch results
        // are unioned. For example, 4000 ids give batches of 1500, 1500 and 1000. An empty input
        // returns a new empty set without querying.
        var deviceSyncIdHashsetCount = deviceSyncIds.Count;

        if (deviceSyncIdHashsetCount > MaxBatchSize)
        {
            HashSet<long> allResults = [];

            await CollectionMemoryHelper.ProcessInBatchesAsync(deviceSyncIds, MaxBatchSize, async batch =>
            {
                var batchResults = await GetReferenceDeviceSyncIdsForBatchAsync(dc, batch.ToHashSet(), ct);
                allResults.UnionWith(batchResults);
            });

            return allResults;
        }

        return deviceSyncIdHashsetCount == 0 ? [] : await GetReferenceDeviceSyncIdsForBatchAsync(dc, deviceSyncIds, ct);
    }

    private static async Task<HashSet<long>> GetReferenceDeviceSyncIdsForBatchAsync(DataContext dc, HashSet<long> deviceSyncIds, CancellationToken ct)
    {
        // First finds the local row Ids of the parents of the given devices, then keeps only those
        // parents that are reference-only and have a SyncId, returning their sync ids.
        var parentIds = await dc.Set<Device>()
            .Where(device => device.ParentId != null && device.SyncId != null && deviceSyncIds.Contains((long)device.SyncId))
            .Select(device => (long)device.ParentId!)
            .ToHashSetAsync(ct);

        // No parents means no reference-only parents, so the empty set is returned without the
        // second query.
        if (parentIds.Count == 0)
        {
            return parentIds;
        }

        var refDeviceSyncIds = await dc.Set<Device>().RefOnly().Where(device => parentIds.Contains(device.Id) && device.SyncId != null)
            .Select(device => (long)device.SyncId!)
            .ToHashSetAsync(ct);

        return refDeviceSyncIds;
    }

    private async Task LoadUpdatedDevicesFromServerAsync(long contractSyncId, string contractName, long updatedAfter, CancellationToken ct)
    {
        // Asks the server for devices of this contract changed after updatedAfter, scoped to this
        // loader type.
        var networkAction = new GetDevicesByContractNetworkAction(
            HasUserSession,
            new HashSet<long> { contractSyncId },
            updatedAfter,
            GetDataLoaderType());

        await networkAction
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingUpdatedDevices, new DataLoadProgressTokens { ContractName = contractName }))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);

        if (networkAction.DeviceSyncIds.Count == 0)
        {
            return;
        }

        var serverDeviceSyncIds = networkAction.DeviceSyncIds.ToHashSet();
        if (serverDeviceSyncIds.Count == 0)
        {
            return;
        }

        // Keeps only returned device sync ids that already have a local row, querying in chunks
        // from SqliteParameterChunker so each IN list stays within SQLite's variable limit.
        var matchingDeviceSyncIds = await DataActionExecutor.Run(async (dc, ct) =>
        {
            var matchedLocalDeviceSyncIds = new HashSet<long>();

            foreach (var serverDeviceSyncIdChunk in SqliteParameterChunker.Chunk(serverDeviceSyncIds))
            {
                ct.ThrowIfCancellationRequested();

                var chunkMatches = await dc.Set<Device>()
                    .Where(device => device.SyncId != null && serverDeviceSyncIdChunk.Contains((long)device.SyncId))
                    .Select(device => (long)device.SyncId!)
                    .ToHashSetAsync(ct);

                matchedLocalDeviceSyncIds.UnionWith(chunkMatches);
            }

            return matchedLocalDeviceSyncIds;
        }, ct);

        // Server devices with no local row are not added to the production-cell set.
        if (matchingDeviceSyncIds.Count == 0)
        {
            return;
        }

        devicesInProductionCellsSyncIds.UnionWith(matchingDeviceSyncIds);
    }

    /// <summary>
    /// Two requests over the same device set with different flag pairs. Only the first reports the
    /// progress step; the second is wrapped in a CompositeNetworkAction.
    /// </summary>
    private async Task DoDownloadDeviceUpdatesAsync(CancellationToken ct)
    {
        if (devicesInProductionCellsSyncIds.Count == 0)
        {
            return;
        }

        await new GetDeviceUpdatesNetworkAction(null, devicesInProductionCellsSyncIds, null, true, false)
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingDeviceTransitions))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
        await new CompositeNetworkAction(new GetDeviceUpdatesNetworkAction(null, devicesInProductionCellsSyncIds, null, false, true))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    private async Task DoDownloadOpenCasesAsync(CancellationToken ct)
    {
        if (devicesInProductionCellsSyncIds.Count == 0)
        {
            return;
        }

        // Cases in PM and Task categories are excluded, so open cases are fetched only for the
        // other category types; categories with a null Type or SyncId are also left out.
        var pmAndTaskCategoryTypes = new HashSet<MaintenanceCategoryType>
        {
            MaintenanceCategoryType.Pm,
            MaintenanceCategoryType.Task
        };

        var srCategoryIdsForType = await DataActionExecutor.Run((dc, ct) =>
        {
            return dc.Set<SRCategory>()
                .Where(it => (it.SyncId != null) && (it.Type != null) && !pmAndTaskCategoryTypes.Contains(it.Type.Value))
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct);
        }, ct);

        // The category filter uses server sync ids, unlike GetPmCaseSyncIdsOnlyAsync, which
        // matches local category Ids.
        await new GetContractsDevicesNetworkAction(devicesInProductionCellsSyncIds, srCategoryIdsForType, SRForContractsAndDevicesGetListSRStatus.All)
            .WithPreAction(() => ReportStep(DataLoadProgressStep.LoadingOpenCases))
            .Run(NetworkActionExecutor, DataActionExecutor, MemoryMonitor, ct);
    }

    /// <summary>
    /// With no drawings collected nothing is generated and no step is reported.
    /// </summary>
    private async Task GenerateBatchDrawingDownloadsAsync(CancellationToken ct, bool includeProgress = true)
    {
        if (drawingSyncIdsForDevicesInProductionCells.Count == 0)
        {
            return;
        }

        // When false, neither the step nor the action's Progress is set, so the action runs
        // without progress events.
        if (includeProgress)
        {
            ReportStep(DataLoadProgressStep.GeneratingDrawingDownloads);
        }

        var generateBatchDrawingsDownloadDataAction = new GenerateBatchDrawingsDownloadDataAction(DrawingManager, DownloadManager)
        {
            /*
                * NB: Batch drawing generation removes existing drawing-download rows and replaces the
                * external artifact inside a database transaction. Reporting progress as the action executes
                * during that window creates visible GUI events while progress requests can interleave SQLite
                * commands over the same connection. Unscoped downloads are background catalog work, while work
                * order downloads keep their outer progress reporter in the post-data-load stage.
                */
            Progress = includeProgress ? Configuration.Progress : null,
            DrawingSyncIds = drawingSyncIdsForDevicesInProductionCells,
        };

        // The action runs through DataActionExecutor with the data context it supplies.
        await DataActionExecutor.Run(generateBatchDrawingsDownloadDataAction.Execute, ct);
    }

    /// <summary>
    /// Maps sync ids to local contract Ids first; when none exist locally nothing is deleted and
    /// the finish log is not written. KeepContract is true, so the contract rows stay while their
    /// data is removed.
    /// </summary>
    private async Task DoDeleteLocalContractDataAsync(ISet<long> contractSyncIds, CancellationToken ct)
    {
        await DataActionExecutor.Run(async (dc, ct) =>
        {
            var totalWatch = Stopwatch.StartNew();

            Logger.LogInformation("Deleting local contract data for sync ids: {SyncIds}", string.Join(", ", contractSyncIds));
            var contractIds = await dc.GetContractIdsForSyncIdsAsync(contractSyncIds, ct);
            if (contractIds.Count == 0)
            {
                return;
            }

            await new DeleteLocalContractDataAction(
                new DeleteLocalContractDataActionConfiguration
                {
                    ContractIds = contractIds,
                    ContractIdsBeingLoaded = contractIds,
                    FileManager = FileManager,
                    DrawingManager = DrawingManager,
                    ServerUpdateQueueService = ServerUpdateQueueService,
                    HasUserSession = HasUserSession,
                    EventBus = EventBus,
                    KeepContract = true,
                    ByPassContractStoreModels = false,
                    Progress = Configuration?.Progress,
                })
            .Execute(dc, ct);

            Logger.LogInformation("Finished local contract data deletion. SyncId(s): {SyncId}. Elapsed: {Elapsed}", string.Join(", ", contractSyncIds), totalWatch.Elapsed);
        }, ct);
    }

    /// <summary>
    /// Two queries: local Ids of categories with type Pm, then cases among the given sync ids whose
    /// CategoryId is one of those Ids. For example, cases {10, 11} where only 11 has a Pm category
    /// give {11}. With no Pm categories an empty set is returned without the second query.
    /// </summary>
    private static async Task<HashSet<long>> GetPmCaseSyncIdsOnlyAsync(
        DataContext dc,
        HashSet<long> productionCellCaseSyncIds,
        CancellationToken ct)
    {
        var pmSrCategoryTypeIds = await dc.Set<SRCategory>()
            .Where(it => it.Type == MaintenanceCategoryType.Pm)
            .Select(it => it.Id)
            .ToHashSetAsync(ct);

        if (pmSrCategoryTypeIds.Count == 0)
        {
            return [];
        }

        var pmCaseSyncIds = await dc.Set<SR>()
            .Where(it =>
                it.SyncId != null &&
                it.CategoryId != null &&
                productionCellCaseSyncIds.Contains(it.SyncId.Value) &&
                pmSrCategoryTypeIds.Contains(it.CategoryId.Value))
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct);

        return pmCaseSyncIds;
    }

    /// <summary>
    /// Marks a full reload both durably and for this run, logs the skipped slice, then reports it.
    /// Any exception from reporting is logged and swallowed, so a skipped slice never fails the
    /// load.
    /// </summary>
    private void HandleRecoverableDeserializationFailure(
        ProductionCellDataDeserializationException exception,
        long contractSyncId,
        ProductionCellLoadConfiguration loadConfiguration,
        long? updatedAfter)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(loadConfiguration);

        SetNeedsFullReloadFlag(HasUserSession.UserSession.Store);
        reloadFlagWasRequestedDuringSynchronization = true;

        var context = new ProductionCellRecoverableErrorContext
        {
            ContractSyncId = contractSyncId,
            ProductionCellSyncId = loadConfiguration.SyncId,
            Endpoint = exception.Endpoint,
            UpdatedAfter = updatedAfter,
            SystemElementTypeIds = [.. loadConfiguration.SystemElementTypeIds.OrderBy(it => it)],
        };

        Logger.LogWarning(
            exception,
            "Skipping production cell sync slice for contract {ContractSyncId}, production cell {ProductionCellSyncId}, endpoint {Endpoint}.",
            contractSyncId,
            loadConfiguration.SyncId,
            exception.Endpoint);

        try
        {
            ReportRecoverableDeserializationFailure(exception, context);
        }
        catch (Exception reportingException)
        {
            // NB: The recoverable failure is already handled by skipping this slice. A telemetry or GUI reporting
            // failure must not turn that safeguard into the full data-loader failure it is meant to prevent.
            reportingException.OnIgnoredException();
            Logger.LogWarning(
                reportingException,
                "Failed to report recoverable production cell sync error for contract {ContractSyncId}, production cell {ProductionCellSyncId}.",
                contractSyncId,
                loadConfiguration.SyncId);
        }
    }

    private static void ReportRecoverableDeserializationFailure(
        ProductionCellDataDeserializationException exception,
        ProductionCellRecoverableErrorContext context)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(context);

        // NB: Deserialization can fail either while pulling bytes from a gRPC stream or while applying those bytes
        // to local entities. Attach the same forensic tags to both cases for Sentry filtering.
        ProductionCellDataDeserializationException diagnosticException = exception;

        // Every value is formatted with the invariant culture; a null UpdatedAfter, meaning a full
        // fetch, is tagged as AppResources.UnknownInternal, and element type ids are sorted so
        // equal slices get equal tags.
        var tags = new Dictionary<string, string>
        {
            ["ContractSyncId"] = context.ContractSyncId.ToString(CultureInfo.InvariantCulture),
            ["ProductionCellSyncId"] = context.ProductionCellSyncId.ToString(CultureInfo.InvariantCulture),
            ["Endpoint"] = context.Endpoint,
            ["UpdatedAfter"] = context.UpdatedAfter?.ToString(CultureInfo.InvariantCulture) ?? AppResources.UnknownInternal,
            ["SystemElementTypeIds"] = string.Join(",", context.SystemElementTypeIds.OrderBy(it => it)),
        };

        // The tag dictionary built above is the only context passed along with the exception.
        CrashHelper.TrackError(diagnosticException, tags, null, true);
    }

    /// <summary>
    /// Not forced: nothing changes. Forced and a new failure occurred this run: only the transient
    /// flag is cleared, so the durable flag makes the next run full again. Forced with no new
    /// failure: both flags are cleared.
    /// </summary>
    private void ClearConsumedFullReloadFlagIfNeeded(bool forceFullSyncNextTime)
    {
        if (!forceFullSyncNextTime)
        {
            return;
        }

        var store = HasUserSession.UserSession.Store;
        if (reloadFlagWasRequestedDuringSynchronization)
        {
            store.Set("ProductionCellForceFullSyncNextTime", false);
            return;
        }

        ClearNeedsFullReloadFlag(store);
    }

    /// <summary>
    /// Carries the identifying details of a skipped slice from
    /// HandleRecoverableDeserializationFailure into the reported tags.
    /// </summary>
    private sealed class ProductionCellRecoverableErrorContext
    {
        public long ContractSyncId { get; init; }

        public long ProductionCellSyncId { get; init; }

        public long? UpdatedAfter { get; init; }

        public string Endpoint { get; init; } = AppResources.UnknownInternal;

        public IReadOnlyList<long> SystemElementTypeIds { get; init; } = [];
    }

    /// <summary>
    /// Uses contractLoadConfigurations, so it must run after the configuration manager's Process
    /// call.
    /// </summary>
    private HashSet<long> ResolveShouldBeDeletedContractSyncIds()
    {
        return contractLoadConfigurations
            .Where(c => c.ShouldDeleteAndReloadContractData)
            .Select(c => c.ContractSyncId)
            .ToHashSet();
    }

    private async Task DeleteLocalContractDataIfNeededAsync(HashSet<long> shouldBeDeletedContractSyncIds, CancellationToken ct)
    {
        if (shouldBeDeletedContractSyncIds.Count > 0)
        {
            await DoDeleteLocalContractDataAsync(shouldBeDeletedContractSyncIds, ct);
        }
    }

    private async Task SynchronizeStaticDataIfNeededAsync(HashSet<long> shouldBeDeletedContractSyncIds, CancellationToken ct)
    {
        // Static data is refreshed when the configuration asks for it or when any contract is
        // being rebuilt, over all contracts the session holds for this loader type.
        if (Configuration.SynchronizeStaticData || shouldBeDeletedContractSyncIds.Count > 0)
        {
            await SynchronizeStaticDataAsync(GetAllLoadedContractSyncIds(Configuration.HasUserSession.GetContractSyncIdsForDataLoaderType(GetDataLoaderType())), ct);
        }
    }

    private async Task DoLoadProductionCellsAsync(ISet<long>? contractSyncIds, long? updatedAfter, User userBeforeSynchronization, CancellationToken ct)
    {
        // The timestamp is captured before any loading, so later incremental syncs ask for changes
        // from the start of this run.
        var contractLastSyncDateTime = DateTime.Now;
        contractSyncIds ??= new HashSet<long>();
        var contractCount = contractSyncIds.Count;

        // Once the session has synchronized, loading switches to incremental resync of tracked
        // contracts and the first-load path below is skipped.
        if (Configuration.HasUserSession.UserSession.HasSynchronized)
        {
            await DoDataSynchronizationAsync(contractLastSyncDateTime, userBeforeSynchronization, ct);
            return;
        }

        var contractIndex = 0;
        foreach (var contractSyncId in contractSyncIds)
        {
            contractIndex++;
            await DoLoadDataByLoaderAsync(contractSyncId, updatedAfter, userBeforeSynchronization, contractIndex, contractCount, ct);
        }

        await SynchronizeProjectSpecificDataAsync(Configuration.AllSelectedContractSyncIds ?? ImmutableHashSet<long>.Empty, ct);

        // Records one model per requested contract with the captured time, which
        // DoDataSynchronizationAsync later reads as each contract's last sync date.
        Configuration.HasUserSession.SetDataLoaderTypeLoadModels(contractSyncIds
            .Select(contractSyncId => new ContractStoreModel
            {
                ContractSyncId = contractSyncId,
                LastSynchronizationDate = contractLastSyncDateTime
            }).ToList());
    }

    private async Task DoDataSynchronizationAsync(DateTime contractLastSyncDateTime, User userBeforeSynchronization, CancellationToken ct)
    {
        // Reset before use so a failure marker from an earlier run cannot affect flag clearing in
        // this one.
        reloadFlagWasRequestedDuringSynchronization = false;

        try
        {
            var contractModels = Configuration.HasUserSession.GetDataLoaderTypeLoadModels();
            // Read once, so every contract in this run uses the same full-or-incremental decision.
            var forceFullSyncNextTime = GetNeedsFullReloadFlag(HasUserSession.UserSession.Store);
            var currentlySynchronizedContractSyncIds = new HashSet<long>();
            var contractSyncIdsToLoad = Configuration.ContractSyncIdsToLoad;
            var contractCount = contractSyncIdsToLoad?.Count ?? 0;
            var contractIndex = 0;

            // Working copy keyed by contract sync id; duplicate ContractSyncIds in the stored
            // models would make ToDictionary throw.
            var workingModels = contractModels?.ToDictionary(
                    m => m.ContractSyncId,
                    m => m) ?? new Dictionary<long, ContractStoreModel>();

            if (contractModels is { Count: > 0 })
            {
                currentlySynchronizedContractSyncIds.UnionWith(contractModels.Select(it => it.ContractSyncId));
                // Tracked contracts are loaded per stored last-update date, each from that date
                // unless a full sync is forced.
                foreach (var (updateAfter, contractSyncIds) in GetLastUpdateContractSyncIdMapping(contractModels))
                {
                    foreach (var contractSyncId in contractSyncIds)
                    {
                        var contractUpdatedAfter = ResolveContractUpdatedAfterForSync(
                            forceFullSyncNextTime,
                            updateAfter);

                        contractIndex++;
                        await DoLoadDataByLoaderAsync(contractSyncId, contractUpdatedAfter, userBeforeSynchronization, contractIndex, contractCount, ct);
                        // The model is updated right after each contract loads, so contracts
                        // finished before a later failure keep their new sync time.
                        UpdateAndSaveContractModel(workingModels, contractSyncId, contractLastSyncDateTime);
                    }
                }
            }

            // Loads requested contracts that are not yet tracked, continuing the progress index
            // from the tracked ones.
            var (newContractModels, newContractCount) =
                await DoLoadNewContractsAsync(contractSyncIdsToLoad, currentlySynchronizedContractSyncIds, contractLastSyncDateTime, userBeforeSynchronization, contractIndex, contractCount, ct);

            if (newContractModels is { Count: > 0 })
            {
                foreach (var model in newContractModels)
                {
                    UpdateAndSaveContractModel(workingModels, model.ContractSyncId, model.LastSynchronizationDate);
                }
            }

            // Keeps the progress index in step after the new contracts have been loaded.
            contractIndex += newContractCount;

            await SynchronizeProjectSpecificDataAsync(Configuration.AllSelectedContractSyncIds ?? ImmutableHashSet<long>.Empty, ct);
            // Delete if requested
            if (Configuration.ContractSyncIdsToDelete is { Count: > 0 })
            {
                // Deleted contracts lose their tracking, so selecting one again later loads it as
                // a new contract.
                await DoDeleteLocalDataIfEnabledAsync(ct);

                // Remove tracking for deleted contracts which will force a subsequent re-sync as needed.
                foreach (var contractSyncId in Configuration.ContractSyncIdsToDelete)
                {
                    workingModels.Remove(contractSyncId);
                }

                /*
                 * If a targeted delete/rebuild consumed the full-catalog request, store the rebuilt catalog before
                 * deleting force-sync state. Leaving the transient flag behind after unchecking contracts would cause
                 * the next check-for-updates operation to widen into a heavy full sync across the user's other projects.
                 */
                SaveAllContractModels(workingModels);
                // Models are saved before flags are cleared, so a forced full sync is only marked
                // consumed once the rebuilt catalog is stored.
                ClearConsumedFullReloadFlagIfNeeded(forceFullSyncNextTime);
            }
            else
            {
                SaveAllContractModels(workingModels);
                ClearConsumedFullReloadFlagIfNeeded(forceFullSyncNextTime);
                // Disk-space recovery runs only when no contracts were deleted in this run.
                await DoRecoverUnusedDiskSpaceIfEnabledAsync(ct);
            }
        }
        finally
        {
            // Cleared on every exit, including exceptions, so a later run starts with no stale
            // failure marker.
            reloadFlagWasRequestedDuringSynchronization = false;
        }
    }
}
