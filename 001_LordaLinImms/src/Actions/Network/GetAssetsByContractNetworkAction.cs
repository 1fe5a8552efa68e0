/*
 * Fetches the assets of a set of contracts and imports them into the local DataContext. When
 * updatedAfter is given, only assets updated after it are fetched. Execute streams in chunks when
 * streaming JSON import is enabled, the serializer is JSON and no device filtering is needed.
 * Otherwise, or when the streaming helper allows a fallback after a failure, it makes a single
 * AllEntities request. On that path, DoPreProcessAssetResultsAsync keeps only assets whose device
 * exists locally, unless the load is a contract loading type or the user has the sustainment
 * permission. On both paths, existing asset relations are removed before import only for
 * incremental contract loads.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// A network action that retrieves a list of assets by contract.
/// </summary>
public sealed class GetAssetsByContractNetworkAction : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = nameof(GetAssetsByContractNetworkAction);
    /// <summary>
    /// Null means every asset of the contracts is fetched. When it has a value, the load is
    /// incremental and relation removal may run.
    /// </summary>
    private long? updatedAfter;
    /// <summary>
    /// Decides both whether assets are filtered by local devices and whether relations are removed
    /// before import.
    /// </summary>
    private DataLoaderType dataLoaderType;
    
    /// <summary>
    /// Stored by reference, so later changes the caller makes to the set are seen by the action.
    /// </summary>
    private readonly ISet<long> contractSyncIds;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetAssetsByContractNetworkAction"/> class.
    /// </summary>
    /// <param name="contractSyncIds">The id of the contracts whose assets are to be iterated.</param>
    /// <param name="updatedAfter">The date after which the entities were updated. If not provided, all entities are
    /// fetched.</param>
    /// <param name="dataLoaderType">The type of data being loaded.</param>
    public GetAssetsByContractNetworkAction(
        ISet<long> contractSyncIds,
        long? updatedAfter,
        DataLoaderType dataLoaderType
    )
    {
        this.updatedAfter = updatedAfter;
        this.dataLoaderType = dataLoaderType;
        logger = Logging.GetLogger<GetAssetsByContractNetworkAction>();
        this.contractSyncIds = contractSyncIds ?? throw new ArgumentNullException(nameof(contractSyncIds));
    }

    /// <summary>
    /// Gets a value that indicates whether user has sustainment all system elements permission
    /// </summary>
    public bool UserHasSustainmentAllSystemElementsPermission { get; init; }

    /// <summary>
    /// Executes the network action.
    /// </summary>
    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        // An empty set ends the action before any request is made.
        if (contractSyncIds.Count == 0)
        {
            logger.LogInformation("{TypeName} no contract sync ids provided.", TypeName);
            return;
        }
        
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var stepWatch = Stopwatch.StartNew();
        
        // The streaming path applies no device filter. It is therefore chosen only in the two
        // cases where DoPreProcessAssetResultsAsync would return the data unfiltered anyway.
        var useStreaming = BranchBehaviors.IsUsingStreamingJsonImport 
                         && client.DtoSerializer is JsonDtoSerializer
                         && (dataLoaderType.IsContractLoadingType() || UserHasSustainmentAllSystemElementsPermission);

        if (useStreaming)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, ct);
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                useStreaming = false;
            }
            
            if (useStreaming)
                return;
        }
        
        // Fallback and non-streaming path: one request for all assets of the contracts.
        var result = await client.Asset.AllEntities(contractSyncIds, cacheControl: true, updatedAfter: updatedAfter, ct: ct);
        
        if (result?.Content?.Data == null)
        {
            logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
            return;
        }
        
        IEnumerable<Asset_MDTO> assets = await DoPreProcessAssetResultsAsync(dc, result, ct);
        
        var import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport((dc, ct) => RemoveAssetRelationsAsync(dc, result.Content.Data, ct))
            .AddRange(assets, ct)
            .Build(ct);
        
        logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        
        await import.RunImport(dc, ct);
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);
        
        var currentChunkCount = 0;
        var totalChanges = 0;
        var importBuilder = DataImport.NewDataModelImport(dc);
        var currentChunkAssets = new List<Asset_MDTO>(chunkSize);

        // As in the single-asset action, builderAccessor reads the captured variable, so it always
        // returns the builder most recently replaced by FlushChunkAsync.
        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Asset_MDTO>(
            client,
            requestFactory: () => client.Asset.NewAllEntitiesRequest(contractSyncIds, cacheControl: true, updatedAfter: updatedAfter),
            builderAccessor: () => importBuilder,
            itemCallback: async asset =>
            {
                currentChunkAssets.Add(asset);
                currentChunkCount++;
                
                // A full chunk is imported immediately. Any remainder is imported by the flush
                // after the stream ends.
                if (currentChunkCount >= chunkSize)
                {
                    await FlushChunkAsync();
                }
            },
            ct: ct
        ).ConfigureAwait(false);

        // No items means nothing is flushed and no relations are removed.
        if (count == 0)
        {
            logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
            return;
        }

        await FlushChunkAsync();
        logger.LogInformation(
            "{TypeName} streamed {Count} assets. Import changes: {Changes}",
            TypeName, count, totalChanges);

        async Task FlushChunkAsync()
        {
            // Prevents an empty import when the stream ended exactly on a chunk boundary.
            if (currentChunkCount == 0) return;

            var import = importBuilder
                .RunBeforeImport((dc, ct) => RemoveAssetRelationsAsync(dc, currentChunkAssets, ct))
                .Build(ct);

            var beforeCount = totalChanges;
            var changes = await import.RunImport(dc, ct);
            totalChanges = beforeCount + changes;

            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkAssets.Clear();
            currentChunkCount = 0;
        }
    }

    private async Task RemoveAssetRelationsAsync(DbContext dc, ICollection<Asset_MDTO> assets, CancellationToken ct)
    {
        // For example, a full load (updatedAfter null), or an incremental load that is not a
        // contract loading type, returns here and removes nothing.
        if (updatedAfter is null || !dataLoaderType.IsContractLoadingType())
            return;

        var sw = Stopwatch.StartNew();
        logger.LogDebug("{Method} - {Assets} asset(s) ...", nameof(RemoveAssetRelationsAsync), assets.Count);
            
        await dc.RemoveAssetRelationsAsync(assets, ct);
            
        logger.LogDebug("{Method} completed. Elapsed: {Elapsed}", nameof(RemoveAssetRelationsAsync), sw.Elapsed);
    }

    private async Task<IEnumerable<Asset_MDTO>> DoPreProcessAssetResultsAsync(DataContext dc, HttpResult<MobileListResult<Asset_MDTO>> result, CancellationToken ct)
    {
        // No filtering is done for contract loads or for users with the sustainment permission.
        if (dataLoaderType.IsContractLoadingType() || UserHasSustainmentAllSystemElementsPermission)
        {
            return result.Content.Data;
        }
        
        // Only local devices that have a server sync id can match an asset's device id.
        var deviceSyncIds = await dc.Set<Device>()
            .Where(it => it.SyncId.HasValue)
            .Select(it => it.SyncId!.Value)
            .ToHashSetAsync(ct);

        // With local device sync ids {5, 7}, assets whose devices are 5, 9 and null leave only the
        // asset with device 5. The Where runs lazily, whenever the result is enumerated.
        return result.Content.Data.Where(assetMdto => assetMdto.Device != null && deviceSyncIds.Contains(assetMdto.Device.Id));
    }
}
