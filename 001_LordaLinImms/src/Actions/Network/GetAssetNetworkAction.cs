/*
 * Fetches one asset by AssetId from the server and imports it into the local DataContext, and
 * records in ImportedData whether an import ran to completion. When streaming JSON import is
 * enabled and the client uses the JSON serializer, Execute streams the asset in chunks through
 * ExecuteStreamingAsync. It takes the single-request path only when streaming is off or when the
 * helper allows a fallback after a failure. Before each import, both paths run a
 * PendingServerUpdateImportGuard built from the refresh start time, and then remove the existing
 * asset relations.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public class GetAssetNetworkAction : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = nameof(GetAssetNetworkAction);
    private readonly ILogger logger = Logging.GetLogger<GetAssetNetworkAction>();
    /// <summary>
    /// Holds the first refresh start time this instance used, so every later Execute call on it
    /// gives the import guard the same cutoff.
    /// </summary>
    private DateTime? refreshStartedAt;
    
    public long AssetId { get; init; }
    internal DateTime? RefreshStartedAt { get; init; }

    /// <summary>
    /// Reset at the start of every Execute and set only after an import finishes. It stays false on
    /// an empty payload, a rejection or an exception.
    /// </summary>
    internal bool ImportedData { get; private set; }
    
    public IProgress<ViewModels.ProgressUpdate> Progress { get; init; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        ImportedData = false;
        var totalWatch = Stopwatch.StartNew();
        
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var stepWatch = Stopwatch.StartNew();
        // The field is set once: from RefreshStartedAt on the first call, or from the current time
        // if that is null. The local of the same name shadows the field for the rest of the
        // method.
        var refreshStartedAt = this.refreshStartedAt ??= RefreshStartedAt ?? DateTime.Now;
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt);
        Progress?.Report(new() { Message = AppResources.SynchronizingAsset });

        var useStreaming = BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer;
        
        if (useStreaming)
        {
            // Use streaming import
            try
            {
                ImportedData = await ExecuteStreamingAsync(dc, client, importGuard, ct);
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
            }
            catch (PendingServerUpdateImportRejectedException)
            {
                // A rejection leaves ImportedData false, and useStreaming stays true, so the
                // method returns below without trying the single request.
                logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                useStreaming = false;
            }
            
            // Reached with useStreaming true after either a success or a rejection. Only the
            // fallback case continues to the non-streaming request.
            if (useStreaming)
                return;
        }
        
        // Non-streaming path
        var result = await client.Asset.EntityById(AssetId, cacheControl: true, ct: ct);
        var assetData = result?.Content?.Data;
        
        if (assetData == null)
        {
            logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
            return;
        }

        // Inside the lambda the guard runs before any relation is removed, so a rejection throws
        // before anything is deleted.
        var import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                await importGuard.ThrowIfEntityImportShouldBeSkippedAsync<Asset>(dc, AssetId, ct);
                await dc.RemoveAssetRelationsAsync(assetData, ct);
            })
            .AddRange(assetData, ct)
            .Build(ct);
        logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);
        
        try
        {
            await import.RunImport(dc, ct);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }
        
        ImportedData = true;
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    private async Task<bool> ExecuteStreamingAsync(
        DataContext dc,
        ImmsClient client,
        PendingServerUpdateImportGuard importGuard,
        CancellationToken ct)
    {
        var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);
        
        var currentChunkCount = 0;
        var totalChanges = 0;
        var importBuilder = DataImport.NewDataModelImport(dc);
        var currentChunkAssets = new List<Asset_MDTO>(chunkSize);
        
        // builderAccessor reads the captured variable, so the helper sees whichever builder
        // FlushChunkAsync last created.
        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Asset_MDTO>(
            client,
            requestFactory: () => client.Asset.NewEntityByIdRequest(AssetId, cacheControl: true),
            builderAccessor: () => importBuilder,
            itemCallback: async asset =>
            {
                currentChunkAssets.Add(asset);
                currentChunkCount++;
                
                // With a chunk size of 10000 and 25000 streamed assets, the callback flushes at
                // 10000 and 20000, and the remaining 5000 are flushed after the stream ends.
                if (currentChunkCount >= chunkSize)
                {
                    await FlushChunkAsync();
                }
            },
            ct: ct
        ).ConfigureAwait(false);

        // An empty stream returns false without flushing, so Execute leaves ImportedData false.
        if (count == 0)
        {
            logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
            return false;
        }

        await FlushChunkAsync();
        logger.LogInformation(
            "{TypeName} streamed {Count} assets. Import changes: {Changes}",
            TypeName, count, totalChanges);

        return true;

        async Task FlushChunkAsync()
        {
            // Skips the final flush when the count is an exact multiple of the chunk size, for
            // example 20000 assets in chunks of 10000.
            if (currentChunkCount == 0) return;

            var import = importBuilder
                .RunBeforeImport(async (dc, ct) =>
                {
                    await importGuard.ThrowIfEntityImportShouldBeSkippedAsync<Asset>(dc, AssetId, ct);
                    // The lambda holds the list itself, not a copy, so it must run inside this
                    // chunk's RunImport, before the list is cleared below.
                    await dc.RemoveAssetRelationsAsync(currentChunkAssets, ct);
                })
                .Build(ct);

            var beforeCount = totalChanges;
            var changes = await import.RunImport(dc, ct);
            totalChanges = beforeCount + changes;

            // A fresh builder means the next chunk neither repeats this chunk's before-import step
            // nor re-adds its items.
            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkAssets.Clear();
            currentChunkCount = 0;
        }
    }
}
