/*
 * Copies locations from the server into the local database in two steps: FetchData either requests
 * one location by ID or the hierarchy filtered by parent and contracts, and ProcessData imports
 * what was fetched. When streaming JSON import is enabled, FetchData only keeps the client, and
 * ProcessData streams the hierarchy in chunks, falling back to a buffered request on qualifying
 * failures. The fields result, useStreamingInProcess and streamingClient carry state between the
 * steps, so FetchData must run first on the same instance. In contract mode, existing
 * contract-location links are snapshotted before import, and links the server no longer returns
 * are deleted afterwards.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Action that synchronizes locations (full, by parent, by ID, or contract-related) with the local database.
/// </summary>
public sealed class UpdateLocationsNetworkAction : AbstractTwoStepNetworkAction
{
    /// <summary>
    /// Prefix used in log messages for this action.
    /// </summary>
    private const string TypeName = nameof(UpdateLocationsNetworkAction);
    private readonly DataLoadConfiguration configuration;
    /// <summary>
    /// Buffered response kept between FetchData and ProcessData; ClearResult releases it after
    /// import, or Dispose releases it if the action is dropped earlier.
    /// </summary>
    private HttpResult<MobileListResult<Location_MDTO>>? result;
    /// <summary>
    /// Contract SyncId mapped to the location SyncIds linked to it before import; it stays null
    /// when no contract IDs are set or no links exist, and then stale-link removal does nothing.
    /// </summary>
    private Dictionary<long, HashSet<long>>? contractLocationSyncIdsSnapshot;
    /// <summary>
    /// Set together with streamingClient when FetchData defers the request; ProcessData resets both
    /// before use, so a repeated ProcessData without a new fetch takes the buffered path.
    /// </summary>
    private bool useStreamingInProcess;
    private ImmsClient? streamingClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateLocationsNetworkAction"/> class.
    /// </summary>
    public UpdateLocationsNetworkAction(DataLoadConfiguration configuration)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    /// <summary>
    /// Gets or sets the locationId to load.
    /// </summary>
    public long? LocationId { get; set; }

    /// <summary>
    /// Gets or sets the contractIds to load.
    /// </summary>
    public ISet<long>? ContractIds { get; set; }

    /// <summary>
    /// Gets or sets the parentId to load.
    /// </summary>
    public long? ParentId { get; set; }

    /// <summary>
    /// When true, omit heavy relational data (for example drawing overlays) so the
    /// first preload import step stays small; the full load can proceed afterwards.
    /// </summary>
    public bool IncludeOnlyEssentialForPreload { get; set; }

    /// <summary>
    /// Gets or sets the progress reporter for network fetch updates.
    /// </summary>
    public IProgress<ProgressUpdate>? Progress { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to notify when the synchronization completes.
    /// </summary>
    public bool ShouldNotifyOnFinish { get; set; }

    /// <summary>
    /// Optional UTC timestamp for incremental sync. When set, only locations and related entities
    /// with SyncModified (or SyncCreated) after this date are imported (no cleanup of the rest).
    /// </summary>
    public long? UpdatedAfter { get; set; }

    /// <summary>
    /// Fetches location hierarchy data for single-location, contract, and full sync scenarios.
    /// </summary>
    /// <param name="client">The API client used to request location data.</param>
    /// <param name="ct">An optional cancellation token for the fetch operation.</param>
    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        var stepWatch = Stopwatch.StartNew();

        // A location ID takes precedence: ParentId and ContractIds are ignored, and this path
        // never streams.
        if (LocationId.HasValue)
        {
            Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingLocation });
            Logger.LogInformation("Loading single location ...");
            result = await client.Location.EntityById(LocationId.Value, ct: ct);
            Logger.LogInformation("Single location loaded: Elapsed: {Elapsed}", stepWatch.Elapsed);
        }
        else
        {
            Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingLocations });
            Logger.LogInformation("Loading location hierarchy ...");
            // Streaming is used only when the branch flag is on and the client serializes with
            // JsonDtoSerializer; the method returns without any request, leaving result null for
            // ProcessData to fill.
            if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
            {
                useStreamingInProcess = true;
                streamingClient = client;
                Logger.LogInformation("Location hierarchy streaming deferred to process step.");
                return;
            }

            // Buffered hierarchy request: recursive, with drawings and the "Drawing" reference
            // object requested; the fallback in ProcessData repeats these exact arguments.
            result = await client.Location.Entities(
                ParentId,
                contractIds: ContractIds,
                recursive: true,
                updatedAfter: null,
                requestDrawings: true,
                associatedReferenceObject: ImmutableHashSet.Create("Drawing"),
                ct: ct);

            Logger.LogInformation("Location hierarchy loaded: Elapsed: {Elapsed}", stepWatch.Elapsed);
        }
    }

    /// <summary>
    /// Builds and imports location data into the local database, including contract-location association updates
    /// when the action is in contract mode.
    /// </summary>
    /// <param name="dc">The data context used for import and relation updates.</param>
    /// <param name="ct">An optional cancellation token for the import operation.</param>
    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // Both deferral fields are cleared before streaming starts, so a failure or a second call
        // cannot reuse the same client hand-off.
        if (useStreamingInProcess)
        {
            useStreamingInProcess = false;
            var streamClient = streamingClient
                               ?? throw new InvalidOperationException("Streaming client was not initialized.");
            streamingClient = null;
            try
            {
                await ExecuteHierarchyStreamingAsync(dc, streamClient, ct);
                return;
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // Only exceptions accepted by ShouldFallbackToNonStreaming reach here; others,
                // such as failures the helper rejects for the given token, propagate. After the
                // buffered fetch, control continues to the shared import path below.
                Logger.LogWarning(
                    ex,
                    "Streaming location hierarchy fetch failed, falling back to non-streaming.");
                result = await streamClient.Location.Entities(
                    ParentId,
                    contractIds: ContractIds,
                    recursive: true,
                    updatedAfter: null,
                    requestDrawings: true,
                    associatedReferenceObject: ImmutableHashSet.Create("Drawing"),
                    ct: ct);
            }
        }

        // Reached with a null result when FetchData was not called first, or when the streaming
        // branch did not run.
        if (result == null) throw new InvalidOperationException(nameof(result));
        await ProcessResultDataAsync(dc, ct);
    }

    private async Task ProcessResultDataAsync(DataContext dc, CancellationToken ct)
    {
        Logger.LogInformation("Building data import ...");
        var stepWatch = Stopwatch.StartNew();

        // Empty payload: the response is released and the method returns without importing or
        // posting the completion event.
        if (result?.Content?.Data == null)
        {
            Logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
            ClearResult();
            return;
        }

        // Drawings from all locations are flattened and imported as their own entities; preload
        // mode skips them to keep the first import small.
        var drawings = IncludeOnlyEssentialForPreload
            ? ImmutableList<Drawing_DTO>.Empty
            : result.Content.Data.SelectMany(it => it.Drawings).ToImmutableList();

        // The before-import hook snapshots contract links and removes relations, and the
        // after-import hook deletes stale links by reading result, which is why ClearResult runs
        // only after RunImport.
        IDataImportBuilder<IClassCode> builder = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(RunBeforeImport)
            .RunAfterImport(RemoveMissingContractLocationsAsync)
            .AddRange(result.Content.Data, ct);
        if (!drawings.IsEmpty) builder.AddRange(drawings, ct);
        IDataImport import = builder.Build(ct);

        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        await import.RunImport(dc, ct);
        ClearResult();

        if (ShouldNotifyOnFinish)
        {
            // Posted without awaiting, so subscribers run independently of this action's
            // completion.
            App.Services!.GetRequiredService<IEventBus>()
                .Post(new LocationsSynchronizationCompletedEvent())
                .RunAndForget(false);
        }
    }

    /// <summary>
    /// Executes location hierarchy fetch + import in streaming mode.
    /// </summary>
    private async Task ExecuteHierarchyStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Chunk size comes from the branch setting, passed to the helper together with 10,000 and
        // the type name.
        var chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize,
            10_000,
            TypeName);
        var currentChunkCount = 0;
        var totalChanges = 0;
        var importBuilder = DataImport.NewDataModelImport(dc);
        var currentChunkLocations = new List<Location_MDTO>(chunkSize);
        // Collected across every chunk so that stale-link removal after the last chunk compares
        // against the whole stream, not just one chunk.
        var returnedLocationIdsByContract = new Dictionary<long, HashSet<long>>();

        // Taken once, before any chunk is imported; a snapshot taken later would already include
        // links written by earlier chunks.
        await CaptureContractLocationSyncIdsAsync(dc, ct);

        // builderAccessor reads importBuilder each time it is called, so after FlushChunkAsync
        // swaps in a fresh builder, items go to the new one; in preload mode a new wrapper is
        // created around it.
        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Location_MDTO>(
            client,
            requestFactory: () => client.Location.NewEntitiesRequest(
                ParentId,
                contractIds: ContractIds,
                recursive: true,
                updatedAfter: null,
                requestDrawings: true,
                associatedReferenceObject: ImmutableHashSet.Create("Drawing")),
            builderAccessor: () => IncludeOnlyEssentialForPreload
                ? new EssentialLocationImportBuilder(importBuilder)
                : importBuilder,
            itemCallback: async location =>
            {
                // Each streamed item is recorded for contract tracking and buffered; with a chunk
                // size of 10,000 and 25,000 items, flushes happen at 10,000 and 20,000, and the
                // final flush below imports the last 5,000.
                TrackReturnedLocationContracts(location, returnedLocationIdsByContract);
                currentChunkLocations.Add(location);
                currentChunkCount++;
                if (currentChunkCount >= chunkSize) await FlushChunkAsync();
            },
            ct: ct).ConfigureAwait(false);

        if (count == 0)
        {
            Logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
        }

        // Imports the remainder that did not fill a whole chunk; it does nothing when the stream
        // ended exactly on a chunk boundary or returned nothing.
        await FlushChunkAsync();
        // Uses the map built from the stream because result is never set in streaming mode.
        await RemoveMissingContractLocationsAsync(dc, returnedLocationIdsByContract, ct);
        Logger.LogInformation(
            "{TypeName} streamed {Count} locations. Import changes: {Changes}",
            TypeName,
            count,
            totalChanges);
        if (ShouldNotifyOnFinish)
        {
            App.Services!.GetRequiredService<IEventBus>()
                .Post(new LocationsSynchronizationCompletedEvent())
                .RunAndForget(false);
        }
        // Explicit return separates the method body from the local function below.
        return;

        async Task FlushChunkAsync()
        {
            // Skips an empty chunk so that no import with an empty relation-removal hook is built.
            if (currentChunkCount == 0) return;
            // The hook captures the shared list, so it must run inside RunImport before the list
            // is cleared below; a new builder is then created for the next chunk rather than
            // reusing the built one.
            IDataImport chunkImport = importBuilder
                .RunBeforeImport((ctx, token) => RemoveLocationRelationsAsync(ctx, currentChunkLocations, token))
                .Build(ct);
            var chunkChanges = await chunkImport.RunImport(dc, ct);
            totalChanges += chunkChanges;

            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkLocations.Clear();
            currentChunkCount = 0;
        }
    }

    /// <summary>
    /// Wraps a builder to strip drawings from each location before passing it on; other items pass
    /// through unchanged, and hook and Build calls are forwarded while returning the wrapper so
    /// chained calls keep filtering.
    /// </summary>
    private sealed class EssentialLocationImportBuilder : IDataImportBuilder<IClassCode>
    {
        private readonly IDataImportBuilder<IClassCode> inner;

        public EssentialLocationImportBuilder(IDataImportBuilder<IClassCode> inner)
        {
            this.inner = inner;
        }

        public IDataImportBuilder<IClassCode> Add(IClassCode data)
        {
            // Mutates the DTO itself, so the drawings are gone for any later reader of the same
            // object too.
            if (data is Location_MDTO location) location.Drawings = ArraySegment<Drawing_DTO>.Empty;
            inner.Add(data);
            return this;
        }

        /// <summary>
        /// Routes every item through Add so the drawing stripping also applies to ranges;
        /// cancellation is checked per item.
        /// </summary>
        public IDataImportBuilder<IClassCode> AddRange(IEnumerable<IClassCode> data, CancellationToken ct = default)
        {
            foreach (var item in data)
            {
                ct.ThrowIfCancellationRequested();
                Add(item);
            }

            return this;
        }

        public IDataImportBuilder<IClassCode> RunBeforeImport(Func<DataContext, CancellationToken, Task> action)
        {
            inner.RunBeforeImport(action);
            return this;
        }

        public IDataImportBuilder<IClassCode> RunAfterImport(Func<DataContext, CancellationToken, Task> action)
        {
            inner.RunAfterImport(action);
            return this;
        }

        public IDataImport Build(CancellationToken ct = default) => inner.Build(ct);
    }

    /// <summary>
    /// Releases network result resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Only managed disposal releases the response; the finalizer path does nothing.
        if (!disposing) return;
        result?.Dispose();
    }

    /// <summary>
    /// Disposing and nulling together prevents a later Dispose from touching the same response
    /// again.
    /// </summary>
    private void ClearResult()
    {
        result?.Dispose();
        result = null;
    }

    /// <summary>
    /// Removes location relations and captures baselines needed for incremental contract synchronization.
    /// </summary>
    protected override async Task RunBeforeImport(DataContext dc, CancellationToken ct)
    {
        // The snapshot must come before relation removal and import so that it reflects the links
        // as they were before this sync.
        await CaptureContractLocationSyncIdsAsync(dc, ct);
        await RemoveLocationRelationsAsync(dc, ct);
    }

    /// <summary>
    /// Captures current contract-location associations for contract-scoped synchronization requests
    /// so stale entries can be removed when the server no longer returns them.
    /// Snapshot all contractsLocations to get an accurate state before import
    /// </summary>
    private async Task CaptureContractLocationSyncIdsAsync(DataContext dc, CancellationToken ct)
    {
        // Contract mode only; a full sync or a single-location sync keeps no snapshot.
        if (ContractIds is not { Count: > 0 }) return;

        var contractIds = ContractIds;
        // Read-only query for links whose contract is requested and where both sides have a
        // SyncId; rows without SyncIds are never considered stale.
        var associations = await dc.Set<ContractLocation>()
            .AsNoTracking()
            .Where(it =>
                it.Contract.SyncId.HasValue &&
                contractIds.Contains(it.Contract.SyncId.Value) &&
                it.Location.SyncId.HasValue)
            .Select(it => new { ContractSyncId = it.Contract.SyncId!.Value, LocationSyncId = it.Location.SyncId!.Value })
            .ToListAsync(ct);

        // No existing links leaves the snapshot unchanged, so removal afterwards has nothing to
        // compare.
        if (associations.Count == 0) return;

        contractLocationSyncIdsSnapshot = new Dictionary<long, HashSet<long>>();
        foreach (var association in associations)
        {
            if (!contractLocationSyncIdsSnapshot.TryGetValue(association.ContractSyncId, out var locationIds))
            {
                locationIds = [];
                contractLocationSyncIdsSnapshot[association.ContractSyncId] = locationIds;
            }

            locationIds.Add(association.LocationSyncId);
        }
    }

    /// <summary>
    /// Removes contract-location association records that existed before this sync but are not present in
    /// the latest returned location payload. Full-database sync does not request contract filtering and is skipped.
    /// </summary>
    private Task RemoveMissingContractLocationsAsync(DataContext dc, CancellationToken ct)
    {
        // Buffered path only: it reads result, which must still be set when the after-import hook
        // runs.
        return RemoveMissingContractLocationsAsync(dc, BuildReturnedLocationIdsByContract(result!.Content!.Data), ct);
    }

    private async Task RemoveMissingContractLocationsAsync(
        DataContext dc,
        IReadOnlyDictionary<long, HashSet<long>> returnedLocationIdsByContract,
        CancellationToken ct)
    {
        // Skipped outside contract mode, even if a snapshot exists.
        if (ContractIds is not { Count: > 0 }) return;

        var contractLocationsToRemove = contractLocationSyncIdsSnapshot;
        if (contractLocationsToRemove == null || contractLocationsToRemove.Count <= 0) return;

        var stalePairsByContract = new Dictionary<long, HashSet<long>>();
        // For snapshot {7: {1, 2, 3}} and returned {7: {2}}, contract 7 gets missing {1, 3}; a
        // contract absent from the returned map has all of its snapshot IDs treated as stale.
        foreach (var (contractId, locationIds) in contractLocationsToRemove)
        {
            if (!returnedLocationIdsByContract.TryGetValue(contractId, out var returnedLocationIds))
            {
                stalePairsByContract[contractId] = locationIds;
                continue;
            }

            var missing = locationIds.Where(id => !returnedLocationIds.Contains(id)).ToHashSet();
            if (missing.Count > 0) stalePairsByContract[contractId] = missing;
        }

        if (stalePairsByContract.Count == 0) return;

        foreach (var (contractId, missingLocationIds) in stalePairsByContract)
        {
            // Half of the SQLite IN chunk constant, never below 1, limits the size of each
            // delete's ID list; a constant of 900 gives 450, and a constant of 1 gives max(1, 0) =
            // 1.
            var chunkSize = Math.Max(1, AppConstants.SqliteInChunkSize / 2);
            var removedCount = 0;
            foreach (var chunk in missingLocationIds.Chunk(chunkSize))
            {
                ct.ThrowIfCancellationRequested();
                var chunkMissingLocationIds = chunk.ToHashSet();
                // Bulk delete per chunk, matched on contract SyncId and the chunk's location
                // SyncIds; the counts per chunk are summed for the log.
                var chunkRemoved = await dc.Set<ContractLocation>()
                    .Where(it =>
                        it.Contract.SyncId.HasValue &&
                        it.Contract.SyncId.Value == contractId &&
                        it.Location.SyncId.HasValue &&
                        chunkMissingLocationIds.Contains(it.Location.SyncId.Value))
                    .ExecuteDeleteWithBackoffAsync(ct);
                removedCount += chunkRemoved;
            }

            Logger.LogInformation(
                "Removed {Count} missing contract-location associations for contract {ContractId}.",
                removedCount,
                contractId);
        }
    }

    /// <summary>
    /// Removes existing location relation links for incremental contract synchronization.
    /// </summary>
    private Task RemoveLocationRelationsAsync(DbContext dc, CancellationToken ct)
    {
        return RemoveLocationRelationsAsync(dc, result!.Content!.Data, ct);
    }

    private async Task RemoveLocationRelationsAsync(
        DbContext dc,
        ICollection<Location_MDTO> locations,
        CancellationToken ct)
    {
        // Relations are removed only for an incremental sync with a contract loading type and a
        // non-empty list; a full or first sync keeps them.
        if (!UpdatedAfter.HasValue
            || !configuration.DataLoaderType.IsContractLoadingType()
            || locations.Count == 0)
            return;

        var sw = Stopwatch.StartNew();
        Logger.LogDebug("{Method} - {Locations} location(s) ...", nameof(RemoveLocationRelationsAsync), locations.Count);
        await dc.RemoveLocationRelationsAsync(locations, ct);
        Logger.LogDebug("{Method} completed. Elapsed: {Elapsed}", nameof(RemoveLocationRelationsAsync), sw.Elapsed);
    }

    private Dictionary<long, HashSet<long>> BuildReturnedLocationIdsByContract(IEnumerable<Location_MDTO> locations)
    {
        var returnedLocationIdsByContract = new Dictionary<long, HashSet<long>>();
        foreach (var location in locations)
        {
            TrackReturnedLocationContracts(location, returnedLocationIdsByContract);
        }

        return returnedLocationIdsByContract;
    }

    /// <summary>
    /// Builds contract ID → returned location IDs, counting only contracts that were requested;
    /// entries are created lazily, so contracts with no returned locations stay absent and all
    /// their links count as missing.
    /// </summary>
    private void TrackReturnedLocationContracts(
        Location_MDTO location,
        IDictionary<long, HashSet<long>> returnedLocationIdsByContract)
    {
        if (ContractIds is not { Count: > 0 }) return;
        // Reference-only locations do not count as returned, so any snapshot links to them are
        // treated as stale.
        if (location.ReferenceOnly) return;
        if (location.Contracts == null || location.Contracts.Count == 0) return;

        foreach (var association in location.Contracts)
        {
            var contractId = association.Contract?.Id;
            if (!contractId.HasValue || !ContractIds.Contains(contractId.Value)) continue;

            if (!returnedLocationIdsByContract.TryGetValue(contractId.Value, out var returnedIds))
            {
                returnedIds = new HashSet<long>();
                returnedLocationIdsByContract[contractId.Value] = returnedIds;
            }

            returnedIds.Add(location.Id);
        }
    }
}
