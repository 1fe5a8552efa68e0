/*
 * Imports job numbers, optionally limited by UpdatedAfter, either all at once or streamed in
 * committed chunks. When the branch flag enables streaming and the client uses the JSON
 * serializer, FetchData only keeps the client, and ProcessData downloads and imports together.
 * Streaming commits a targeted import for each chunk and starts a fresh builder. If streaming
 * fails before the first commit and the helper allows a fallback, ProcessData downloads the whole
 * list and imports it in one go.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using LordaLin.Imms.Data;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

[PublicAPI]
public sealed class UpdateJobNumbersNetworkAction : AbstractTwoStepNetworkAction
{
    private const string TypeName = "UpdateJobNumbersNetworkAction";
    /// <summary>
    /// Upper bound for the streaming chunk size; a larger configured value is cut down to this.
    /// </summary>
    private const int DefaultJobNumberStreamingChunkSize = 1000;

    public long? UpdatedAfter { get; set; }

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);

        ct.ThrowIfCancellationRequested();

        // Streaming is chosen only when both conditions hold; any other serializer takes the full
        // download path below.
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            useStreamingInProcess = true;
            // ProcessData receives only the DataContext, so the client is kept here for the
            // deferred download.
            streamingClient = client;
            Logger.LogInformation("{TypeName} streaming deferred to process step.", TypeName);
            return;
        }

        jobNumbers = await client.JobNumber.AllEntities(UpdatedAfter, ct);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        if (useStreamingInProcess)
        {
            // The flag and client are cleared before streaming starts, so a repeated ProcessData
            // call does not stream again.
            useStreamingInProcess = false;
            var client = streamingClient ?? throw new InvalidOperationException("Streaming client was not initialized.");
            streamingClient = null;

            if (await TryExecuteStreamingAsync(dc, client, ct))
            {
                return;
            }

            jobNumbers = await client.JobNumber.AllEntities(UpdatedAfter, ct);
        }

        var stepWatch = Stopwatch.StartNew();

        // A missing result or body is logged as an error, while an empty list is a normal case
        // logged as information.
        if (jobNumbers?.Content?.Data == null)
        {
            Logger.LogError("Job Numbers was null. Elapsed: {Elapsed}", stepWatch.Elapsed);
            return;
        }

        if (jobNumbers.Content.Data.Count == 0)
        {
            Logger.LogInformation("No job numbers downloaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
            return;
        }

        var import = DataImport
            .NewDataModelImport(dc)
            .AddRange(jobNumbers.Content.Data, ct)
            .Build(ct);

        jobNumbers = null;

        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

        await import.RunImport(dc, ct);
    }

    private HttpResult<MobileListResult<JobNumber_DTO>>? jobNumbers;
    private bool useStreamingInProcess;
    private ImmsClient? streamingClient;

    private async Task<bool> TryExecuteStreamingAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        var stepWatch = Stopwatch.StartNew();

        var chunkSize = ResolveJobNumberStreamingChunkSize();
        var committedChunkCount = 0;
        var totalChanges = 0;
        var currentChunkCount = 0;

        var importBuilder = DataImport.NewTargetedDataModelImport(dc, "job number streaming import");

        // Commits what the current builder holds, adds its change count to the total and swaps in
        // a new builder; with zero pending items it does nothing, so the final call after an exact
        // multiple of the chunk size adds no empty import.
        async Task commitCurrentChunkAsync()
        {
            if (currentChunkCount == 0)
            {
                return;
            }

            var import = importBuilder.Build(ct);
            totalChanges += await import.RunImport(dc, ct);
            committedChunkCount++;
            currentChunkCount = 0;
            importBuilder = DataImport.NewTargetedDataModelImport(dc, "job number streaming import");
        }

        try
        {
            var count = await StreamingImportHelper.FetchAndImportStreamingAsync<JobNumber_DTO>(
                client,
                () => client.JobNumber.NewAllEntitiesRequest(UpdatedAfter),
                () => importBuilder,
                null,
                async _ =>
                {
                    // Runs once per streamed item. For example, with a chunk size of 1000 and 2500
                    // items, commits happen at items 1000 and 2000, and the final call below
                    // commits the last 500, giving three committed chunks.
                    currentChunkCount++;

                    if (currentChunkCount >= chunkSize)
                    {
                        await commitCurrentChunkAsync();
                    }
                },
                ct
            ).ConfigureAwait(false);

            await commitCurrentChunkAsync();

            // An empty stream counts as success, so no fallback download is made.
            if (count == 0)
            {
                Logger.LogInformation("No job numbers downloaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
                return true;
            }

            Logger.LogInformation(
                "{TypeName} streamed {Count} job numbers in chunks of {ChunkSize}. Import changes: {Changes}. Elapsed: {Elapsed}",
                TypeName,
                count,
                chunkSize,
                totalChanges,
                stepWatch.Elapsed
            );

            return true;
        }
        catch (Exception ex) when (committedChunkCount == 0 && StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
        {
            Logger.LogWarning(
                ex,
                "{TypeName} streaming fetch failed before any chunk committed, falling back to non-streaming.",
                TypeName);

            return false;
        }
    }

    //  Smaller chunks bound the pending-change buffer and transient memory growth
    private static int ResolveJobNumberStreamingChunkSize()
        => Math.Min(
            StreamingImportHelper.ResolveChunkSize(
                BranchBehaviors.ImportChunkSize,
                DefaultJobNumberStreamingChunkSize,
                TypeName),
            DefaultJobNumberStreamingChunkSize);

    /// <summary>
    /// Besides disposing the list, this resets the streaming state so a later ProcessData cannot
    /// reuse the stored client.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing == false)
        {
            return;
        }

        jobNumbers?.Dispose();
        jobNumbers = null;
        streamingClient = null;
        useStreamingInProcess = false;
    }
}
