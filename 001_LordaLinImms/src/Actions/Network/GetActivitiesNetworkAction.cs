/*
 * Downloads a user's activities from startDate onward and replaces the matching local rows with
 * them. Execute prefers a streaming JSON fetch that feeds rows straight into a data import. It
 * drops back to FetchData then ProcessData when streaming is switched off, the serializer is not
 * JSON, or the streaming fetch fails in a way the helper allows. Those two steps share the result
 * field, so FetchData must run first. Both paths register RemoveLocalActivitiesAsync before the
 * import, so stale local activities are deleted only when an import actually runs.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public class GetActivitiesNetworkAction : AbstractNetworkAction, ITwoStepNetworkAction
{
    private readonly long userId;
    private readonly DateTime startDate;
    private readonly bool includeCreatedBy;
    /// <summary>
    /// Holds the response between FetchData and ProcessData; it is null before fetching and after
    /// ProcessData has queued its rows.
    /// </summary>
    private HttpResult<MobileListResult<Activity_DTO>>? result;
    private readonly DataLoadConfiguration configuration;

    public GetActivitiesNetworkAction(
        long userId,
        DateTime startDate,
        bool includeCreatedBy,
        DataLoadConfiguration configuration)
    {
        this.userId = userId;
        this.startDate = startDate;
        this.includeCreatedBy = includeCreatedBy;
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        var typeName = GetType().Name;
        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", typeName);

        // Streaming needs both the branch switch and a JSON serializer; any other serializer goes
        // straight to the two-step path.
        if (BranchBehaviors.IsUsingStreamingJsonImport
            && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                var import = DataImport.NewDataModelImport(dc)
                    .RunBeforeImport(RemoveLocalActivitiesAsync);
                Logger.LogInformation("Loading activities (streaming) ...");
                // The helper gets factories rather than a built request and import. startDate is
                // sent as Unix milliseconds, e.g. a UTC value one second past the epoch becomes
                // 1000. A local or unspecified value is first shifted by the machine's offset.
                var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Activity_DTO>(
                        client,
                        () => client.User.NewActivitiesRequest(
                            userId,
                            new DateTimeOffset(startDate).ToUnixTimeMilliseconds(),
                            null,
                            includeCreatedBy,
                            true,
                            null,
                            true),
                        () => import,
                        ct: ct)
                    .ConfigureAwait(false);
                Logger.LogInformation("Streamed {Count} activities.", count);
                // When nothing streamed in, the import is never built, so the before-import
                // deletion of local activities is skipped as well.
                if (count > 0)
                {
                    // CancellationToken.None lets an import that has begun run to completion even
                    // if ct is cancelled meanwhile.
                    await import.Build(ct)
                        .RunImport(dc, CancellationToken.None);
                }
                else
                {
                    Logger.LogInformation("No activity data returned (streaming)");
                }
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // The import built above is abandoned; ProcessData creates a fresh one from the
                // whole non-streaming response.
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                await FetchData(client, ct);
                await ProcessData(dc, ct);
            }
        }
        else
        {
            await FetchData(client, ct);
            await ProcessData(dc, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", typeName, totalWatch.Elapsed);
    }

    public async Task FetchData(ImmsClient client, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(client);
        var stepWatch = Stopwatch.StartNew();
        Logger.LogInformation("Loading activities ...");
        result = await client.User.Activities(
                userId,
                new DateTimeOffset(startDate).ToUnixTimeMilliseconds(),
                null,
                includeCreatedBy,
                true,
                null,
                true,
                ct);
        Logger.LogInformation("Finished loading activities. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public async Task ProcessData(DataContext dc, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();
        Logger.LogInformation("Building data import ...");
        var import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(RemoveLocalActivitiesAsync);
        int count;
        // A null response, missing content or an empty list returns here without importing, so
        // local activities stay untouched.
        if (result?.Content?.Data is { } data && data.Any())
        {
            import.AddRange(data, ct);
            count = data.Count;
            // Dropping the reference after queuing means Dispose no longer touches this response.
            result = null;
        }
        else
        {
            Logger.LogInformation("No activity data returned");
            return;
        }
        var importFile = import.Build(ct);
        Logger.LogInformation("Import created with {Count} items. Elapsed: {Elapsed}",
            count,
            stepWatch.Elapsed);
        // This is the last point where cancellation is honoured, since RunImport below receives
        // CancellationToken.None.
        ct.ThrowIfCancellationRequested();
        stepWatch.Restart();
        await importFile.RunImport(dc, CancellationToken.None);
        Logger.LogInformation("Import finished running. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    /// <summary>
    /// Deletes every synced local activity starting on or after startDate, the same window the
    /// server request covers.
    /// </summary>
    private async Task RemoveLocalActivitiesAsync(DbContext dc, CancellationToken ct)
    {
        // With assignment-based loading, nothing is deleted before the import.
        if (configuration.DataLoaderType == DataLoaderType.ByAssignment)
        {
            return;
        }
        var watch = Stopwatch.StartNew();
        // Only server-known rows (non-null SyncId) are candidates; activities that exist only
        // locally are kept.
        var activitySyncIds = await dc.Set<Activity>()
            .Where(it => it.StartDate >= startDate && it.SyncId != null)
            .Select(it => it.SyncId!.Value)
            .ToListAsync(ct);
        await dc.BatchDeleteObjectsBySyncIdsAsync<Activity>(
                activitySyncIds,
                false,
                ct);
        Logger.LogInformation("Local activities removed. Elapsed: {Elapsed}", watch.Elapsed);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Releases a response that was fetched but never consumed by ProcessData.
        result?.Dispose();
    }
}
