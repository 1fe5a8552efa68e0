/*
 * Downloads devices from the server, for the given contracts or without a contract filter when
 * none are given, and imports them into the local DataContext. It runs in two steps: FetchData
 * either fills DeviceMdtos and DeviceSyncIds, or, when streaming JSON import applies, only keeps
 * the client so that ProcessData downloads and imports in one streamed pass. Imports run in
 * chunks, and each chunk first removes existing device relations when the load type calls for it.
 * Local devices are then checked against the server's device-to-contract mapping, and devices the
 * user can no longer reach are deleted. That check only runs if PresetAlreadyOnDeviceDeviceSyncIds
 * was called before fetching, because an empty local id set turns it off.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Frozen;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Actions.Network
{
    public sealed class GetDevicesByContractNetworkAction(IHasUserSession hasUserSession,
                                                             ICollection<long>? contractIds,
                                                             long? updatedAfter,
                                                             DataLoaderType dataLoaderType) : AbstractTwoStepNetworkAction
    {
        #region Constants

        /// <summary>
        /// Number of contract ids sent per request when devices are fetched by contract. Batching
        /// by device id uses AppConstants.DeviceCountForBatching instead.
        /// </summary>
        private const int BatchSize = 200;
        private const string TypeName = nameof(GetDevicesByContractNetworkAction);

        #endregion

        #region Ctor Provided Dependencies

        private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        /// <summary>
        /// Null or empty means no contract filter: devices are requested without contract ids, and
        /// the local baseline covers every enabled, synced device.
        /// </summary>
        private readonly ICollection<long>? contractIds = contractIds;
        /// <summary>
        /// When set, requests are incremental and the per-contract device id pre-fetch is skipped.
        /// It also lifts the full-contract-load exemption that otherwise turns off relation removal
        /// and reconciliation.
        /// </summary>
        private readonly long? updatedAfter = updatedAfter;
        /// <summary>
        /// ByAssignment forces returnAllIds on requests, and the loader type also selects the
        /// deletion rule used during reconciliation.
        /// </summary>
        private readonly DataLoaderType dataLoaderType = dataLoaderType;

        #endregion

        #region Private Fields

        /// <summary>
        /// Ids the server reports as accessible, filled from result Ids or from the stream's
        /// idsOut. The code only checks whether this set is empty, as a gate before deletion.
        /// </summary>
        private readonly HashSet<long> allServerDeviceIds = [];
        /// <summary>
        /// The server's contract ids for each already-local device, used to decide which local
        /// devices lost access.
        /// </summary>
        private readonly HashSet<DeviceContractMap_MDTO> deviceContractMapMdtos = [];
        /// <summary>
        /// Baseline of enabled, synced local devices. It stays empty unless
        /// PresetAlreadyOnDeviceDeviceSyncIds ran, and while it is empty reconciliation is skipped.
        /// </summary>
        private readonly HashSet<long> deviceSyncIdsAlreadyOnDevice = [];
        /// <summary>
        /// Set by FetchData to defer the whole download to ProcessData. ProcessData resets it
        /// together with streamingClient.
        /// </summary>
        private bool useStreamingInProcess;
        private ImmsClient? streamingClient;

        #endregion

        /// <summary>
        /// When true, downloaded devices are not kept in DeviceMdtos, only their ids go to
        /// DeviceSyncIds, and the streaming path is never chosen.
        /// </summary>
        public bool DoNotProcessReceivedDevices { get; init; }

        /// <summary>
        /// Filled only by the non-streaming path. The streaming path imports devices as they arrive
        /// and records only their ids.
        /// </summary>
        public ISet<Device_MDTO> DeviceMdtos { get; } = new HashSet<Device_MDTO>();

        public ISet<long> DeviceSyncIds { get; } = new HashSet<long>();

        /// <summary>
        /// Must run before FetchData for reconciliation to happen. It unions rather than replaces,
        /// so repeated calls accumulate ids.
        /// </summary>
        public async Task PresetAlreadyOnDeviceDeviceSyncIds(DataContext dc, CancellationToken ct = default)
        {
            deviceSyncIdsAlreadyOnDevice.UnionWith(await DoGetDeviceSyncIdsCurrentlyOnDeviceAsync(dc, ct));
        }

        public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(client);
            ct.ThrowIfCancellationRequested();

            // Streaming needs the branch switch and a JSON serializer. No request is made here;
            // the client is kept for ProcessData.
            if (!DoNotProcessReceivedDevices &&
                BranchBehaviors.IsUsingStreamingJsonImport &&
                client.DtoSerializer is JsonDtoSerializer)
            {
                useStreamingInProcess = true;
                streamingClient = client;
                return;
            }

            await FetchDataTraditionalAsync(client, ct);
        }

        public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            ct.ThrowIfCancellationRequested();

            if (useStreamingInProcess)
            {
                // The flag and the client are cleared before streaming starts, so a repeated
                // ProcessData call does not stream a second time.
                var client = streamingClient ?? throw new InvalidOperationException("Streaming client was not initialized.");
                useStreamingInProcess = false;
                streamingClient = null;
                await ExecuteStreamingAsync(dc, client, ct);
                return;
            }

            await ProcessTraditionalDataAsync(dc, ct);
        }

        /// <summary>
        /// Public entry that fetches and imports in one call. It rechecks the same conditions as
        /// FetchData and, if they fail, runs the non-streaming fetch followed by processing.
        /// </summary>
        public async Task ExecuteStreamingAsync(
            DataContext dc,
            ImmsClient client,
            CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(client);

            if (DoNotProcessReceivedDevices ||
                !BranchBehaviors.IsUsingStreamingJsonImport ||
                client.DtoSerializer is not JsonDtoSerializer)
            {
                await ExecuteTraditionalAsync(dc, client, ct);
                return;
            }

            try
            {
                await ExecuteStreamingOnlyAsync(dc, client, ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // When the helper judges the failure recoverable for this token, the whole
                // download restarts on the non-streaming path. Ids already added to DeviceSyncIds
                // stay, and the set keeps repeated ids once.
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                await ExecuteTraditionalAsync(dc, client, ct);
            }
        }

        private async Task FetchDataTraditionalAsync(
            ImmsClient client,
            CancellationToken ct)
        {
            // Only ByAssignment loads or incremental loads ask the server to also return all
            // accessible ids. For example, a Contract load with updatedAfter set gives true;
            // without updatedAfter it gives false.
            var returnAllIds = dataLoaderType == DataLoaderType.ByAssignment || updatedAfter != null;

            // With no contracts given, a single request fetches all devices.
            if (contractIds == null || contractIds.Count <= 0)
            {
                // fetch data from remote server.
                UpdateActionData(await client.Device.AllEntities(updatedAfter: updatedAfter, returnAllIds: returnAllIds, ct: ct));

                await DoSetDeviceContractMappingAsync(client, ct);

                return;
            }

            // Only a full, non-incremental contract load first asks which device ids belong to the
            // contracts. Incremental loads leave this null and request by contract id.
            var deviceSyncIdsToFetch = updatedAfter == null
                ? await DoGetAllDeviceIdsForContractsAsync(client, contractIds.ToHashSet(), ct)
                : null;

            // If the pre-fetch returns more ids than DeviceCountForBatching, devices are requested
            // by id in batches of that size with dependencies skipped. Otherwise contract ids are
            // sent 200 at a time.
            if (deviceSyncIdsToFetch != null && deviceSyncIdsToFetch.Count > AppConstants.DeviceCountForBatching)
            {
                // Process in large batches to keep memory bounded on huge contract downloads.
                await CollectionMemoryHelper.ProcessInBatchesAsync(
                    deviceSyncIdsToFetch,
                    AppConstants.DeviceCountForBatching,
                    async batch =>
                    {
                        var batchIds = batch.ToHashSet();
                        Logger.LogDebug("{TypeName} sending {DeviceIdsCount} device sync ids", TypeName, batchIds.Count);
                        var deviceGetData = new DevicePostIdsGetData { DeviceIds = batchIds, SkipDependencies = true };
                        var result = await client.Device.Devices(deviceGetData, ct);
                        UpdateActionData(result);
                    });
            }
            else
            {
                // fetch data from remote server.
                await CollectionMemoryHelper.ProcessInBatchesAsync(
                    contractIds,
                    BatchSize,
                    async batch =>
                    {
                        var batchIds = batch.ToHashSet();
                        Logger.LogDebug("{TypeName} sending {ContractIdsCount} contract sync ids", TypeName, batchIds.Count);
                        var result = await client.Device.AllEntities(batchIds, updatedAfter: updatedAfter, returnAllIds: returnAllIds, ct: ct);
                        UpdateActionData(result);
                    });
            }

            // The mapping is fetched after the devices, so both data sets are ready for
            // ProcessData. It does nothing unless reconciliation applies.
            await DoSetDeviceContractMappingAsync(client, ct);
        }

        private async Task ProcessTraditionalDataAsync(DataContext dc, CancellationToken ct)
        {
            // A full contract load that returned nothing ends here, before any deletion is
            // considered.
            if (!DeviceMdtos.Any() && updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType))
            {
                Logger.LogInformation("{TypeName} completed. No devices downloaded", TypeName);
                return;
            }

            if (BranchBehaviors.IsGetDeviceContractMapFunctionalityEnabled)
            {
                // Deletion runs before the empty check below, so a load that is not a full
                // contract load can still remove devices that lost access even when it downloads
                // no devices.
                await DoDeleteDevicesNoLongerAccessibleAsync(dc, ct);
            }

            if (!DeviceMdtos.Any())
            {
                Logger.LogInformation("{TypeName} completed. No devices downloaded", TypeName);
                return;
            }

            var stepWatch = Stopwatch.StartNew();
            // The chunk size comes from the branch setting, with 10000 passed to the helper
            // alongside it.
            var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);

            // Example: 25,000 devices with a chunk size of 10,000 import as slices starting at 0,
            // 10,000 and 20,000, holding 10,000, 10,000 and 5,000 items. Each slice is its own
            // import, whose pre-step removes relations only for that slice.
            if (DeviceMdtos.Count > chunkSize)
            {
                Logger.LogInformation("Importing {Count} devices in chunks of {ChunkSize}", DeviceMdtos.Count, chunkSize);
                var devices = DeviceMdtos.ToList();
                var currentChunkCount = 0;

                for (var i = 0; i < devices.Count; i += chunkSize)
                {
                    ct.ThrowIfCancellationRequested();
                    var chunk = devices.Skip(i).Take(chunkSize).ToList();

                    var import = DataImport.NewDataModelImport(dc)
                        .RunBeforeImport((dc, ct) => RemoveDeviceRelationsAsync(dc, chunk, ct))
                        .AddRange(chunk, ct)
                        .Build(ct);

                    Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
                    stepWatch.Restart();
                    currentChunkCount += await import.RunImport(dc, ct);
                    Logger.LogInformation("Import run. Elapsed: {Elapsed}", stepWatch.Elapsed);
                }

                Logger.LogInformation("{TypeName} chunked import completed. Changes: {Changes}", TypeName, currentChunkCount);
                // Clearing releases the downloaded devices once the chunked import ends. The
                // single-import path below leaves them in place.
                DeviceMdtos.Clear();
                return;
            }

            // The method group overload removes relations for all of DeviceMdtos before the import
            // runs.
            var devicesImport = DataImport.NewDataModelImport(dc)
                                          .RunBeforeImport(RemoveDeviceRelationsAsync)
                                          .AddRange(DeviceMdtos, ct)
                                          .Build(ct);

            Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
            stepWatch.Restart();
            await devicesImport.RunImport(dc, ct);
            Logger.LogInformation("Import run. Elapsed: {Elapsed}", stepWatch.Elapsed);
        }

        private async Task ExecuteTraditionalAsync(
            DataContext dc,
            ImmsClient client,
            CancellationToken ct)
        {
            // The fetch must come first, because processing reads the sets the fetch fills.
            await FetchDataTraditionalAsync(client, ct);
            await ProcessTraditionalDataAsync(dc, ct);
        }

        private async Task ExecuteStreamingOnlyAsync(
            DataContext dc,
            ImmsClient client,
            CancellationToken ct = default)
        {
            var totalWatch = Stopwatch.StartNew();
            Logger.LogInformation("Executing {TypeName} (streaming) ...", TypeName);

            // Same rule as in the non-streaming fetch.
            var returnAllIds = dataLoaderType == DataLoaderType.ByAssignment || updatedAfter != null;

            // Computed once before streaming, so the server's id list is captured into
            // allServerDeviceIds only when a local baseline exists and reconciliation applies.
            var shouldCaptureAllIds = ShouldCaptureAllIdsForDeviceAccessReconciliation();

            if (contractIds == null || contractIds.Count <= 0)
            {
                // The request is handed over as a factory, and the streaming helper decides when
                // to create it.
                await StreamDevicesAsync(dc, client, () => client.Device.NewAllEntitiesRequest(
                    updatedAfter: updatedAfter,
                    returnAllIds: returnAllIds), shouldCaptureAllIds, ct);
            }
            else
            {
                var deviceSyncIdsToFetch = updatedAfter == null
                    ? await DoGetAllDeviceIdsForContractsAsync(client, contractIds.ToHashSet(), ct)
                    : null;

                if (deviceSyncIdsToFetch != null && deviceSyncIdsToFetch.Count > AppConstants.DeviceCountForBatching)
                {
                    // Process in large batches to keep memory bounded on huge contract downloads.
                    await CollectionMemoryHelper.ProcessInBatchesAsync(
                        deviceSyncIdsToFetch,
                        AppConstants.DeviceCountForBatching,
                        async batch =>
                        {
                            var batchIds = batch.ToHashSet();
                            Logger.LogDebug("{TypeName} streaming {DeviceIdsCount} device sync ids", TypeName, batchIds.Count);
                            var deviceGetData = new DevicePostIdsGetData { DeviceIds = batchIds, SkipDependencies = true };

                            await StreamDevicesAsync(dc, client, () => client.Device.NewDevicesRequest(deviceGetData), shouldCaptureAllIds, ct);
                        });
                }
                else
                {
                    await CollectionMemoryHelper.ProcessInBatchesAsync(
                        contractIds,
                        BatchSize,
                        async batch =>
                    {
                        var ids = batch.ToHashSet();
                        Logger.LogDebug("{TypeName} streaming {ContractIdsCount} contract sync ids", TypeName, ids.Count);

                        await StreamDevicesAsync(dc, client, () => client.Device.NewAllEntitiesRequest(
                            ids,
                            updatedAfter: updatedAfter,
                            returnAllIds: returnAllIds), shouldCaptureAllIds, ct);
                    });
                }
            }

            // Unlike the non-streaming path, the empty checks, the deletion and the final log come
            // here, because the import already happened during streaming.
            await DoSetDeviceContractMappingAsync(client, ct);

            // Streaming fills only DeviceSyncIds, so it takes the place of DeviceMdtos in the same
            // checks that ProcessTraditionalDataAsync uses.
            if (!DeviceSyncIds.Any() && updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType))
            {
                Logger.LogInformation("{TypeName} completed. No devices downloaded", TypeName);
                return;
            }

            if (BranchBehaviors.IsGetDeviceContractMapFunctionalityEnabled)
            {
                await DoDeleteDevicesNoLongerAccessibleAsync(dc, ct);
            }

            if (!DeviceSyncIds.Any())
            {
                Logger.LogInformation("{TypeName} completed. No devices downloaded", TypeName);
                return;
            }

            Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
        }

        /// <summary>
        /// Returns the server's device ids for the given contract sync ids. Callers compare this
        /// count with DeviceCountForBatching to choose between device-id and contract-id batching.
        /// </summary>
        private static async Task<IList<long>> DoGetAllDeviceIdsForContractsAsync(ImmsClient client, ISet<long> contractSyncIds, CancellationToken ct)
        {
            // fetch data from remote server.
            return (await client.Device.AllEntityIds(contractSyncIds, ct)).Content!.Data!;
        }

        private async Task StreamDevicesAsync(
            DataContext dc,
            ImmsClient client,
            Func<HttpRequestMessage> requestFactory,
            bool shouldCaptureAllIds,
            CancellationToken ct)
        {
            var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);
            // These boxes hold the running chunk count, the total changes and the current builder,
            // shared between the item callback and the final flush after the stream.
            var currentChunkCountRef = new StrongBox<int>(0);
            var totalChangesRef = new StrongBox<int>(0);
            // The helper receives a getter for the builder, so after each flush it reads the fresh
            // builder from the box.
            var importRef = new StrongBox<IDataImportBuilder<IClassCode>>(DataImport.NewDataModelImport(dc));
            var currentChunkDevices = new List<Device_MDTO>(chunkSize);
            // Chunk imports run with CancellationToken.None; the caller's token is passed only to
            // the streaming helper.
            var emptyCancellationToken = CancellationToken.None;

            var totalDownloaded = await StreamingImportHelper.FetchAndImportStreamingAsync<Device_MDTO>(
                client,
                requestFactory,
                () => importRef.Value,
                idsOut: shouldCaptureAllIds ? allServerDeviceIds : null,
                itemCallback: async device =>
                {
                    // Every streamed device's id is recorded, whether or not its chunk has been
                    // imported yet.
                    DeviceSyncIds.Add(device.Id);
                    currentChunkDevices.Add(device);
                    currentChunkCountRef.Value++;

                    // Example with a chunk size of 10000: on the 10,000th device the builder is
                    // built and run with relation removal for those devices. Then a new builder,
                    // an empty list and a zero count start the next chunk.
                    if (currentChunkCountRef.Value >= chunkSize)
                    {
                        var import = importRef.Value
                            .RunBeforeImport((dc, ct) => RemoveDeviceRelationsAsync(dc, currentChunkDevices, ct))
                                .Build(emptyCancellationToken);
                        totalChangesRef.Value += await import.RunImport(dc, emptyCancellationToken);

                        // Replenish builder for next chunk
                        importRef.Value = DataImport.NewDataModelImport(dc);
                        // The list is cleared only after RunImport, because the pre-import step
                        // captured this same list.
                        currentChunkDevices.Clear();
                        currentChunkCountRef.Value = 0;
                    }
                },
                ct).ConfigureAwait(false);

            Logger.LogInformation("{TypeName} streamed {Count} devices.", TypeName, totalDownloaded);

            // Run final remaining objects process
            if (currentChunkCountRef.Value > 0)
            {
                // Devices left after the last full chunk are imported here with the same relation
                // removal; for example, 5,000 of 25,000 devices.
                var finalImport = importRef.Value
                    .RunBeforeImport((dc, ct) => RemoveDeviceRelationsAsync(dc, currentChunkDevices, ct))
                    .Build(emptyCancellationToken);
                totalChangesRef.Value += await finalImport.RunImport(dc, emptyCancellationToken);
            }

            Logger.LogInformation("{TypeName} streaming import changes: {Changes}", TypeName, totalChangesRef.Value);
        }

        /// <summary>
        /// Overload without a device list, used as a RunBeforeImport delegate. It always targets
        /// DeviceMdtos.
        /// </summary>
        private Task RemoveDeviceRelationsAsync(DbContext dc, CancellationToken ct)
        {
            return RemoveDeviceRelationsAsync(dc, DeviceMdtos, ct);
        }

        private async Task RemoveDeviceRelationsAsync(DbContext dc,
                                                      ICollection<Device_MDTO> devices,
                                                      CancellationToken ct)
        {
            // A full contract load skips relation removal. Incremental or non-contract loads clear
            // existing relations before the devices are imported again.
            if (updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType))
            {
                return; // only needed if we enumerate all user accessible contracts. 
            }

            var sw = Stopwatch.StartNew();
            Logger.LogDebug("{Method} - {Devices} device(s) ...", nameof(RemoveDeviceRelationsAsync), devices.Count);

            await HttpResultExtensions.RemoveDeviceRelationsAsync(dc, devices, false, ct);

            Logger.LogDebug("{Method} completed. Elapsed: {Elapsed}", nameof(RemoveDeviceRelationsAsync), sw.Elapsed);
        }

        /// <summary>
        /// Merges one response into the action's sets. DeviceSyncIds holds long values, so an id
        /// repeated across batches is kept once.
        /// </summary>
        private void UpdateActionData(HttpResult<MobileListResult<Device_MDTO>> result)
        {
            if (result?.Content?.Data != null)
            {
                if (!DoNotProcessReceivedDevices)
                {
                    DeviceMdtos.UnionWith(result.Content.Data);
                }

                DeviceSyncIds.UnionWith(result.Content.Data.Select(device => device.Id));
            }

            // Server id lists are kept only when reconciliation could use them: the load is not a
            // full contract load, the map switch is on, and Ids are present.
            if ((updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType)) ||
                !BranchBehaviors.IsGetDeviceContractMapFunctionalityEnabled ||
                result?.Content?.Ids == null)
            {
                return;
            }

            allServerDeviceIds.UnionWith(result.Content.Ids);
        }

        /// <summary>
        /// Asks the server which contracts each already-local device belongs to. Nothing is
        /// requested when reconciliation does not apply.
        /// </summary>
        private async Task DoSetDeviceContractMappingAsync(ImmsClient client, CancellationToken ct)
        {
            if (!ShouldCaptureAllIdsForDeviceAccessReconciliation())
            {
                return;
            }

            var devicePostIdsGetData = new DevicePostIdsGetData
            {
                DeviceIds = deviceSyncIdsAlreadyOnDevice,
                SkipDependencies = true,
            };

            var result = await client.Device.DeviceContractIds(devicePostIdsGetData, ct);

            if (result?.Content?.Data == null)
            {
                return;
            }

            deviceContractMapMdtos.UnionWith(result.Content.Data);
        }

        private async Task DoDeleteDevicesNoLongerAccessibleAsync(DataContext dc, CancellationToken ct)
        {
            // Needs both the server id list and the mapping; if either one is empty, nothing is
            // deleted.
            if ((updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType)) ||
                !allServerDeviceIds.Any()
                || !deviceContractMapMdtos.Any())
            {
                return;
            }

            // Execute Device.Ids and Device.IdsMap comparisons in memory and mark all missing 
            // devices for deletion.
            var idsToDelete = new HashSet<long>();
            // The lookup is keyed by device id. A device id that appears twice in
            // deviceContractMapMdtos would make ToFrozenDictionary throw.
            var deviceContractMapLookup = deviceContractMapMdtos
                .ToFrozenDictionary(deviceContractMapMdto => deviceContractMapMdto.DeviceId,
                                    deviceContractMapMdto => deviceContractMapMdto.ContractIds);

            // Contract and ByAssignment collect ids, then jump to the shared delete step under
            // ByCategory. Any loader type not listed throws.
            switch (dataLoaderType)
            {
                case DataLoaderType.ByCategory:
                case DataLoaderType.UserCases:
                case DataLoaderType.ProductionCell:
                    // An empty set means there is nothing to delete, so no database call is made.
                    if (idsToDelete.Count == 0)
                    {
                        return;
                    }

                    // Deletes the local Device rows whose sync ids were collected.
                    await dc.BatchDeleteObjectsBySyncIdsAsync<Data.Entities.Device>(idsToDelete, false, ct);

                    break;

                case DataLoaderType.Contract:
                    // The allowed contracts are the session's contracts for this loader type plus
                    // the requested ones. The requested ids are added into the set the session
                    // returned.
                    var contractSyncIds =
                        hasUserSession.GetContractSyncIdsForDataLoaderType(dataLoaderType);

                    contractSyncIds.UnionWith(contractIds ?? Array.Empty<long>());

                    foreach (var deviceSyncableSyncId in deviceSyncIdsAlreadyOnDevice)
                    {
                        // Example: local device 7 maps to contracts {3}; with allowed contracts
                        // {1, 2} there is no overlap, so device 7 is deleted. A device missing
                        // from the map, or mapped to an empty list, is deleted too.
                        if (!deviceContractMapLookup.TryGetValue(deviceSyncableSyncId, out var contractIdsToCheck) ||
                            contractIdsToCheck.Count == 0 ||
                            !contractSyncIds.Overlaps(contractIdsToCheck))
                        {
                            idsToDelete.Add(deviceSyncableSyncId);
                        }
                    }

                    goto case DataLoaderType.ByCategory;

                case DataLoaderType.ByAssignment:
                    // Assignment loads keep any local device that still has at least one contract,
                    // whichever contract it is.
                    foreach (var entityOnDevice in deviceSyncIdsAlreadyOnDevice)
                    {
                        if (!deviceContractMapLookup.TryGetValue(entityOnDevice, out var contractIdsToCheck) ||
                            contractIdsToCheck.Count == 0)
                        {
                            idsToDelete.Add(entityOnDevice);
                        }
                    }

                    goto case DataLoaderType.ByCategory;

                default:
                    // Reached only after the early-return checks have passed, so an unlisted
                    // loader type throws at this point.
                    throw new ArgumentOutOfRangeException(nameof(dataLoaderType));
            }
        }

        /// <summary>
        /// All three conditions must hold: the load is not a full contract load, the map switch is
        /// on, and the local baseline is not empty.
        /// </summary>
        private bool ShouldCaptureAllIdsForDeviceAccessReconciliation()
        {
            return !(updatedAfter == null && DataLoaderTypeExtensions.IsContractLoadingType(dataLoaderType)) &&
                   BranchBehaviors.IsGetDeviceContractMapFunctionalityEnabled &&
                   deviceSyncIdsAlreadyOnDevice.Count != 0;
        }

        /// <summary>
        /// Without contracts, returns the sync ids of every enabled, synced device. With contracts,
        /// it joins Device to DeviceContract to Contract and keeps devices linked to a requested
        /// contract sync id; the HashSet keeps a device that sits in several contracts only once.
        /// </summary>
        private Task<HashSet<long>> DoGetDeviceSyncIdsCurrentlyOnDeviceAsync(DataContext dc, CancellationToken ct)
        {
            return contractIds == null || contractIds.Count <= 0
                ? dc.Set<Data.Entities.Device>()
                    .Where(it => (it.SyncId != null && !it.Disabled))
                    .Select(it => it.SyncId!.Value)
                    .ToHashSetAsync(ct)
                : dc.Set<Data.Entities.Device>()
                    .Where(it => (it.SyncId != null && !it.Disabled))
                    .Join(dc.Set<Data.Entities.DeviceContract>(),
                          device => device.Id,
                          deviceContract => deviceContract.DeviceId,
                          (device, deviceContract) => new
                          {
                              SyncId = device.SyncId,
                              ContractId = deviceContract.ContractId
                          })
                    .Join(dc.Set<Data.Entities.Contract>()
                              .Where(it => it.SyncId != null && contractIds.Contains(it.SyncId.Value)),
                          record => record.ContractId,
                          contract => contract.Id,
                          (record, _) => record.SyncId!.Value)
                    .ToHashSetAsync(ct);
        }
    }
}
