/*
 * Fetches device updates for one contract or a set of device sync ids and imports them into the
 * DataContext. Execute checks the inputs and builds a DeviceUpdateFetchData. When streaming JSON
 * import is enabled and the client serializes JSON, DTOs are streamed through
 * StreamingImportHelper. Each time the item count reaches the chunk size, the builder's import
 * runs and a fresh builder replaces it. Otherwise, or when a streaming failure qualifies for
 * fallback, the whole response is fetched and handed to ImportDataAsync. The builder variable and
 * the chunk counter are shared between the streaming callback and the final flush after it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetDeviceUpdatesNetworkAction(
    long? contractId, ISet<long> deviceSyncIds, long? updatedAfter,
    bool transitionsOnly, bool attachmentsOnly, StreamingImportMemoryRelief? memoryRelief = null)
    : AbstractNetworkAction, INetworkAction
{
    private const string TypeName = "GetDeviceUpdatesNetworkAction";
    /// <summary>
    /// This field shadows the constructor parameter, and a null argument becomes
    /// StreamingImportMemoryRelief.Default, so the RelieveAfterFlush calls always have an instance.
    /// </summary>
    private readonly StreamingImportMemoryRelief memoryRelief = memoryRelief ?? StreamingImportMemoryRelief.Default;

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        // A device id set is only required when there is no contractId. A null contractId together
        // with a null or empty set throws.
        if (!contractId.HasValue)
        {
            if (deviceSyncIds == null || deviceSyncIds.Count == 0)
            {
                throw new InvalidOperationException("At least one contractId or deviceSyncId must be provided.");
            }
        }

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        var fetchDataConfiguration = new DeviceUpdateFetchData
        {
            AttachmentsOnly = attachmentsOnly,
            TransitionsOnly = transitionsOnly,
            UpdatedAfter = updatedAfter,
            SkipDependencies = true
        };

        // When both are supplied, only the contract id filters the fetch and deviceSyncIds is
        // ignored.
        if (contractId.HasValue)
        {
            fetchDataConfiguration.ContractIds = new HashSet<long> { contractId.Value };
        }
        else
        {
            fetchDataConfiguration.DeviceIds = deviceSyncIds;
        }

        // Streaming needs both the branch flag and a JsonDtoSerializer. Any other serializer takes
        // the single-response path below.
        if (BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                await ExecuteStreamingAsync(dc, client, fetchDataConfiguration, ct);
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                Logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                var response = await client.DeviceUpdate.Entities(fetchDataConfiguration, ct);
                await ImportDataAsync(dc, response, ct);
            }
        }
        else
        {
            var response = await client.DeviceUpdate.Entities(fetchDataConfiguration, ct);
            await ImportDataAsync(dc, response, ct);
        }

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    private async Task ExecuteStreamingAsync(
        DataContext dc,
        ImmsClient client,
        DeviceUpdateFetchData fetchDataConfiguration,
        CancellationToken ct)
    {
        using var activity = Telemetry.ActivitySource.StartActivity(
            $"{TypeName}.ImportStreaming",
            System.Diagnostics.ActivityKind.Internal);

        activity?.SetTag("ImportType", "Streaming");
        activity?.SetTag("DtoType", "DeviceUpdate_DTO");

        var stopwatch = Stopwatch.StartNew();
        var beforeManagedMemoryMB = MemoryPressureMonitor.GetManagedMemoryMb();
        var beforeMemoryPressure = MemoryPressureMonitor.GetRawMemoryPressure();
        var beforeGCInfo = GC.GetGCMemoryInfo();
        // Integer division converts bytes to whole MB, e.g. 1,572,864 bytes gives 1.
        var beforeLoadMemoryMB = beforeGCInfo.MemoryLoadBytes / (1024 * 1024);
        var beforeLoadLimitMemoryMB = beforeGCInfo.HighMemoryLoadThresholdBytes / (1024 * 1024);

        if (Logger.IsEnabled(LogLevel.Debug))
        {
            Logger.LogDebug(
                "Starting streaming import. Managed={ManagedMB:N0}MB, GC Load/Limit={LoadMB:N0}/{LimitMB:N0}MB ({Pressure:P1})",
                beforeManagedMemoryMB, beforeLoadMemoryMB, beforeLoadLimitMemoryMB, beforeMemoryPressure);
        }

        await MemoryPressureMonitor.CheckBeforeOperationAsync(
            $"{TypeName}.StreamBuild",
            cancellationToken: ct);

        // The configured chunk size is passed with 10000 as the second argument. The result is the
        // item count that triggers a flush.
        var chunkSize = StreamingImportHelper.ResolveChunkSize(
            BranchBehaviors.ImportChunkSize,
            10000,
            TypeName);

        // The factory lambda below reads this variable each time it is called, so after a flush
        // reassigns builder it returns the new instance.
        IDataImportBuilder<IClassCode> builder = DataImport.NewTargetedDataModelImport(dc, "device-update streaming import");
        var currentChunkCount = 0;
        var totalChanges = 0;

        var totalProcessed = await StreamingImportHelper.FetchAndImportStreamingAsync<DeviceUpdate_DTO>(
            client,
            () => client.DeviceUpdate.NewEntitiesRequest(fetchDataConfiguration),
            () => builder,
            null,
            async dto =>
            {
                currentChunkCount++;

                // With a chunk size of 10000, the 10000th DTO triggers Build and RunImport, the
                // returned change count is added to the total, and the counter restarts at 0.
                if (currentChunkCount >= chunkSize)
                {
                    var changes = await builder.Build(ct).RunImport(dc, ct);
                    totalChanges += changes;

                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        Logger.LogDebug(
                            "Flushed chunk of {Count:N0} items. Changes: {Changes:N0}",
                            currentChunkCount, changes);
                    }

                    // The built builder is discarded and a new one starts the next chunk. Memory
                    // relief runs only after the counter reset.
                    builder = DataImport.NewTargetedDataModelImport(dc, "device-update streaming import");
                    currentChunkCount = 0;
                    memoryRelief.RelieveAfterFlush(TypeName);
                }
            },
            ct,
            null,
            null).ConfigureAwait(false);

        // With zero items nothing is flushed and the success tags are never set, only
        // Result=NoData.
        if (totalProcessed == 0)
        {
            Logger.LogWarning("Returned no data (streaming).");
            activity?.SetTag("Result", "NoData");
            return;
        }

        // Items left over after the last full chunk are imported here. For example, 25,000 items
        // with chunk size 10,000 give two flushes in the callback and a final one of 5,000.
        if (currentChunkCount > 0)
        {
            var changes = await builder.Build(ct).RunImport(dc, ct);
            totalChanges += changes;

            if (Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug(
                    "Flushed final chunk of {Count:N0} items. Changes: {Changes:N0}",
                    currentChunkCount, changes);
            }

            memoryRelief.RelieveAfterFlush(TypeName);
        }

        // These readings pair with the "before" values in the completion log, so the memory change
        // across the whole import is visible.
        var elapsed = stopwatch.Elapsed;
        var afterManagedMemoryMB = MemoryPressureMonitor.GetManagedMemoryMb();
        var afterMemoryPressure = MemoryPressureMonitor.GetRawMemoryPressure();
        var afterGCInfo = GC.GetGCMemoryInfo();
        var afterLoadMemoryMB = afterGCInfo.MemoryLoadBytes / (1024 * 1024);
        var afterLoadLimitMemoryMB = afterGCInfo.HighMemoryLoadThresholdBytes / (1024 * 1024);

        if (Logger.IsEnabled(LogLevel.Information))
        {
            Logger.LogInformation(
                "Completed streaming import. Items: {Items:N0}, Changes: {Changes:N0} in {Elapsed}. " +
                "Managed={BeforeManagedMB:N0}MB -> {AfterManagedMB:N0}MB. " +
                "GC Load/Limit={BeforeLoadMB:N0}/{BeforeLimitMB:N0}MB ({BeforeP:P1}) -> {AfterLoadMB:N0}/{AfterLimitMB:N0}MB ({AfterP:P1})",
                totalProcessed, totalChanges, elapsed,
                beforeManagedMemoryMB, afterManagedMemoryMB,
                beforeLoadMemoryMB, beforeLoadLimitMemoryMB, beforeMemoryPressure,
                afterLoadMemoryMB, afterLoadLimitMemoryMB, afterMemoryPressure);
        }

        // These tags are set only when at least one item was processed.
        activity?.SetTag("Import.TotalItems", totalProcessed);
        activity?.SetTag("Import.TotalChanges", totalChanges);
        activity?.SetTag("Import.ElapsedMs", elapsed.TotalMilliseconds);
        activity?.SetTag("Import.MemoryMB", afterManagedMemoryMB);
        activity?.SetTag("Import.MemoryPressure", afterMemoryPressure);
        activity?.SetTag("Result", "Success");
    }
}
