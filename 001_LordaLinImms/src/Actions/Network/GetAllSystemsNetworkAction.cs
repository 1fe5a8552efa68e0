/*
 * Downloads every device of class System and imports it into the local data model, optionally
 * reporting progress and announcing completion on the event bus. Execute streams rows straight
 * into an import when the streaming switch is on and the serializer is JSON. Otherwise, or after
 * an allowed streaming failure, it runs FetchData then ProcessData, which hand the response over
 * through the result field. No before-import cleanup is registered, so local rows are not removed
 * ahead of the import.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

public class GetAllSystemsNetworkAction : DeviceNetworkAction, ITwoStepNetworkAction
{
    private readonly ILogger logger = Logging.GetLogger<GetAllSystemsNetworkAction>();
    private const string TypeName = nameof(GetAllSystemsNetworkAction);
    /// <summary>
    /// Set by FetchData and cleared by ProcessData after queuing the rows; calling ProcessData
    /// first logs an empty payload and imports nothing.
    /// </summary>
    private HttpResult<MobileListResult<Device_MDTO>>? result;
    /// <summary>
    /// Single-entry filter passed as the device class in both request forms, so only System devices
    /// are requested.
    /// </summary>
    private readonly ISet<string> deviceClassSet = ImmutableHashSet.Create<string>("System");

    /// <summary>
    /// Receives the loading message before each fetch, so a streaming failure that falls back
    /// reports it twice.
    /// </summary>
    public IProgress<ProgressUpdate>? Progress { get; set; }

    /// <summary>
    /// When true, a SystemsSynchronizationCompletedEvent is posted after the import without being
    /// awaited.
    /// </summary>
    public bool ShouldNotifyOnFinish { get; set; }

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        var totalWatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        if (BranchBehaviors.IsUsingStreamingJsonImport
            &&  client.DtoSerializer is JsonDtoSerializer)
        {
            try
            {
                Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingSystems });
                var import = DataImport.NewDataModelImport(dc);
                logger.LogInformation("Loading systems (streaming) ...");
                var count = await StreamingImportHelper.FetchAndImportStreamingAsync<Device_MDTO>(
                        client,
                        () => client.Device.NewEntitiesRequest(
                            null,
                            null,
                            null,
                            true,
                            deviceClassSet,
                            null,
                            true),
                        () => import,
                        ct: ct)
                    .ConfigureAwait(false);
                logger.LogInformation("Streamed {Count} systems.", count);
                if (count > 0)
                {
                    // Unlike the activities action, ct is handed to RunImport here as well.
                    await import.Build(ct).RunImport(dc, ct);
                }
                else
                {
                    logger.LogWarning("{TypeName} returned no data (streaming).", TypeName);
                }

                // Posted even when the stream returned no rows, because this check sits outside
                // the count test.
                if (ShouldNotifyOnFinish)
                {
                    var bus = App.Services.GetRequiredService<IEventBus>();
                    bus.Post(new SystemsSynchronizationCompletedEvent()).RunAndForget();
                }
            }
            catch (Exception ex) when (StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct))
            {
                // Anything already streamed into the local import is discarded; ProcessData builds
                // a new one.
                logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                await FetchData(client, ct);
                await ProcessData(dc, ct);
            }
        }
        else
        {
            await FetchData(client, ct);
            await ProcessData(dc, ct);
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    public async Task FetchData(ImmsClient client, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();
        Progress?.Report(new ProgressUpdate { Message = AppResources.LoadingSystems });
        result = await client.Device.Entities(
                null,
                null,
                null,
                true,
                deviceClassSet,
                null,
                true,
                ct);
        logger.LogInformation("Systems loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
    }

    public async Task ProcessData(DataContext dc, CancellationToken ct = new())
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        var stepWatch = Stopwatch.StartNew();
        var importFactory = DataImport.NewDataModelImport(dc);
        var deviceData = result?.Content?.Data;
        int count;
        // A non-null but empty list still goes through Build and RunImport and still triggers the
        // completion event; only a null payload returns early.
        if (deviceData != null)
        {
            importFactory.AddRange(deviceData, ct);
            count = deviceData.Count;
            result = null;
        }
        else
        {
            logger.LogWarning("{TypeName} returned no data (empty payload).", TypeName);
            return;
        }
        logger.LogInformation("Import created with {Count} items. Elapsed: {Elapsed}",
            count,
            stepWatch.Elapsed);
        await importFactory.Build(ct).RunImport(dc, ct);

        if (ShouldNotifyOnFinish)
        {
            var bus = App.Services.GetRequiredService<IEventBus>();
            bus.Post(new SystemsSynchronizationCompletedEvent()).RunAndForget();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Releases a response that was fetched but never processed.
            result?.Dispose();
        }
    }
}
