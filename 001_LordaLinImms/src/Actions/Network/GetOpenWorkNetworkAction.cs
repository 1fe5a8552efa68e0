/*
 * Downloads open service requests and work tickets and imports them into the local database in two
 * calls: FetchData, then ProcessData. FetchData stores the client and builds both request configs
 * from UpdatedAfter. If streaming import is usable, FetchData downloads nothing and ProcessData
 * streams each list, importing it in chunks. Otherwise FetchData loads both lists whole into
 * fields, and ProcessData clears relations and imports them in one batch. If a stream fails with
 * an exception the helper accepts for fallback, the whole lists are downloaded and the batch path
 * runs.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Network action to fetch all open work (Service Requests and Work Tickets).
/// </summary>
public sealed class GetOpenWorkNetworkAction : AbstractTwoStepNetworkAction
{
    /// <summary>
    /// Filled only by the whole-list path; ProcessTraditionalDataAsync requires both non-null and
    /// clears them after building the import, and Dispose disposes whatever is still held.
    /// </summary>
    private HttpResult<MobileListResult<SR_MDTO>>? caseResult;
    private HttpResult<MobileListResult<WT_MDTO>>? workTicketResult;
    /// <summary>
    /// Set by FetchData; ProcessData needs it for the streaming check and the fallback download, so
    /// FetchData must run first.
    /// </summary>
    private ImmsClient? client;
    /// <summary>
    /// Built in FetchData; the streaming request factories dereference these with the
    /// null-forgiving operator.
    /// </summary>
    private SROpenWorkConfig? srOpenWorkConfig;
    private WTOpenWorkConfig? wtOpenWorkConfig;

    /// <summary>
    /// Optional timestamp for delta sync. Only records updated after this timestamp will be returned.
    /// </summary>
    public long? UpdatedAfter { get; set; }

    /// <summary>
    /// Progress reporter for UI updates.
    /// </summary>
    public IProgress<ProgressUpdate>? Progress { get; set; }

    /// <summary>
    /// Fetches all open work from both Cases and Work Tickets endpoints.
    /// </summary>
    /// <param name="client">The ImmsClient to use for network operations.</param>
    /// <param name="ct">Cancellation token.</param>
    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);

        this.client = client;

        ct.ThrowIfCancellationRequested();
        Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingAllWork });

        // Both configs carry the same UpdatedAfter, so cases and work tickets are limited to the
        // same delta window; null leaves that limit unset.
        srOpenWorkConfig = new SROpenWorkConfig
        {
            LoadNew = true,
            LoadRelated = true,
            UpdatedAfter = UpdatedAfter,
            SkipDependencies = true
        };
        wtOpenWorkConfig = new WTOpenWorkConfig
        {
            UpdatedAfter = UpdatedAfter,
            SkipDependencies = true
        };

        // On the streaming path the requests are opened later in ProcessData, where the
        // DataContext is available to import items as they arrive.
        if (CanUseStreamingImport())
        {
            return;
        }

        await FetchTraditionalDataAsync(client, ct);
    }

    /// <summary>
    /// Processes the fetched open work data by importing into local database.
    /// </summary>
    /// <param name="dc">The database context.</param>
    /// <param name="ct">Cancellation token.</param>
    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Re-evaluated here and depends on the client stored by FetchData; without it this is
        // false and the batch path throws for the missing results.
        if (CanUseStreamingImport())
        {
            try
            {
                await ProcessStreamingDataAsync(dc, ct);
                return;
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                await FetchTraditionalDataAsync(client!, ct);
            }
        }

        await ProcessTraditionalDataAsync(dc, ct);
    }

    private bool CanUseStreamingImport()
    {
        // Both the branch flag and a JSON serializer on the client are required.
        return BranchBehaviors.IsUsingStreamingJsonImport && client?.DtoSerializer is JsonDtoSerializer;
    }

    /// <summary>
    /// Cases are fetched before work tickets, one after the other, and each result replaces the
    /// matching field.
    /// </summary>
    private async Task FetchTraditionalDataAsync(ImmsClient client, CancellationToken ct)
    {
        // Fetch Service Requests (cases)
        caseResult = await client.User.ServiceRequestsOpenWork(srOpenWorkConfig, ct);

        // Fetch Work Tickets
        workTicketResult = await client.User.WorkTicketsOpenWork(wtOpenWorkConfig, ct);
    }

    private async Task ProcessTraditionalDataAsync(DataContext dc, CancellationToken ct)
    {
        // Reached with nulls when FetchData was not called or took the streaming path without a
        // fallback.
        if (caseResult == null)
        {
            throw new InvalidOperationException(nameof(caseResult));
        }

        if (workTicketResult == null)
        {
            throw new InvalidOperationException(nameof(workTicketResult));
        }

        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();

        Progress?.Report(new ProgressUpdate { Message = AppResources.ProcessingAllWork });
        // After the single cancellation check, every database step uses CancellationToken.None, so
        // ct cannot stop the removal, save and import partway.
        var emptyCancellationToken = CancellationToken.None;

        // The relation-removal extensions run over both responses and are saved before the import
        // is built, so the import works against a database where those removals are already
        // committed.
        await caseResult.RemoveAllSrRelationsAsync(dc, emptyCancellationToken);
        await caseResult.RemoveWtRelationsAsync(dc, emptyCancellationToken);
        await workTicketResult.RemoveWtRelationsAsync(dc, emptyCancellationToken);
        await dc.SaveChangesAsync(emptyCancellationToken);

        Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingAllWork });
        Logger.LogInformation("Creating data import ...");
        stepWatch.Reset();

        // A missing Content becomes an empty list, so the other side is still imported; the
        // warning below records which side was missing.
        var cases = caseResult.Content?.Data ?? [];
        var workTickets = workTicketResult.Content?.Data ?? [];

        if (caseResult.Content == null || workTicketResult.Content == null)
        {
            Logger.LogWarning(
                "Open work response missing content. Cases content null: {CasesNull}, WorkTickets content null: {WorkTicketsNull}",
                caseResult.Content == null,
                workTicketResult.Content == null
            );
        }

        // One import is built from both lists, cases added before work tickets, and run only after
        // the payload fields are released.
        var import = DataImport
            .NewDataModelImport(dc)
            .AddRange(cases, emptyCancellationToken)
            .AddRange(workTickets, emptyCancellationToken)
            .Build(emptyCancellationToken);

        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

        // Drop the fetched payload before the database write.
        caseResult = null;
        // With both fields null, a second ProcessData on this path throws at the guards, and
        // Dispose has nothing left to dispose.
        workTicketResult = null;

        Progress?.Report(new ProgressUpdate { Message = AppResources.SavingAllWork });
        await import.RunImport(dc, emptyCancellationToken);
    }

    private async Task ProcessStreamingDataAsync(DataContext dc, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(client);

        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();
        // The branch setting and 10000 go to the helper; the result is the number of streamed
        // items counted before each flush.
        var chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize,
            10000,
            nameof(GetOpenWorkNetworkAction));

        // Sum of RunImport results from both streams.
        var totalChanges = 0;

        Progress?.Report(new ProgressUpdate { Message = AppResources.ProcessingAllWork });
        Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingAllWork });

        // Stream and import Service Requests (open work cases)
        totalChanges += await StreamOpenWorkCasesAsync(dc, chunkSize, ct);

        // Stream and import Work Tickets (open work)
        totalChanges += await StreamOpenWorkWorkTicketsAsync(dc, chunkSize, ct);

        Progress?.Report(new ProgressUpdate { Message = AppResources.SavingAllWork });
        Logger.LogInformation("Streaming imports completed. Changes: {Changes}. Elapsed: {Elapsed}", totalChanges, stepWatch.Elapsed);
    }

    /// <summary>
    /// Each streamed case increments the chunk count and records its sync ids; reaching chunkSize
    /// flushes, and a last flush imports the remainder. For example, with chunkSize 10000 and 25000
    /// cases, flushes happen at 10000 and 20000, and the final flush imports the last 5000.
    /// </summary>
    private async Task<int> StreamOpenWorkCasesAsync(DataContext dc, int chunkSize, CancellationToken ct)
    {
        var currentChunkCount = 0;
        var currentChunkCaseSyncIds = new HashSet<long>();
        // These sets persist across chunks, so each id is cleaned at most once per stream, in the
        // first chunk that holds it.
        var cleanedCaseSyncIds = new HashSet<long>();
        var currentChunkWorkTicketSyncIds = new HashSet<long>();
        var cleanedWorkTicketSyncIds = new HashSet<long>();

        // The import-builder factory passed to the helper closes over this variable, so items
        // after a flush go to the builder reassigned in FlushChunkAsync.
        var importBuilder = DataImport.NewTargetedDataModelImport(dc, "open-work case import");
        var totalChanges = 0;
        var emptyCancellationToken = CancellationToken.None;

        async Task FlushChunkAsync()
        {
            // Makes the final flush a no-op when the item count was an exact multiple of
            // chunkSize.
            if (currentChunkCount == 0)
            {
                return;
            }

            // Add returns false for ids already cleaned, so only new ids survive; ToHashSet runs
            // the filter now rather than inside the deferred cleanup.
            var caseSyncIdsToClean = currentChunkCaseSyncIds
                .Where(id => cleanedCaseSyncIds.Add(id))
                .ToHashSet();
            var workTicketSyncIdsToClean = currentChunkWorkTicketSyncIds
                .Where(id => cleanedWorkTicketSyncIds.Add(id))
                .ToHashSet();

            // The cleanup is attached to this chunk's import, so the relations are removed as part
            // of RunImport just before the chunk's data is written.
            var chunkImport = importBuilder
                .RunBeforeImport(async (dc2, ct2) =>
                {
                    await dc2.RemoveAllSrRelationsBySyncIdsAsync(caseSyncIdsToClean, ct2);
                    await dc2.RemoveWtRelationsBySyncIdsAsync(workTicketSyncIdsToClean, ct2);
                })
                .Build(emptyCancellationToken);
            var chunkChanges = await chunkImport.RunImport(dc, emptyCancellationToken);
            totalChanges += chunkChanges;
            // A fresh builder per chunk keeps each flushed chunk out of the next import.
            importBuilder = DataImport.NewTargetedDataModelImport(dc, "open-work case import");
            currentChunkCaseSyncIds.Clear();
            currentChunkWorkTicketSyncIds.Clear();
            currentChunkCount = 0;
            // Called after every flush.
            StreamingImportMemoryRelief.Default.RelieveAfterFlush(
                nameof(GetOpenWorkNetworkAction));
        }

        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<SR_MDTO>(
            client!,
            () => client!.User.NewServiceRequestsOpenWorkRequest(srOpenWorkConfig!),
            () => importBuilder,
            null,
            async sr =>
            {
                currentChunkCount++;
                // Reference-only items still count toward chunk size but are not cleaned.
                if (!sr.ReferenceOnly)
                {
                    currentChunkCaseSyncIds.Add(sr.Id);
                }

                // Nested work tickets that are present and not reference-only are cleaned along
                // with their case.
                if (sr.WorkTickets is { Count: > 0 })
                {
                    currentChunkWorkTicketSyncIds.UnionWith(
                        sr.WorkTickets
                            .Where(it => it != null && !it.ReferenceOnly)
                            .Select(it => it.Id));
                }

                if (currentChunkCount >= chunkSize)
                {
                    await FlushChunkAsync();
                }
            },
            ct: ct).ConfigureAwait(false);

        // No items means no flush ever ran, so totalChanges is still zero here.
        if (count == 0)
        {
            Logger.LogWarning("Open work case stream returned no data.");
            return totalChanges;
        }

        // Imports the items left after the last full chunk.
        await FlushChunkAsync();

        Logger.LogInformation("Streamed {Count} open-work cases. Import changes: {Changes}", count, totalChanges);
        return totalChanges;
    }

    /// <summary>
    /// Same chunking as the case stream, but only work-ticket ids are collected and cleaned.
    /// </summary>
    private async Task<int> StreamOpenWorkWorkTicketsAsync(DataContext dc, int chunkSize, CancellationToken ct)
    {
        var currentChunkCount = 0;
        var currentChunkWorkTicketSyncIds = new HashSet<long>();
        var cleanedWorkTicketSyncIds = new HashSet<long>();
        var importBuilder = DataImport.NewTargetedDataModelImport(dc, "open-work work-ticket import");
        var totalChanges = 0;
        var emptyCancellationToken = CancellationToken.None;

        async Task FlushChunkAsync()
        {
            if (currentChunkCount == 0)
            {
                return;
            }

            var workTicketSyncIdsToClean = currentChunkWorkTicketSyncIds
                .Where(id => cleanedWorkTicketSyncIds.Add(id))
                .ToHashSet();
            var chunkImport = importBuilder
                .RunBeforeImport((dc2, ct2) => dc2.RemoveWtRelationsBySyncIdsAsync(workTicketSyncIdsToClean, ct2))
                .Build(emptyCancellationToken);
            var chunkChanges = await chunkImport.RunImport(dc, emptyCancellationToken);
            totalChanges += chunkChanges;
            importBuilder = DataImport.NewTargetedDataModelImport(dc, "open-work work-ticket import");
            currentChunkWorkTicketSyncIds.Clear();
            currentChunkCount = 0;
            StreamingImportMemoryRelief.Default.RelieveAfterFlush(nameof(GetOpenWorkNetworkAction));
        }

        var count = await StreamingImportHelper.FetchAndImportStreamingAsync<WT_MDTO>(
            client!,
            () => client!.User.NewWorkTicketsOpenWorkRequest(wtOpenWorkConfig!),
            () => importBuilder,
            null,
            async wt =>
            {
                currentChunkCount++;
                // Reference-only tickets still count toward chunk size but are not cleaned.
                if (!wt.ReferenceOnly)
                {
                    currentChunkWorkTicketSyncIds.Add(wt.Id);
                }

                if (currentChunkCount >= chunkSize)
                {
                    await FlushChunkAsync();
                }
            },
            ct: ct).ConfigureAwait(false);

        if (count == 0)
        {
            Logger.LogWarning("Open work work-ticket stream returned no data.");
            return totalChanges;
        }

        await FlushChunkAsync();

        Logger.LogInformation("Streamed {Count} open-work work tickets. Import changes: {Changes}", count, totalChanges);
        return totalChanges;
    }

    /// <summary>
    /// Disposes of the managed resources.
    /// </summary>
    /// <param name="disposing">True if disposing managed resources.</param>
    protected override void Dispose(bool disposing)
    {
        // Called with false only from finalization, where the managed results are not touched.
        if (!disposing)
        {
            return;
        }

        // The batch path clears these after building its import, so they are only disposed if they
        // were fetched but never processed.
        caseResult?.Dispose();
        workTicketResult?.Dispose();
    }
}
