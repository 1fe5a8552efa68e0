/*
 * Fetches entity updates for a given set of work ticket sync ids and imports them into the
 * DataContext, sending the ids through ProcessInBatchesAsync with BatchSize per batch. Execute
 * picks the streaming path when the branch flag is on and the client uses the JSON serializer. It
 * falls back to the buffered path when streaming throws an exception the helper accepts as
 * recoverable. The streaming path feeds items into a shared import builder and imports each full
 * chunk, then swaps in a fresh builder. The buffered path merges every batch's response into one
 * result and imports it once.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public class GetWtUpdatesNetworkAction : AbstractNetworkAction, INetworkAction
{
    /// <summary>
    /// Batch size handed to ProcessInBatchesAsync on both paths.
    /// </summary>
    private const int BatchSize = 200;
    private const string TypeName = nameof(GetWtUpdatesNetworkAction);

    private readonly ISet<long> workTicketSyncIds;

    public GetWtUpdatesNetworkAction(ISet<long> workTicketSyncIds)
    {
        // An empty set is rejected with the same ArgumentNullException as a null one.
        if (workTicketSyncIds == null || workTicketSyncIds.Count <= 0)
            throw new ArgumentNullException(nameof(workTicketSyncIds));

        this.workTicketSyncIds = workTicketSyncIds;
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        // Cancellation is checked before any logging or network work begins.
        ct.ThrowIfCancellationRequested();
        var totalWatch = Stopwatch.StartNew();

        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Check if streaming is enabled
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                await ExecuteTraditionalAsync(dc, client, ct);
            }
        }
        else
        {
            await ExecuteTraditionalAsync(dc, client, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    private async Task ExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // The chunk size comes from the helper, which is given the configured ImportChunkSize, the
        // value 10000 and the type name.
        var chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize, 10000, TypeName);

        // The builderAccessor lambda captures this variable, not its value, so after ProcessChunk
        // reassigns it the accessor returns the new builder. Because it is declared outside the
        // batches, the builder is shared across them.
        IDataImportBuilder<IClassCode> importBuilder = DataImport.NewDataModelImport(dc);
        // currentChunkCount counts items added since the last import, and totalItems and
        // totalChanges are running totals across all batches for the final log.
        var currentChunkCount = 0;
        var totalChanges = 0;
        var totalItems = 0;

        // Batch the workTicketSyncIds since we need to stream for each batch
        await CollectionMemoryHelper.ProcessInBatchesAsync(
            workTicketSyncIds,
            BatchSize,
            async batch =>
            {
                // Each batch becomes the workTicketIdSyncIds set of one streaming request with all
                // other filters null.
                var ids = batch.ToHashSet();
                Logger.LogInformation("{TypeName} streaming {WorkTicketIdsCount} workticket sync ids for updates", TypeName, ids.Count);

                await StreamingImportHelper.FetchAndImportStreamingAsync<ImmsEntityUpdate_DTO>(
                    client,
                    () => client.WTUpdate.NewEntitiesRequest(
                        contractIds: null,
                        workTicketIdSyncIds: ids,
                        categoryIds: null,
                        updatedAfter: null,
                        minimumSyncInfoId: null,
                        returnAll: true),
                    builderAccessor: () => importBuilder,
                    itemCallback: async dto =>
                    {
                        totalItems++;
                        currentChunkCount++;

                        // With a chunkSize of 10000 and a batch yielding 25000 items, imports run
                        // at the 10000th and 20000th items, and the last 5000 are imported by the
                        // call after the fetch.
                        if (currentChunkCount >= chunkSize)
                        {
                            await ProcessChunk();
                        }
                    },
                    ct: ct).ConfigureAwait(false);

                // Process remaining items
                await ProcessChunk();
            },
            throwOnError: true);

        Logger.LogInformation("{TypeName} streamed {Items} updates. Import changes: {Changes}",
            TypeName, totalItems, totalChanges);

        // Builds and runs the import for the current builder and adds its change count to
        // totalChanges. It then resets both the builder and the counter. Because it runs again
        // after each batch, no batch leaves items unimported.
        async Task ProcessChunk()
        {
            // This also covers a batch whose item count was an exact multiple of chunkSize or that
            // returned nothing.
            if (currentChunkCount == 0)
            {
                return;
            }

            var dataImport = importBuilder.Build(ct);
            var chunkChanges = await dataImport.RunImport(dc, ct);
            totalChanges += chunkChanges;

            // Create a new builder for the next chunk (streaming import builders are single-use)
            importBuilder = DataImport.NewDataModelImport(dc);
            currentChunkCount = 0;
        }
    }

    /// <summary>
    /// Unlike the streaming path, ProcessInBatchesAsync is called here with throwOnError false, and
    /// the import waits until every batch has been fetched.
    /// </summary>
    private async Task ExecuteTraditionalAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Stays null until a batch returns data; the first such response becomes the accumulator
        // for the rest.
        HttpResult<MobileListResult<ImmsEntityUpdate_DTO>>? result = null;

        // Batch the workTicketSyncIds if more than BatchSize
        await CollectionMemoryHelper.ProcessInBatchesAsync(
            workTicketSyncIds,
            BatchSize,
            async batch =>
            {
                var ids = batch.ToHashSet();
                Logger.LogInformation("{TypeName} sending {WorkTicketIdsCount} workticket sync ids for updates", TypeName, ids.Count);
                var batchResult = await client.WTUpdate.Entities(
                    contractIds: null,
                    workTicketIdSyncIds: ids,
                    categoryIds: null,
                    updatedAfter: null,
                    minimumSyncInfoId: null,
                    returnAll: true,
                    ct: ct);

                // Merge results if we're batching
                if (batchResult?.Content?.Data != null)
                {
                    if (result?.Content?.Data == null)
                    {
                        result = batchResult;
                    }
                    else
                    {
                        // Later batches append into the first response's Data list, so the single
                        // ImportDataAsync call covers all batches.
                        foreach (var item in batchResult.Content.Data)
                        {
                            result.Content.Data.Add(item);
                        }
                    }
                }
            },
            throwOnError: false);

        // Nothing is imported when no batch returned a non-null Data list.
        if (result?.Content?.Data != null)
        {
            await ImportDataAsync(dc, result);
        }
    }
}
