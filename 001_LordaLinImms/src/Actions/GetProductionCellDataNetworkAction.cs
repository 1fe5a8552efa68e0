/*
 * Fetches production-cell data from two server endpoints and imports it into a local data context.
 * FetchData must run before ProcessData. FetchData stores both HTTP results in fields. ProcessData
 * reads those results, collects device, case and work-ticket sync ids into the public sets, then
 * builds and runs one targeted import from six lists. A JSON failure during fetching, or a missing
 * payload during processing, becomes a ProductionCellDataDeserializationException naming the
 * endpoint, so no import is built. Dispose releases whichever results are still held.
 */
using System.Data;
using System.Diagnostics;
using System.Text.Json;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class GetProductionCellDataNetworkAction : AbstractTwoStepNetworkAction
{
    private readonly ISet<long> _contractIds;
    private readonly ISet<long> _elementTypeIds;
    private readonly ISet<long> _productionCellIds;
    private readonly IHasUserSession _hasUserSession;
    private readonly long? _updatedAfter;
    /// <summary>
    /// Hold the responses between FetchData and ProcessData. They are null before fetching and are
    /// set back to null by ProcessData once the import is built.
    /// </summary>
    private HttpResult<ProductionCellTaskData>? productionCellTasksResult;
    private HttpResult<ProductionCellCaseWorkTicketData>? productionCellCaseWorkTicketsResult;
    
    public IProgress<ProgressUpdate>? Progress
    {
        get;
        init;
    }

    /// <summary>
    /// Filled only by ProcessData and never cleared. Because they are sets, an id seen in both
    /// responses appears once. For example, case 7 present in AllSRIds and in Cases is stored once
    /// in AllCaseSyncIdsForRequest.
    /// </summary>
    public HashSet<long> AllDeviceSyncIdsForRequest { get; }
    public HashSet<long> AllCaseSyncIdsForRequest { get; }
    public HashSet<long> AllWorkTicketSyncIdsForRequest { get; }
    public GetProductionCellDataNetworkAction(ISet<long> contractSyncIds, ISet<long> productionCellSyncIds,
        ISet<long> systemElementTypeSyncIds, IHasUserSession hasUserSession, long? updatedAfter)
    {
        _contractIds = contractSyncIds;
        _productionCellIds = productionCellSyncIds;
        _elementTypeIds = systemElementTypeSyncIds;
        _hasUserSession = hasUserSession;
        _updatedAfter = updatedAfter;
        AllDeviceSyncIdsForRequest = new HashSet<long>();
        AllCaseSyncIdsForRequest = new HashSet<long>();
        AllWorkTicketSyncIdsForRequest = new HashSet<long>();
    }

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        ct.ThrowIfCancellationRequested();

        Progress?.Report(new ProgressUpdate {Message = AppResources.LoadingProductionCells});

        // The same day window goes into both request configurations.
        var numberOfDaysBackToResolveCompletedTasks = _hasUserSession.GetProductionCellNumberOfDaysToPullCompletedTasks();
        var productionCellTaskConfig = new ProductionCellTaskConfig
        {
            ContractIds = _contractIds,
            ProductionCellIds = _productionCellIds,
            SystemElementTypeIds = _elementTypeIds,
            NumberOfDaysBackToResolveCompletedTasks = numberOfDaysBackToResolveCompletedTasks,
            UpdatedAfter = _updatedAfter
        };
        // Only a JsonException is wrapped into the endpoint-specific exception; other failures
        // propagate unchanged. A null Content is not rejected here, only logged as zero counts,
        // and the check happens in ProcessData.
        productionCellTasksResult = await FetchProductionCellData(
            () => client.ProductionCell.Tasks(productionCellTaskConfig, ct),
            "ProductionCell/Tasks");
        var productionCellTaskData = productionCellTasksResult?.Content;
        Logger.LogDebug("Task Configuration Sent: {Config}", JsonSerializer.Serialize(productionCellTaskConfig));
        Logger.LogDebug(
            "Fetched {DeviceCount} devices, {DeviceTaskCount} device tasks, {SRCount} service requests, {WTCount} work tickets from production cells",
            productionCellTaskData?.Devices?.Count ?? 0, productionCellTaskData?.DeviceTasks?.Count ?? 0,
            productionCellTaskData?.Srs?.Count ?? 0, productionCellTaskData?.WorkTickets?.Count ?? 0);

        // Differs from the task request by asking for all open cases, limiting the result to the
        // current user, and resolving case updates.
        var productionCellCaseWorkTicketConfig = new ProductionCellCaseWorkTicketConfig
        {
            ContractIds = _contractIds,
            ProductionCellIds = _productionCellIds,
            SystemElementTypeIds = _elementTypeIds,
            NumberOfDaysBackToResolveCompletedTasks = numberOfDaysBackToResolveCompletedTasks,
            PullAllOpenSRs = true,
            LimitToCurrentUser = true,
            ShouldResolveSRUpdates = true,
            UpdatedAfter = _updatedAfter
        };
        productionCellCaseWorkTicketsResult = await FetchProductionCellData(
            () => client.ProductionCell.CaseWorkTickets(productionCellCaseWorkTicketConfig, ct),
            "ProductionCell/SRWT");
        var productionCellCaseWorkTicketData = productionCellCaseWorkTicketsResult?.Content;
        Logger.LogDebug("Case/Work Ticket Configuration Sent: {Config}",
            JsonSerializer.Serialize(productionCellCaseWorkTicketConfig));
        Logger.LogDebug("Fetched {CaseCount} cases, {WTCount} work tickets from production cells",
            productionCellCaseWorkTicketData?.Cases?.Count ?? 0,
            productionCellCaseWorkTicketData?.WorkTickets?.Count ?? 0);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();
        
        var stopwatch = Stopwatch.StartNew();
        Progress?.Report(new ProgressUpdate { Message = AppResources.ImportingProductionCells });
        Logger.LogInformation("Building data import...");
        stopwatch.Restart();
        // Each getter throws if the stored result or its Content is null. Calling ProcessData
        // without a prior FetchData, or calling it twice, fails here before anything is imported.
        var productionCellTaskData = GetProductionCellTaskData(productionCellTasksResult);
        var productionCellCaseWorkTicketData = GetProductionCellCaseWorkTicketData(productionCellCaseWorkTicketsResult);

        // The property pattern also rejects a null collection, so null and empty lists are both
        // skipped.
        if (productionCellTaskData.AllDeviceIds is {Count: > 0})
        {
            AllDeviceSyncIdsForRequest.UnionWith(productionCellTaskData.AllDeviceIds);
        }

        // Case ids come from two places: the task response's AllSRIds and the Ids of the second
        // response's Cases.
        if (productionCellTaskData.AllSRIds is {Count: > 0})
        {
            AllCaseSyncIdsForRequest.UnionWith(productionCellTaskData.AllSRIds);
        }

        if (productionCellCaseWorkTicketData.Cases is {Count: > 0})
        {
            AllCaseSyncIdsForRequest.UnionWith(productionCellCaseWorkTicketData.Cases.Select(it => it.Id));
        }

        if (productionCellCaseWorkTicketData.WorkTickets is {Count: > 0})
        {
            AllWorkTicketSyncIdsForRequest.UnionWith(productionCellCaseWorkTicketData.WorkTickets.Select(it => it.Id));
        }
        if (productionCellTaskData.DeviceTasks is {Count: > 0})
        {
            // Tasks whose Sr is null only trigger a warning; they are still added to the import
            // below.
            if (productionCellTaskData.DeviceTasks.Any(deviceTaskDto => deviceTaskDto.Sr == null))
            {
                Logger.LogWarning("{TypeName} returned tasks without a case.",
                    nameof(GetProductionCellDataNetworkAction));
            }
        }
        // Each null list is replaced by an empty segment, so the builder always receives six
        // ranges in a fixed order: devices, device tasks, cases and work tickets from the first
        // response, then cases and work tickets from the second.
        var dataModelImport = DataImport.NewTargetedDataModelImport(dc, "production cell import")
            .AddRange(productionCellTaskData.Devices ?? ArraySegment<Device_MDTO>.Empty, ct)
            .AddRange(productionCellTaskData.DeviceTasks ?? ArraySegment<DeviceTask_DTO>.Empty, ct)
            .AddRange(productionCellTaskData.Srs ?? ArraySegment<SR_MDTO>.Empty, ct)
            .AddRange(productionCellTaskData.WorkTickets ?? ArraySegment<WT_MDTO>.Empty, ct)
            .AddRange(productionCellCaseWorkTicketData.Cases ?? ArraySegment<SR_MDTO>.Empty, ct)
            .AddRange(productionCellCaseWorkTicketData.WorkTickets ?? ArraySegment<WT_MDTO>.Empty, ct)
            .Build(ct);
        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stopwatch.Elapsed);

        // Dropping the references before the possibly long import lets the response objects be
        // released early. A later ProcessData call then hits the null-payload exception.
        productionCellTasksResult = null;
        productionCellCaseWorkTicketsResult = null;

        await dataModelImport.RunImport(dc, ct);
    }

    protected override void Dispose(bool disposing)
    {
        // On the finalizer path (disposing false) nothing is touched.
        if (!disposing) return;
        productionCellCaseWorkTicketsResult?.Dispose();
        productionCellTasksResult?.Dispose();
    }

    private static ProductionCellTaskData GetProductionCellTaskData(HttpResult<ProductionCellTaskData>? result)
    {
        return result?.Content ?? throw CreateNullPayloadException("ProductionCell/Tasks");
    }

    private static ProductionCellCaseWorkTicketData GetProductionCellCaseWorkTicketData(
        HttpResult<ProductionCellCaseWorkTicketData>? result)
    {
        return result?.Content ?? throw CreateNullPayloadException("ProductionCell/SRWT");
    }

    /// <summary>
    /// Wraps a fetch delegate so that JSON parsing errors carry the endpoint name.
    /// </summary>
    private static async Task<HttpResult<T>> FetchProductionCellData<T>(
        Func<Task<HttpResult<T>>> fetch,
        string endpoint)
    {
        try {
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
            return await fetch().ConfigureAwait(false);
        }
        catch (JsonException e) {
            throw CreateDeserializationException(endpoint, e);
        }
    }

    /// <summary>
    /// Used when the response arrived but had no content. It has the same message as the JSON case
    /// but no inner exception.
    /// </summary>
    private static ProductionCellDataDeserializationException CreateNullPayloadException(string endpoint)
    {
        return new ProductionCellDataDeserializationException(
            endpoint,
            $"{endpoint} response could not be deserialized - skipping import to prevent data loss.",
            null);
    }

    /// <summary>
    /// Keeps the original JsonException as the inner exception for diagnosis.
    /// </summary>
    private static ProductionCellDataDeserializationException CreateDeserializationException(string endpoint,
        Exception innerException)
    {
        return new ProductionCellDataDeserializationException(
            endpoint,
            $"{endpoint} response could not be deserialized - skipping import to prevent data loss.",
            innerException);
    }
}
