/*
 * Refreshes one location by id. It prefers a streaming JSON fetch that is imported in chunks. When
 * streaming is off, the serializer is not JSON, or the helper allows fallback after an error, it
 * uses one full fetch and import instead. Both paths first run a guard that aborts the import when
 * local work on that location changed after the refresh start time. They then remove the existing
 * location relations before the fetched data is imported. LocationId must be set before Execute is
 * called, and Progress is optional.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.ViewModels;
using AppResources = LordaLin.Imms.AppResources;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using System.Net.Http;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetLocationNetworkAction : AbstractNetworkAction, INetworkAction
{
    private readonly ILogger logger = Logging.GetLogger<GetLocationNetworkAction>();
    private const string TypeName = nameof(GetLocationNetworkAction);
    /// <summary>
    /// This caches the start time used by the guard, so repeated Execute calls on the same instance
    /// compare against the first chosen time.
    /// </summary>
    private DateTime? refreshStartedAt;

    public long LocationId { get; set; }
    internal DateTime? RefreshStartedAt { get; init; }
    public IProgress<ProgressUpdate>? Progress { get; set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        // Zero means the id was never set, so the call fails before any request is made.
        if (LocationId == 0)
            throw new InvalidOperationException(nameof(LocationId));

        var swTotal = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var swStep = Stopwatch.StartNew();
        // With ??=, RefreshStartedAt, or else the current time, is chosen only on the first call.
        var importGuard = new PendingServerUpdateImportGuard(refreshStartedAt ??= RefreshStartedAt ?? DateTime.Now, null);
        Progress?.Report(new ProgressUpdate { Message = AppResources.SynchronizingLocation });

        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, importGuard, ct);
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, swTotal.Elapsed);
                return;
            }
            catch (PendingServerUpdateImportRejectedException)
            {
                logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
                return;
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
            }
        }

        var resultLocation = await client.Location.EntityById(
            id: LocationId,
            serviceRequestOrigins: null,
            sortForMobile: true,
            ct: ct);

        // A null result, content or data all end here without importing.
        var locationData = resultLocation?.Content?.Data;
        if (locationData == null)
        {
            logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
            return;
        }

        var import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(async (dc, ct) =>
            {
                // The guard throws before relations are removed, so a rejected import leaves the
                // existing relations untouched.
                await importGuard.ThrowIfEntityImportShouldBeSkippedAsync<Location>(dc, LocationId, ct);
                await HttpResultExtensions.RemoveLocationRelationsAsync(dc, locationData, ct);
            })
            .AddRange(locationData, ct)
            .Build(ct);

        logger.LogInformation("Import created. Elapsed: {Elapsed}", swStep.Elapsed);
        try
        {
            await import.RunImport(dc, ct);
        }
        catch (PendingServerUpdateImportRejectedException)
        {
            logger.LogInformation("{TypeName} skipped import because related local work changed after the refresh started", TypeName);
            return;
        }
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, swTotal.Elapsed);
    }

    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, PendingServerUpdateImportGuard importGuard, CancellationToken ct)
    {
        const int DefaultChunkSize = 10000;
        // The branch setting is resolved against the default of 10000 by the helper.
        int chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize,
            DefaultChunkSize,
            TypeName);

        // This buffer only feeds relation removal for the current chunk. It is not added to the
        // builder in this method.
        var currentChunkLocations = new List<Location_MDTO>(chunkSize);
        var importBuilder = DataImport.NewDataModelImport(dc);
        int currentChunkCount = 0;
        int totalChanges = 0;

        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Location_MDTO>(
         client,
         () => client.Location.NewEntityByIdRequest(LocationId, null, true),
         () => importBuilder,
         itemCallback: async location =>
         {
             currentChunkLocations.Add(location);
             currentChunkCount++;

             // With a chunk size of 10000, the 10000th buffered item triggers a commit and the
             // count resets to 0.
             if (currentChunkCount >= chunkSize)
             {
                 await CommitChunkAsync();
             }
         },
         ct: ct).ConfigureAwait(false);

        // Returns before the final commit when the helper reports zero items.
        if (count == 0)
        {
            logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
            return;
        }

        // This commits the remainder. For example, 25000 items in chunks of 10000 give two commits
        // inside the callback and 5000 items here. With exactly 20000 items, this call finds
        // nothing buffered.
        await CommitChunkAsync();
        logger.LogInformation("{TypeName} streamed {Count} locations. Import changes: {Changes}",
            TypeName, count, totalChanges);

        async Task CommitChunkAsync()
        {
            // Skips building an empty import when the total is an exact multiple of the chunk
            // size.
            if (currentChunkCount == 0) return;
            var import = importBuilder
                .RunBeforeImport(async (dc, ct) =>
                {
                    // The guard is checked for each chunk, so a local change during streaming
                    // stops the later chunks while the chunks already committed stay imported. The
                    // exception reaches the catch in Execute.
                    await importGuard.ThrowIfEntityImportShouldBeSkippedAsync<Location>(dc, LocationId, ct);
                    await HttpResultExtensions.RemoveLocationRelationsAsync(dc, currentChunkLocations, ct);
                })
                .Build(ct);
            var result = await import.RunImport(dc, ct);
            // Sums the counts returned by each RunImport call for the final log message.
            totalChanges += result;
            // A fresh builder and a cleared buffer keep each chunk's import separate from the next
            // one.
            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkLocations.Clear();
            currentChunkCount = 0;
        }
    }
}
