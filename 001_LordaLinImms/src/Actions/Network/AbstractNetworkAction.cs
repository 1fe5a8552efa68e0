/*
 * Imports lists of DTOs fetched from the server into a DataContext through the DataImport builder,
 * for derived network actions. ImportDataAsync takes an already deserialized list, builds one
 * import and runs it once. ImportDataStreamingAsync reads items one at a time through
 * StreamingImportHelper and flushes a fresh builder every chunk. Both paths wrap the work in a
 * telemetry activity and time it. They sample managed memory and GC load before and after, and
 * await MemoryPressureMonitor.CheckBeforeOperationAsync before each heavy phase. Subclasses supply
 * the RunBeforeImport hook and override Dispose(bool) for cleanup.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using static LordaLin.Imms.Diagnostics.Telemetry;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public abstract class AbstractNetworkAction : IDisposable
{
    private ILogger? logger;
    /// <summary>
    /// Created on first use from the runtime type, so each derived action logs under its own
    /// category rather than this base class.
    /// </summary>
    protected ILogger Logger => logger ??= Logging.GetLogger(GetType());
    protected const bool SkipDependencies = true;

    protected async Task ImportDataAsync<T>(DataContext dc, HttpResult<MobileListResult<T>> result, CancellationToken ct = default) where T : EntityWithId_DTO
    {
        var typeName = GetType().Name;
        using var activity = Telemetry.ActivitySource.StartActivity($"{typeName}.Import", ActivityKind.Internal);
        activity?.SetTag("ImportType", "Standard");
        activity?.SetTag("DtoType", typeof(T).Name);

        var swTotal = Stopwatch.StartNew();
        var swPhase = Stopwatch.StartNew();

        // A null result, content or data list stops here, before any memory check or import, and
        // is tagged NoData; an empty but non-null list still goes on to build and run an import
        // with zero items.
        if (result?.Content?.Data == null)
        {
            Logger.LogWarning("Returned no data (empty payload).");
            activity?.SetTag("Result", "NoData");
            return;
        }

        // ---- Capture memory BEFORE build
        var memMbBefore = MemoryPressureMonitor.GetManagedMemoryMb();
        var pressureBefore = MemoryPressureMonitor.GetRawMemoryPressure();

        var gcInfoBefore = GC.GetGCMemoryInfo();
        // Integer division by 1,048,576 truncates, e.g. 3,000,000 bytes of load reports as 2 MB.
        var loadMbBefore = gcInfoBefore.MemoryLoadBytes / (1024 * 1024);
        var limitMbBefore = gcInfoBefore.HighMemoryLoadThresholdBytes / (1024 * 1024);

        Logger.LogDebug(
            "Building import. Managed={ManagedMB:N0}MB, GC Load/Limit={LoadMB:N0}/{LimitMB:N0}MB ({Pressure:P1})",
            memMbBefore, loadMbBefore, limitMbBefore, pressureBefore);

        // Awaited before the whole list is added to the builder; a second check precedes
        // RunImport, each named by the action's type name plus the phase suffix.
        await MemoryPressureMonitor.CheckBeforeOperationAsync(
            $"{typeName}.Build",
            cancellationToken: ct);

        var import = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(RunBeforeImport)
            .AddRange(result.Content.Data, ct)
            .Build(ct);

        // swPhase covers only the build here and is restarted below to time RunImport alone, while
        // swTotal keeps running so the total also includes both memory checks.
        swPhase.Stop();
        var buildElapsed = swPhase.Elapsed;

        // ---- Capture memory AFTER build
        var memMbAfter = MemoryPressureMonitor.GetManagedMemoryMb();
        var pressureAfter = MemoryPressureMonitor.GetRawMemoryPressure();

        var gcInfoAfter = GC.GetGCMemoryInfo();
        var loadMbAfter = gcInfoAfter.MemoryLoadBytes / (1024 * 1024);
        var limitMbAfter = gcInfoAfter.HighMemoryLoadThresholdBytes / (1024 * 1024);

        var count = result.Content.Data.Count;
        Logger.LogInformation(
            "Built import with {Count:N0} items in {Elapsed}. Managed={BeforeManagedMB:N0}MB → {AfterManagedMB:N0}MB. GC Load/Limit={BeforeLoadMB:N0}/{BeforeLimitMB:N0}MB ({BeforeP:P1}) → {AfterLoadMB:N0}/{AfterLimitMB:N0}MB ({AfterP:P1})",
            count, buildElapsed,
            memMbBefore, memMbAfter,
            loadMbBefore, limitMbBefore, pressureBefore,
            loadMbAfter, limitMbAfter, pressureAfter);

        activity?.SetTag("Build.ItemCount", count);
        activity?.SetTag("Build.ElapsedMs", buildElapsed.TotalMilliseconds);
        activity?.SetTag("Build.MemoryMBBefore", memMbBefore);
        activity?.SetTag("Build.MemoryPressureBefore", pressureBefore);
        activity?.SetTag("Build.MemoryMBAfter", memMbAfter);
        activity?.SetTag("Build.MemoryPressureAfter", pressureAfter);

        swPhase.Restart();

        await MemoryPressureMonitor.CheckBeforeOperationAsync(
            $"{typeName}.RunImport",
            cancellationToken: ct);

        // The import is applied to the same DataContext it was built from; the returned change
        // count is logged and tagged below.
        var changes = await import.RunImport(dc, ct);

        swPhase.Stop();
        var importElapsed = swPhase.Elapsed;
        var totalElapsed = swTotal.Elapsed;

        // ---- Capture memory AFTER run
        var memMbAfterRun = MemoryPressureMonitor.GetManagedMemoryMb();
        var pressureAfterRun = MemoryPressureMonitor.GetRawMemoryPressure();

        var gcInfoRun = GC.GetGCMemoryInfo();
        var loadMbRun = gcInfoRun.MemoryLoadBytes / (1024 * 1024);
        var limitMbRun = gcInfoRun.HighMemoryLoadThresholdBytes / (1024 * 1024);

        Logger.LogInformation(
            "Completed: {Changes:N0} changes in {ImportElapsed}. Total: {TotalElapsed}. Managed={ManagedMB:N0}MB, GC Load/Limit={LoadMB:N0}/{LimitMB:N0}MB ({Pressure:P1})",
            changes, importElapsed, totalElapsed,
            memMbAfterRun, loadMbRun, limitMbRun, pressureAfterRun);

        activity?.SetTag("Import.Changes", changes);
        activity?.SetTag("Import.ElapsedMs", importElapsed.TotalMilliseconds);
        activity?.SetTag("Import.MemoryMB", memMbAfterRun);
        activity?.SetTag("Import.MemoryPressure", pressureAfterRun);
        activity?.SetTag("Total.ElapsedMs", totalElapsed.TotalMilliseconds);
        activity?.SetTag("Result", "Success");
    }

    /// <summary>
    /// Streams items from the JSON response and imports them chunk-by-chunk,
    /// avoiding full-list materialization for long reports.
    /// </summary>
    protected async Task ImportDataStreamingAsync<T>(
        DataContext dc,
        ImmsClient client,
        Func<HttpRequestMessage> requestFactory,
                CancellationToken ct = default) where T : class, IClassCode
    {
        var typeName = GetType().Name;
        using var activity = Telemetry.ActivitySource.StartActivity($"{typeName}.ImportStreaming", ActivityKind.Internal);
        activity?.SetTag("ImportType", "Streaming");
        activity?.SetTag("DtoType", typeof(T).Name);

        var swTotal = Stopwatch.StartNew();

        // Checked before any memory sampling or request is sent, so an unsupported configuration
        // throws NotSupportedException without touching the server or the DataContext.
        if (!BranchBehaviors.IsUsingStreamingJsonImport || client.DtoSerializer is not JsonDtoSerializer)
        {
            throw new NotSupportedException("Streaming import requires IsUsingStreamingJsonImport and JsonDtoSerializer");
        }

        var memMbBefore = MemoryPressureMonitor.GetManagedMemoryMb();
        var pressureBefore = MemoryPressureMonitor.GetRawMemoryPressure();

        var gcInfoBefore = GC.GetGCMemoryInfo();
        var loadMbBefore = gcInfoBefore.MemoryLoadBytes / (1024 * 1024);
        var limitMbBefore = gcInfoBefore.HighMemoryLoadThresholdBytes / (1024 * 1024);

        Logger.LogDebug(
            "Starting streaming import. Managed={ManagedMB:N0}MB, GC Load/Limit={LoadMB:N0}/{LimitMB:N0}MB ({Pressure:P1})",
            memMbBefore, loadMbBefore, limitMbBefore, pressureBefore);

        await MemoryPressureMonitor.CheckBeforeOperationAsync(
            $"{typeName}.StreamBuild",
            cancellationToken: ct);


        // Resolve chunk size using shared helper
        var chunkSize = StreamingImportHelper.ResolveChunkSize(BranchBehaviors.ImportChunkSize, 10000, typeName);

        var currentChunkCount = 0;
        var totalChanges = 0;
        // Only this first builder gets the RunBeforeImport hook; builders created after a flush
        // are made without it.
        var builder = DataImport.NewDataModelImport(dc)
            .RunBeforeImport(RunBeforeImport);

        // Stream-process items using shared helper
        var totalItems = await StreamingImportHelper.FetchAndImportStreamingAsync<T>(
            client,
            requestFactory,
            builderAccessor: () => builder,
            itemCallback: async item =>
            {
                // The helper has already added the item to the current builder.
                currentChunkCount++;

                // With chunkSize 10000 and 25,000 streamed items, chunks flush at items 10,000 and
                // 20,000, and the remaining 5,000 are flushed after streaming ends.
                if (currentChunkCount >= chunkSize)
                {
                    // Built and run inside the item callback, so each chunk is written before more
                    // items are read, keeping at most one chunk in memory.
                    var changes = await builder.Build(ct).RunImport(dc, ct);
                    totalChanges += changes;
                    Logger.LogDebug("Flushed chunk of {Count:N0} items. Changes: {Changes:N0}", currentChunkCount, changes);

                    // The counter is reset together with the new builder so the next chunk count
                    // starts from zero.
                    builder = DataImport.NewDataModelImport(dc);
                    currentChunkCount = 0;

                    // Called after the flushed builder has been dropped, giving memory relief a
                    // chance to reclaim that chunk.
                    StreamingImportMemoryRelief.Default.RelieveAfterFlush(typeName);

                }
            },
            ct: ct).ConfigureAwait(false);

        // Zero streamed items means nothing was flushed, so the method returns with NoData and
        // skips the final flush and completion logging.
        if (totalItems == 0)
        {
            Logger.LogWarning("Returned no data (streaming).");
            activity?.SetTag("Result", "NoData");
            return;
        }

        // Final flush
        if (currentChunkCount > 0)
        {
            // Skipped when the item count is an exact multiple of the chunk size, e.g. 20,000
            // items with chunkSize 10000 leave the counter at zero.
            var changes = await builder.Build(ct).RunImport(dc, ct);
            totalChanges += changes;
            Logger.LogDebug("Flushed final chunk of {Count:N0} items. Changes: {Changes:N0}", currentChunkCount, changes);
        }

        var elapsed = swTotal.Elapsed;

        // ---- Capture memory AFTER run
        var memMbAfter = MemoryPressureMonitor.GetManagedMemoryMb();
        var pressureAfter = MemoryPressureMonitor.GetRawMemoryPressure();

        var gcInfoAfter = GC.GetGCMemoryInfo();
        var loadMbAfter = gcInfoAfter.MemoryLoadBytes / (1024 * 1024);
        var limitMbAfter = gcInfoAfter.HighMemoryLoadThresholdBytes / (1024 * 1024);

        // The before figures were taken once before streaming, so this single line compares memory
        // across all chunks rather than per chunk.
        Logger.LogInformation(
           "Completed streaming import. Items: {Items:N0}, Changes: {Changes:N0} in {Elapsed}. Managed={BeforeManagedMB:N0}MB → {AfterManagedMB:N0}MB. GC Load/Limit={BeforeLoadMB:N0}/{BeforeLimitMB:N0}MB ({BeforeP:P1}) → {AfterLoadMB:N0}/{AfterLimitMB:N0}MB ({AfterP:P1})",
           totalItems, totalChanges, elapsed,
           memMbBefore, memMbAfter,
           loadMbBefore, limitMbBefore, pressureBefore,
           loadMbAfter, limitMbAfter, pressureAfter);

        activity?.SetTag("Import.TotalItems", totalItems);
        activity?.SetTag("Import.TotalChanges", totalChanges);
        activity?.SetTag("Import.ElapsedMs", elapsed.TotalMilliseconds);
        activity?.SetTag("Import.MemoryMB", memMbAfter);
        activity?.SetTag("Import.MemoryPressure", pressureAfter);
        activity?.SetTag("Result", "Success");
    }

    /// <summary>
    /// Default hook does nothing; derived actions override it, and it is handed to the builder
    /// through RunBeforeImport.
    /// </summary>
    protected virtual Task RunBeforeImport(DataContext dc, CancellationToken ct) => Task.CompletedTask;

    /// <summary>
    /// Standard dispose pattern: derived actions release resources in Dispose(bool), and
    /// SuppressFinalize skips finalization of any subclass that declares a finalizer.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The base class holds nothing to release, so the default is empty.
    /// </summary>
    protected virtual void Dispose(bool disposing) { }
}
