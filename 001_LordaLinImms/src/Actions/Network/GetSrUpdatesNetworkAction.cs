/*
 * Pulls SR update records from the IMMS client and imports them into the DataContext, either for
 * one contract with optional category and updated-after filters or for a set of case sync ids.
 * Both actions take the streaming path only when BranchBehaviors enables streaming JSON import and
 * the client's serializer is a JsonDtoSerializer. Otherwise, or when streaming throws an exception
 * that StreamingImportHelper accepts for fallback, they fetch full results and hand them to
 * ImportDataAsync. The id-set action feeds its ids to ProcessInBatchesAsync with BatchSize. When
 * streaming, it imports items in chunks as they arrive; without streaming, it merges every batch
 * result and imports once.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetSrUpdatesByContractNetworkAction(long contractId, ISet<long> categoryIds, long? updatedAfter) : AbstractNetworkAction
{
    private const string TypeName = nameof(GetSrUpdatesByContractNetworkAction);
    /// <summary>
    /// A zero (default) contract id is rejected at construction. Because this field has the same
    /// name as the primary-constructor parameter, later uses of contractId read this checked field.
    /// </summary>
    private readonly long contractId = contractId != default ? contractId : throw new ArgumentNullException(nameof(contractId));

    /// <summary>
    /// Both paths send the same request: this one contract, the optional categoryIds and
    /// updatedAfter filters, and citations included.
    /// </summary>
    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Use streaming import for JSON serialization when enabled
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ImportDataStreamingAsync<ImmsEntityUpdate_DTO>(
                    dc,
                    client,
                    () => client.SRUpdate.NewEntitiesRequest(
                        new HashSet<long> { contractId },
                        categoryIds: categoryIds,
                        updatedAfter: updatedAfter,
                        includeCitations: true),
                    ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                // The fallback repeats the same query as a single non-streaming call. Anything the
                // streaming import already wrote is not undone first.
                var fallbackResult = await client.SRUpdate.Entities(
                    new HashSet<long> { contractId },
                    categoryIds: categoryIds,
                    updatedAfter: updatedAfter,
                    includeCitations: true,
                    ct: ct);
                await ImportDataAsync(dc, fallbackResult, ct);
            }
        }
        else
        {
            var result = await client.SRUpdate.Entities(new HashSet<long> { contractId }, categoryIds: categoryIds, updatedAfter: updatedAfter, includeCitations: true, ct: ct);
            await ImportDataAsync(dc, result, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }
}


public sealed class GetSrUpdatesNetworkAction(ISet<long> srIds) : AbstractNetworkAction, INetworkAction
{
    private const int BatchSize = 200;
    private const string TypeName = nameof(GetSrUpdatesNetworkAction);
    /// <summary>
    /// A null set fails the property pattern just like an empty one, so both throw here.
    /// </summary>
    private readonly ISet<long> srIds = srIds is { Count: > 0 } ? srIds : throw new ArgumentNullException(nameof(srIds));

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        // Cancellation is checked before any logging or network work starts.
        ct.ThrowIfCancellationRequested();

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Use true streaming for JSON serialization when enabled.
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                // Chunks flushed before the failure stay imported, and the fallback fetches and
                // imports every id again.
                await ExecuteTraditionalAsync(dc, client, ct);
            }
        }
        else
        {
            await ExecuteTraditionalAsync(dc, client, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    /// <summary>
    /// Streaming import: each item is imported as it arrives,
    /// and the import is run in chunks and after every batch.
    /// </summary>
    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // The chunk size comes from BranchBehaviors.ImportChunkSize, with 10000 passed as the
        // second argument to the resolver.
        int chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, TypeName);
        var importBuilder = DataImport.NewDataModelImport(dc);
        int currentChunkCount = 0;
        int totalChanges = 0;
        int totalItems = 0;

        async Task FlushChunkAsync()
        {
            // An empty chunk is skipped, so the flush at the end of a batch does nothing when the
            // item callback has just flushed.
            if (currentChunkCount == 0)
            {
                return;
            }
            var dataImport = importBuilder.Build(ct);
            // RunImport returns a change count, which is summed across every chunk for the final
            // log line.
            totalChanges += await dataImport.RunImport(dc, ct);
            // A fresh builder replaces the one just built. The builderAccessor lambda reads this
            // variable each time, so items that arrive later go into the new builder.
            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkCount = 0;
        }

        await srIds.ProcessInBatchesAsync(BatchSize, async batch =>
        {
            var ids = batch.ToHashSet();
            Logger.LogInformation("{TypeName} streaming {CaseIdsCount} case sync ids for updates", TypeName, ids.Count);

            // For example, with a chunk size of 3 and 7 items in a batch, flushes run after items
            // 3 and 6. The flush after the batch then imports item 7.
            await StreamingImportHelper.FetchAndImportStreamingAsync<ImmsEntityUpdate_DTO>(
                client,
                () => client.SRUpdate.NewEntitiesRequest(caseSyncIds: ids, includeCitations: true),
                builderAccessor: () => importBuilder,
                itemCallback: async _ =>
                {
                    totalItems++;
                    currentChunkCount++;
                    if (currentChunkCount >= chunkSize)
                    {
                        await FlushChunkAsync();
                    }
                },
                ct: ct).ConfigureAwait(false);

            // This flushes whatever is left from the batch, so no items carry over into the next
            // batch's fetch.
            await FlushChunkAsync();
        });

        Logger.LogInformation("{TypeName} streamed {Items} updates. Import changes: {Changes}", TypeName, totalItems, totalChanges);
    }

    private async Task ExecuteTraditionalAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>? result = null;

        await srIds.ProcessInBatchesAsync(BatchSize, async batch =>
        {
            var caseSyncIds = batch.ToHashSet();
            Logger.LogInformation("{TypeName} sending {CaseIdsCount} case sync ids for updates", TypeName, caseSyncIds.Count);

            var batchResult = await client.SRUpdate.Entities(caseSyncIds: caseSyncIds, includeCitations: true, ct: ct);
            // A batch with no data is skipped and leaves the accumulated result untouched.
            if (batchResult?.Content?.Data == null)
            {
                return;
            }

            // The first batch that has data becomes the accumulator. Items from later batches are
            // appended to its Data list, so a single ImportDataAsync call covers all batches.
            if (result?.Content?.Data == null)
            {
                result = batchResult;
            }
            else
            {
                foreach (var item in batchResult.Content.Data)
                {
                    result.Content.Data.Add(item);
                }
            }
        });

        // If no batch returned data, nothing is imported.
        if (result?.Content?.Data != null)
        {
            await ImportDataAsync(dc, result);
        }
    }
}
